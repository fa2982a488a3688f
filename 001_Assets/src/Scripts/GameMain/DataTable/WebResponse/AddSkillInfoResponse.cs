/*
 * Holds the reply for event 10058 in a public string field, data, and reports that number as its
 * Id. Clear calls base.Clear before nulling data, so both the base state and this class's own
 * state are reset for reuse.
 */
using GameFramework;
using Newtonsoft.Json;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 添加技能数据
    /// </summary>
    [WebAttribute(10058)]
    public class AddSkillInfoResponse : WebResponsePacketBase
    {
        public string data;

        public static readonly int EventId = 10058;

        public override int Id
        {
            get
            {
                return EventId;
            }
        }


        public override void Clear()
        {
            base.Clear();
            data = null;
        }
    }
}
