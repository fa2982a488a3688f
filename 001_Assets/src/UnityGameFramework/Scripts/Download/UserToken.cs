/*
 * Carries the callbacks that SocketArgsPool invokes when a connect succeeds or fails and when
 * receiving ends.
 */
using System;

namespace GameMain
{
    public class UserToken            //用户自定义类型，根据具体业务场景需求可修改
    {
        public Action ConnectSuccessCallback;          //请求连接成功回调(异步回调)
        public Action ConnectFailureCallback;          //请求连接失败回调(异步回调)
        public Action ReceiveFailureCallback;          //接收数据失败回调(异步回调)

    }
}
