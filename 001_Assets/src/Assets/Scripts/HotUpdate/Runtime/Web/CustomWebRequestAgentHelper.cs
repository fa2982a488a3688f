/*
 * Runs web requests for the framework's web request agent with UnityWebRequest and reports each
 * outcome through the complete and error events. Either Request overload first checks that both
 * events have subscribers. It then builds the request, applies the shared headers from
 * GameEntry.Http and, when GameEntry.Http supplies a body, a JSON upload, and sends it. Update
 * polls the stored request and, once it is done, raises the error or complete event. Reset and
 * Dispose dispose of that request and clear the field.
 */
using GameFramework;
using GameFramework.WebRequest;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public class CustomWebRequestAgentHelper : WebRequestAgentHelperBase, IDisposable
    {
        /// <summary>
        /// The request that Update polls. Each Request call assigns it, and Reset or Dispose clears
        /// it.
        /// </summary>
        private UnityWebRequest m_UnityWebRequest;
        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private bool m_Disposed = false;

        /// <summary>
        /// Backing delegates for the two events. Request checks them for null before sending, and
        /// Update invokes them directly.
        /// </summary>
        private EventHandler<WebRequestAgentHelperCompleteEventArgs> m_WebRequestAgentHelperCompleteEventHandler = null;
        private EventHandler<WebRequestAgentHelperErrorEventArgs> m_WebRequestAgentHelperErrorEventHandler = null;

        public override event EventHandler<WebRequestAgentHelperCompleteEventArgs> WebRequestAgentHelperComplete
        {
            add
            {
                m_WebRequestAgentHelperCompleteEventHandler += value;
            }
            remove
            {
                m_WebRequestAgentHelperCompleteEventHandler -= value;
            }
        }

        public override event EventHandler<WebRequestAgentHelperErrorEventArgs> WebRequestAgentHelperError
        {
            add
            {
                m_WebRequestAgentHelperErrorEventHandler += value;
            }
            remove
            {
                m_WebRequestAgentHelperErrorEventHandler -= value;
            }
        }

        /// <summary>
        /// get请求
        /// </summary>
        /// <param name="webRequestUri"></param>
        /// <param name="userData"></param>
        public override void Request(string webRequestUri, object userData)
        {
            // Without both subscribers the outcome could not be reported, so nothing is sent.
            if (m_WebRequestAgentHelperCompleteEventHandler == null || m_WebRequestAgentHelperErrorEventHandler == null)
            {
                Log.Fatal("Web request agent helper handler is invalid.");
                return;
            }
            // userData has to be a WWWFormInfo, and the direct cast throws for any other type.
            var userDataInfo = (WWWFormInfo)userData;
            // Without a form this overload sends a GET, and with a form it sends a form POST.
            if (userDataInfo.WWWForm == null)
            {
                m_UnityWebRequest = UnityWebRequest.Get(webRequestUri);
            }
            else
            {
                m_UnityWebRequest = UnityWebRequest.Post(webRequestUri, userDataInfo.WWWForm);
            }


            // The shared headers from GameEntry.Http are applied to every request.
            foreach (KeyValuePair<string, string> kvp in GameEntry.Http.HeaderDict)
            {
                m_UnityWebRequest.SetRequestHeader(kvp.Key, kvp.Value);
            }

            // A non-empty shared body replaces the upload handler that Get or Post set up, so this
            // JSON is what gets sent. The new DownloadHandlerBuffer lets Update read the response
            // bytes.
            var requestBody = GameEntry.Http.GetRequestBody();
            if (!string.IsNullOrEmpty(requestBody))
            {
                var bodyRaw = Encoding.UTF8.GetBytes(requestBody);
                m_UnityWebRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                m_UnityWebRequest.downloadHandler = new DownloadHandlerBuffer();
                m_UnityWebRequest.SetRequestHeader("Content-Type", "application/json");
            }

            // The send is not awaited, and completion is detected by polling in Update.
            m_UnityWebRequest.SendWebRequest();
        }

        /// <summary>
        /// post请求
        /// </summary>
        /// <param name="webRequestUri"></param>
        /// <param name="postData"></param>
        /// <param name="userData"></param>
        public override void Request(string webRequestUri, byte[] postData, object userData)
        {
            if (m_WebRequestAgentHelperCompleteEventHandler == null || m_WebRequestAgentHelperErrorEventHandler == null)
            {
                Log.Fatal("Web request agent helper handler is invalid.");
                return;
            }

            // UnityWebRequest.Put wraps postData in a raw upload without form encoding. Switching
            // the method to POST keeps that raw body.
            m_UnityWebRequest = UnityWebRequest.Put(webRequestUri, postData);

            m_UnityWebRequest.method = "POST";

            foreach (KeyValuePair<string, string> kvp in GameEntry.Http.HeaderDict)
            {
                m_UnityWebRequest.SetRequestHeader(kvp.Key, kvp.Value);
            }

            // As in the other overload, a non-empty shared body replaces postData as the uploaded
            // content.
            var requestBody = GameEntry.Http.GetRequestBody();
            if (!string.IsNullOrEmpty(requestBody))
            {
                var bodyRaw = Encoding.UTF8.GetBytes(requestBody);
                m_UnityWebRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                m_UnityWebRequest.downloadHandler = new DownloadHandlerBuffer();
                m_UnityWebRequest.SetRequestHeader("Content-Type", "application/json");
            }
            m_UnityWebRequest.SendWebRequest();
        }

        public override void Reset()
        {
            // Disposing frees the request, and nulling the field stops Update from reporting it
            // again.
            if (m_UnityWebRequest != null)
            {
                m_UnityWebRequest.Dispose();
                m_UnityWebRequest = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the UnityWebRequest is released, and only when disposing is true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (m_Disposed)
            {
                return;
            }

            if (disposing)
            {
                if (m_UnityWebRequest != null)
                {
                    m_UnityWebRequest.Dispose();
                    m_UnityWebRequest = null;
                }
            }

            m_Disposed = true;
        }

        void Update()
        {
            // There is nothing to report until a request exists and has finished.
            if (m_UnityWebRequest == null || !m_UnityWebRequest.isDone)
            {
                return;
            }

            // Any result other than Success, whether a connection, protocol or data-processing
            // error, goes to the error event with UnityWebRequest.error as the message.
            if (m_UnityWebRequest.result != UnityWebRequest.Result.Success)
            {
                WebRequestAgentHelperErrorEventArgs webRequestAgentHelperErrorEventArgs = WebRequestAgentHelperErrorEventArgs.Create(m_UnityWebRequest.error);
                m_WebRequestAgentHelperErrorEventHandler(this, webRequestAgentHelperErrorEventArgs);
                ReferencePool.Release(webRequestAgentHelperErrorEventArgs);
            }
            else if (m_UnityWebRequest.downloadHandler.isDone)
            {
                // The response headers and the name "sessid" are passed to WebUtility.GetHeader
                // before the complete event is raised. Its return value is not used here.
                WebUtility.GetHeader(m_UnityWebRequest.GetResponseHeaders(), "sessid");

                // The event args come from the reference pool and are released as soon as the
                // handler returns, so handlers must copy anything they keep.
                WebRequestAgentHelperCompleteEventArgs webRequestAgentHelperCompleteEventArgs = WebRequestAgentHelperCompleteEventArgs.Create(m_UnityWebRequest.downloadHandler.data);
                m_WebRequestAgentHelperCompleteEventHandler(this, webRequestAgentHelperCompleteEventArgs);
                ReferencePool.Release(webRequestAgentHelperCompleteEventArgs);
            }
        }

    }
}
