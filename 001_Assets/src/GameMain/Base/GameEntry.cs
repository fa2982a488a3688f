/*
 * Initializes the built-in components and then the custom components on Start, and shuts down the
 * custom ones when the application quits.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 游戏入口。
    /// </summary>
    public partial class GameEntry : MonoBehaviour
    {
        private void Start()
        {
            InitBuiltinComponents();
            InitCustomComponents();
        }

        private void OnApplicationQuit()
        {
            ShutdownCustomComponents();
        }
    }
}
