/*
 * Controls one chapter tile on the chapter selection screen. Initialized stores the owning
 * ChapterForm, its ProcedureSelection, the chapter state, the star counts and the description
 * texts, reparents the tile and rebinds its button. UpdateChapterItem then applies the locked or
 * unlocked visuals and starts a looping lock shake for the Unlocking state. A click, chosen by the
 * stored state, either unlocks the chapter, saves the state through GameEntry.ChapterInfo and
 * shows a tip, or only shows a tip. Otherwise it saves the chapter ID in settings and notifies the
 * ChapterForm.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace GameMain
{
    /// <summary>
    /// 章节界面中章节图标项类
    /// </summary>
    public class ChapterItem : MonoBehaviour
    {
        /// <summary>
        /// 章节界面形式类
        /// </summary>
        private ChapterForm m_ChapterForm;

        /// <summary>
        /// 关卡选择界面独立脚本
        /// </summary>
        private ProcedureSelection m_ProcedureSelection;

        /// <summary>
        /// 位移动画序列
        /// </summary>
        private Sequence m_Sequence;

        /// <summary>
        /// 章节状态
        /// </summary>
        [SerializeField]
        private LevelProgramming.ChapterState m_ChapterState;

        /// <summary>
        /// 章节图标图片
        /// </summary>
        [SerializeField]
        private Image m_ChapterIcon;

        /// <summary>
        /// 章节按钮
        /// </summary>
        [Space(5)]
        [SerializeField]
        private Button m_ChapterButton;
        /// <summary>
        /// 解锁章节贴图Sprite
        /// </summary>
        [SerializeField]
        private Sprite m_UnlockChapterSprite;
        /// <summary>
        /// 锁定章节贴图Sprite
        /// </summary>
        [SerializeField]
        private Sprite m_LockedChapterSprite;

        /// <summary>
        /// 锁状态图片
        /// </summary>
        [Space(3)]
        [SerializeField]
        private Image m_LockImage;
        /// <summary>
        /// 解锁状态贴图Sprite
        /// </summary>
        [SerializeField]
        private Sprite m_UnLockSprite;
        /// <summary>
        /// 锁定状态贴图Sprite
        /// </summary>
        [SerializeField]
        private Sprite m_LockedSprite;

        /// <summary>
        /// 章节星星数文本
        /// </summary>
        [Space(5)]
        [SerializeField]
        private Text m_ChapterStarNumber;
        /// <summary>
        /// 关卡状态为通关的关卡数,1关卡为1颗星星数量
        /// </summary>
        private int m_LevelStarNumber;
        /// <summary>
        /// 当前章节所有关卡满星之和,3星关卡为3颗星星数量
        /// </summary>
        private int m_LevelFullStarNumber;

        /// <summary>
        /// 章节锁定文本提示
        /// </summary>
        [SerializeField]
        private Text m_LockedText;

        /// <summary>
        /// 章节号和解锁关卡文本
        /// </summary>
        [SerializeField]
        private Text m_ChapterText;
        /// <summary>
        /// 章节描述文本
        /// </summary>
        [SerializeField]
        private Text m_Description;

        /// <summary>
        /// 章节锁定描述文本
        /// </summary>
        private string m_LockedDescription;

        /// <summary>
        /// 章节描述文本
        /// </summary>
        private string m_ChapterDescription;

        /// <summary>
        /// 角度
        /// </summary>
        private readonly float m_RotateAngle = 15f;

        /// <summary>
        /// 旋转持续时间
        /// </summary>
        private readonly float m_RotateSeconds = 0.2f;

        /// <summary>
        /// 章节Id
        /// </summary>
        [SerializeField]
        private int m_ChapterId = 1;

        /// <summary>
        /// 章节菜单项初始化方法
        /// </summary>
        /// <param name="chapterForm">章节界面实例</param>
        /// <param name="parent">当前脚本父级变换</param>
        /// <param name="chapterId">章节id</param>
        /// <param name="chapterState">章节状态</param>
        /// <param name="unLocked">是否解锁</param>
        /// <param name="levelStarNumber">关卡状态为通过的关卡数</param>
        /// <param name="levelFullStarNumber">当前章节所有关卡满星之和</param> 
        /// <param name="lockedDescription">章节锁定时的文本提示</param>
        /// <param name="chapterDescription">章节描述文本</param>
        public void Initialized(ChapterForm chapterForm, Transform parent, int chapterId, LevelProgramming.ChapterState chapterState, bool unLocked, int levelStarNumber, int levelFullStarNumber, string lockedDescription, string chapterDescription)
        {
            m_ChapterForm = chapterForm;
            // chapterForm is dereferenced here, so it must not be null. The click handler later
            // needs this ProcedureSelection to open tips.
            m_ProcedureSelection = chapterForm.ProcedureSelection;

            //设置父级
            transform.SetParent(parent);

            m_ChapterId = chapterId;
            m_ChapterState = chapterState;

            // Clearing the listeners first means a re-initialized tile still runs its handler only
            // once per click.
            m_ChapterButton.onClick.RemoveAllListeners();

            m_ChapterButton.onClick.AddListener(OnChapterButtonClickEvent);


            m_LevelStarNumber = levelStarNumber;
            m_LevelFullStarNumber = levelFullStarNumber;

            m_LockedDescription = lockedDescription;
            m_ChapterDescription = chapterDescription;

            // This must run after the state, star counts and descriptions are stored, because
            // UpdateChapterItem reads all of them.
            UpdateChapterItem(unLocked);
        }

        private void PlayLockImageSequence()
        {
            // Rotation is reset before the state check, so a tile leaving Unlocking stops upright
            // rather than at a mid-shake angle.
            m_LockImage.rectTransform.rotation = Quaternion.identity;
            if (m_ChapterState != LevelProgramming.ChapterState.Unlocking)
            {
                m_Sequence?.Kill();
                m_Sequence = null;
                return;
            }
            // Each loop rotates to +15 degrees on z, back to 0, to -15, then back to 0, each step
            // taking 0.2 seconds, about 0.8 seconds per loop. SetLoops(-1) repeats it until
            // killed.
            m_Sequence?.Kill();
            m_Sequence = DOTween.Sequence();
            m_Sequence.Append(m_LockImage.rectTransform.DORotate(Vector3.forward * m_RotateAngle, m_RotateSeconds).SetEase(Ease.Linear));
            m_Sequence.Append(m_LockImage.rectTransform.DORotate(Vector3.zero, m_RotateSeconds).SetEase(Ease.Linear));
            m_Sequence.Append(m_LockImage.rectTransform.DORotate(-Vector3.forward * m_RotateAngle, 0.2f).SetEase(Ease.Linear));
            m_Sequence.Append(m_LockImage.rectTransform.DORotate(Vector3.zero, m_RotateSeconds).SetEase(Ease.Linear));
            m_Sequence.SetLoops(-1);
            m_Sequence.Play();
        }

        private void UpdateChapterItem(bool unLocked)
        {
            // Locked tiles draw the icon at half alpha and show the locked text instead of the
            // star count. Unlocked tiles show a count such as 7/12 for 7 passed levels out of 12
            // possible stars.
            m_ChapterIcon.color = unLocked ? Color.white : new Color(1f, 1f, 1f, 0.5f);
            m_LockImage.overrideSprite = unLocked ? m_UnLockSprite : m_LockedSprite;
            PlayLockImageSequence();
            m_ChapterButton.image.overrideSprite = !unLocked ? m_LockedChapterSprite : m_UnlockChapterSprite;
            m_LockedText.gameObject.SetActive(!unLocked);
            m_ChapterStarNumber.text = unLocked ? $"{m_LevelStarNumber}/{m_LevelFullStarNumber}" : null;
            m_LockedText.text = unLocked ? null : m_LockedDescription;

            // The description holds two parts separated by '|': chapter text, then description, so
            // "A|B" fills both. Empty parts are dropped, fewer than two parts blank both texts,
            // and extra parts are ignored. m_ChapterDescription must not be null.
            string[] chapterDescriptor = m_ChapterDescription.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (chapterDescriptor == null || chapterDescriptor.Length < 2)
            {
                m_ChapterText.text = m_Description.text = null;
                return;
            }
            m_ChapterText.text = chapterDescriptor[0];
            m_Description.text = chapterDescriptor[1];
        }

        /// <summary>
        /// 章节按钮点击事件
        /// </summary>
        private void OnChapterButtonClickEvent()
        {
            // The stored state, not the unLocked flag given to Initialized, decides what a click
            // does.
            switch (m_ChapterState)
            {
                case LevelProgramming.ChapterState.Locked:
                    // A locked chapter that needs zero stars unlocks on click just like Unlocking.
                    // Otherwise the tip receives the required star count as text.
                    var chapterNeedStarNumber = GameEntry.ChapterInfo.GetUnlockChapterNeedStarNumber(m_ChapterId);
                    if (chapterNeedStarNumber == 0)
                    {
                        m_ChapterState = LevelProgramming.ChapterState.Unlocked;
                        UpdateChapterItem(true);
                        GameEntry.ChapterInfo.OverWriteChapterState(m_ChapterId,m_ChapterState);
                        m_ProcedureSelection.OpenLevelTipsForm(100011, null);
                        return;
                    }
                    m_ProcedureSelection.OpenLevelTipsForm(100006, $"{chapterNeedStarNumber}");
                    return;
                case LevelProgramming.ChapterState.CommingSoon:
                    m_ProcedureSelection.OpenLevelTipsForm(100007, null); // 暂未开放
                    return;
                case LevelProgramming.ChapterState.Unlocking:
                    // An Unlocking chapter becomes Unlocked on its first click. The visuals
                    // update, PlayLockImageSequence stops the shake, the state is saved and a tip
                    // opens. The next click takes the Unlocked path.
                    m_ChapterState = LevelProgramming.ChapterState.Unlocked;
                    UpdateChapterItem(true);
                    GameEntry.ChapterInfo.OverWriteChapterState(m_ChapterId, m_ChapterState);
                    m_ProcedureSelection.OpenLevelTipsForm(100011, null);
                    return;
                case LevelProgramming.ChapterState.None:
                case LevelProgramming.ChapterState.Unlocked:
                default:
                    // None, Unlocked and any other state open the chapter, saving the ID under
                    // "CurrentChapterId" before the form is notified. Unity's object check skips a
                    // destroyed or unset form.
                    GameEntry.Setting.SetInt("CurrentChapterId", m_ChapterId);
                    if (m_ChapterForm)
                    {
                        m_ChapterForm.OnChapterButtonClickEvent();
                    }
                    return;
            }
        }
    }
}
