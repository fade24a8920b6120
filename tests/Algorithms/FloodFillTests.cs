/*
 * Tests VMFloodFill's recursive and scan-line fills on a 5 × 5 grid split by a wall at x = 2. Both
 * fills must fill exactly the reachable cells, and both must refuse a start that is on the wall or
 * outside the bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRANEX.Algorithm;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests;

public class FloodFillTests
{
    // Grid (0,0)-(4,4) split by a wall at x == 2; the condition itself knows no bounds.
    private static bool Fill(bool scanLine, Vector2Int start, Func<Vector2Int, bool> open, List<(int, int)> filled)
    {
        // The 200-fill cap stops a runaway fill. The Contains check makes each cell fail the
        // condition once it has been filled.
        Func<Vector2Int, Vector2Int, bool> condition = (source, target) => filled.Count < 200 && open(target) && !filled.Contains((target.x, target.y));
        Action<Vector2Int> action = node => filled.Add((node.x, node.y));
        return scanLine
            ? VMFloodFill.ScanLineFloodFill(0, 0, 4, 4, start, condition, action)
            : VMFloodFill.FloodFill(0, 0, 4, 4, start, condition, action);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FillsExactlyTheRegionReachableInsideTheBounds(bool scanLine)
    {
        var filled = new List<(int, int)>();
        Assert.True(Fill(scanLine, new Vector2Int(1, 2), node => node.x != 2, filled));
        // Ten cells, columns 0 and 1 across all five rows, because the wall cuts off columns 2 to
        // 4.
        var expected = from x in Enumerable.Range(0, 2) from y in Enumerable.Range(0, 5) select (x, y);
        Assert.Equal(expected.OrderBy(n => n), filled.OrderBy(n => n));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RefusesARefusedOrOutOfBoundsStart(bool scanLine)
    {
        var filled = new List<(int, int)>();
        Assert.False(Fill(scanLine, new Vector2Int(2, 2), node => node.x != 2, filled));
        // (6,6) lies outside the bounds, so the fill returns false even though the condition would
        // accept every cell.
        Assert.False(Fill(scanLine, new Vector2Int(6, 6), node => true, filled));
        Assert.Empty(filled);
    }
}
