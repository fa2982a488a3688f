/*
 * Drains the shared message queue one entry per OnUpdate call and handles only BasicFunctions
 * messages. On connection it sends the saved block JSON, the language code and the page scale back
 * to the page. Block-count, block-JSON and clear-all messages are rebroadcast as game events.
 * GenerateDanceStep builds a dance file and reports success or a localized failure text. The
 * loading form is closed either when the page reports it has loaded or after 60 seconds from
 * Initialize, whichever comes first, and clearing the shared timestamp makes that event fire only
 * once. SetDanceStepFolderName must be called before generation to supply the folder timestamp.
 */
using System;
using DroneProgramming;
using GameFramework.Event;
using GameMain;
using LitJson;
using UnityEngine;
using UnityGameFramework.Runtime;
using Random = UnityEngine.Random;

namespace GameMain
{
    public class TeamGameProgrammingAdapter : ProgrammingAdapter
    {
        /// <summary>
        /// Timestamp passed to CreateDanceFile. The value 0 means it has not been set and is only
        /// logged as an error.
        /// </summary>
        private ulong m_GenerateDateTime;

        public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // The timeout is checked on every update, even when no message is waiting.
            CloseLoadingFormWhenTimeout();

            if (m_FunctionDataQueue.Count <= 0)
            {
                return;
            }

            // Only one message is handled per update, so a burst of N messages takes N updates to
            // process.
            UpdateCommands(m_FunctionDataQueue.Dequeue());
        }

        /// <summary>
        /// 超时关闭加载提示框
        /// </summary>
        private void CloseLoadingFormWhenTimeout()
        {
            // A default timestamp means the form was already closed by the page signal, an earlier
            // timeout or Shutdown.
            if (m_CloseLoadingFormDateTime == default(DateTime))
            {
                return;
            }

            TimeSpan timerSpan = DateTime.Now - m_CloseLoadingFormDateTime;

            if (timerSpan.TotalSeconds > m_CloseLoadingFormTimeout)
            {
                // The timestamp is cleared before the event fires, and the ScratchLoadComplete
                // case checks the same field. Whichever path runs first is the only one that fires
                // the event.
                m_CloseLoadingFormDateTime = default(DateTime);

                LoadingProgressEventArgs loadingProgressEventArgs = LoadingProgressEventArgs.Create(true);
                GameEntry.Event.Fire(this, loadingProgressEventArgs);
            }
        }

        private void UpdateCommands(FunctionData functionData)
        {
            ProgrammingClassName programmingClassName;

            // The return value and className are not used afterwards, so messages of any other
            // class type are dropped once dequeued.
            if (UpdateBlocksNumberOrBlockJsonData(functionData, out programmingClassName))
            {
                return;
            }
        }

        /// <summary>
        /// 更新简单的网格中积木总数和积木Json数据
        /// </summary>
        /// <param name="functionData"></param>
        /// <returns></returns>
        private bool UpdateBlocksNumberOrBlockJsonData(FunctionData functionData, out ProgrammingClassName className)
        {
            // Integer codes from the page are cast straight to enums, and unknown values fall to
            // the default branches that return false.
            className = (ProgrammingClassName) functionData.ClassType;
            switch (className)
            {
                case ProgrammingClassName.BasicFunctions:
                    BasicFunctionName basicFunctionName = (BasicFunctionName) functionData.FuncType;
                    switch (basicFunctionName)
                    {
                        case BasicFunctionName.Connected:
                            //链接成功
                            Debug.Log($"网页连接成功! {DateTime.Now:HH:mm:ss:fff}");
                            SendSavedBlockJsonData();
                            break;
                        case BasicFunctionName.BlocksNumber:
                            //更新简单的网格中积木数量
                            ModifiedBlocksEventArgs modifiedBlocksEventArgs = ModifiedBlocksEventArgs.Create(functionData.BlocksNumber, functionData.Data);
                            GameEntry.Event.Fire(this, modifiedBlocksEventArgs);
                            break;
                        case BasicFunctionName.BlockJsonData:
                            //更新积木Json数据
                            UpdateBlockJsonDataEventArgs updateBlockJsonDataEventArgs = UpdateBlockJsonDataEventArgs.Create(functionData.BlockJsonData.Replace(@"\'", null), null, functionData.SwitchOn);
                            GameEntry.Event.Fire(this, updateBlockJsonDataEventArgs);
                            break;
                        case BasicFunctionName.AllCommandClear:
                            //所有飞行指令已清除
                            AllCommandClearEventArgs allCommandClearEventArgs =
                                AllCommandClearEventArgs.Create(ProgramDroneStatus.Land);
                            GameEntry.Event.Fire(this, allCommandClearEventArgs);
                            break;
                        case BasicFunctionName.GenerateDanceStep:
                            //生成舞步文件
                            string failureTips;
                            // On failure, failureTips carries the localized message for the event.
                            // On success it stays null.
                            bool success = GenerateDanceSteps(functionData.BlockJsonData, out failureTips);
                            GenerateDanceStepsEventArgs generateDanceStepsEventArgs = GenerateDanceStepsEventArgs.Create(success, failureTips);
                            GameEntry.Event.Fire(this, generateDanceStepsEventArgs);
                            break;
                        case BasicFunctionName.ScratchLoadComplete:
                            Debug.Log($"网页加载完成! {DateTime.Now:HH:mm:ss:fff}");
                            // The event fires only if the timeout has not fired already.
                            if (m_CloseLoadingFormDateTime != default(DateTime))
                            {
                                m_CloseLoadingFormDateTime = default(DateTime);
                                
                                LoadingProgressEventArgs loadingProgressEventArgs = LoadingProgressEventArgs.Create(true);
                                GameEntry.Event.Fire(this, loadingProgressEventArgs);
                            }
                            break;
                        default:
                            return false;
                    }
                    // true means the message was a recognised BasicFunctions command and has been
                    // handled.
                    return true;
                default:
                    break;
            }
            
            return false;
        }

