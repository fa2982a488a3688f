/*
 * Defines the event-argument types that the menu and programming screens publish on the
 * GameFramework event system. Each type exposes a per-type EventId derived from its Type's hash
 * code, and Id returns it so subscribers can filter on it. Instances are not built with new: each
 * static Create takes one from ReferencePool and fills its privately settable properties. Clear
 * restores defaults so that a recycled instance carries nothing over from an earlier event.
 */
using GameFramework;
using GameFramework.Event;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using LevelProgramming;

namespace GameMain
{
    //一键清空积木指令事件
    public class AllCommandClearEventArgs : GameEventArgs 
    {
        /// <summary>
        /// Computed once per type, so every instance of this event reports the same Id.
        /// </summary>
        public static readonly int EventId = typeof(AllCommandClearEventArgs).GetHashCode();

        public override int Id
        {
            get { return EventId; }
        }

        /// <summary>
        /// 更改无人机的状态
        /// </summary>
        public ProgramDroneStatus DroneStatus {get; private set;}

        /// <summary>
        /// A call with no argument carries Standby, the same value Clear resets to.
        /// </summary>
        public static AllCommandClearEventArgs Create(ProgramDroneStatus status = ProgramDroneStatus.Standby)
        {
            AllCommandClearEventArgs allCommandClearEventArgs = ReferencePool.Acquire<AllCommandClearEventArgs>();
            allCommandClearEventArgs.DroneStatus = status;
            return allCommandClearEventArgs;
        }

        /// <summary>
        /// Resets to the same default Create uses, so a recycled instance matches a freshly created
        /// default one.
        /// </summary>
        public override void Clear()
        {
            DroneStatus = ProgramDroneStatus.Standby;
        }
    }

    //由积木的功能块运行完成发生的事件
    public class BlockCompleteEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(BlockCompleteEventArgs).GetHashCode();
        
        public override int Id
        {
            get
            {
                return EventId;
            }
        }
        
        public FunctionReturnData FunctionReturnData { get; private set; }
        
        /// <summary>
        /// Stores the passed FunctionReturnData unchanged for handlers to read.
        /// </summary>
        public static BlockCompleteEventArgs Create(FunctionReturnData functionReturnData)
        {
            BlockCompleteEventArgs blockCompleteEventArgs = ReferencePool.Acquire<BlockCompleteEventArgs>();
            
            blockCompleteEventArgs.FunctionReturnData = functionReturnData;

            return blockCompleteEventArgs;
        }

