// Stand-in for Unity Input System's UnityEngine.InputSystem.Layouts.InputControlAttribute: declares a control's layout.
using System;

namespace UnityEngine.InputSystem.Layouts
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class InputControlAttribute : Attribute
    {
        /// <summary>
        /// Only layout exists here; Unity's attribute also has name, usage, format and other
        /// properties.
        /// </summary>
        public string layout { get; set; }
    }
}