        /// <summary>
        /// 发送保存的积木Json数据
        /// </summary>
        private void SendSavedBlockJsonData()
        {
            //获取语言
            string language;
            
            GameFramework.Localization.Language systemLanguage = GameEntry.Localization.Language;

            // Unsupported languages fall back to "zh-cn", the same code used for Simplified
            // Chinese.
            switch (systemLanguage)
            {
                case GameFramework.Localization.Language.English:
                    language = "en";
                    break;
                case GameFramework.Localization.Language.ChineseSimplified:
                    language = "zh-cn";
                    break;
                case GameFramework.Localization.Language.ChineseTraditional:
                    language = "zh-tw";
                    break;
                case GameFramework.Localization.Language.Russian:
                    language = "ru";
                    break;
                case GameFramework.Localization.Language.Japanese:
                    language = "ja";
                    break;
                case GameFramework.Localization.Language.Korean:
                    language = "ko";
                    break;
                default:
                    language = "zh-cn";
                    break;
            }

            //获取WebPage界面显示比例
            float webpageScale = 1f;

            // The scale comes from the first loaded WebForm, and stays 1 if none is loaded.
            foreach (UIForm uiForm in GameEntry.UI.GetAllLoadedUIForms())
            {
                WebForm webForm = uiForm.Logic as WebForm;
                if (webForm != null)
                {
                    webpageScale = webForm.WebPageScale;
                    break;
                }
            }

            // This setting decides whether saved blocks are sent. When it is off, the page gets
            // null block data with the same language and scale.
            if (GameEntry.Setting.GetBool("OpenSkillForm", false))
            {
                //黄色皮肤
                string userId = GameEntry.Setting.GetString("UserId", "NullValue");

                string tempSkillInfoPath = $"{Application.persistentDataPath}/{userId}/TempSkillInfo.json";
                string blockJsonData = null ;
                
                //存在临时技能,则加载临时临时技能
                if (System.IO.File.Exists(tempSkillInfoPath))
                {
                    // The temp skill record names a block file under the user's TeamProgram folder
                    // and may also hold the block JSON inline.
                    SkillInfo tempSkillInfo = JsonMapper.ToObject<SkillInfo>(System.IO.File.ReadAllText(tempSkillInfoPath, System.Text.Encoding.UTF8));
                    
                    //不同平台Application.persistentDataPath不一样
                    string blockJsonFullPath = $"{Application.persistentDataPath}/{userId}/TeamProgram/" + "/" + tempSkillInfo.BlockJsonFileName;
                    
                    //加载文件
                    if (System.IO.File.Exists(blockJsonFullPath))
                    {
                        // A block file on disk takes precedence over the JSON stored inside the
                        // skill record.
                        blockJsonData = System.IO.File.ReadAllText(blockJsonFullPath, System.Text.Encoding.UTF8);
                    }
                    //文件不存在则为内置
                    else
                    {
                        blockJsonData = tempSkillInfo.BlockJsonData;
                    }
                }
                
                // Empty content is sent as null. Otherwise the same \' removal as for incoming
                // block JSON is applied.
                blockJsonData = string.IsNullOrEmpty(blockJsonData) ? null : blockJsonData.Replace(@"\'", null);
                FunctionReturnData functionReturnData = new FunctionReturnData
                {
                    FuncType = 1004,
                    BlockJsonData = blockJsonData,
                    Language = language,
                    WebPageScale = $"{webpageScale}"
                };
                SendWebMessage(functionReturnData);
            }
            else
            {
                //首页皮肤
                FunctionReturnData functionReturnData = new FunctionReturnData
                {
                    FuncType = 1004,
                    BlockJsonData = null,
                    Language = language,
                    WebPageScale = $"{webpageScale}"
                };
                SendWebMessage(functionReturnData);
            }
        }
        
