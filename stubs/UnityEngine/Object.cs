// Stand-in for UnityEngine.Object (Unity engine): instance ids, the live-object registry, Unity's null rules, Instantiate and Destroy. Plain stand-in, not the product.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int NextInstanceId;
        static readonly Dictionary<int, Object> LiveObjects = new Dictionary<int, Object>();

        readonly int InstanceId;
        internal bool IsDestroyed;
        string ObjectName = string.Empty;

        public Object()
        {
            InstanceId = Interlocked.Increment(ref NextInstanceId);
            lock (LiveObjects)
            {
                LiveObjects[InstanceId] = this;
            }
        }

        public string name
        {
            get => ObjectName;
            set => ObjectName = value ?? string.Empty;
        }

        public int GetInstanceID() => InstanceId;

        internal static Object FindByInstanceId(int id)
        {
            lock (LiveObjects)
            {
                return LiveObjects.TryGetValue(id, out var found) ? found : null;
            }
        }

        internal static List<Object> GetLiveObjects()
        {
            lock (LiveObjects)
            {
                return LiveObjects.Values.OrderBy(o => o.InstanceId).ToList();
            }
        }

        internal void MarkDestroyed()
        {
            IsDestroyed = true;
            lock (LiveObjects)
            {
                LiveObjects.Remove(InstanceId);
            }
        }

        static bool IsNullOrDestroyed(Object o) => o is null || o.IsDestroyed;

        public static bool operator ==(Object x, Object y)
        {
            if (x is null && y is null) return true;
            if (x is null) return IsNullOrDestroyed(y);
            if (y is null) return IsNullOrDestroyed(x);
            return x.InstanceId == y.InstanceId;
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNullOrDestroyed(exists);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsDestroyed;

        public override int GetHashCode() => InstanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = Instantiate((Object)original, parent, false, go =>
            {
                go.transform.position = position;
                go.transform.rotation = rotation;
            });
            return (T)clone;
        }

        public static Object Instantiate(Object original) => Instantiate(original, null);

        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false, null);

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Action<GameObject> place)
        {
            if (!original)
            {
                throw new ArgumentException("Instantiate was given no object to copy.");
            }
            if (original is ScriptableObject scriptableObject)
            {
                return ObjectCloner.CloneScriptableObject(scriptableObject);
            }
            if (original is Material material)
            {
                return material.Clone();
            }
            var sourceObject = original is Component component ? component.gameObject : (GameObject)original;
            var cloneObject = ObjectCloner.CloneHierarchy(sourceObject, parent, place, out var map);
            return original is Component ? map[original] : cloneObject;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj)
            {
                Host.ScheduleDestroy(obj, Time.time + t);
            }
        }

        public static void DestroyObject(Object obj) => Destroy(obj);

        public static void DestroyObject(Object obj, float t) => Destroy(obj, t);

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// The allowDestroyingAssets flag is ignored, so an asset is destroyed like any other
        /// object; Unity refuses to destroy an asset and logs an error unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj)
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            MarkDestroyed();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var gameObject = target is Component component ? component.gameObject : target as GameObject;
            if (gameObject)
            {
                gameObject.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type)
        {
            return GetLiveObjects().Where(o => type.IsInstanceOfType(o) && (o is GameObject g ? g.activeInHierarchy : o is not Component c || c.gameObject.activeInHierarchy)).ToArray();
        }
    }
}
