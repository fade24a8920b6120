/*
 * Checks registration in VMSerializationAssetDatabase through AddAssetToDictionary. Assets are
 * found by type and name. The ref count rises only when an asset is taken in. A second asset with
 * a taken name is refused and an error is logged. A name with characters that are not allowed is
 * still registered, with one logged error.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests
{
    [Collection("Unity")]
    public class AssetDatabaseTests
    {
        [Fact]
        public void RegisteredAssetIsFoundByTypeAndName()
        {
            var database = AssetSetTests.CreateDatabase();
            var apple = AssetSetTests.CreateAsset("apple");
            var count = 0;

            database.AddAssetToDictionary(apple, ref count);
            database.AddAssetToDictionary(AssetSetTests.CreateAsset("pear"), ref count);

            Assert.Equal(2, count);
            Assert.True(database.TryGetAsset(typeof(FruitAsset), "apple", out var found));
            Assert.Same(apple, found);
            Assert.False(database.TryGetAsset(typeof(FruitAsset), "plum", out _));
            Assert.True(database.IsAsset(apple));
            // IsAsset matches the registered object itself, so a new asset that only shares the
            // name "apple" does not count as one.
            Assert.False(database.IsAsset(AssetSetTests.CreateAsset("apple")));
        }

        [Fact]
        public void SecondAssetWithSameNameIsRefusedAndBadNameIsLogged()
        {
            var database = AssetSetTests.CreateDatabase();
            var apple = AssetSetTests.CreateAsset("apple");
            var count = 0;
            database.AddAssetToDictionary(apple, ref count);
            using var log = new LogCapture();

            database.AddAssetToDictionary(AssetSetTests.CreateAsset("apple"), ref count);
            // The count stays at 1 and the original apple stays registered, so the refused asset
            // did not replace it.
            Assert.Equal(1, count);
            Assert.True(database.IsAsset(apple));
            Assert.Contains(log.Entries, e => e.Type == LogType.Error && e.Message.Contains("same name"));

            // Clearing the entries makes Assert.Single count only the error for the odd name, not
            // the earlier error about the duplicate name.
            log.Entries.Clear();
            var odd = AssetSetTests.CreateAsset("red-apple!");
            database.AddAssetToDictionary(odd, ref count);
            Assert.Equal(2, count);
            Assert.True(database.IsAsset(odd));
            Assert.Single(log.Entries, e => e.Type == LogType.Error && e.Message.Contains("not allowed characters"));
        }
    }
}
