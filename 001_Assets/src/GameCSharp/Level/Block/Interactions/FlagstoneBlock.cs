/*
 * Implements a flagstone that, on a matching ActivateStoneGate embed command received while
 * Interactive is true, lights its child progress markers one per tween loop. When the last marker
 * lights, it makes its own material glow and triggers the linked StoneDoorBlock's activation
 * animation with the same timing and colors. Initialize caches the renderer's material and
 * subscribes to command and speed events, and Shutdown unsubscribes. Speed events retime the
 * running progress tween. A reset kills that tween, zeroes the marker index and returns the
 * markers, the emission and the door to their idle state. In the editor, OnEditorInitBlockGroup
 * links the door and collects the markers.
 */
using DG.Tweening;
using DroneProgramming;
using GameFramework.Event;
using GameMain;
using UnityEngine;
namespace LevelProgramming
{
    public class FlagstoneBlock : BlockGroup
    {
        /// <summary>
        /// Evaluated on every read by calling InInteractiveDistance with this block's Position and
        /// 0.02.
        /// </summary>
        public override bool Interactive { get { return InInteractiveDistance(Position, 0.02f, true); } }
        [Space(3f)]
        [SerializeField] MoveCommandsFunctionName m_MoveCommands = MoveCommandsFunctionName.Hovering;//交互方式
        [Space(5f)]
        [SerializeField] StoneDoorBlock m_StoneDoorBlock;  //石门
        [Space(3f)]
        [SerializeField] Transform[] m_Progresses;         //进度条
        /// <summary>
        /// The default emission color is both the reset value and the start of the glow tween; the
        /// intensity color is the tween's end value, and both are also passed to the door.
        /// </summary>
        private readonly Color m_EmissionDefaultColor = new Color(0f, 0.016f, 0.75f);//红:0 绿:0.016 蓝:0.75
        private readonly Color m_EmissionIntersityColor = new Color(0f, 11.6f, 543.75f);//红:0 绿:11.6 蓝:543.75
        /// <summary>
        /// Index of the next marker to light; each loop callback advances it, and only a reset sets
        /// it back to 0, so a second command continues from where the first stopped.
        /// </summary>
        private int m_Frequency;                //进度条索引
        private Material m_Material;            //石旗材质
        private Tween m_Tween;                  //点亮进度条Tween
        private Tween m_EmissionTween;          //发光颜色Tween
        private float m_LevelGameSpeed = 1f;    //等级游戏速度
        public override void Initialize(Transform drone)
        {
            base.Initialize(drone);
            // Renderer.material returns an instance owned by this renderer, so the later color
            // changes affect only this flagstone.
            m_Material = GetComponent<MeshRenderer>().material;
            GameEntry.Event.Subscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
            GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
        }
        public override void Shutdown()
        {
            base.Shutdown();
            GameEntry.Event.Unsubscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
            GameEntry.Event.Unsubscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
        }
        private void OnEmbedCommand(object sender, GameEventArgs e)
        {
            EmbedCommandEventArgs args = e as EmbedCommandEventArgs;
            // All four checks must pass; a non-matching command is ignored without firing any
            // completion event.
            if (args == null || args.MoveCommands != m_MoveCommands || args.EmbedCommands != LevelEmbedCommandsFunctionName.ActivateStoneGate || !Interactive)
                return;
            UpdateProgress(args.LevelFunctionData.Loops, args.LevelFunctionData.Duration);
        }
        private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e)
        {
            UpdateLevelGameSpeedEventArgs args = e as UpdateLevelGameSpeedEventArgs;
            if (args == null)
                return;
            m_LevelGameSpeed = args.GameSpeed;
            // Passes the progress tween, which is null if none has started, to DoTimeScale with
            // the new speed.
            DoTimeScale(m_Tween, m_LevelGameSpeed);
        }
        protected override void InitializeProperties()
        {
            m_InteractComplete = false;
            m_Frequency = 0;
            m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;
            if (m_Progresses == null || m_StoneDoorBlock == null)
            {
                // Missing references are only logged here; InitProgress and UpdateProgress(int)
                // check them again before use.
                Debug.LogError(name + "的石板组件中的进度条、石门已丢失!");
                return;
            }
        }
        public override void ResetBlockProperties()
        {
            m_InteractComplete = false;
            // Killing the tween first stops its loop callbacks, so markers cannot light after the
            // reset.
            m_Tween?.Kill();
            m_Tween = null;
            m_Frequency = 0;
            base.ResetBlockProperties();
            // Runs after the base reset, so the markers, emission and door end in their idle
            // state.
            InitProgress();
        }
        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            // A Forward direction returns before the base call and leaves keepMoving as the caller
            // passed it; every other direction forces it to true.
            if (direction == Direction.Forward)
                return;
            base.UpdateInteractionPerformance(direction, ref keepMoving);
            keepMoving = true;
        }
        private void UpdateProgress(int loops, float seconds)
        {
            // Once the last marker has lit, further commands do nothing until a reset clears the
            // flag.
            if (m_InteractComplete)
                return;
            // With loops 0, the duration becomes whole loops of 1 s each, for example 3.7 s gives
            // 3 loops. Otherwise the duration is split evenly, for example 4 loops over 2 s gives
            // 0.5 s per loop.
            int lps = loops == 0 ? (int)seconds : loops;
            float pgsTime = loops == 0 ? 1f : seconds / (float)loops;
            // Each loop lights the marker at m_Frequency and then advances it; loops beyond the
            // marker count fall outside the bounds check and do nothing.
            m_Tween = DOTweenUtility.LoopsDOTweenTo(pgsTime, lps, () =>
            {
                UpdateProgress(m_Frequency);
                m_Frequency++;
            });
            // Applies the current level speed to the new tween straight away.
            DoTimeScale(m_Tween, m_LevelGameSpeed);
        }
        private void InitProgress()
        {
            if (m_Progresses != null)
            {
                foreach (var progress in m_Progresses)
                {
                    progress.gameObject.SetActive(false);
                }
            }
            m_EmissionTween?.Kill();
            m_EmissionTween = null;
            // The door receives these same keyword and property names, so both objects switch
            // emission the same way.
            string emissionKeyword = "_EMISSION";
            string emissionColorPropertyName = "_EmissionColor";
            if (m_Material && m_Material.HasProperty(emissionColorPropertyName))
            {
                // Turning the keyword off hides the emission, and resetting the color means the
                // next glow starts from the default.
                m_Material.DisableKeyword(emissionKeyword);
                m_Material.SetColor(emissionColorPropertyName, m_EmissionDefaultColor);
            }
            if (m_StoneDoorBlock)
            {
                m_StoneDoorBlock.StoneDoorInteractionAnimation(false, 0f, emissionKeyword, emissionColorPropertyName, m_EmissionDefaultColor, m_EmissionIntersityColor);
            }
        }
        private void UpdateProgress(int index)
        {
            // This bounds check is what makes extra loop callbacks harmless.
            if (index < 0 || m_Progresses == null || index >= m_Progresses.Length)
                return;
            if (index < m_Progresses.Length)
                m_Progresses[index].gameObject.SetActive(true);
            // Lighting the last marker completes the interaction: it sets the flag, fades the
            // emission over 0.7 s with InExpo, and drives the door with the same duration.
            if (index == m_Progresses.Length - 1)
            {
                m_InteractComplete = true;
                float duration = 0.7f;
                string emissionKeyProperty = "_EMISSION";
                string emissionColorPropertyName = "_EmissionColor";
                if (m_Material && m_Material.HasProperty(emissionColorPropertyName))
                {
                    m_Material.SetColor(emissionColorPropertyName, m_EmissionDefaultColor);
                    m_Material.EnableKeyword(emissionKeyProperty);
                    // The tween is kept so that InitProgress can kill it during a reset.
                    m_EmissionTween = m_Material.DOColor(m_EmissionIntersityColor, emissionColorPropertyName, duration).SetEase(Ease.InExpo);
                }
                else
                {
                    Debug.LogError(name + "的材质丢失或材质中不存在" + emissionColorPropertyName + "属性!");
                }
                if (m_StoneDoorBlock)
                {
                    //石门隐藏动画
                    m_StoneDoorBlock.StoneDoorInteractionAnimation(true, duration, emissionKeyProperty, emissionColorPropertyName, m_EmissionDefaultColor, m_EmissionIntersityColor);
                }
                else
                {
                    Debug.LogError(name + "的石头门已丢失!");
                }
            }
        }
        public override BlockGroupType BlockGroupType => BlockGroupType.TwoGroups;
        public override void OnEditorInitBlockGroup(BlockGroup centerBlock, BlockGroup endBlock)
        {
            base.OnEditorInitBlockGroup(centerBlock, endBlock);
            m_StoneDoorBlock = endBlock as StoneDoorBlock;
            // Includes inactive descendants and this object's own transform. The hash comparison
            // removes the own transform and Contains removes duplicates, and the resulting order
            // becomes the order in which markers light.
            Transform[] transforms = GetComponentsInChildren<Transform>(true);
            int length = transforms.Length;
            int hash = transform.GetHashCode();
            var array = new System.Collections.Generic.List<Transform>();
            for (int i = 0; i < length; i++)
            {
                if (transforms[i].GetHashCode() != hash && !array.Contains(transforms[i]))
                    array.Add(transforms[i]);
            }
            m_Progresses = array.ToArray();
        }
    }
}
