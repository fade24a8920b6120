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
            Host.RegisterResource("Icons/coin9", coin);
            var icon = new VMResourceObject("Assets/Resources/Icons/coin9.png");
            var sameIcon = new VMResourceObject("Icons/coin9");
            icon.LoadItem<ScriptableObject>("hud");
            sameIcon.LoadItem<ScriptableObject>("map");
            Host.RegisterResource("Icons/coin9", ScriptableObject.CreateInstance<ScriptableObject>());
            icon.LoadItem<ScriptableObject>("shop");
            Assert.Equal("Icons/coin9", icon.GetPath);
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
