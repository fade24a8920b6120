using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXRANEX
{
    /// <summary>
    /// A Dictionary that Unity's serializer saves, as two lists of keys and values.
    /// </summary>
    [System.Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> SerializedKeys = new List<TKey>();
        [SerializeField] private List<TValue> SerializedValues = new List<TValue>();

        public void OnBeforeSerialize()
        {
            // Clearing first keeps the lists an exact mirror of the dictionary on every save.
            SerializedKeys.Clear();
            SerializedValues.Clear();
            foreach (var pair in this)
            {
                SerializedKeys.Add(pair.Key);
                SerializedValues.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            // Loaded pairs replace the current contents instead of merging with them.
            Clear();
            // If one list is longer, its extra entries are dropped. The indexer lets a repeated
            // key keep its last value instead of throwing.
            for (int i = 0; i < Math.Min(SerializedKeys.Count, SerializedValues.Count); i++)
            {
                this[SerializedKeys[i]] = SerializedValues[i];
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
