/*
 * Static logging helpers: Log prefixes messages with a bracketed filter name, and the Func
 * variants build their text only when called, passing null to the Unity logger when the delegate
 * is null.
 */
using System;
using Debug = UnityEngine.Debug;
using static UnityEngine.Debug;

public static class VMLog
{
    public static void Log(string filterName, string msg)
    {
        Debug.Log("VMC[" + filterName + "]: " + msg);
    }

    public static void LogWithFunc(Func<string> getTextAction)
    {
        Debug.Log(getTextAction?.Invoke());
    }

    public static void LogWarningWithFunc(Func<string> getTextAction)
    {
        Debug.LogWarning(getTextAction?.Invoke());
    }

    public static void LogErrorWithFunc(Func<string> getTextAction) 
    {
        Debug.LogError(getTextAction?.Invoke());
    }

    public static void StopWatch(string name, Action action)
    {
        action.Invoke();
    }
}
