/*
 * Checks how VMLog formats messages and runs StopWatch, and how VMDebug.Try turns exceptions from
 * its action into error logs that use a spaced field name.
 */
using System;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests;

[Collection("Unity")]
public class LogTests
{
    [Fact]
    public void LogPrefixesTheFilterName()
    {
        using var capture = new LogCapture();
        VMLog.Log("Save", "written");
        // The filter name goes in brackets after a fixed prefix.
        Assert.Equal(("VMC[Save]: written", LogType.Log), Assert.Single(capture.Entries));
    }

    [Fact]
    public void StopWatchRunsTheAction()
    {
        bool ran = false;
        // The action has run by the time StopWatch returns.
        VMLog.StopWatch("Load", () => ran = true);
        Assert.True(ran);
    }

    [Fact]
    public void TryRunsTheActionAndReturnsTrue()
    {
        bool ran = false;
        using var capture = new LogCapture();
        // On success, Try returns true and logs nothing.
        Assert.True(VMDebug.Try(null, "MyFieldName", () => ran = true));
        Assert.True(ran);
        Assert.Empty(capture.Entries);
    }

    [Fact]
    public void TryReportsANullReferenceAsAnUnassignedField()
    {
        using var capture = new LogCapture();
        Assert.False(VMDebug.Try(null, "MyFieldName", () => throw new NullReferenceException()));
        var entry = Assert.Single(capture.Entries);
        Assert.Equal(LogType.Error, entry.Type);
        // The field name is split into words at its capitals.
        Assert.StartsWith("My Field Name is unassigned.", entry.Message);
    }

    [Fact]
    public void TryReportsOtherExceptionsAsFieldExceptions()
    {
        using var capture = new LogCapture();
        // This overload takes an extra message before the action.
        Assert.False(VMDebug.Try(null, "MyFieldName", "Check the prefab.", () => throw new InvalidOperationException()));
        Assert.StartsWith("My Field Name exception.", Assert.Single(capture.Entries).Message);
    }
}
