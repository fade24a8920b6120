/*
 * Checks that VMUserPrefsManager reads typed keys straight from values written through
 * PlayerPrefs.
 */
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
            PlayerPrefs.SetInt("Prefs.Volume", 4);
            PlayerPrefs.SetFloat("Prefs.Speed", 0.5f);
            PlayerPrefs.SetString("Prefs.Name", "Rio");
            PlayerPrefs.SetInt("Prefs.Muted", 1);

            Assert.True(VMUserPrefsManager.HasKey(new UserPrefsKeys<int>("Prefs.Volume")));
            // HasKey is false for a key that was never written.
            Assert.False(VMUserPrefsManager.HasKey(new UserPrefsKeys<bool>("Prefs.Missing")));
            Assert.Equal(4, VMUserPrefsManager.GetValue(new UserPrefsKeys<int>("Prefs.Volume")));
            Assert.Equal(0.5f, VMUserPrefsManager.GetValue(new UserPrefsKeys<float>("Prefs.Speed")));
            Assert.Equal("Rio", VMUserPrefsManager.GetValue(new UserPrefsKeys<string>("Prefs.Name")));
            // The int 1 stored under this key reads back as true for a bool key.
            Assert.True(VMUserPrefsManager.GetValue(new UserPrefsKeys<bool>("Prefs.Muted")));
            // A missing bool key reads as false rather than failing.
            Assert.False(VMUserPrefsManager.GetValue(new UserPrefsKeys<bool>("Prefs.Missing")));
        }
    }
}
