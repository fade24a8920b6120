/*
 * Typed keys for PlayerPrefs: the key's type argument chooses the GetValue overload when
 * compiling. Bool is stored as an int and reads true only for 1. A missing key gives the
 * PlayerPrefs default of 0, 0 or "".
 */
using UnityEngine;

namespace IXRANEX
{
    public class UserPrefsKeys
    { }

    public class UserPrefsKeys<T>:UserPrefsKeys
    {
        public string Value { get; }
        public UserPrefsKeys(string key) { Value = key; }
    }

	public class VMUserPrefsManager
    {
        public static bool HasKey<T>(UserPrefsKeys<T> key) { return PlayerPrefs.HasKey(key.Value); }
        public static int GetValue(UserPrefsKeys<int> key) { return PlayerPrefs.GetInt(key.Value); }
        public static float GetValue(UserPrefsKeys<float> key) { return PlayerPrefs.GetFloat(key.Value); }
        public static string GetValue(UserPrefsKeys<string> key) { return PlayerPrefs.GetString(key.Value); }
        public static bool GetValue(UserPrefsKeys<bool> key) { return PlayerPrefs.GetInt(key.Value) == 1; }
    }
}
