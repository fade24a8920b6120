/*
 * ScriptableObject event channels in which each asset fires its own C# event. Before that, it
 * passes the call on to the other event assets listed in the inspector. The self-referencing
 * generic base gives each subclass a typed forwarding list and a static sweep that cleans every
 * loaded instance of that type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXRANEX
{
    public abstract class VMEventAbstractBase : ScriptableObject
    {
    }


    public abstract class VMEventAbstract<TEvent> : VMEventAbstractBase where TEvent : VMEventAbstract<TEvent>
    {
        [SerializeField]
        protected List<TEvent> EventsToPropagate = new List<TEvent>();

        public virtual void Cleanup()
        {
        }

        public bool CheckAllDelegatesAreNulls(Delegate[] events)
        {
            var areAllTargetsNulls = false;
            if (events is not null)
            {
                areAllTargetsNulls = true;
                foreach (var decoratedEvent in events)
                {
                    // A target counts as live if it is non-null and, when it is a Unity object,
                    // not destroyed; static methods have no target and are logged as well.
                    if (decoratedEvent.Target != null && (!(decoratedEvent.Target is UnityEngine.Object asUnityObject) || asUnityObject))
                    {
                        areAllTargetsNulls = false;
                    }
                    else
                    {
                        Debug.LogError($"{this} has no Target for method: {decoratedEvent?.Method}");
                    }
                }
            }

            // The result is false for a null list or for any live target, so callers clear the
            // event only when every subscriber is gone.
            return areAllTargetsNulls;
        }

        public static void CleanupAll()
        {
            var foundEvents = FindObjectsOfType<TEvent>();
            foreach (var foundEvent in foundEvents)
            {
                foundEvent.Cleanup();
            }
        }
    }


    public class VMEventOneParameter<T> : VMEventAbstract<VMEventOneParameter<T>>
    {
        public event Action<T> Event;

        public Delegate[] Events => Event?.GetInvocationList();

        public void ClearEvent()
        {
            Event = null;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            if (CheckAllDelegatesAreNulls(Event?.GetInvocationList()))
                Event = null;
        }

        public void Invoke(T item)
        {
            foreach (var eventToInvoke in EventsToPropagate)
            {
                if (eventToInvoke != null)
                {
                    eventToInvoke.Invoke(item);
                }
            }

            Event?.Invoke(item);
        }
    }
}
