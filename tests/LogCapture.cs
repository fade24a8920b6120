/*
 * Collects every Unity log message and its type from construction until Dispose, so tests can
 * assert on them. Stack traces are dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXRANEX.Tests;

public sealed class LogCapture : IDisposable
{
    public readonly List<(string Message, LogType Type)> Entries = new List<(string, LogType)>();

    public LogCapture()
    {
        Application.logMessageReceived += OnLog;
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        Entries.Add((condition, type));
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
    }
}
