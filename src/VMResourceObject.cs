using System;
using UnityEngine;
using Object = UnityEngine.Object;
using System.IO; // Required for path manipulation
using System.Collections.Generic;

namespace IXRANEX
{
    [Serializable]
    public class VMResourceObject
    {
        // --- Inspector Field ---
        // This field is the primary data stored.
        // It's an internally managed path (relative from Resources, no extension).
        [SerializeField]
        private string Path;

        // --- Public Getter ---
        /// <summary>
        /// Gets the current Resources-relative path (no extension) after any internal normalization.
        /// Use this value when loading from or saving to the Resources system.
        /// </summary>
        public string GetPath => Path;

        // --- Runtime Field ---
        private Object LoadedObject; // Runtime loaded object instance (Do not serialize)

        private HashSet<object> References = new HashSet<object>();

        // --- Constructors ---
        public VMResourceObject()
        {
            // Default constructor needed for serialization/instantiation
        }

        // Constructor taking an initial path, which gets normalized
        public VMResourceObject(string path)
        {
            Path = path;
            OnPathSet(); // Normalize the path provided in the constructor
        }

        // --- Path Normalization ---
        /// <summary>
        /// Normalizes the internal Path field (extracts Resources-relative path, removes extension).
        /// Called when constructed with a path.
        /// This ensures the stored Path is always in a consistent format suitable for Resources.Load().
        /// </summary>
        private void OnPathSet()
        {
            // Handle null path input
            if (Path == null)
                return;

            // For example, "Assets/Resources/UI/Icon.png" becomes "UI/Icon.png", and the extension
            // step below turns it into "UI/Icon".
            int i = Path.IndexOf("Resources/");
            if (i >= 0)
            {
                Path = Path.Substring(i + "Resources/".Length); // Get path relative to "Resources/"
            }

            // Remove extension using System.IO.Path for robustness across OS
            Path = System.IO.Path.ChangeExtension(Path, "");

            // ChangeExtension with an empty extension leaves a trailing dot
            if (Path.EndsWith("."))
            {
                Path = Path.Remove(Path.Length - 1);
            }
        }

        // --- Public Methods ---
        public T GetLoadedObject<T>() where T : Object
        {
            // Direct cast and null check
            return LoadedObject as T;
        }

        public void LoadItem<T>(object loadingSource) where T : Object
        {
            // The asset is loaded only once per instance; later calls just register another
            // source.
            if (LoadedObject == null)
            {
                LoadedObject = Resources.Load<T>(Path);
            }
            if (References == null)
                References = new HashSet<object>();
            References.Add(loadingSource);

            // Every instance that has loaded a path is recorded, so that instances sharing the
            // same asset can find each other.
            HashSet<VMResourceObject> objectsByPath;
            if (!ObjectsByPath.TryGetValue(Path, out objectsByPath))
            {
                objectsByPath = new HashSet<VMResourceObject>();
                ObjectsByPath.Add(Path, objectsByPath);
            }
            objectsByPath.Add(this);
        }

        public void ReleaseItem(object loadingSource)
        {
            References?.Remove(loadingSource);
            // The asset is unloaded only when this instance has no sources left and it is the last
            // registered instance for its path.
            if ((References == null || References.Count == 0) && LoadedObject != null)
            {
                HashSet<VMResourceObject> objectsByPath;
                if (ObjectsByPath.TryGetValue(Path, out objectsByPath))
                {
                    objectsByPath.Remove(this);
                    if (objectsByPath.Count == 0)
                        ObjectsByPath.Remove(Path);
                    else
                        return;//there are currently other objects currently using this item
                }
                // This also runs when the path was never registered, for example when the set was
                // emptied elsewhere.
                Resources.UnloadAsset(LoadedObject);
                LoadedObject = null;
            }
        }
        /// <summary>
        /// This is static and shared by all instances, keyed by the normalized path.
        /// </summary>
        static Dictionary<string, HashSet<VMResourceObject>> ObjectsByPath = new Dictionary<string, HashSet<VMResourceObject>>();
    }
}
