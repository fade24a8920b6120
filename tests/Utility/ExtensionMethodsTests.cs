/*
 * Checks the extension methods on collections, numbers, vectors, transforms and game objects. The
 * dictionary helpers use ScriptableObject values so that results can be compared by reference.
 * LogCapture records what is reported for a missing key, a duplicate key or a bad index. Game
 * objects created for the hierarchy tests are destroyed in finally blocks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests;

[Collection("Unity")]
public class ExtensionMethodsTests
{
    /// <summary>
    /// An empty ScriptableObject type, used only as a reference-type dictionary value.
    /// </summary>
    public class Item : ScriptableObject
    {
    }

    /// <summary>
    /// Builds a dictionary with a new Item for each key, in the order the keys are given.
    /// </summary>
    private static Dictionary<string, Item> Items(params string[] keys) => keys.ToDictionary(k => k, k => ScriptableObject.CreateInstance<Item>());

    [Fact]
    public void ShuffleReordersButKeepsTheElements()
    {
        // Seed 3 fixes the shuffle, so the NotEqual check cannot fail by chance.
        UnityEngine.Random.InitState(3);
        var list = Enumerable.Range(0, 20).ToList();
        list.Shuffle();
        Assert.NotEqual(Enumerable.Range(0, 20), list);
        Assert.Equal(Enumerable.Range(0, 20), list.OrderBy(v => v));
    }

    [Fact]
    public void GetReturnsTheValueOrLogsAMissingKey()
    {
        var items = Items("a");
        using var capture = new LogCapture();
        Assert.Same(items["a"], items.Get("a"));
        // With withLog false, a missing key returns null and logs nothing; the default call
        // returns null and logs one message naming the key.
        Assert.Null(items.Get("b", withLog: false));
        Assert.Empty(capture.Entries);
        Assert.Null(items.Get("b"));
        Assert.StartsWith("Key [b] not present in the dictionary", Assert.Single(capture.Entries).Message);
        // The third argument is the value returned for a missing key.
        Assert.Equal(5, new Dictionary<string, int>().Get("b", 5));
    }

    [Fact]
    public void TryAddKeepsTheFirstValueAndLogsADuplicateKey()
    {
        // Called statically: dictionary.TryAdd(k, v) binds to Dictionary's own TryAdd.
        var items = Items("a");
        var first = items["a"];
        using var capture = new LogCapture();
        ExtensionMethods.TryAdd(items, "b", ScriptableObject.CreateInstance<Item>());
        Assert.Empty(capture.Entries);
        ExtensionMethods.TryAdd(items, "a", ScriptableObject.CreateInstance<Item>());
        Assert.Same(first, items["a"]);
        Assert.Equal(2, items.Count);
        Assert.StartsWith("Key [a] already present", Assert.Single(capture.Entries).Message);
    }

    [Fact]
    public void GetByIndexFollowsInsertionOrder()
    {
        var items = Items("a", "b");
        // Index 1 is the second key added, "b".
        Assert.Same(items["b"], items.GetByIndex(1));
    }

    [Fact]
    public void GetByIndexLogsAnIndexPastTheDictionary()
    {
        var items = Items("a", "b");
        using var capture = new LogCapture();
        // Index 2 is one past the two entries, so the call returns null and logs one message.
        Assert.Null(items.GetByIndex(2));
        Assert.StartsWith("Index [2] not present", Assert.Single(capture.Entries).Message);
    }

    [Fact]
    public void GetRandomElementOfEmptyInputIsDefault()
    {
        Assert.Null(new List<string>().GetRandomElement());
        // Empty lists, arrays, hash sets and lazy sequences each give the element type's default.
        Assert.Equal(0, new int[0].GetRandomElement());
        Assert.Equal(0, new HashSet<int>().GetRandomElement());
        Assert.Null(Enumerable.Empty<string>().GetRandomElement());
    }

    [Fact]
    public void ToCapacityStringOmitsAZeroCapacity()
    {
        // A capacity of 0 drops the "/capacity" part.
        Assert.Equal(("3/10", "3"), (3.ToCapacityString(10), 3.ToCapacityString(0)));
    }

    [Fact]
    public void TimesRunsTheActionCountTimes()
    {
        var indices = new List<int>();
        // The Action<int> overload passes indices 0 to count − 1; the parameterless overload only
        // counts calls.
        3.Times(i => indices.Add(i));
        int calls = 0;
        2.Times(() => calls++);
        Assert.Equal(new[] { 0, 1, 2 }, indices);
        Assert.Equal(2, calls);
    }

    [Fact]
    public void ZeroAndAlmostEqualChecksUseTheirTolerances()
    {
        // IsZero accepts 1e-7 but not 1e-4, which IsAlmostZero still accepts. IsAlmostEqual
        // accepts a gap of 0.0005 but not 0.002.
        Assert.True(new Vector3(0f, 1e-7f, 0f).IsZero());
        Assert.False(new Vector3(0f, 1e-4f, 0f).IsZero());
        Assert.True(new Vector3(0f, 1e-4f, 0f).IsAlmostZero());
        Assert.True(1f.IsAlmostEqual(1.0005f));
        Assert.False(1f.IsAlmostEqual(1.002f));
    }

    [Fact]
    public void FindDeepChildSearchesTheWholeHierarchy()
    {
        var root = new GameObject("Root");
        try
        {
            // Target sits two levels down under Middle, after an unrelated sibling, so a
            // direct-child lookup would not find it.
            new GameObject("Other").transform.SetParent(root.transform);
            var middle = new GameObject("Middle");
            middle.transform.SetParent(root.transform);
            var target = new GameObject("Target");
            target.transform.SetParent(middle.transform);
            Assert.Same(target.transform, root.transform.FindDeepChild("Target"));
            Assert.Null(root.transform.FindDeepChild("Missing"));
        }
        finally
        {
            Object.DestroyImmediate(root);
        }
    }

    [Fact]
    public void SetupUIParentsRenamesActivatesAndResetsTheTransform()
    {
        var parent = new GameObject("Parent");
        try
        {
            new GameObject("Sibling").transform.SetParent(parent.transform);
            var child = new GameObject("Child");
            child.transform.localPosition = new Vector3(1f, 2f, 3f);
            child.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            child.transform.localScale = new Vector3(2f, 2f, 2f);
            child.SetActive(false);
            // With setAsLastSibling false, the child becomes the first child, ahead of the
            // existing Sibling. The position, 45° rotation, scale, name and inactive state set
            // above are all reset.
            child.SetupUI(parent.transform, "Label", setAsLastSibling: false);
            Assert.Same(parent.transform, child.transform.parent);
            Assert.Same(child.transform, parent.transform.Cast<Transform>().First());
            Assert.Equal((Vector3.zero, Quaternion.identity, Vector3.one), (child.transform.localPosition, child.transform.localRotation, child.transform.localScale));
            Assert.Equal("Label", child.name);
            Assert.True(child.activeSelf);
        }
        finally
        {
            Object.DestroyImmediate(parent);
        }
    }
}
