/*
 * Drives a two-tab skill screen: a program tab and a special tab share one row of skill slots and
 * one set of skill buttons. Initialize rebinds every button and selects the program tab. Switching
 * tabs swaps the tab sprites, changes the grid spacing, shows or hides the last slot and relabels
 * the slots from localization keys. Each skill button opens the SelectedSkillPanel form with a
 * ProgramOrSpecialSkillInfo that keeps only the level for the current tab, the other being None,
 * plus that button's sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class DeviceSkillsPanel : MonoBehaviour
    {
        /// <summary>
        /// 程序调参按钮
        /// </summary>
        [SerializeField] private Button m_ProgramButton;
        /// <summary>
        /// 特技调参按钮
        /// </summary>
        [SerializeField] private Button m_SpecialButton;
        /// <summary>
        /// 按钮启动精灵图
        /// </summary>
        [SerializeField] private Sprite m_SelectedSprite;
        /// <summary>
        /// 按钮默认精灵图
        /// </summary>
        [SerializeField] private Sprite m_DefaultSprite;

        #region 程序技能
        /// <summary>
        /// 技能格GridLayout容器
        /// </summary>
        [Space(5), SerializeField] private GridLayoutGroup m_SkillsGridLayoutGroup;
        /// <summary>
        /// 技能格容器
        /// </summary>
        [SerializeField] private RectTransform[] m_SkillsRectTransform;
        /// <summary>
        /// 设置黑铁级技能按钮
        /// </summary>
        [Space(5), SerializeField] private Button m_IronSkillButton;
        /// <summary>
        /// 设置青铜技能按钮
        /// </summary>
        [SerializeField] private Button m_BronzeSkillButton;
        /// <summary>
        /// 设置白银技能按钮
        /// </summary>
        [SerializeField] private Button m_SilverSkillButton;
        /// <summary>
        /// 设置黄金技能按钮
        /// </summary>
        [SerializeField] private Button m_GoldenSkillButton;
        /// <summary>
        /// 设置被动技能按钮
        /// </summary>
        [SerializeField] private Button m_PassiveSkillButton;
        /// <summary>
        /// 切换的是否为程序面板
        /// </summary>
        private bool m_ProgramSkill = true;
        #endregion

        /// <summary>
        /// 上传按钮
        /// </summary>
        [Space(5), SerializeField] private Button m_UploadButton;

        /// <summary>
        /// Binds buttons first and then selects the program tab, so each Initialize starts on the
        /// program tab.
        /// </summary>
        public void Initialize()
        {
            InitButtons();
            UpdateProgramOrSpecialButtonSprite(true);
        }

        public void Shutdown()
        {

        }

        /// <summary>
        /// 初始化按钮
        /// </summary>
        private void InitButtons()
        {
            // RemoveAllListeners before each AddListener keeps one script-added handler per button
            // however often Initialize runs. Listeners set persistently in the Inspector are not
            // removed by this call.
            m_ProgramButton.onClick.RemoveAllListeners();
            m_ProgramButton.onClick.AddListener(OnProgramButtonClickEvent);
            m_SpecialButton.onClick.RemoveAllListeners();
            m_SpecialButton.onClick.AddListener(OnSpecialButtonClickEvent);
            m_IronSkillButton.onClick.RemoveAllListeners();
            m_IronSkillButton.onClick.AddListener(OnIronSkillButtonClickEvent);
            m_BronzeSkillButton.onClick.RemoveAllListeners();
            m_BronzeSkillButton.onClick.AddListener(OnBronzeSkillButtonClickEvent);
            m_SilverSkillButton.onClick.RemoveAllListeners();
            m_SilverSkillButton.onClick.AddListener(OnSilverSkillButtonClickEvent);
            m_GoldenSkillButton.onClick.RemoveAllListeners();
            m_GoldenSkillButton.onClick.AddListener(OnGoldenSkillButtonClickEvent);
            m_PassiveSkillButton.onClick.RemoveAllListeners();
            m_PassiveSkillButton.onClick.AddListener(OnPassiveSkillButtonClickEvent);
            m_UploadButton.onClick.RemoveAllListeners();
            m_UploadButton.onClick.AddListener(OnUploadButtonClickEvent);
        }

        /// <summary>
        /// 切换程序调参面板按钮点击事件
        /// </summary>
        private void OnProgramButtonClickEvent()
        {
            UpdateProgramOrSpecialButtonSprite(true);
        }

        /// <summary>
        /// 切换特技调参面板按钮点击事件
        /// </summary>
        private void OnSpecialButtonClickEvent()
        {
            UpdateProgramOrSpecialButtonSprite(false);
        }

        /// <summary>
        /// The same five buttons serve both tabs; each passes one program level and one special
        /// level, and SetProgramOrSpecialSkillLevel discards the one that does not match the active
        /// tab.
        /// </summary>
        private void OnIronSkillButtonClickEvent()
        {
            SetProgramOrSpecialSkillLevel(ProgramSkillLevel.BlackIronSkill, SpecialSkillLevel.Rocket, m_IronSkillButton.image.sprite);
        }
        private void OnBronzeSkillButtonClickEvent()
        {
            SetProgramOrSpecialSkillLevel(ProgramSkillLevel.BronzeSkill, SpecialSkillLevel.Shield, m_BronzeSkillButton.image.sprite);
        }
        private void OnSilverSkillButtonClickEvent()
        {
            SetProgramOrSpecialSkillLevel(ProgramSkillLevel.SilverSkill, SpecialSkillLevel.Shoot, m_SilverSkillButton.image.sprite);
        }
        private void OnGoldenSkillButtonClickEvent()
        {
            SetProgramOrSpecialSkillLevel(ProgramSkillLevel.GoldenSkill, SpecialSkillLevel.Scan, m_GoldenSkillButton.image.sprite);
        }
        private void OnPassiveSkillButtonClickEvent()
        {
            // On the special tab this button's pair becomes (None, None), because its special
            // level is already None.
            SetProgramOrSpecialSkillLevel(ProgramSkillLevel.PassiveSkill, SpecialSkillLevel.None, m_PassiveSkillButton.image.sprite);
        }

        /// <summary>
        /// 上传按钮点击事件
        /// </summary>
        private void OnUploadButtonClickEvent()
        {
        }

        /// <summary>
        /// 更新切换程序调参或特技调参按钮精灵图
        /// </summary>
        /// <param name="program"></param>
        private void UpdateProgramOrSpecialButtonSprite(bool program)
        {
            // Stored before anything else, so later skill clicks use the tab chosen here.
            m_ProgramSkill = program;
            if (program)
            {
                // overrideSprite only changes what is displayed; each Image keeps its own sprite.
                m_ProgramButton.image.overrideSprite = m_SelectedSprite;
                m_SpecialButton.image.overrideSprite = m_DefaultSprite;
                m_SkillsGridLayoutGroup.spacing = new Vector2(18, 0);//显示被动技能格时的间距
                // Treats the last slot as the passive one, so m_SkillsRectTransform must be
                // non-empty or indexing Length - 1 throws.
                m_SkillsRectTransform[m_SkillsRectTransform.Length - 1].gameObject.SetActive(true);//显示被动技能格
                // Five names for five slots. The fifth key is the same on both tabs, so the last
                // slot keeps the same label.
                string[] names = { GameEntry.Localization.GetString("41023"), GameEntry.Localization.GetString("41024"), GameEntry.Localization.GetString("41025"), GameEntry.Localization.GetString("41026") ,
                    GameEntry.Localization.GetString("41027")};
                UpdateProgramOrSpecialButtonText(names);
            }
            else
            {
                m_ProgramButton.image.overrideSprite = m_DefaultSprite;
                m_SpecialButton.image.overrideSprite = m_SelectedSprite;
                // Wider spacing spreads the four remaining slots once the last one is hidden.
                m_SkillsGridLayoutGroup.spacing = new Vector2(50, 0);//隐藏被动技能格时的间距
                m_SkillsRectTransform[m_SkillsRectTransform.Length - 1].gameObject.SetActive(false);//隐藏被动技能格
                string[] names = { GameEntry.Localization.GetString("41011"), GameEntry.Localization.GetString("41012"), GameEntry.Localization.GetString("41013"), GameEntry.Localization.GetString("41014") ,
                    GameEntry.Localization.GetString("41027")};
                UpdateProgramOrSpecialButtonText(names);
            }
        }

        /// <summary>
        /// 更新程序技能面板或特技技能面板内各技能名称
        /// </summary>
        /// <param name="skillNames"></param>
        private void UpdateProgramOrSpecialButtonText(string[] skillNames)
        {
            // A count mismatch silently skips relabelling: with four slots in the array, the five
            // names leave every label unchanged. Each slot needs a Text below it for the loop to
            // work.
            int length = m_SkillsRectTransform.Length;
            if (skillNames.Length != length)
            {
                return;
            }
            for (int i = 0; i < length; i++)
            {
                m_SkillsRectTransform[i].GetComponentInChildren<Text>().text = skillNames[i];
            }
        }

        private void SetProgramOrSpecialSkillLevel(ProgramSkillLevel programSkillLevel, SpecialSkillLevel specialSkillLevel, Sprite sprite)
        {
            // Keeps only the level for the active tab. Clicking the first skill button on the
            // special tab sends (None, Rocket, sprite); on the program tab it sends
            // (BlackIronSkill, None, sprite).
            if (m_ProgramSkill)
            {
                specialSkillLevel = SpecialSkillLevel.None;
            }
            else
            {
                programSkillLevel = ProgramSkillLevel.None;
            }
            ProgramOrSpecialSkillInfo programOrSpecialSkillInfo = new ProgramOrSpecialSkillInfo(programSkillLevel, specialSkillLevel, sprite);
            // The info travels to SelectedSkillPanel as the form's user data, together with the
            // sprite of the clicked button.
            GameEntry.UI.OpenUIForm(UIFormId.SelectedSkillPanel, programOrSpecialSkillInfo);
        }
    }
    /// <summary>
    /// Carries the selected program or special level and the sprite to show. After
    /// SetProgramOrSpecialSkillLevel, at least one of the two levels is None.
    /// </summary>
    public struct ProgramOrSpecialSkillInfo
    {
        public ProgramSkillLevel ProgramSkillLevel;
        public SpecialSkillLevel SpecialSkillLevel;
        public Sprite Sprite;

        public ProgramOrSpecialSkillInfo(ProgramSkillLevel programSkillLevel, SpecialSkillLevel specialSkillLevel, Sprite sprite)
        {
            ProgramSkillLevel = programSkillLevel;
            SpecialSkillLevel = specialSkillLevel;
            Sprite = sprite;
        }
    }
}
