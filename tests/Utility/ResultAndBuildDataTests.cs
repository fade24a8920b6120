/*
 * Checks VMResultDescriptionSet, which keeps at most one description per key, and VMBuildData,
 * which stores a version and parses a revision string into an integer. The build-data tests
 * destroy each asset they create in finally blocks. The Instance test needs its first asset gone
 * before it creates the second.
 */
using IXRANEX.BuildData;
using IXRANEX.ResultDescription;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests;

[Collection("Unity")]
public class ResultDescriptionSetTests
{
    /// <summary>
    /// Creates a description and uses the value Initialize returns, so the key is set in one
    /// expression.
    /// </summary>
    private static VMResultDescription Description(string key) => ScriptableObject.CreateInstance<VMResultDescription>().Initialize(key);

    [Fact]
    public void AddRefusesADescriptionWithAnExistingKey()
    {
        var set = new VMResultDescriptionSet();
        Assert.True(set.Add(Description("Gold")));
        Assert.False(set.Add(Description("Gold")));
        Assert.True(set.Add(Description("Wood")));
        // The second Gold is refused, so only Gold and Wood remain.
        Assert.Equal(2, set.Set.Count);
    }

    [Fact]
    public void JoinAddsOnlyTheNewKeys()
    {
        var gold = Description("Gold");
        var wood = Description("Wood");
        var set = new VMResultDescriptionSet();
        set.Add(gold);
        var other = new VMResultDescriptionSet();
        other.Add(Description("Gold"));
        other.Add(wood);
        set.Join(other);
        // Join keeps this set's own Gold object and appends only Wood from the other set.
        Assert.Equal(new[] { gold, wood }, set.Set);
    }

    [Fact]
    public void SetIsACopy()
    {
        var set = new VMResultDescriptionSet();
        set.Add(Description("Gold"));
        // Clearing the returned collection leaves the set's contents unchanged.
        set.Set.Clear();
        Assert.Single(set.Set);
    }
}

[Collection("Unity")]
public class BuildDataTests
{
    [Fact]
    public void SetBuildDataGivesVersionAndRevisionEachTime()
    {
        var data = ScriptableObject.CreateInstance<VMBuildData>();
        try
        {
            data.SetBuildData("1.4.2", "317");
            Assert.Equal(("1.4.2", 317), (data.Version, data.RevisionNumberInteger));
            data.SetBuildData("1.4.3", "318");
            // A second call replaces the earlier values.
            Assert.Equal(318, data.RevisionNumberInteger);
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(data);
        }
    }

    // The only test touching the static Instance cache.
    [Fact]
    public void InstanceFindsTheLiveAssetAndLooksAgainOnceItIsDestroyed()
    {
        var first = ScriptableObject.CreateInstance<VMBuildData>();
        try
        {
            Assert.Same(first, VMBuildData.Instance);
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(first);
        }
        var second = ScriptableObject.CreateInstance<VMBuildData>();
        try
        {
            Assert.Same(second, VMBuildData.Instance);
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(second);
        }
    }
}
