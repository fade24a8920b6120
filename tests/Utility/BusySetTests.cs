/*
 * Checks the busy/free containers: BusyQueue hands out its oldest free item, BusyStack its newest,
 * and BusyRandom a shuffled one drawn from its own random state. Items move between the free and
 * busy sides through SetBusy and SetFree. Counts, peeks, predicate searches and removal are
 * checked on both sides.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace IXRANEX.Tests;

[Collection("Unity")]
public class BusySetTests
{
    [Fact]
    public void QueueHandsOutTheOldestFreeItem()
    {
        var set = new BusyQueue<string>();
        set.AddNewFree("a");
        set.AddNewFree("b");
        set.AddNewBusy("c");
        Assert.Equal("a", set.PeekFree());
        set.SetBusy("a");
        // After SetBusy("a"), one item is free and two are busy, out of three in all.
        Assert.Equal((1, 2, 3), (set.FreeCount, set.BusyCount, set.AllCount));
        // A freed item goes to the back of the queue, so b comes out before a again; the busy side
        // keeps c, its oldest item, first.
        set.SetFree("a");
        Assert.Equal("b", set.PeekFree());
        Assert.Equal("c", set.PeekBusy());
    }

    [Fact]
    public void StackHandsOutTheNewestFreeItem()
    {
        var set = new BusyStack<string>();
        set.AddNewFree("a");
        set.AddNewFree("b");
        Assert.Equal("b", set.PeekFree());
        set.SetBusy("b");
        Assert.Equal("a", set.PeekFree());
        set.SetFree("b");
        Assert.Equal("b", set.PeekFree());
    }

    [Fact]
    public void TryGetFreeTakesTheFirstFreeItemMeetingTheCondition()
    {
        var set = new BusyQueue<string>();
        set.AddNewFree("a");
        set.AddNewBusy("bb");
        set.AddNewFree("cc");
        // The search skips the busy "bb" and the free "a", whose length does not match.
        Assert.True(set.TryGetFree(out string found, s => s.Length == 2));
        Assert.Equal("cc", found);
        Assert.False(set.TryGetFree(out found, s => s.Length == 3));
        set.SetBusy("a");
        set.SetBusy("cc");
        Assert.False(set.TryGetFree(out found));
    }

    [Fact]
    public void RemoveForgetsAFreeOrBusyItem()
    {
        var set = new BusyStack<string>();
        set.AddNewFree("a");
        set.AddNewBusy("b");
        set.Remove("a");
        set.Remove("b");
        Assert.False(set.Contains("a") || set.HasAny || set.HasFree || set.HasBusy);
    }

    [Fact]
    public void RandomKeepsEveryItemAndLeavesTheGlobalSequenceWithACustomState()
    {
        UnityEngine.Random.InitState(5);
        // The state captured after seed 5 gives the set its own sequence. As a result, the global
        // generator re-seeded with 9 must yield the same next value as a fresh seed 9.
        var set = new BusyRandom<string>(UnityEngine.Random.state);
        UnityEngine.Random.InitState(9);
        var items = Enumerable.Range(0, 8).Select(i => i.ToString()).ToList();
        items.ForEach(set.AddNewFree);
        set.SetBusy("3");
        float next = UnityEngine.Random.value;
        UnityEngine.Random.InitState(9);
        Assert.Equal(UnityEngine.Random.value, next);
        Assert.Equal((7, 1), (set.FreeCount, set.BusyCount));
        var handed = new List<string>();
        // The bound of 10 is above the 7 free items, so the loop ends when TryGetFree fails.
        for (int i = 0; i < 10 && set.TryGetFree(out string item); i++)
        {
            set.SetBusy(item);
            handed.Add(item);
        }
        Assert.Equal((0, 8), (set.FreeCount, set.BusyCount));
        var inOrder = items.Where(i => i != "3").ToList();
        Assert.Equal(inOrder, handed.OrderBy(i => i));
        // The items handed out are the input minus "3", but not in input order.
        Assert.NotEqual(inOrder, handed);
    }

    /// <summary>
    /// Hands out the free item at the front and frees it at once, so the set's contents never
    /// change and only the order of its free items can.
    /// </summary>
    private static string HandOutFirstAndReturnIt(BusyRandom<string> set)
    {
        string first = set.PeekFree();
        set.SetBusy(first);
        set.SetFree(first);
        return first;
    }

    [Fact]
    public void RandomCanHandOutEveryItemFirst()
    {
        for (int seed = 1; seed <= 3; seed++)
        {
            UnityEngine.Random.InitState(seed);
            var set = new BusyRandom<string>();
            new[] { "a", "b", "c", "d", "e" }.ToList().ForEach(set.AddNewFree);
            // Select and Distinct are lazy: the 200 hand-outs run only when Count enumerates the
            // sequence, and they run once.
            var handed = Enumerable.Range(0, 200).Select(_ => HandOutFirstAndReturnIt(set)).Distinct();
            Assert.Equal(5, handed.Count());
        }
    }

    [Fact]
    public void RandomWithACustomStateDoesNotAlwaysInsertAtOnePlace()
    {
        UnityEngine.Random.InitState(3);
        var set = new BusyRandom<string>(UnityEngine.Random.state);
        new[] { "a", "b", "c", "d" }.ToList().ForEach(set.AddNewFree);
        var places = new HashSet<int>();
        for (int i = 0; i < 20; i++)
        {
            string returned = HandOutFirstAndReturnIt(set);
            var order = new List<string>();
            // A predicate that always returns false records the order of the free items without
            // taking any of them.
            set.TryGetFree(out _, item => { order.Add(item); return false; });
            places.Add(order.IndexOf(returned));
        }
        // Across 20 rounds, the returned item must land at more than one position.
        Assert.True(places.Count > 1);
    }
}
