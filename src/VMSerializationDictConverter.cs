/*
 * Writes any IDictionary as {"k":[keys],"v":[values]}, two parallel arrays. Reading fills the
 * existing dictionary, or a new one made with the type's parameterless constructor. Key and value
 * types come from the generic arguments of the type itself or of up to two base types. Each pair
 * is deserialized separately, so a broken key or value is logged and skipped. Any other exception
 * is logged, and the partly filled dictionary is still returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sirenix.Utilities;
using UnityEngine;

namespace IXRANEX {
    public class VMSerializationDictConverter : JsonConverter {
        private const string KeysPropertyName = "k";
        private const string ValuesPropertyName = "v";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            var dict = value as IDictionary;

            writer.WriteStartObject();
            writer.WritePropertyName(KeysPropertyName);
            // Pairing relies on Keys and Values enumerating in matching order, which IDictionary
            // implementations such as Dictionary keep.
            serializer.Serialize(writer, dict.Keys);
            writer.WritePropertyName(ValuesPropertyName);
            serializer.Serialize(writer, dict.Values);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer) {
            IDictionary dict = null;
            // A fresh instance is built only when no existing value was passed; a passed value
            // that is not an IDictionary gives null.
            if (existingValue == null) {
                dict = Activator.CreateInstance(objectType) as IDictionary;
            }
            else {
                dict = existingValue as IDictionary;
                if (dict == null) {
                    Debug.LogError(
                        $"[VMSerializationDictConverter.ReadJson]: objectType[{objectType}] dictionary in null existingValue[{existingValue}]");
                    return null;
                }
            }

            try {
                var jObject = JToken.Load(reader);

                // An empty token returns null even when an existing dictionary was passed in.
                if (jObject.IsEmpty()) {
                    return null;
                }

                var jObj = jObject as JObject;
                var keys = jObj[KeysPropertyName];
                var values = jObj[ValuesPropertyName];

                var keysArray = keys.ToArray();
                var valuesArray = values.ToArray();

                Type keyType = null;
                Type valueType = null;

                // Dictionary<string,int> resolves here, a class deriving from it resolves through
                // BaseType, and one more level down through BaseType.BaseType; anything deeper
                // leaves keyType null.
                if (objectType.GenericTypeArguments.Length > 1) {
                    keyType = objectType.GenericTypeArguments[0];
                    valueType = objectType.GenericTypeArguments[1];
                }
                else if (objectType.BaseType != null) {
                    if (objectType.BaseType.GenericTypeArguments.Length > 1) {
                        keyType = objectType.BaseType.GenericTypeArguments[0];
                        valueType = objectType.BaseType.GenericTypeArguments[1];
                    }
                    else if (objectType.BaseType.BaseType != null && objectType.BaseType.BaseType.GenericTypeArguments.Length > 1) {
                        keyType = objectType.BaseType.BaseType.GenericTypeArguments[0];
                        valueType = objectType.BaseType.BaseType.GenericTypeArguments[1];
                    }
                }

                // With unknown types no pairs are read, and the dictionary is returned empty or
                // unchanged.
                if (keyType == null) {
                    Debug.LogError(
                        $"[VMSerializationDictConverter.ReadJson] - Unknown Generic Type!\n[PATH]: {reader.Path}\n[TYPE]: {objectType}\n[KEYS]: {keys}\n[VALUES]: {values}");
                }
                else {
                    // The loop runs over the keys; a missing value at index i throws inside the
                    // value try below and only that pair is skipped, while extra values are
                    // ignored.
                    for (var i = 0; i < keysArray.Length; i++) {
                        // Key and value errors are collected together, joined by "AND", so a
                        // single log shows both failures of a pair.
                        var error = "";
                        object key = null;
                        object value = null;

                        try {
                            key = serializer.Deserialize(keysArray[i].CreateReader(), keyType);
                        }
                        catch (Exception e) {
                            if (!error.IsNullOrEmpty()) {
                                error += "\n\nAND\n\n";
                            }
                            error += e + $"\n{keysArray.Length}\n{keys}\n{keyType}";
                        }

                        try {
                            value = serializer.Deserialize(valuesArray[i].CreateReader(), valueType);
                        }
                        catch (Exception e) {
                            if (!error.IsNullOrEmpty()) {
                                error += "\n\nAND\n\n";
                            }
                            error += e + $"\n{valuesArray.Length}\n{values}\n{valueType}";
                        }

                        if (!error.IsNullOrEmpty()) {
                            Debug.LogError(
                                $"[VMSerializationDictConverter.ReadJson] failed\n[PATH]: {reader.Path}\n[TYPE]: {objectType}\n[KEY]: {key}\n[VALUE]: {value}\n{error}");
                            continue;
                        }
                        
                        // A null value is still added; implementing
                        // IDictionaryWithNullValueAllowed only silences this warning.
                        if (value == null && !objectType.InheritsFrom(typeof(IDictionaryWithNullValueAllowed))) {
                            Debug.LogWarning(
                                $"[VMSerializationDictConverter.ReadJson] - NO VALUE!\n[PATH]: {reader.Path}\n[TYPE]: {objectType}\n[KEY]: {key}\n[VALUE]: {value}");
                        }
                        
                        // Null keys are logged and left out.
                        if (key == null) {
                            Debug.LogError(
                                $"[VMSerializationDictConverter.ReadJson] - NO KEY!\n[PATH]: {reader.Path}\n[TYPE]: {objectType}\n[KEY]: {key}\n[VALUE]: {value}");
                        }
                        else {
                            // A duplicate key, including one already present in an existing
                            // dictionary, makes Add throw into the outer catch, so all later pairs
                            // are not read.
                            dict.Add(key, value);    
                        }

                    }
                }
            } catch (Exception e) {
                Debug.LogError(
                     $"[VMSerializationDictConverter.ReadJson] failed\n[PATH]: {reader.Path}\n[TYPE]: {objectType}");
                 Debug.LogError(e);
            }

            return dict;
        }

        /// <summary>
        /// Claims Dictionary&lt;,&gt; and ConcurrentDictionary&lt;,&gt; types and their subclasses,
        /// as judged by the InheritsFrom extension.
        /// </summary>
        public override bool CanConvert(Type objectType) {
            return objectType.InheritsFrom(typeof(Dictionary<,>)) ||
                   objectType.InheritsFrom(typeof(System.Collections.Concurrent.ConcurrentDictionary<,>));
        }
    }
}
