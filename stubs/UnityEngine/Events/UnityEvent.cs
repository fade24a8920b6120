// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent with runtime listeners and the persistent (inspector) calls Unity loads with the event. Plain stand-in, not the product.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Only EventDefined and Void exist in this stub; Unity's mode also has Object, Int, Float,
    /// String and Bool, for a single fixed inspector argument.
    /// </summary>
    public enum PersistentListenerMode
    {
        EventDefined,
        Void
    }

    /// <summary>One inspector call: a method of the target by name, given the event's arguments (EventDefined) or none (Void).</summary>
    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] Object m_Target;
        [SerializeField] string m_MethodName;
        [SerializeField] PersistentListenerMode m_Mode;

        internal void Invoke(object[] args)
        {
            if (!m_Target)
            {
                return;
            }
            var arguments = m_Mode == PersistentListenerMode.Void ? Array.Empty<object>() : args;
            var method = m_Target.GetType().GetMethods().FirstOrDefault(m => m.Name == m_MethodName && m.GetParameters().Length == arguments.Length);
            method?.Invoke(m_Target, arguments);
        }
    }

    [Serializable]
    internal class PersistentCallGroup
    {
        [SerializeField] List<PersistentCall> m_Calls = new List<PersistentCall>();

        internal void Invoke(object[] args) => m_Calls.ForEach(call => call.Invoke(args));
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();

        internal void InvokePersistent(params object[] args) => m_PersistentCalls.Invoke(args);
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void RemoveListener(UnityAction call) => Listeners.Remove(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (var listener in Listeners.ToArray())
            {
                listener();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var listener in Listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}
