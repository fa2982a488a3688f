/*
 * Handles trigger hits for objects named Obstacle_Tunnel. A bullet is hidden with no effect. A
 * target makes this obstacle hide the prop entity it belongs to, and it reports one obstacle hit
 * through a score event, with an effect shown near the point of contact.
 */
using GameFramework.Event;
using GameFramework.WebRequest;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class Obstacle_Tunnel : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.transform.name.Contains("Bullet") && this.name.Contains("Obstacle_Tunnel"))
        {
            GameMain.GameEntry.Entity.HideEntity(other.transform.GetComponent<GameMain.Entity>().EntityId);
        }
        if (other.transform.name.Contains("Target") && this.name.Contains("Obstacle_Tunnel"))
        {
            GameMain.EntityExtension.HideEntity(GameMain.GameEntry.Entity, this.GetComponentInParent<GameMain.ARAvoidingProp>());
            FireARAvoidingScoreEventArgs(0, 0, 0, 0, other.transform.position, 1, false);
        }
    }
    /// <summary>
    /// Works like the sway obstacle's helper: the effect sits 0.6 along z past vec unless is_bullet
    /// is set, and every count except obstacle stays zero here.
    /// </summary>
    void FireARAvoidingScoreEventArgs(int starNumber = 0, int bloodNumber = 0, int shieldNumber = 0, int bombNumber = 0, Vector3 vec = new Vector3(), int obstacle = 0, bool is_bullet = false)
    {
        GameMain.EffectData Data = GameMain.EffectData.Create(76001);
        if(is_bullet)
        {
            Data.Position = vec;
        }
        else
        {
            Data.Position = vec + new Vector3(0, 0, 0.6f);
        }
        
        Data.Rotation = Quaternion.LookRotation(vec);
        GameMain.EntityExtension.ShowEffect(GameMain.GameEntry.Entity, Data);
        var messageData = ARAvoidingScoreEventArgs.Create(starNumber, bloodNumber, shieldNumber, bombNumber, obstacle);
        GameMain.GameEntry.Event.Fire(this, messageData);
    }
}
