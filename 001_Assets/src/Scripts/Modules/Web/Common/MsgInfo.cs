/*
 * Pairs a parsed message with its exact runtime type for queue lookups.
 */
using System;

namespace NetMsgg.Common
{
    /// <summary>
    /// 封包队列中的一条封包
    /// </summary>
    public class MsgInfo
    {
        public Type type;
        public object msg;
    }
}