        public override void Clear()
        {
            // Setting it to default drops whatever the pooled instance held, so it cannot reach a
            // later event.
            FunctionReturnData = default;
        }
    }
    
    //新手关卡嵌入式指令事件
    public class EmbedCommandEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(EmbedCommandEventArgs).GetHashCode();
        
        public override int Id
        {
            get
            {
                return EventId;
            }
        }
        
        public MoveCommandsFunctionName MoveCommands { get; private set; }
        
        public LevelEmbedCommandsFunctionName EmbedCommands { get; private set; }
        
        public LevelFunctionData LevelFunctionData { get; private set; }
        
        /// <summary>
        /// Bundles both command selectors with their level data, so one handler receives everything
        /// for an embedded instruction in a single event.
        /// </summary>
        public static EmbedCommandEventArgs Create(MoveCommandsFunctionName moveCommands, LevelEmbedCommandsFunctionName embedCommands, LevelFunctionData levelFunctionData)
        {
            EmbedCommandEventArgs embedCommandEventArgs = ReferencePool.Acquire<EmbedCommandEventArgs>();
            embedCommandEventArgs.MoveCommands = moveCommands;
            embedCommandEventArgs.EmbedCommands = embedCommands;
            embedCommandEventArgs.LevelFunctionData = levelFunctionData;
            return embedCommandEventArgs;
        }

        public override void Clear()
        {
            // None is the reset value for both selectors.
            MoveCommands = MoveCommandsFunctionName.None;
            EmbedCommands = LevelEmbedCommandsFunctionName.None;
            LevelFunctionData = default;
        }
    }
    
    //编程页面生成舞蹈动作积木事件
    public class GenerateDanceStepsEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(GenerateDanceStepsEventArgs).GetHashCode();
        
        public override int Id
        {
            get
            {
                return EventId;
            }
        }
        
        public bool GenerateSuccess { get; private set; }
        
        public string FailureTips { get; private set; }
        
        /// <summary>
        /// The success flag and the failure text are set independently; nothing forces the tip to
        /// be empty when success is true.
        /// </summary>
        public static GenerateDanceStepsEventArgs Create(bool success, string failureTips)
        {
            GenerateDanceStepsEventArgs generateDanceStepsEventArgs = ReferencePool.Acquire<GenerateDanceStepsEventArgs>();
            generateDanceStepsEventArgs.GenerateSuccess = success;
            generateDanceStepsEventArgs.FailureTips = failureTips;
            return generateDanceStepsEventArgs;
        }

        public override void Clear()
        {
            GenerateSuccess = false;
            FailureTips = null;
        }
    }

    //语言改变事件
    public class LanguageChangedEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LanguageChangedEventArgs).GetHashCode();
        
        public override int Id
        {
            get
            {
                return EventId;
            }
        }
        
        /// <summary>
        /// Carries no payload because the event type alone signals the change, which is why Clear
        /// has nothing to reset.
        /// </summary>
        public static LanguageChangedEventArgs Create()
        {
            LanguageChangedEventArgs changed = ReferencePool.Acquire<LanguageChangedEventArgs>();
            return changed;
        }

        public override void Clear()
        {
            
        }
    }
    
    //加载新场景事件
    public class LoadingProgressEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadingProgressEventArgs).GetHashCode();
        
        public override int Id
        {
            get
            {
                return EventId;
            }
        }
        
        public bool LoadedSuccess { get; private set; }
        
        /// <summary>
        /// Only the success flag is carried; false is also the reset value.
        /// </summary>
        public static LoadingProgressEventArgs Create(bool loadedSuccess)
        {
            LoadingProgressEventArgs loadingProgressEventArgs = ReferencePool.Acquire<LoadingProgressEventArgs>();
            loadingProgressEventArgs.LoadedSuccess = loadedSuccess;
            return loadingProgressEventArgs;
        }

        public override void Clear()
        {
            LoadedSuccess = false;
        }
    }
    
    //图形化积木块数量改变事件
    public class ModifiedBlocksEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(ModifiedBlocksEventArgs).GetHashCode();
        
        public override int Id
        {
            get
            {
                return EventId;
            }
        }
        
        public int BlocksNumber { get; private set; }
        
        public string BlocksMessage { get; private set; }
        
        /// <summary>
        /// message defaults to null, so callers may report only a count.
        /// </summary>
        public static ModifiedBlocksEventArgs Create(int number, string message = null)
        {
            ModifiedBlocksEventArgs modifiedBlocksEventArgs = ReferencePool.Acquire<ModifiedBlocksEventArgs>();
            modifiedBlocksEventArgs.BlocksNumber = number;
            modifiedBlocksEventArgs.BlocksMessage = message;
            return modifiedBlocksEventArgs;
        }

        public override void Clear()
        {
            BlocksNumber = 0;
            BlocksMessage = null;
        }
    }
    
    //在线编程模式切换事件
    public class OnlineButtonClickEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(OnlineButtonClickEventArgs).GetHashCode();
        
        public override int Id
        {
            get
            {
                return EventId;
            }
        }
        
        public bool Running { get; private set; }
        
        /// <summary>
        /// running defaults to false, the same value Clear restores.
        /// </summary>
        public static OnlineButtonClickEventArgs Create(bool running = false)
        {
            OnlineButtonClickEventArgs expandEventArgs = ReferencePool.Acquire<OnlineButtonClickEventArgs>();
            expandEventArgs.Running = running;
            return expandEventArgs;
        }
    
        public override void Clear()
        {
            Running = false;
        }
    }
    
    //单机运行按钮点击事件
    public class RunningSingleButtonClickEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(RunningSingleButtonClickEventArgs).GetHashCode();
        
        public override int Id
        {
            get
            {
                return EventId;
            }
        }
        
        public ProgrammingStatus ProgrammingStatus { get; private set; }
        
        /// <summary>
        /// Carries the status chosen by the click; Standby is the reset value.
        /// </summary>
        public static RunningSingleButtonClickEventArgs Create(ProgrammingStatus status)
        {
            RunningSingleButtonClickEventArgs clickEventArgs = ReferencePool.Acquire<RunningSingleButtonClickEventArgs>();
            clickEventArgs.ProgrammingStatus = status;
            return clickEventArgs;
        }
        
        public override void Clear()
        {
            ProgrammingStatus = ProgrammingStatus.Standby;
        }
    }
    
    //更新积木数据事件
    public class UpdateBlockJsonDataEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(UpdateBlockJsonDataEventArgs).GetHashCode();
        
        public override int Id
        {
            get
            {
                return EventId;
            }
        }

        /// <summary>
        /// 是否获取到了Python和Json数据
        /// </summary>
        public bool GetPythonAndJson { get; private set; }
        
        public string BlockJsonData { get; private set; }
        
        public string BlockPythonData { get; private set; }
        
        /// <summary>
        /// 是否为布局改变导致的积木更新
        /// </summary>
        public bool Modified { get; private set; }
        
        public static UpdateBlockJsonDataEventArgs Create(string blockJsonData, string blockPythonData, bool modified)
        {
            UpdateBlockJsonDataEventArgs updateBlockJsonDataEventArgs = ReferencePool.Acquire<UpdateBlockJsonDataEventArgs>();
            // True only when both strings are non-null and non-empty; for example, a non-empty
            // JSON string with a Python string of "" gives false, and so does either one being
            // null.
            updateBlockJsonDataEventArgs.GetPythonAndJson = !string.IsNullOrEmpty(blockJsonData) && !string.IsNullOrEmpty(blockPythonData);
            updateBlockJsonDataEventArgs.BlockJsonData = blockJsonData;
            updateBlockJsonDataEventArgs.BlockPythonData = blockPythonData;
            updateBlockJsonDataEventArgs.Modified = modified;
            return updateBlockJsonDataEventArgs;
        }

        public override void Clear()
        {
            GetPythonAndJson = false;
            // Nulls both strings in one chained assignment.
            BlockJsonData = BlockPythonData = null;
            Modified = false;
        }
    }
    
    //WebSocket通讯结束事件
    public class WebSocketCloseEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(WebSocketCloseEventArgs).GetHashCode();
        
        public override int Id
        {
            get
            {
                return EventId;
            }
        }
        
        public CloseStatusCode CloseStatusCode { get; private set; }
        
        /// <summary>
        /// Stores the close code that WebSocketSharp reported, for handlers to react to.
        /// </summary>
        public static WebSocketCloseEventArgs Create(CloseStatusCode statusCode)
        {
            WebSocketCloseEventArgs changeTEventArgs = ReferencePool.Acquire<WebSocketCloseEventArgs>();
            changeTEventArgs.CloseStatusCode = statusCode;
            return changeTEventArgs;
        }
        
        public override void Clear()
        {
            // Undefined serves as the reset value, so a recycled instance does not repeat an
            // earlier close reason.
            CloseStatusCode = CloseStatusCode.Undefined;
        }
    }
}
