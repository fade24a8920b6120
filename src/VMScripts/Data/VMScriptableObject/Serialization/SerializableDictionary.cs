using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXRANEX
{
    /// <summary>
    /// A Dictionary that Unity's serializer saves, as two lists of keys and values.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> Keys = new List<TKey>();
        [SerializeField] private List<TValue> Values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            Keys.Clear();
            Values.Clear();
            foreach (var pair in this)
            {
                Keys.Add(pair.Key);
                Values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();
            for (int i = 0; i < Math.Min(Keys.Count, Values.Count); i++)
            {
                this[Keys[i]] = Values[i];
            }
        }
    }

    /// <summary>
    /// Marks a dictionary type whose null values are expected, so the converter does not warn about them.
    /// </summary>
    public interface IDictionaryWithNullValueAllowed
    {
    }
}
