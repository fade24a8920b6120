/*
 * Parameterless event asset that can be created from the asset menu. Invoke calls each non-null
 * linked event asset before its own subscribers, and Cleanup clears the event once every
 * subscriber's target is gone.
 */
using System;
using UnityEngine;

namespace IXRANEX
{
    [CreateAssetMenu(menuName = "IXRANEX/Events/Void Event", fileName = "VoidEvent")]
    public class VMEventVoid : VMEventAbstract<VMEventVoid>
    {
        public event Action Event;

        public override void Cleanup()
        {
            base.Cleanup();
            if (CheckAllDelegatesAreNulls(Event?.GetInvocationList()))
                Event = null;
        }

        public void Invoke()
        {
            foreach (var eventToInvoke in EventsToPropagate)
            {
                if (eventToInvoke != null)
                {
                    eventToInvoke.Invoke();
                }
            }

            Event?.Invoke();
        }
    }
}
