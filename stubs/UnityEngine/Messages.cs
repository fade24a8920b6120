// Stand-in for Unity's message dispatch (Unity engine): Awake, OnEnable, Update and the others are found by name, private ones included. Plain stand-in, not the product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string message)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((type, message), out var cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (var current = type; current != null && found == null; current = current.BaseType)
                {
                    found = current.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Cache[(type, message)] = found;
                return found;
            }
        }

        internal static void Send(Object target, string message)
        {
            var method = Find(target.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                var result = method.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException, target);
            }
        }
    }
}
