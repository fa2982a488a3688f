// Stand-in for GameFramework.WebRequest's agent helper event args and UnityGameFramework's WebRequestAgentHelperBase
// and WWWFormInfo: the helper (a MonoBehaviour the app supplies) sends one request and raises Complete or Error.
using System;
using GameFramework;
using GameFramework.WebRequest;
using UnityEngine;

namespace GameFramework.WebRequest
{
    public sealed class WebRequestAgentHelperCompleteEventArgs : GameFrameworkEventArgs
    {
        private byte[] m_WebResponseBytes;

        public static WebRequestAgentHelperCompleteEventArgs Create(byte[] webResponseBytes)
        {
            WebRequestAgentHelperCompleteEventArgs e = ReferencePool.Acquire<WebRequestAgentHelperCompleteEventArgs>();
            e.m_WebResponseBytes = webResponseBytes;
            return e;
        }

        public byte[] GetWebResponseBytes() => m_WebResponseBytes;
        public override void Clear() => m_WebResponseBytes = null;
    }

    public sealed class WebRequestAgentHelperErrorEventArgs : GameFrameworkEventArgs
    {
        public string ErrorMessage { get; private set; }

        public static WebRequestAgentHelperErrorEventArgs Create(string errorMessage)
        {
            WebRequestAgentHelperErrorEventArgs e = ReferencePool.Acquire<WebRequestAgentHelperErrorEventArgs>();
            e.ErrorMessage = errorMessage;
            return e;
        }

        public override void Clear() => ErrorMessage = null;
    }
}

namespace UnityGameFramework.Runtime
{
    public abstract class WebRequestAgentHelperBase : MonoBehaviour
    {
        public abstract event EventHandler<WebRequestAgentHelperCompleteEventArgs> WebRequestAgentHelperComplete;
        public abstract event EventHandler<WebRequestAgentHelperErrorEventArgs> WebRequestAgentHelperError;
        public abstract void Request(string webRequestUri, object userData);
        public abstract void Request(string webRequestUri, byte[] postData, object userData);
        public abstract void Reset();
    }

    // The user data a web request helper receives: the optional WWWForm plus the caller's own user data.
    public sealed class WWWFormInfo : IReference
    {
        public WWWForm WWWForm { get; private set; }
        public object UserData { get; private set; }

        public static WWWFormInfo Create(WWWForm wwwForm, object userData)
        {
            WWWFormInfo info = ReferencePool.Acquire<WWWFormInfo>();
            info.WWWForm = wwwForm;
            info.UserData = userData;
            return info;
        }

        public void Clear() { WWWForm = null; UserData = null; }
    }
}
