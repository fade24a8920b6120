// Stand-in for Unity's runtime services (Unity engine): Time, Debug, Application, Random, PlayerPrefs, Resources, Screen and Input. Plain stand-in, not the product.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static float time { get; private set; }
        internal static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { internal get; set; } = 1f;
        internal static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            // deltaTime is never capped here; in Unity, Time.maximumDeltaTime caps it, so one long
            // frame gives a larger step here than Unity would.
            deltaTime = delta * timeScale;
            time += deltaTime;
        }
    }

    public enum LogType
    {
        Error,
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

        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), null);

        public static void LogError(object message) => Write(LogType.Error, Text(message), null);

        public static void LogError(object message, Object context) => Write(LogType.Error, Text(message), context);

        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", context);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);

        static string Text(object message) => message?.ToString() ?? "Null";
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        Android,
        LinuxPlayer
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        /// <summary>
        /// This is always true here; in Unity it is false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;

        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static string persistentDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXRANEX");

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void RaiseQuitting() => quitting?.Invoke();
    }

    public static class Random
    {
        /// <summary>The generator's whole state: a copy taken from Random.state and given back later replays the same draws.</summary>
        public struct State
        {
            ulong Seed;

            internal State(ulong seed)
            {
                Seed = seed;
            }

            // A 64-bit counter stepped by an odd constant, each step mixed by xor-shifts and multiplications.
            internal ulong Next()
            {
                Seed += 0x9E3779B97F4A7C15UL;
                ulong mixed = Seed;
                mixed = (mixed ^ (mixed >> 30)) * 0xBF58476D1CE4E5B9UL;
                mixed = (mixed ^ (mixed >> 27)) * 0x94D049BB133111EBUL;
                return mixed ^ (mixed >> 31);
            }
        }

        /// <summary>
        /// The draws come from a mixed counter, so a given seed never gives the sequence Unity's
        /// own generator gives for that seed.
        /// </summary>
        static State Current = new State((ulong)Environment.TickCount64);

        public static State state
        {
            get => Current;
            set => Current = value;
        }

        public static void InitState(int seed) => Current = new State((ulong)seed);

        /// <summary>A float in [0, 1), from the top 24 bits of the next draw.</summary>
        public static float value => (Current.Next() >> 40) / (float)(1 << 24);

        /// <summary>An int from minInclusive up to maxExclusive, or minInclusive when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            ulong span = (ulong)((long)maxExclusive - minInclusive);
            return (int)(minInclusive + (long)(Current.Next() % span));
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this process's memory and are gone when it exits; Unity writes
        /// PlayerPrefs to disk or the registry.
        /// </summary>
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

        static Object Load(string path)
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
        /// <summary>
        /// These are fixed defaults that change only through the internal setters; Unity reports
        /// the real screen or window size.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
    }
}
