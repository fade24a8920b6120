// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes named in build order, additive async loads that complete on the next frame, the active scene and the load events. Plain stand-in, not the product; scenes carry no content.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;

        internal Scene(int handle)
        {
            this.handle = handle;
        }

        SceneManager.SceneData Data => SceneManager.GetData(handle);

        public string name => Data?.Name;

        public int buildIndex => Data?.BuildIndex ?? -1;

        public bool isLoaded => Data?.IsLoaded ?? false;

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;

        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;

        public bool Equals(Scene other) => handle == other.handle;

        public override bool Equals(object obj) => obj is Scene other && Equals(other);

        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal class SceneData
        {
            public string Name;
            public int BuildIndex;
            public bool IsLoaded;
            public AsyncOperation Operation;
            public LoadSceneMode Mode;
            public int BeginFrame;
        }

        static readonly List<string> BuildScenes = new List<string>();
        /// <summary>
        /// The stub always starts in this fixed scene, with an empty name and build index -1,
        /// whatever scenes the host names. A Unity player instead starts with the first scene of
        /// the build loaded and active.
        /// </summary>
        static readonly Dictionary<int, SceneData> Scenes = new Dictionary<int, SceneData>
        {
            [1] = new SceneData { Name = string.Empty, BuildIndex = -1, IsLoaded = true },
            [2] = new SceneData { Name = "DontDestroyOnLoad", BuildIndex = -1, IsLoaded = true }
        };
        static int NextHandle = 3;
        static int ActiveHandle = 1;
        internal static int DontDestroyOnLoadScene => 2;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        internal static void SetBuildScenes(string[] sceneNames)
        {
            BuildScenes.Clear();
            BuildScenes.AddRange(sceneNames);
        }

        internal static SceneData GetData(int handle) => Scenes.TryGetValue(handle, out var data) ? data : null;

        internal static Scene GetSceneByHandle(int handle) => new Scene(handle);

        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            ActiveHandle = scene.handle;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            var found = Scenes.FirstOrDefault(pair => pair.Value.Name == name && pair.Key != DontDestroyOnLoadScene);
            return found.Value == null ? default : new Scene(found.Key);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Only an exact name from the host's list matches here, unlike Unity's LoadSceneAsync,
            // which also accepts a scene's path and has an overload taking a build index.
            int buildIndex = BuildScenes.IndexOf(sceneName);
            if (buildIndex < 0)
            {
                Debug.LogError($"No scene named '{sceneName}' among the scenes the host named: nothing is loaded.");
                return null;
            }
            var operation = new AsyncOperation();
            Scenes[NextHandle++] = new SceneData { Name = sceneName, BuildIndex = buildIndex, Operation = operation, Mode = mode, BeginFrame = Time.frameCount };
            return operation;
        }

        internal static void CompletePendingLoads()
        {
            foreach (var pair in Scenes.Where(p => p.Value.Operation != null && p.Value.BeginFrame < Time.frameCount).ToList())
            {
                var data = pair.Value;
                if (data.Mode == LoadSceneMode.Single)
                {
                    foreach (var other in Scenes.Where(p => p.Key != pair.Key && p.Key != DontDestroyOnLoadScene && p.Value.IsLoaded).ToList())
                    {
                        Unload(other.Key);
                    }
                    ActiveHandle = pair.Key;
                }
                data.IsLoaded = true;
                var operation = data.Operation;
                data.Operation = null;
                operation.Complete();
                sceneLoaded?.Invoke(new Scene(pair.Key), data.Mode);
            }
        }

        static void Unload(int handle)
        {
            foreach (var root in Object.GetLiveObjects().OfType<GameObject>().Where(go => go.transform.parent == null && go.SceneHandle == handle))
            {
                Object.DestroyImmediate(root);
            }
            Scenes[handle].IsLoaded = false;
            sceneUnloaded?.Invoke(new Scene(handle));
            Scenes.Remove(handle);
        }
    }
}
