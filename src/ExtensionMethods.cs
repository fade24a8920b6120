/*
 * Gathers static Unity helpers: a MonoBehaviour pool, transform setup that reparents and resets
 * scale, order and active state, random element picks, and dictionary lookups that log errors
 * instead of throwing. It also holds float and vector comparisons with two tolerances: IsZero uses
 * FLOAT_EPSILON, while the IsAlmost methods use the looser ALMOST_EQUAL_ERROR. The random helpers
 * draw from Unity's shared Random state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using static UnityEngine.Debug;
using Sirenix.Utilities;
using Random = UnityEngine.Random;

public static class ExtensionMethods
{
    /// <summary>
    /// Tolerance for the IsAlmost methods; the test is strict, so values exactly 0.001 apart are
    /// not almost equal.
    /// </summary>
    public const float ALMOST_EQUAL_ERROR = 0.001f;

    /// <summary>
    /// Tolerance for the float-vector IsZero methods: (0.0005, 0) is almost zero but not zero.
    /// </summary>
    public const float FLOAT_EPSILON = 0.000001f;

    /// <summary>
    /// Pool holds idle instances and Active holds those handed out. Get moves an item from Pool to
    /// Active, and ReturnToPool and ClearActive move it back, deactivating it.
    /// </summary>
    public class MBPool<T> where T : MonoBehaviour
    {
        T Prefab;
        List<T> Pool = new List<T>();
        List<T> Active = new List<T>();
        public MBPool() { Prefab = null; }
        public MBPool(T _Prefab) { Prefab = _Prefab; }

        /// <summary>
        /// Returns the internal list itself, so changes made through it change the pool.
        /// </summary>
        public List<T> GetPoolList()
        {
            return Pool;
        }

        public T GetPrefab()
        {
            return Prefab;
        }

        /// <summary>
        /// An index inside Pool takes that item and any other index takes the first, so with three
        /// pooled items Get(5) returns Pool[0]. Only an empty pool creates a new object: a bare
        /// GameObject with T added when there is no prefab, otherwise a clone. Reused items keep
        /// the inactive state they were returned with.
        /// </summary>
        public T Get(int index = -1)
        {
            T obj;
            if (Pool.Count > 0)
            {
                if (index >= 0 && index < Pool.Count)
                {
                    obj = Pool[index];
                    Pool.RemoveAt(index);
                }
                else
                {
                    obj = Pool[0];
                    Pool.RemoveAt(0);
                }
            }
            else
            {
                obj = Prefab == null ? new GameObject().AddComponent<T>() : UnityEngine.Object.Instantiate<T>(Prefab);
            }
            Active.Add(obj);
            return obj;
        }

        /// <summary>
        /// The Contains check keeps a twice-returned item from being pooled twice; an item that
        /// never came from Get is accepted too.
        /// </summary>
        public void ReturnToPool(T objectToReturn)
        {
            objectToReturn.gameObject.SetActive(false);
            Active.Remove(objectToReturn);
            if (!Pool.Contains(objectToReturn))
            {
                Pool.Add(objectToReturn);
            }
        }

        public void ClearActive()
        {
            foreach (T obj in Active)
            {
                obj.gameObject.SetActive(false);
                Pool.Add(obj);
            }
            // Active is cleared after the loop because removing items during the foreach would
            // throw.
            Active.Clear();
        }
    }

    /// <summary>
    /// The vector is a copy, so Set changes only the returned value, not the caller's variable.
    /// </summary>
    public static Vector3 SetAndReturn(this Vector3 vector, float x, float y, float z)
    {
        vector.Set(x, y, z);
        return vector;
    }

    public static Quaternion QuaternionZero = Quaternion.Euler(Vector3.zero);

    /// <summary>
    /// Resets the local transform under parent to unit scale, zero position and identity rotation,
    /// then sets sibling order, renames when a name is given and activates. Parent, scale and
    /// active state are only written when they differ.
    /// </summary>
    public static void SetupUI(this GameObject gameObject, Transform parent, string name = null, bool setAsLastSibling = true)
    {
        var transform = gameObject.transform;

        if (transform.parent != parent)
        {
            transform.SetParent(parent);
        }

        if (transform.localScale != Vector3.one)
        {
            transform.localScale = Vector3.one;
        }
        transform.localPosition = Vector3.zero;
        transform.localRotation = QuaternionZero;

        if (setAsLastSibling)
        {
            transform.SetAsLastSibling();
        }
        else
        {
            transform.SetAsFirstSibling();
        }

        if (!string.IsNullOrEmpty(name))
        {
            gameObject.name = name;
        }

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Unlike SetupUI, this keeps world position and rotation, because Transform.SetParent
    /// preserves world placement by default; the object always becomes the last sibling.
    /// </summary>
    public static void SetParent(this GameObject gameObject, Transform parent)
    {
        if (gameObject.transform.parent != parent)
        {
            gameObject.transform.SetParent(parent);
        }

        if (gameObject.transform.localScale != Vector3.one)
        {
            gameObject.transform.localScale = Vector3.one;
        }
        gameObject.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Same as SetParent, plus the optional rename and activation of SetupUI.
    /// </summary>
    public static void Setup(this GameObject gameObject, Transform parent, string name = null)
    {
        if (gameObject.transform.parent != parent)
        {
            gameObject.transform.SetParent(parent);
        }

        if (gameObject.transform.localScale != Vector3.one)
        {
            gameObject.transform.localScale = Vector3.one;
        }
        gameObject.transform.SetAsLastSibling();

        if (!string.IsNullOrEmpty(name))
        {
            gameObject.name = name;
        }

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Will not unnecessarily disable/enable GameObject.
    /// </summary>
    public static void TrySetActive(this GameObject gameObject, bool active)
    {
        if (gameObject.activeSelf != active)
        {
            gameObject.SetActive(active);
        }
    }


    /// <summary>
    /// In-place Fisher-Yates shuffle: each slot i swaps with a random slot from i to the end, since
    /// the int Range excludes count. With three items, slot 0 draws from 0 to 2 and slot 1 from 1
    /// to 2; lists of zero or one item are untouched.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int count = list.Count;
        int last = count - 1;
        for (var i = 0; i < last; ++i)
        {
            var r = UnityEngine.Random.Range(i, count);
            var tmp = list[i];
            list[i] = list[r];
            list[r] = tmp;
        }
    }

    /// <summary>
    /// Logs and keeps the existing value where Dictionary.Add would throw on a duplicate key.
    /// </summary>
    public static void TryAdd<K, V>(this Dictionary<K, V> dictionary, K key, V value) where V : UnityEngine.Object
    {
        if (dictionary.TryGetValue(key, out var _))
        {
            Debug.LogError("Key [" + key?.ToString() + "] already present in the dictionary [" + dictionary + "]");
            return;
        }

        dictionary.Add(key, value);
    }

    /// <summary>
    /// Returns default value when not found
    /// </summary>
    public static V Get<K, V>(this Dictionary<K, V> dictionary, K key, bool withLog = true) where V : UnityEngine.Object
    {
        if (dictionary.TryGetValue(key, out V value))
        {
            return value;
        }

        if (withLog)
        {
            Debug.LogError("Key [" + key?.ToString() + "] not present in the dictionary [" + dictionary + "]");
        }
        return default;
    }
    /// <summary>
    /// Unconstrained overload that returns the caller's fallback with no log.
    /// </summary>
    public static V Get<K, V>(this Dictionary<K, V> dictionary, K key, V defaultValue)
    {
        if (dictionary.TryGetValue(key, out V value))
        {
            return value;
        }

        return defaultValue;
    }
    /// <summary>
    /// ElementAt walks the keys in the dictionary's enumeration order, so the cost grows with
    /// index.
    /// </summary>
    public static V GetByIndex<K, V>(this Dictionary<K, V> dictionary, int index) where V : UnityEngine.Object
    {
        if (dictionary.Count > 0 && index < dictionary.Count)
        {
            K key = dictionary.Keys.ElementAt(index);
            return dictionary[key];
        }

        Debug.LogError("Index [" + index + "] not present in the dictionary [" + dictionary + "]");
        return default;
    }
    public static V GetRandom<K, V>(this Dictionary<K, V> dictionary) where V : UnityEngine.Object
    {
        if (dictionary.Any())
        {
            int randomIndex = Random.Range(0, dictionary.Count);
            K key = dictionary.Keys.ElementAt(randomIndex);

            return dictionary[key];
        }

        Debug.LogError("GetRandom - dictionary is empty [" + dictionary + "]");
        return default;
    }

    /// <summary>
    /// Case-insensitive Enum.Parse; an unknown name throws.
    /// </summary>
    public static T ToEnum<T>(this string value) => (T)Enum.Parse(typeof(T), value, true);

    /// <summary>
    /// The class constraint lets null stand for a missing or empty list.
    /// </summary>
    public static T GetRandomElement<T>(this List<T> list) where T : class
    {
        if (list == null || list.Count == 0) return null;

        return list[Random.Range(0, list.Count)];
    }

    public static T GetRandomElement<T>(this T[] table)
    {
        if (table == null)
        {
            return default;
        }
        int length = table.Length;
        if (length <= 0)
        {
            return default;
        }
        return table[Random.Range(0, length)];
    }
    public static T GetRandomElement<T>(this ICollection<T> collection)
    {
        if (collection == null)
        {
            return default;
        }
        int count = collection.Count;
        if (count <= 0)
        {
            return default;
        }
        // Lists are indexed directly; other collections are walked by ElementAt.
        if (collection is List<T> list)
        {
            return list[Random.Range(0, count)];
        }
        return collection.ElementAt(Random.Range(0, count));
    }
    /// <summary>
    /// Any, Count and ElementAt each enumerate the sequence separately.
    /// </summary>
    public static T GetRandomElement<T>(this IEnumerable<T> enumerable)
    {
        if (!enumerable.Any())
        {
            return default;
        }
        return enumerable.ElementAt(Random.Range(0, enumerable.Count()));
    }

    /// <summary>
    /// Alpha is clamped to 0..1, so 1.5 becomes 1.
    /// </summary>
    public static void SetAlpha(this SpriteRenderer spriteRenderer, float alpha)
    {
        Color color = spriteRenderer.color;
        color.a = Mathf.Clamp01(alpha);
        spriteRenderer.color = color;
    }

    public static void SetAlpha(this Image image, float alpha)
    {
        Color color = image.color;
        color.a = Mathf.Clamp01(alpha);
        image.color = color;
    }

    public static RectTransform RectTransform(this Transform transform)
    {
        // The as cast gives null for a Transform that is not a RectTransform.
        return transform as RectTransform;
    }

    public static void MoveAnchoredPosition(this RectTransform rectTransform, int x, int y)
    {
        Vector2 position = rectTransform.anchoredPosition;

        position.x += x;
        position.y += y;

        rectTransform.anchoredPosition = position;
    }

    /// <summary>
    /// Each element goes through the object Log below, so null entries print as (null).
    /// </summary>
    public static string Log(this IEnumerable<object> objects)
    {
        return string.Join(", ", objects.Select(o => o.Log()));
    }

    public static string Log(this object @object)
    {
        return @object != null ? @object.ToString() : "(null)";
    }

    /// <summary>
    /// Searches depth-first: each level tries Find on parent first, then recurses into the children
    /// in order, returning the first match or null.
    /// </summary>
    public static Transform FindDeepChild(this Transform parent, string name)
    {
        var result = parent.Find(name);

        if (result)
            return result;

        foreach (Transform child in parent)
        {
            result = child.FindDeepChild(name);

            if (result)
                return result;
        }
        return null;
    }

    public static Toggle GetActive(this ToggleGroup aGroup)
    {
        return aGroup.ActiveToggles().FirstOrDefault();
    }

    public static void IfIs<T>(this T @object, Action<T> action)
    {
        if (@object == null) return;

        action(@object);
    }

    /// <summary>
    /// Uses Unity's bool conversion, which is false for null and for destroyed objects.
    /// </summary>
    public static bool IsSome<T>(this T @object) where T : UnityEngine.Object => @object;
    /// <summary>
    /// Null counts as empty; the Count paths answer without enumerating.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
    {
        if (enumerable == null)
        {
            return true;
        }

        if (enumerable is ICollection<T> collectionOfT)
        {
            return collectionOfT.Count <= 0;
        }

        if (enumerable is System.Collections.ICollection collection)
        {
            return collection.Count <= 0;
        }

        return !enumerable.Any();
    }
    /// <summary>
    /// Returns the existing T on the object, adding one only when GetComponent finds none.
    /// </summary>
    public static T GetOrAddComponent<T>(this GameObject @object) where T : Component
    {
        var component = @object.GetComponent<T>();

        return component ? component : @object.AddComponent<T>();
    }

    /// <summary>
    /// Removing first means repeated calls leave the action registered once.
    /// </summary>
    public static void ResetListener<T>(this UnityEvent @event, UnityAction action)
    {
        @event.RemoveListener(action);
        @event.AddListener(action);
    }

    public static void ResetListener<T>(this UnityEvent<T> @event, UnityAction<T> action)
    {
        @event.RemoveListener(action);
        @event.AddListener(action);
    }

    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

    /// <summary>
    /// Ordinal comparison ignoring case; two nulls count as equal.
    /// </summary>
    public static bool IsEqualIgnoringCase(this string @string, string toCompare) => string.Equals(@string, toCompare, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A zero or negative count runs nothing.
    /// </summary>
    public static void Times(this int count, Action action)
    {
        for (int index = 0; index < count; index++)
        {
            action();
        }
    }

    public static void Times(this int count, Action<int> action)
    {
        for (int index = 0; index < count; index++)
        {
            action(index);
        }
    }

    /// <summary>
    /// A zero capacity drops the limit: (3, 10) gives 3/10 and (3, 0) gives 3.
    /// </summary>
    public static string ToCapacityString(this int amount, int capacity)
    {
        if (capacity != 0)
        {
            return $"{amount}/{capacity}";
        }
        else
        {
            return $"{amount}";
        }
    }

    public static bool IsNotZero(this Vector2 vec)
    {
        return !vec.IsZero();
    }

    public static bool IsNotZero(this Vector2Int vec)
    {
        return !vec.IsZero();
    }

    public static bool IsNotZero(this Vector3 vec)
    {
        return !vec.IsZero();
    }

    public static bool IsNotZero(this Vector3Int vec)
    {
        return !vec.IsZero();
    }

    public static bool IsZero(this Vector2 vec)
    {
        return Math.Abs(vec.x) < FLOAT_EPSILON && Math.Abs(vec.y) < FLOAT_EPSILON;
    }

    public static bool IsZero(this Vector2Int vec)
    {
        return vec.x == 0 && vec.y == 0;
    }

    public static bool IsZero(this Vector3 vec)
    {
        return Math.Abs(vec.x) < FLOAT_EPSILON && Math.Abs(vec.y) < FLOAT_EPSILON && Math.Abs(vec.z) < FLOAT_EPSILON;
    }

    public static bool IsZero(this Vector3Int vec)
    {
        return vec.x == 0 && vec.y == 0 && vec.z == 0;
    }

    public static bool IsNotAlmostZero(this float value)
    {
        return !value.IsAlmostZero();
    }

    public static bool IsNotAlmostZero(this Vector2 value)
    {
        return !value.IsAlmostZero();
    }

    public static bool IsNotAlmostZero(this Vector3 value)
    {
        return !value.IsAlmostZero();
    }

    /// <summary>
    /// Compares the magnitude to ALMOST_EQUAL_ERROR; the vector versions below require every
    /// component to pass.
    /// </summary>
    public static bool IsAlmostZero(this float value)
    {
        return Math.Abs(value) < ALMOST_EQUAL_ERROR;
    }

    public static bool IsAlmostZero(this Vector2 vec)
    {
        return Math.Abs(vec.x) < ALMOST_EQUAL_ERROR && Math.Abs(vec.y) < ALMOST_EQUAL_ERROR;
    }

    public static bool IsAlmostZero(this Vector3 vec)
    {
        return Math.Abs(vec.x) < ALMOST_EQUAL_ERROR && Math.Abs(vec.y) < ALMOST_EQUAL_ERROR && Math.Abs(vec.z) < ALMOST_EQUAL_ERROR;
    }

    public static bool IsAlmostEqual(this float a, float b)
    {
        return Math.Abs(a - b) < ALMOST_EQUAL_ERROR;
    }

    public static bool IsAlmostEqual(this Vector2 a, Vector2 b)
    {
        return Math.Abs(a.x - b.x) < ALMOST_EQUAL_ERROR && Math.Abs(a.y - b.y) < ALMOST_EQUAL_ERROR;
    }

    public static bool IsAlmostEqual(this Vector3 a, Vector3 b)
    {
        return Math.Abs(a.x - b.x) < ALMOST_EQUAL_ERROR && Math.Abs(a.y - b.y) < ALMOST_EQUAL_ERROR && Math.Abs(a.z - b.z) < ALMOST_EQUAL_ERROR;
    }
}
