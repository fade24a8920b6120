/*
 * Defines the "Unity" test collection; DisableParallelization keeps its tests from running
 * alongside any other collection.
 */
using Xunit;

[CollectionDefinition("Unity", DisableParallelization = true)]
public class UnityCollection
{
}
