using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 关卡无人机的动画管理（挂在无人机上）。
    /// </summary>
    public class AnimatorManager : MonoBehaviour
    {
    }
}
