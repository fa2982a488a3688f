/*
 * Swings the object back and forth about its local z axis between -35 and 35 degrees at 40 degrees
 * per second, pausing waitTime seconds at each end. Four flags run one after another in a cycle:
 * swing up, pause, swing down, pause, then swing up again; each 70 degree sweep takes 1.75
 * seconds. Triggers act only when this object's name contains Obstacle_Sway. A bullet hit hides
 * the bullet and shows an effect where it was. A target hit hides the prop entity that owns this
 * obstacle and fires a score event with an obstacle count of one.
 */
using GameMain;
using UnityEngine;

public class ObstacleSway : MonoBehaviour
{
    private bool isSwinging = true; // 控制物体是否摆动
    public float waitTime = 2.0f; // 换方向的暂停时间
    /// <summary>
    /// Starts at the low end, so the first swing runs upward.
    /// </summary>
    float zRotation = -35;
    float counTtime = 2;
    float counTtime2 = 2;
    bool b_leftRight = false;
    bool b_countTime = false;
    bool b_count2 = false;
    // Update is called once per frame
    void Update()
    {
        if (isSwinging) // 如果正在摆动，则更新角度
        {
            zRotation += Time.deltaTime * 40; // 根据时间和摆动速度计算新角度

            // 检查是否需要停止摆动并改变方向
            if (zRotation >= 35) // 检查是否到达最大角度，这里是35度
            {
                zRotation = 35;
                isSwinging = false; // 停止当前摆动
                counTtime = waitTime; // 重置停顿时间
                b_countTime = true;
            }
            // 更新物体的本地旋转（假设物体是旋转体）
            transform.localRotation = Quaternion.Euler(new Vector3(0, 0, zRotation));
        }
        // Pause at +35; when it runs out, the downward swing starts.
        if (b_countTime)
        {
            counTtime -= Time.deltaTime; // 开始倒计时
            if (counTtime <= 0) // 停顿时间结束，开始新的摆动
            {
                counTtime = waitTime;
                b_countTime = false;
                b_leftRight = true;
            }
        }
        if(b_leftRight)
        {
            zRotation -= Time.deltaTime * 40; // 根据时间和摆动速度计算新角度

            // 检查是否需要停止摆动并改变方向
            if (zRotation <= -35) // 检查是否到达最大角度，这里是35度
            {
                zRotation = -35;
                b_leftRight = false;
                counTtime2 = waitTime;
                b_count2 = true; // 停止当前摆动
            }
            // 更新物体的本地旋转（假设物体是旋转体）
            transform.localRotation = Quaternion.Euler(new Vector3(0, 0, zRotation));
        }
        // Pause at -35; when it runs out, the upward swing starts again.
        if(b_count2)
        {
            counTtime2 -= Time.deltaTime; // 开始倒计时
            if (counTtime2 <= 0) // 停顿时间结束，开始新的摆动
            {
                b_count2 = false;
                isSwinging = true;
            }
        }
    }
    void OnTriggerEnter(Collider other)
    {
        if (other.transform.name.Contains("Bullet")&& this.name.Contains("Obstacle_Sway"))
        {
            // The bullet must carry an Entity component, since its id is what the entity manager
            // hides.
            GameEntry.Entity.HideEntity(other.transform.GetComponent<Entity>().EntityId);
            EffectData Data = EffectData.Create(76000);
            Data.Position = other.transform.position;
            GameMain.EntityExtension.ShowEffect(GameMain.GameEntry.Entity, Data);
        }
        if (other.transform.name.Contains("Target")&&this.name.Contains("Obstacle_Sway"))
        {
            GameMain.EntityExtension.HideEntity(GameMain.GameEntry.Entity, this.GetComponentInParent<ARAvoidingProp>());
             FireARAvoidingScoreEventArgs(0, 0, 0, 0, other.transform.position, 1, false);
        }
    }
    /// <summary>
    /// Places an effect at vec, moved 0.6 along z unless is_bullet is set, turned to look along vec
    /// from the origin, then fires the score event with the given counts.
    /// </summary>
    void FireARAvoidingScoreEventArgs(int starNumber = 0, int bloodNumber = 0, int shieldNumber = 0, int bombNumber = 0, Vector3 vec = new Vector3(), int obstacle = 0, bool is_bullet = false)
    {
        EffectData Data = EffectData.Create(76001);
        if (is_bullet)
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
