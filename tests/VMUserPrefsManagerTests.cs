using UnityEngine;
using Xunit;

namespace IXRANEX.Tests
{
    [Collection("Unity")]
    public class VMUserPrefsManagerTests
    {
        [Fact]
        public void ReadsIntFloatStringAndBoolKeysFromPlayerPrefs()
        {
            PlayerPrefs.SetInt("Prefs9.Volume", 4);
            PlayerPrefs.SetFloat("Prefs9.Speed", 0.5f);
            PlayerPrefs.SetString("Prefs9.Name", "Rio");
            PlayerPrefs.SetInt("Prefs9.Muted", 1);

            Assert.True(VMUserPrefsManager.HasKey(new UserPrefsKeys<int>("Prefs9.Volume")));
            Assert.False(VMUserPrefsManager.HasKey(new UserPrefsKeys<bool>("Prefs9.Missing")));
            Assert.Equal(4, VMUserPrefsManager.GetValue(new UserPrefsKeys<int>("Prefs9.Volume")));
            Assert.Equal(0.5f, VMUserPrefsManager.GetValue(new UserPrefsKeys<float>("Prefs9.Speed")));
            Assert.Equal("Rio", VMUserPrefsManager.GetValue(new UserPrefsKeys<string>("Prefs9.Name")));
            Assert.True(VMUserPrefsManager.GetValue(new UserPrefsKeys<bool>("Prefs9.Muted")));
            Assert.False(VMUserPrefsManager.GetValue(new UserPrefsKeys<bool>("Prefs9.Missing")));
        }
    }
}
