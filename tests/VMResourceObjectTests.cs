/*
 * Checks that VMResourceObject instances with the same resource path share one loaded asset,
 * counted by named sources, and unload it only when the last source is released.
 */
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests
{
    [Collection("Unity")]
    public class VMResourceObjectTests
    {
        [Fact]
        public void LastSourceOfTheLastHolderOfAPathUnloadsTheAsset()
        {
            var coin = ScriptableObject.CreateInstance<ScriptableObject>();
            Host.RegisterResource("Icons/coin", coin);
            // The Assets/Resources/ prefix and the file extension are dropped, so both objects
            // resolve to Icons/coin.
            var icon = new VMResourceObject("Assets/Resources/Icons/coin.png");
            var sameIcon = new VMResourceObject("Icons/coin");
            icon.LoadItem<ScriptableObject>("hud");
            sameIcon.LoadItem<ScriptableObject>("map");
            Host.RegisterResource("Icons/coin", ScriptableObject.CreateInstance<ScriptableObject>());
            icon.LoadItem<ScriptableObject>("shop");
            Assert.Equal("Icons/coin", icon.GetPath);
            // Re-registering before the third load changes nothing, because the first asset stays
            // in use.
            Assert.Same(coin, icon.GetLoadedObject<ScriptableObject>());

            sameIcon.ReleaseItem("map");
            Assert.True(Host.IsResourceLoaded(coin));
            icon.ReleaseItem("hud");
            Assert.True(Host.IsResourceLoaded(coin));
            icon.ReleaseItem("shop");
            Assert.False(Host.IsResourceLoaded(coin));
            Assert.Null(icon.GetLoadedObject<ScriptableObject>());
        }
    }
}
