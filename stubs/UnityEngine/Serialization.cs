// Stand-in for Unity's serializer (Unity engine): which fields Unity saves, JsonUtility on Newtonsoft.Json, and the field copy behind Instantiate. Plain stand-in, not the product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class SerializationRules
    {
        internal static IEnumerable<FieldInfo> GetSerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                chain.Insert(0, current);
            }
            foreach (var current in chain)
            {
                foreach (var field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool marked = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (marked && !field.IsNotSerialized && !field.IsInitOnly && IsSerializableType(field.FieldType))
                    {
                        yield return field;
                    }
                }
            }
        }

        internal static Type GetElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        /// <summary>Gives null serialized lists, arrays and serializable objects the empty values Unity's serializer gives them when it loads an object.</summary>
        internal static void InitializeEmptyFields(object target)
        {
            foreach (var field in GetSerializedFields(target.GetType()).Where(f => f.GetValue(target) == null && !typeof(Object).IsAssignableFrom(f.FieldType)))
            {
                var element = GetElementType(field.FieldType);
                if (field.FieldType == typeof(string))
                {
                    field.SetValue(target, string.Empty);
                }
                else if (element != null)
                {
                    field.SetValue(target, ToCollection(field.FieldType, element, new List<object>()));
                }
                else if (!field.FieldType.IsValueType)
                {
                    field.SetValue(target, Activator.CreateInstance(field.FieldType, true));
                }
            }
        }

        internal static object ToCollection(Type type, Type element, List<object> items)
        {
            if (type.IsArray)
            {
                var array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            var list = (IList)Activator.CreateInstance(type);
            items.ForEach(item => list.Add(item));
            return list;
        }

        internal static bool IsSerializableType(Type type)
        {
            var element = GetElementType(type);
            if (element != null)
            {
                return GetElementType(element) == null && IsSerializableType(element);
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            return type.IsSerializable && !type.IsAbstract && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type)
                && !(type.Namespace ?? string.Empty).StartsWith("System");
        }
    }

    internal static class ObjectCloner
    {
        internal static ScriptableObject CloneScriptableObject(ScriptableObject original)
        {
            var clone = (ScriptableObject)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, clone, new Dictionary<Object, Object> { [original] = clone });
            clone.name = original.name + "(Clone)";
            clone.Initialize();
            return clone;
        }

        internal static GameObject CloneHierarchy(GameObject original, Transform parent, Action<GameObject> place, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var pairs = new List<(Component Source, Component Clone)>();
            var root = CloneObject(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (source, clone) in pairs)
            {
                CopyFields(source, clone, map);
            }
            if (parent != null)
            {
                root.transform.Parent = parent;
                parent.Children.Add(root.transform);
            }
            place?.Invoke(root);
            if (root.activeInHierarchy)
            {
                root.PropagateActiveChange(true);
            }
            return root;
        }

        static GameObject CloneObject(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(original.name);
            clone.SetActive(original.activeSelf);
            map[original] = clone;
            clone.Components.Clear();
            foreach (var component in original.Components)
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Owner = clone;
                clone.Components.Add(copy);
                map[component] = copy;
                pairs.Add((component, copy));
            }
            foreach (var child in original.transform.Children)
            {
                var childClone = CloneObject(child.gameObject, map, pairs);
                childClone.transform.Parent = clone.transform;
                clone.transform.Children.Add(childClone.transform);
            }
            return clone;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializationRules.GetSerializedFields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, map));
            }
            if (source is Behaviour behaviour)
            {
                ((Behaviour)target).enabled = behaviour.enabled;
            }
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            if (value is Object reference)
            {
                return map.TryGetValue(reference, out var mapped) ? mapped : reference;
            }
            var element = SerializationRules.GetElementType(type);
            if (element != null)
            {
                return SerializationRules.ToCollection(type, element, ((IEnumerable)value).Cast<object>().Select(item => CopyValue(item, element, map)).ToList());
            }
            var copy = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, copy, map);
            return copy;
        }
    }

    public static class JsonUtility
    {
        const int MaxDepth = 10;

        /// <summary>
        /// Output is always compact here. Unity also offers ToJson(obj, prettyPrint) for indented
        /// JSON, which this stub lacks.
        /// </summary>
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            return Write(obj, 0).ToString(Formatting.None);
        }

        public static T FromJson<T>(string json)
        {
            if (typeof(Object).IsAssignableFrom(typeof(T)))
            {
                throw new ArgumentException($"FromJson makes plain objects only; {typeof(T).Name} is a UnityEngine.Object: overwrite an existing one instead.");
            }
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            if (!string.IsNullOrEmpty(json))
            {
                // Malformed JSON, or JSON whose top level is not an object, throws
                // Newtonsoft.Json's JsonReaderException here and in FromJsonOverwrite. Unity
                // throws an ArgumentException for a JSON parse error.
                Read(JObject.Parse(json), instance);
            }
            return instance;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json))
            {
                Read(JObject.Parse(json), objectToOverwrite);
            }
        }

        static JObject Write(object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var json = new JObject();
            foreach (var field in SerializationRules.GetSerializedFields(obj.GetType()))
            {
                json[field.Name] = WriteValue(field.GetValue(obj), field.FieldType, depth);
            }
            return json;
        }

        static JToken WriteValue(object value, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                var reference = value as Object;
                return new JObject { ["instanceID"] = reference ? reference.GetInstanceID() : 0 };
            }
            if (type.IsEnum)
            {
                return Convert.ToInt64(value);
            }
            if (type.IsPrimitive || type == typeof(string))
            {
                return value == null ? string.Empty : JToken.FromObject(value);
            }
            var element = SerializationRules.GetElementType(type);
            if (element != null)
            {
                return new JArray(((IEnumerable)value ?? Array.Empty<object>()).Cast<object>().Select(item => WriteValue(item, element, depth)));
            }
            if (depth >= MaxDepth)
            {
                return new JObject();
            }
            return Write(value ?? Activator.CreateInstance(type, true), depth + 1);
        }

        static void Read(JObject json, object target)
        {
            foreach (var field in SerializationRules.GetSerializedFields(target.GetType()))
            {
                if (json.TryGetValue(field.Name, out var token))
                {
                    field.SetValue(target, ReadValue(token, field.FieldType, field.GetValue(target)));
                }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object ReadValue(JToken token, Type type, object existing)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                var found = Object.FindByInstanceId(token.Value<int?>("instanceID") ?? 0);
                return type.IsInstanceOfType(found) ? found : null;
            }
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum)
            {
                return type.IsEnum ? Enum.ToObject(type, token.Value<long>()) : token.ToObject(type);
            }
            var element = SerializationRules.GetElementType(type);
            if (element != null)
            {
                return SerializationRules.ToCollection(type, element, token.Children().Select(item => ReadValue(item, element, null)).ToList());
            }
            var instance = existing ?? Activator.CreateInstance(type, true);
            if (token is JObject nested)
            {
                Read(nested, instance);
            }
            return instance;
        }
    }
}
