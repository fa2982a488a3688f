// Stand-in for UnityGameFramework's UI event args: OpenUIFormSuccess/Failure and CloseUIFormComplete.
using GameFramework;
using GameFramework.Event;
using GameFramework.UI;

namespace UnityGameFramework.Runtime
{
    public sealed class OpenUIFormSuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(OpenUIFormSuccessEventArgs).GetHashCode();
        public override int Id => EventId;
        public UIForm UIForm { get; private set; }
        public float Duration { get; private set; }
        public object UserData { get; private set; }

        public static OpenUIFormSuccessEventArgs Create(UIForm uiForm, float duration, object userData)
        {
            OpenUIFormSuccessEventArgs e = ReferencePool.Acquire<OpenUIFormSuccessEventArgs>();
            e.UIForm = uiForm; e.Duration = duration; e.UserData = userData;
            return e;
        }

        public override void Clear() { UIForm = null; Duration = 0f; UserData = null; }
    }

    public sealed class OpenUIFormFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(OpenUIFormFailureEventArgs).GetHashCode();
        public override int Id => EventId;
        public int SerialId { get; private set; }
        public string UIFormAssetName { get; private set; }
        public string UIGroupName { get; private set; }
        public bool PauseCoveredUIForm { get; private set; }
        public string ErrorMessage { get; private set; }
        public object UserData { get; private set; }

        public static OpenUIFormFailureEventArgs Create(int serialId, string uiFormAssetName, string uiGroupName, bool pauseCoveredUIForm, string errorMessage, object userData)
        {
            OpenUIFormFailureEventArgs e = ReferencePool.Acquire<OpenUIFormFailureEventArgs>();
            e.SerialId = serialId; e.UIFormAssetName = uiFormAssetName; e.UIGroupName = uiGroupName;
            e.PauseCoveredUIForm = pauseCoveredUIForm; e.ErrorMessage = errorMessage; e.UserData = userData;
            return e;
        }

        public override void Clear() { SerialId = 0; UIFormAssetName = null; UIGroupName = null; PauseCoveredUIForm = false; ErrorMessage = null; UserData = null; }
    }

    public sealed class CloseUIFormCompleteEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(CloseUIFormCompleteEventArgs).GetHashCode();
        public override int Id => EventId;
        public int SerialId { get; private set; }
        public string UIFormAssetName { get; private set; }
        public IUIGroup UIGroup { get; private set; }
        public object UserData { get; private set; }

        public static CloseUIFormCompleteEventArgs Create(int serialId, string uiFormAssetName, IUIGroup uiGroup, object userData)
        {
            CloseUIFormCompleteEventArgs e = ReferencePool.Acquire<CloseUIFormCompleteEventArgs>();
            e.SerialId = serialId; e.UIFormAssetName = uiFormAssetName; e.UIGroup = uiGroup; e.UserData = userData;
            return e;
        }

        public override void Clear() { SerialId = 0; UIFormAssetName = null; UIGroup = null; UserData = null; }
    }
}
