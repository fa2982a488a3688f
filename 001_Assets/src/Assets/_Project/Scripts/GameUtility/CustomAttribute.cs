/*
 * Class attributes whose AttributeType reports the concrete attribute class at runtime, with
 * WebAttribute adding an integer Id. AllowMultiple false and Inherited true also apply to
 * WebAttribute, because AttributeUsage carries over to derived attribute classes.
 */
using System;

namespace GameMain
{
    /// <summary>
    /// 定义CustomAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class CustomAttribute : Attribute
    {
        /// <summary>
        /// 特性类型
        /// </summary>
        public Type AttributeType { get; private set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public CustomAttribute()
        {
            // GetType() gives the runtime type, so a WebAttribute reports typeof(WebAttribute).
            AttributeType = GetType();
        }
    }

    /// <summary>
    /// 定义WebAttribute
    /// </summary>
    public class WebAttribute : CustomAttribute
    {
        public int Id { get; private set; }
        public WebAttribute(int id)
        {
            Id = id;
        }
    }
}
