/*
 * Base form that records every subscription made through Subscribe and removes them all in
 * OnClose, so no handler outlives the form. The request helpers put a success handler on the
 * request's response event id and a failure handler on the shared web failure event. Whichever
 * handler matches the request first removes both handlers and then calls the caller's callback.
 * Matching relies on the request's UserData, which is filled with a new object when it is null.
 */
using System;
using System.Collections.Generic;
using GameFramework.Event;
using GameMain;
using Modules.RealMachine.Game;
using WebRequestFailureEventArgs = UnityGameFramework.Runtime.WebRequestFailureEventArgs;

namespace CCommon
{
    /// <summary>
    /// 联机对战界面基类：界面打开期间订阅的事件在关闭时自动取消，并提供带回调的网络请求。
    /// </summary>
    public abstract class CUGuiForm : UGuiForm
    {
        /// <summary>
        /// Pairs of event id and handler, kept in subscription order; subscribing the same pair
        /// twice stores two entries.
        /// </summary>
        private readonly List<KeyValuePair<int, EventHandler<GameEventArgs>>> m_Subscriptions = new List<KeyValuePair<int, EventHandler<GameEventArgs>>>();

        /// <summary>
        /// 获取无人机管理组件。
        /// </summary>
        protected DroneManager DroneManager
        {
            get
            {
                return GameEntry.DroneMgr;
            }
        }

        /// <summary>
        /// 获取当前连接的无人机。
        /// </summary>
        protected LinkedPlane LinkedPlane
        {
            get
            {
                return GameEntry.DroneMgr.LinkedPlane;
            }
        }

        /// <summary>
        /// 立即关闭界面。
        /// </summary>
        public void Close()
        {
            Close(false);
        }

        /// <summary>
        /// 订阅事件，界面关闭时自动取消订阅。
        /// </summary>
        protected void Subscribe(int id, EventHandler<GameEventArgs> handler)
        {
            GameEntry.Event.Subscribe(id, handler);
            m_Subscriptions.Add(new KeyValuePair<int, EventHandler<GameEventArgs>>(id, handler));
        }

        /// <summary>
        /// 创建局域网请求。
        /// </summary>
        protected T CreateRequest<T>() where T : LANRequestPacketBase, new()
        {
            return LANRequestPacketBase.Create<T>();
        }

        /// <summary>
        /// 发送局域网请求，收到该请求的反馈或失败时调用一次对应回调。
        /// </summary>
        protected void SendLANWebRequsetWithHandle(LANRequestPacketBase request, EventHandler<GameEventArgs> onSuccess, EventHandler<GameEventArgs> onFailure = null)
        {
            // The handlers are registered before the request is queued, so a reply can't arrive
            // while nothing is listening.
            AddWebRequestHandle(request, onSuccess, onFailure);
            GameEntry.Http.AddLANRequest(request);
        }

        /// <summary>
        /// 发送网络请求，收到该请求的反馈或失败时调用一次对应回调。
        /// </summary>
        protected void SendWebRequsetWithHandle(WebRequestPacketBase request, EventHandler<GameEventArgs> onSuccess, EventHandler<GameEventArgs> onFailure = null)
        {
            AddWebRequestHandle(request, onSuccess, onFailure);
            GameEntry.Http.AddWebRequest(request);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            for (int i = 0; i < m_Subscriptions.Count; i++)
            {
                GameEntry.Event.Unsubscribe(m_Subscriptions[i].Key, m_Subscriptions[i].Value);
            }

            // Cleared after unsubscribing, so the list starts empty when the form is reopened.
            m_Subscriptions.Clear();

            base.OnClose(isShutdown, userData);
        }

        private void Unsubscribe(int id, EventHandler<GameEventArgs> handler)
        {
            // Removes only the first matching pair, and returns early if it has already been
            // removed, so a second call does nothing.
            int index = m_Subscriptions.FindIndex(subscription => subscription.Key == id && subscription.Value == handler);
            if (index < 0)
            {
                return;
            }

            m_Subscriptions.RemoveAt(index);
            GameEntry.Event.Unsubscribe(id, handler);
        }

        private void AddWebRequestHandle(WebRequestPacketBase request, EventHandler<GameEventArgs> onSuccess, EventHandler<GameEventArgs> onFailure)
        {
            // 反馈数据带回请求的 UserData，以此区分是哪一次请求的反馈
            if (request.UserData == null)
            {
                request.UserData = new object();
            }

            object token = request.UserData;
            // The response event id is taken as the request id plus one; for example, a request
            // with id 200 listens on event 201.
            int responseEventId = request.Id + 1;
            // Declared as null first so that each lambda can refer to both handlers when removing
            // them.
            EventHandler<GameEventArgs> successHandler = null;
            EventHandler<GameEventArgs> failureHandler = null;
            successHandler = (sender, e) =>
            {
                WebResponsePacketBase response = e as WebResponsePacketBase;
                // Responses of the same type for other requests carry a different token and are
                // ignored.
                if (response == null || response.UserData != token)
                {
                    return;
                }

                // Both handlers are removed before the callback runs, so a callback that sends a
                // new request won't see these handlers fire again.
                Unsubscribe(responseEventId, successHandler);
                Unsubscribe(WebRequestFailureEventArgs.EventId, failureHandler);
                onSuccess?.Invoke(sender, e);
            };
            failureHandler = (sender, e) =>
            {
                WebRequestFailureEventArgs ne = e as WebRequestFailureEventArgs;
                // The failure event's UserData is compared with the request object itself, not
                // with the token.
                if (ne == null || ne.UserData != request)
                {
                    return;
                }

                Unsubscribe(responseEventId, successHandler);
                Unsubscribe(WebRequestFailureEventArgs.EventId, failureHandler);
                onFailure?.Invoke(sender, e);
            };

            Subscribe(responseEventId, successHandler);
            Subscribe(WebRequestFailureEventArgs.EventId, failureHandler);
        }
    }
}
