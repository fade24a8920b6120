// Stand-in for Unity's runtime services (Unity engine): Time, Debug, Application, Random, PlayerPrefs, Resources, Screen, Input and Camera. Plain stand-in, not the product.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        static void Write(LogType type, string message, Object context)
        {
            var text = context ? $"{message} [{context}]" : message;
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.RaiseLog(message, Environment.StackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, Text(message), null);

        public static void Log(object message, Object context) => Write(LogType.Log, Text(message), context);

        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), null);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Text(message), context);

        public static void LogError(object message) => Write(LogType.Error, Text(message), null);

        public static void LogError(object message, Object context) => Write(LogType.Error, Text(message), context);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", context);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);

        static string Text(object message) => message?.ToString() ?? "Null";
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        public static bool isPlaying => true;

        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static string persistentDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXRANEX");

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void RaiseQuitting() => quitting?.Invoke();
    }

    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] int s0;
            [SerializeField] int s1;
            [SerializeField] int s2;
            [SerializeField] int s3;

            internal State(uint seed)
            {
                s0 = (int)seed;
                s1 = (int)(seed * 1812433253u + 1);
                s2 = (int)((uint)s1 * 1812433253u + 1);
                s3 = (int)((uint)s2 * 1812433253u + 1);
            }

            internal uint Next()
            {
                uint t = (uint)s0 ^ ((uint)s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = (int)((uint)s3 ^ ((uint)s3 >> 19) ^ t ^ (t >> 8));
                return (uint)s3;
            }
        }

        static State Current = new State((uint)Environment.TickCount);

        public static State state
        {
            get => Current;
            set => Current = value;
        }

        public static void InitState(int seed) => Current = new State((uint)seed);

        public static float value => (Current.Next() & 0x7FFFFF) / (float)0x7FFFFF;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            return minInclusive + (int)(Current.Next() % (uint)(maxExclusive - minInclusive));
        }

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void SetString(string key, string value) => Values[key] = value;

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var value) && value is int found ? found : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var value) && value is float found ? found : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var value) && value is string found ? found : defaultValue;

    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();

        internal static void Register(string path, Object asset)
        {
            Registered[path] = asset;
            (asset as GameObject)?.MoveToScene(0);
        }

        static readonly HashSet<Object> Loaded = new HashSet<Object>();

        internal static bool IsLoaded(Object asset) => Loaded.Contains(asset);

        public static Object Load(string path)
        {
            if (!Registered.TryGetValue(path, out var asset) || !asset)
            {
                return null;
            }
            Loaded.Add(asset);
            return asset;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static void UnloadAsset(Object assetToUnload) => Loaded.Remove(assetToUnload);

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.GetLiveObjects().OfType<T>().ToArray();

        public static Object[] FindObjectsOfTypeAll(Type type) => Object.GetLiveObjects().Where(type.IsInstanceOfType).ToArray();
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }
}
