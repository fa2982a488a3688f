using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace NetMsgg.Common.Abstractions
{
    /// <summary>
    /// 封包处理器接口
    /// </summary>
    public interface IPacketHandler
    {
        /// <summary>
        /// 获取封包处理器的封包队列
        /// </summary>
        List<MsgInfo> msgList { get; }

        /// <summary>
        /// 判断队列中是否包含特定类型的封包
        /// </summary>
        /// <typeparam name="T">泛型类型（实现了ISerializable接口）</typeparam>
        /// <returns>如果包含这种类型的封包，返回true</returns>
        bool ContainsType<T>();

        /// <summary>
        /// 异步方式从封包队列中获取一个封包
        /// </summary>
        /// <typeparam name="T">泛型类型（实现了ISerializable接口）</typeparam>
        /// <param name="token">取消令牌</param>
        /// <returns></returns>
        UniTask<T> WaitGetMsg<T>(CancellationToken token);

        /// <summary>
        /// 从封包处理器中退订一个特定类型封包的处理委托
        /// </summary>
        /// <typeparam name="T">泛型类型（实现了ISerializable接口）</typeparam>
        void UnSubscribe<T>();

        /// <summary>
        /// 等待一个特定类型的封包
        /// </summary>
        /// <typeparam name="T">泛型类型（实现了ISerializable接口）</typeparam>
        void WaitMsg<T>();

        /// <summary>
        /// 取消等待一个特定类型的封包
        /// </summary>
        /// <typeparam name="T">泛型类型（实现了ISerializable接口）</typeparam>
        void UnWaitMsg<T>();

        /// <summary>
        /// 解析器封包
        /// </summary>
        bool UnPackMsg(byte[] data, ref int offset);

        /// <summary>
        /// 验证数据包
        /// </summary>
        /// <param name="ndata">数据包</param>
        /// <returns></returns>
        bool Verify(byte[] ndata);

        /// <summary>
        /// 轮询
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="respon">得到的响应</param>
        /// <returns>是否有响应</returns>
        bool Poll<T>(out T respon);
    }
}
