/*
 * Checks VMEditorTimer, which reports progress from 0 to 1 through its Ticked event while
 * Host.PlayFrame is called. Each test gets a new timer, and its ticks are collected in Progress.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests
{
    [Collection("Unity")]
    public class VMEditorTimerTests
    {
        readonly VMEditorTimer Timer = new VMEditorTimer();
        readonly List<float> Progress = new List<float>();

        public VMEditorTimerTests()
        {
            Timer.Ticked += Progress.Add;
        }

        [Fact]
        public void TicksFromZeroToOneOnEditorUpdatesThenStops()
        {
            Timer.Start(1f);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Polls for up to 10 s of real time, sleeping 5 ms per frame, until a tick of exactly
            // 1 arrives.
            while (clock.ElapsedMilliseconds < 10000 && !Progress.Contains(1f))
            {
                Host.PlayFrame();
                Thread.Sleep(5);
            }
            int ticks = Progress.Count;
            // One extra frame after reaching 1 must add no further tick.
            Host.PlayFrame();

            Assert.True(Progress[0] < 0.5f);
            Assert.Equal(1f, Progress[^1]);
            Assert.Equal(Progress.OrderBy(p => p), Progress);
            Assert.Equal(ticks, Progress.Count);
        }

        [Fact]
        public void StopEndsARestartedTimerEarly()
        {
            Timer.Start(60f);
            // Starting twice and then playing one frame still gives a single tick.
            Timer.Start(60f);
            Host.PlayFrame();
            Timer.Stop();
            Host.PlayFrame();

            Assert.Single(Progress);
            Assert.True(Progress[0] < 1f);
        }
    }
}
