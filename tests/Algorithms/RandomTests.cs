/*
 * Checks the random generators made by VMRandom.CreateRandom. The standard one must draw only from
 * a range whose lower bound is inclusive and upper bound exclusive. The one without duplicates
 * must hand out each value of its range once per cycle, also after ChangeRange. Each test seeds
 * UnityEngine.Random first, so its draws repeat between runs.
 */
using System.Linq;
using IXRANEX.Algorithm.Random;
using Xunit;

namespace IXRANEX.Tests;

[Collection("Unity")]
public class RandomTests
{
    [Fact]
    public void StandardStaysInsideMinInclusiveMaxExclusive()
    {
        UnityEngine.Random.InitState(7);
        IVMRandom random = VMRandom.CreateRandom<VMRandomStandard>(3, 7);
        // With 200 draws over 3..7, every value from 3 to 6 is expected to appear and 7 never,
        // which shows the upper bound is exclusive.
        var drawn = Enumerable.Range(0, 200).Select(_ => random.NextRandom()).Distinct().OrderBy(v => v).ToList();
        Assert.Equal(new[] { 3, 4, 5, 6 }, drawn);
    }

    [Fact]
    public void WithoutDuplicatesGivesEveryValueOncePerCycle()
    {
        UnityEngine.Random.InitState(7);
        IVMRandom random = VMRandom.CreateRandom<VMRandomWithoutDuplicates>(0, 5);
        for (int cycle = 0; cycle < 2; cycle++)
        {
            var drawn = Enumerable.Range(0, 5).Select(_ => random.NextRandom()).OrderBy(v => v).ToList();
            Assert.Equal(Enumerable.Range(0, 5), drawn);
        }
    }

    [Fact]
    public void ChangeRangeKeepsDrawnValuesOutOfTheCurrentCycle()
    {
        UnityEngine.Random.InitState(7);
        IVMRandom random = VMRandom.CreateRandom<VMRandomWithoutDuplicates>(0, 6);
        // Three draws from the range 0..5 are taken before the range changes.
        var drawn = Enumerable.Range(0, 3).Select(_ => random.NextRandom()).ToList();
        random.ChangeRange(2, 8);
        // Worked case: if 1, 4 and 0 were drawn from 0..5, moving to 2..7 leaves 2, 3, 5, 6 and 7.
        // The next five draws must be exactly those values.
        var rest = Enumerable.Range(2, 6).Except(drawn).ToList();
        var next = Enumerable.Range(0, rest.Count).Select(_ => random.NextRandom()).OrderBy(v => v).ToList();
        Assert.Equal(rest, next);
    }

    [Fact]
    public void ChangeRangeToADisjointRangeStartsANewCycle()
    {
        // Five seeds vary which values were drawn before the change, but a range sharing no value
        // with the old one must still give all of 100..104 in the next five draws.
        for (int seed = 1; seed <= 5; seed++)
        {
            UnityEngine.Random.InitState(seed);
            IVMRandom random = VMRandom.CreateRandom<VMRandomWithoutDuplicates>(10, 16);
            Enumerable.Range(0, 3).ToList().ForEach(_ => random.NextRandom());
            random.ChangeRange(100, 105);
            var next = Enumerable.Range(0, 5).Select(_ => random.NextRandom()).OrderBy(v => v).ToList();
            Assert.Equal(Enumerable.Range(100, 5), next);
        }
    }
}
