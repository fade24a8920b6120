/*
 * Tests the VMAStar search on small tile grids where each string is one row: '.' is flat ground, a
 * digit is a raised tile, '#' is a wall and 'm' is mud, with tiles two units apart. GridNode, Grid
 * and GridPath supply the nodes, neighbours and output object, and GridAStar adds hooks that let a
 * test hold the worker thread and limit how many searches start. Synchronous tests check the
 * returned path, the running costs and the final state. Threaded tests park the single worker on a
 * held output, queue searches, open the gate and then start the queued searches through
 * DequeueSearches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXRANEX.Pathfinding;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests;

/// <summary>
/// Shares the "Unity" collection, so these tests do not run in parallel with others in it.
/// </summary>
[Collection("Unity")]
public class AStarTests
{
    [Fact]
    public void FindsCheapestPathAroundWallsAndSteepHill()
    {
        var astar = new GridAStar(1);
        // (1,0) is raised to height 3, and (1,1) and (1,2) are walls, so the only flat route runs
        // down column 0, across row 3 and back up column 2.
        var grid = new Grid(astar.ThreadsToUse, ".3.", ".#.", ".#.", "...");
        var output = GridPath.Create();

        var path = astar.FindAPath(grid[0, 0], grid[2, 0], output, true);

        // Six steps: two straight, two diagonal through (1,3), then two straight.
        var expected = new[] { grid[0, 0], grid[0, 1], grid[0, 2], grid[1, 3], grid[2, 2], grid[2, 1], grid[2, 0] };
        Assert.Equal(expected, path);
        Assert.Equal(expected, output.AStarNodes);
        Assert.Equal(EPathState.Exists, output.GetState());
        var d = MathF.Sqrt(2f);
        // Each step counts as two halves: 2 per half on a straight step and 2√2 per half on a
        // diagonal step, giving 8 × 2 + 4 × 2√2 = 16 + 8√2 ≈ 27.31.
        var halves = new[] { 2f, 2f, 2f, 2f, 2f * d, 2f * d, 2f * d, 2f * d, 2f, 2f, 2f, 2f };
        var sum = 0f;
        // PathCosts holds running totals, so each expected entry adds one half to the previous
        // one: 2, 4, 6, 8, 8 + 2√2, and so on.
        Assert.Equal(halves.Select(h => sum += h), output.PathCosts, (x, y) => Math.Abs(x - y) < 1e-3f);
        Assert.Equal(16f + 8f * d, output.PathValue, 3);
        // The overload without an output object is expected to give the same path.
        Assert.Equal(expected, astar.FindAPath(grid[0, 0], grid[2, 0]));
    }

    [Fact]
    public void FinalCostMultiplierScalesTheWeightOfBothHalfSteps()
    {
        var astar = new GridAStar(1);
        var grid = new Grid(astar.ThreadsToUse, ".m.");
        var output = GridPath.Create();
        output.FinalCostMultiplier = 2f;

        astar.FindAPath(grid[0, 0], grid[2, 0], output, true);

        // Each half: half the distance (1) plus half the weight (2, mud 5) doubled.
        Assert.Equal(new[] { 3f, 9f, 15f, 18f }, output.PathCosts);
        Assert.Equal(18f, output.PathValue, 3);
    }

    [Fact]
    public void StartAtGoalGivesThatNodeAndWalledOffGoalNone()
    {
        var astar = new GridAStar(1);
        // The wall at (2,0) cuts (3,0) off in this single row, although (3,0) is not blocked
        // itself, so CanStartPathFinding still lets the search begin.
        var grid = new Grid(astar.ThreadsToUse, "..#.");
        var output = GridPath.Create();

        // A start equal to the goal gives a one-node path with no steps, so there are no costs and
        // the value is 0.
        Assert.Equal(new[] { grid[1, 0] }, astar.FindAPath(grid[1, 0], grid[1, 0], output, true));
        Assert.Equal(EPathState.Exists, output.GetState());
        Assert.Empty(output.PathCosts);
        Assert.Equal(0f, output.PathValue);

        // An unreachable goal gives an empty list, not null, and sets the state to NotExisting.
        Assert.Empty(astar.FindAPath(grid[0, 0], grid[3, 0], output, true));
        Assert.Empty(output.AStarNodes);
        Assert.Equal(EPathState.NotExisting, output.GetState());
    }

    [Fact]
    public void WallsModeFollowsOnlyNeighboursWithMultiplierOne()
    {
        var astar = new GridAStar(1);
        // (0,1) is a wall, so only the diagonal step or the route through (1,0) can reach (1,1).
        var grid = new Grid(astar.ThreadsToUse, "..", "#.");

        // The default check type takes the diagonal step directly.
        Assert.Equal(new[] { grid[0, 0], grid[1, 1] }, astar.FindAPath(grid[0, 0], grid[1, 1], GridPath.Create(), true));
        var walls = GridPath.Create();
        walls.PathCheckType = EPathCheckType.Walls;
        // Walls mode keeps only neighbours with a weight multiplier of 1, which SetNeighbors gives
        // to straight steps only, so the route bends through (1,0).
        Assert.Equal(new[] { grid[0, 0], grid[1, 0], grid[1, 1] }, astar.FindAPath(grid[0, 0], grid[1, 1], walls, true));
    }

    [Fact]
    public void IgnoredNodesAreLeftOutOfThePath()
    {
        var astar = new GridAStar(1);
        var grid = new Grid(astar.ThreadsToUse, "...");
        grid[1, 0].Ignored = true;

        // (0,0) and (2,0) are not neighbours, so the search must cross (1,0); the ignored tile is
        // only left out of the list that is returned.
        Assert.Equal(new[] { grid[0, 0], grid[2, 0] }, astar.FindAPath(grid[0, 0], grid[2, 0], GridPath.Create(), true));
    }

    [Fact]
    public void InterruptedOrDestroyedOutputEndsTheSearch()
    {
        var astar = new GridAStar(1);
        var grid = new Grid(astar.ThreadsToUse, "...");
        var interrupted = GridPath.Create();
        // An output that is already Interrupted yields an empty path and keeps its Interrupted
        // state.
        interrupted.SetState(EPathState.Interrupted);
        var destroyed = GridPath.Create();
        // A destroyed output yields an empty path and is set to NotExisting.
        UnityEngine.Object.DestroyImmediate(destroyed);

        Assert.Empty(astar.FindAPath(grid[0, 0], grid[2, 0], interrupted, true));
        Assert.Empty(interrupted.AStarNodes);
        Assert.Equal(EPathState.Interrupted, interrupted.GetState());
        Assert.Empty(astar.FindAPath(grid[0, 0], grid[2, 0], destroyed, true));
        Assert.Equal(EPathState.NotExisting, destroyed.GetState());
    }

    [Fact]
    public void BusyThreadsQueueSearchesHighPriorityFirstInOrder()
    {
        var astar = new GridAStar(1);
        var grid = new Grid(astar.ThreadsToUse, "...");
        // With one thread, the held search keeps the worker busy, so every later request has to
        // wait in the queue.
        var held = Hold(astar, grid);
        var low1 = GridPath.Create();
        var high1 = GridPath.Create(true);
        var low2 = GridPath.Create();
        var high2 = GridPath.Create(true);
        var high3 = GridPath.Create(true);
        var queued = new List<GridPath> { low1, high1, low2, high2, high3 };
        queued.ForEach(p => astar.FindAPathWithThread(grid[0, 0], grid[2, 0], p));

        astar.Gate.Set();
        // HasFreeThread checks the thread without spending StartsAllowed, so the wait itself does
        // not use up the start budget.
        WaitUntil(() => held.GetState() == EPathState.Exists && astar.HasFreeThread);
        Assert.Equal(new[] { grid[0, 0], grid[1, 0], grid[2, 0] }, held.AStarNodes);

        // High-priority searches come first, and each priority keeps the order in which it was
        // queued.
        Assert.Equal(new[] { high1, high2, high3, low1, low2 }, DequeueOneByOne(astar, queued));
    }

    [Fact]
    public void DequeueStartsNoMoreSearchesThanFreeThreads()
    {
        var astar = new GridAStar(1);
        var grid = new Grid(astar.ThreadsToUse, "...");
        Hold(astar, grid);
        var queued = new List<GridPath> { GridPath.Create(), GridPath.Create(), GridPath.Create() };
        queued.ForEach(p => astar.FindAPathWithThread(grid[0, 0], grid[2, 0], p));

        astar.Gate.Set();
        WaitUntil(() => astar.HasFreeThread);
        // StartsAllowed is still int.MaxValue here, so only the single free thread limits how many
        // searches start.
        astar.DequeueSearches();
        astar.ClearSearchesQueue();
        WaitUntil(() => queued.Any(p => p.GetState() == EPathState.Exists) && astar.HasFreeThread);
        // Gives any search that was started by mistake time to finish before the count is checked.
        Thread.Sleep(300);

        Assert.Single(queued, p => p.GetState() == EPathState.Exists);
    }

    [Fact]
    public void ClearSearchesQueueDropsQueuedSearches()
    {
        var astar = new GridAStar(1);
        var grid = new Grid(astar.ThreadsToUse, "...");
        Hold(astar, grid);
        var dropped = GridPath.Create(true);
        astar.FindAPathWithThread(grid[0, 0], grid[2, 0], dropped);
        // Clearing drops the queued search, so it is never run and stays in its initial
        // Calculating state.
        astar.ClearSearchesQueue();
        var later = GridPath.Create();
        var urgent = GridPath.Create(true);
        astar.FindAPathWithThread(grid[0, 0], grid[2, 0], later);
        astar.FindAPathWithThread(grid[0, 0], grid[2, 0], urgent);

        astar.Gate.Set();
        WaitUntil(() => astar.HasFreeThread);
        // Searches queued after the clear still run, with the high-priority one first.
        Assert.Equal(new[] { urgent, later }, DequeueOneByOne(astar, new List<GridPath> { later, urgent }));
        Assert.Equal(EPathState.Calculating, dropped.GetState());
    }

    [Fact]
    public void DestroyedOrUnknownOutputsAreNotComputed()
    {
        var astar = new GridAStar(1);
        var grid = new Grid(astar.ThreadsToUse, "...");
        Hold(astar, grid);
        var destroyed = GridPath.Create();
        var unknown = GridPath.Create();
        unknown.SetState(EPathState.Unknown);
        astar.FindAPathWithThread(grid[0, 0], grid[2, 0], destroyed);
        astar.FindAPathWithThread(grid[0, 0], grid[2, 0], unknown);
        // The output is destroyed after it was queued, so the check has to happen when the search
        // is taken from the queue.
        UnityEngine.Object.DestroyImmediate(destroyed);
        using var logs = new LogCapture();

        astar.Gate.Set();
        WaitUntil(() => astar.HasFreeThread);
        // The game dequeues each frame: one search per free thread.
        WaitUntil(() =>
        {
            astar.DequeueSearches();
            return logs.Entries.Count >= 2;
        });

        // Each skipped output leaves one warning, and neither output receives nodes, so AStarNodes
        // keeps its default of null.
        Assert.All(logs.Entries, e => Assert.Equal(LogType.Warning, e.Type));
        Assert.Null(destroyed.AStarNodes);
        Assert.Null(unknown.AStarNodes);
        Assert.Equal(EPathState.Unknown, unknown.GetState());
    }

    [Fact]
    public void ExceptionInSearchLeavesEmptyPathFreesThreadAndLogs()
    {
        var astar = new GridAStar(1);
        var grid = new Grid(astar.ThreadsToUse, "...");
        // SetNeighbors on the goal tile throws "broken tile", which makes the threaded search fail
        // partway through.
        grid[2, 0].Throws = true;
        var output = GridPath.Create();
        using var logs = new LogCapture();

        astar.FindAPathWithThread(grid[0, 0], grid[2, 0], output);

        // A failed search still sets NotExisting with an empty path and frees the thread for later
        // searches.
        WaitUntil(() => output.GetState() == EPathState.NotExisting && astar.HasFreeThread);
        Assert.Empty(output.AStarNodes);
        Assert.Contains(logs.Entries, e => e.Type == LogType.Error && e.Message.Contains("broken tile"));
    }

    /// <summary>
    /// Waits until the worker is inside OnStartPathFinding, and therefore occupied, before
    /// returning; otherwise searches queued afterwards could take the free thread themselves.
    /// </summary>
    private static GridPath Hold(GridAStar astar, Grid grid)
    {
        astar.HeldOutput = GridPath.Create();
        astar.FindAPathWithThread(grid[0, 0], grid[2, 0], astar.HeldOutput);
        Assert.True(astar.Entered.Wait(10000));
        return astar.HeldOutput;
    }

    private static List<GridPath> DequeueOneByOne(GridAStar astar, List<GridPath> pending)
    {
        var order = new List<GridPath>();
        while (pending.Count > 0)
        {
            // Resetting the budget to 1 lets each DequeueSearches call start exactly one search.
            // Single then confirms that only one output has left Calculating.
            astar.StartsAllowed = 1;
            astar.DequeueSearches();
            WaitUntil(() => pending.Any(p => p.GetState() != EPathState.Calculating) && astar.HasFreeThread);
            var done = pending.Single(p => p.GetState() != EPathState.Calculating);
            Assert.Equal(3, done.AStarNodes.Count);
            order.Add(done);
            pending.Remove(done);
        }
        return order;
    }

    private static void WaitUntil(Func<bool> condition)
    {
        // SpinUntil returns false after 10 seconds, so a stuck search fails the test instead of
        // hanging it.
        Assert.True(SpinWait.SpinUntil(condition, 10000));
    }
}

public sealed class GridNode : VMAStarNode<GridNode, GridPath>
{
    private readonly Grid Owner;
    private readonly int X, Z;
    private readonly float Height;
    public bool Blocked, Ignored, Throws;

    /// <summary>
    /// Tile mapping: a digit sets the height (for example '3' gives 3), '#' blocks the tile, and
    /// 'm' gives weight 5 where other tiles get 2.
    /// </summary>
    public GridNode(Grid owner, int x, int z, char tile, int threads) : base(threads)
    {
        Owner = owner;
        X = x;
        Z = z;
        Height = char.IsDigit(tile) ? tile - '0' : 0f;
        Blocked = tile == '#';
        Weight = tile == 'm' ? 5f : 2f;
    }

    /// <summary>
    /// Grid indices are scaled by 2, so a straight step is 2 units long and a flat diagonal step is
    /// 2√2.
    /// </summary>
    public override Vector3 Position => new Vector3(X * 2f, Height, Z * 2f);

    public override void SetNeighbors()
    {
        if (Throws)
        {
            throw new InvalidOperationException("broken tile");
        }
        // Neighbours are built only once per node and reused by later searches on the same grid.
        if (NeighborsCount > 0)
        {
            return;
        }
        for (var dx = -1; dx <= 1; dx++)
        {
            for (var dz = -1; dz <= 1; dz++)
            {
                // The grid indexer returns null outside the grid, so edge tiles get fewer than
                // eight neighbours. Blocked tiles are still added here and are refused later by
                // IsAvailable.
                var neighbor = Owner[X + dx, Z + dz];
                if (neighbor != null && neighbor != this)
                {
                    Neighbors[NeighborsCount] = neighbor;
                    NeighborsWeightMultipliers[NeighborsCount] = dx != 0 && dz != 0 ? 1.4f : 1f;
                    IncrementNeighbors();
                }
            }
        }
    }

    /// <summary>
    /// Copies every node's Ignored flag into its ToIgnore slot for the thread running the search,
    /// so each thread reads its own copy of the flags.
    /// </summary>
    public override void CheckForIgnore(GridNode start, GridNode goal, int thread, GridPath outputData)
    {
        foreach (var node in Owner.Nodes)
        {
            node.ToIgnore[thread] = node.Ignored;
        }
    }

    public override bool IsAvailable(GridNode start, GridNode goal, int thread, GridPath pathOutput) => !Blocked;
}

public sealed class Grid
{
    public readonly GridNode[,] Nodes;

    public Grid(int threads, params string[] rows)
    {
        Nodes = new GridNode[rows[0].Length, rows.Length];
        for (var z = 0; z < rows.Length; z++)
        {
            for (var x = 0; x < rows[z].Length; x++)
            {
                Nodes[x, z] = new GridNode(this, x, z, rows[z][x], threads);
            }
        }
    }

    /// <summary>
    /// Gives null instead of throwing for coordinates outside the grid.
    /// </summary>
    public GridNode this[int x, int z] =>
        x >= 0 && z >= 0 && x < Nodes.GetLength(0) && z < Nodes.GetLength(1) ? Nodes[x, z] : null;
}

public sealed class GridPath : ScriptableObject, VMIPathFindingOutput<GridNode, GridPath>
{
    /// <summary>
    /// Volatile because a worker thread writes the state while the test thread polls it. An output
    /// that is queued but never run stays Calculating.
    /// </summary>
    private volatile EPathState State = EPathState.Calculating;

    public bool IsHighPriority { get; private set; }
    public List<GridNode> AStarNodes { get; set; }
    public List<float> PathCosts { get; set; }
    public float PathValue { get; set; }
    public float FinalCostMultiplier { get; set; } = 1f;
    public EPathCheckType PathCheckType { get; set; }
    public Action<GridPath> OnPathReady { get; set; }
    public Action OnDestroyed { get; set; }
    public bool WasDestroyed { get; set; }
    public int ThreadUsedToCalculate { get; set; }

    public static GridPath Create(bool highPriority = false)
    {
        // A ScriptableObject has to be made through CreateInstance rather than new.
        var path = CreateInstance<GridPath>();
        path.IsHighPriority = highPriority;
        return path;
    }

    public void SetState(EPathState pathState) => State = pathState;

    public EPathState GetState() => State;

    public void OnDestroy()
    {
        WasDestroyed = true;
        OnDestroyed?.Invoke();
    }
}

public sealed class GridAStar : VMAStar<GridNode, GridPath>
{
    public readonly ManualResetEventSlim Entered = new ManualResetEventSlim();
    public readonly ManualResetEventSlim Gate = new ManualResetEventSlim();
    public GridPath HeldOutput;
    // The game starts at most this many searches per call (a per-frame budget).
    public int StartsAllowed = int.MaxValue;

    public GridAStar(int threads) : base(threads)
    {
    }

    public bool HasFreeThread => base.IsAnyThreadAvailable();

    /// <summary>
    /// Spends one start from the budget each time a thread is free; the &amp;&amp; skips the
    /// decrement when no thread is free. With StartsAllowed 1, the first check gives true and
    /// leaves 0, and the next check gives false.
    /// </summary>
    protected override bool IsAnyThreadAvailable() => base.IsAnyThreadAvailable() && StartsAllowed-- > 0;

    /// <summary>
    /// A search toward a wall is refused before it starts.
    /// </summary>
    protected override bool CanStartPathFinding(GridNode start, GridNode goal, GridPath outputData) => !goal.Blocked;

    protected override void OnStartPathFinding(GridNode start, GridNode goal, GridPath outputData)
    {
        // Only the held output blocks; it signals Entered and then waits on Gate, which is never
        // reset, so the gate stays open once set.
        if (outputData != null && ReferenceEquals(outputData, HeldOutput))
        {
            Entered.Set();
            Gate.Wait();
        }
    }
}
