/*
 * UnityEvent carrying a RaycastHit, serializable so handlers can be assigned in the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Modules.RealMachine
{
    [Serializable]
    public class RaycastEvent : UnityEvent<RaycastHit>
    {
    }
}