        /// <summary>
        /// 设置生成舞步文件的文件夹(添加一个时间戳的文件夹命名规则)
        /// </summary>
        /// <param name="generateDateTime"></param>
        public void SetDanceStepFolderName(UInt64 generateDateTime)
        {
            m_GenerateDateTime = generateDateTime;
        }

        /// <summary>
        /// 生成舞步文件
        /// </summary>
        /// <param name="blockJsonData"></param>
        /// <param name="failureTips"></param>
        /// <returns></returns>
        private bool GenerateDanceSteps(string blockJsonData, out string failureTips)
        {
            // failureTips stays null unless generation fails.
            failureTips = null;
            bool result = false;

            ScratchResultStatus scratchResultStatus;
            // A dance object can be returned even when the status is not Normal. Generation
            // succeeds only if the object exists, the file is created and the status is Normal.
            var scratchDanceInfo = ScratchDanceInfo.CreateDanceByJson(blockJsonData, false, out scratchResultStatus);
            if (scratchDanceInfo != null)
            {
                // A missing folder timestamp is logged, but generation still continues with the
                // value 0.
                if (m_GenerateDateTime == 0)
                {
                    Debug.LogError("生成舞步文件前没有设置编队编程生成舞步的文件夹名称!");
                }

                result = ScratchDanceInfo.CreateDanceFile(scratchDanceInfo, m_GenerateDateTime) != null && scratchResultStatus == ScratchResultStatus.Normal;
            }

            if (!result)
            {
                //错误信息
                string error = GetGenerateErrorMessage(scratchResultStatus);
                // The result is the base failure text, followed by a comma and the specific reason
                // when one is known.
                failureTips = string.IsNullOrEmpty(error) ? GameEntry.Localization.GetString("30245") : GameEntry.Localization.GetString("30245") + "," + error;
            }

            return result;
        }

        /// <summary>
        /// 获取生成舞步失败的错误信息
        /// </summary>
        /// <param name="scratchResultStatus"></param>
        /// <returns></returns>
        private string GetGenerateErrorMessage(ScratchResultStatus scratchResultStatus)
        {
            string message;
            // Statuses without a case here, including Normal (for example, when only file creation
            // failed), return null, so only the base failure text is shown.
            switch (scratchResultStatus)
            {
                case ScratchResultStatus.NeedEvent:
                    message = GameEntry.Localization.GetString("30248");
                    break;
                case ScratchResultStatus.NeedTakeOffCoordinate:
                    message = GameEntry.Localization.GetString("30249");
                    break;
                case ScratchResultStatus.NeedTakeOff:
                    message = GameEntry.Localization.GetString("30250");
                    break;
                case ScratchResultStatus.NeedLand:
                    message = GameEntry.Localization.GetString("30251");
                    break;
                case ScratchResultStatus.TakeOffCoordinateMustBeforeTakeOff:
                    message = GameEntry.Localization.GetString("30252");
                    break;
                case ScratchResultStatus.TakeOffMustAfterTakeOffCoordinate:
                    message = GameEntry.Localization.GetString("30253");
                    break;
                case ScratchResultStatus.LandMustAtEnd:
                    message = GameEntry.Localization.GetString("30254");
                    break;
                case ScratchResultStatus.FrameOverLimit:
                    message = GameEntry.Localization.GetString("30255");
                    break;
                case ScratchResultStatus.TakeOffMustAfterEvent:
                    message = GameEntry.Localization.GetString("30256");
                    break;
                default:
                    message = null;
                    break;
            }

            return message;
        }
    }
}
