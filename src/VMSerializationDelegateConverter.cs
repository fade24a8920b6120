/*
 * Converts delegates to and from a JSON object made of two parallel arrays, "t" for targets and
 * "m" for method names. Writing keeps only invocations whose target is a
 * VMSerializableScriptableObject and whose method name has no double underscore. Other invocations
 * are dropped, and null or destroyed targets are logged. Reading binds each name back to its
 * target with Delegate.CreateDelegate for the requested delegate type. The results are appended
 * after any existing invocation list and combined into one delegate. Targets go through the same
 * serializer, so how they appear depends on its other converters.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using Sirenix.Utilities;
using UnityEngine;

namespace IXRANEX {
    public class VMSerializationDelegateConverter : JsonConverter {
        private const string TargetsPropertyName = "t";
        private const string MethodsPropertyName = "m";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            var @delegate = value as Delegate;
            var invocationList = @delegate.GetInvocationList();
            var targets = new List<object>();
            var methods = new List<string>();

            foreach (var del in invocationList) {
                // A null target is only logged; it matches neither branch below, so it is not
                // written.
                if (del.Target == null) {
                    Debug.LogError("Delegate WriteJson - Target is NULL where Method is: " + del.Method.Name);
                }

                if (del.Target is VMSerializableScriptableObject serializableSo) {
                    // Unity's bool conversion is false for a destroyed object that is still
                    // referenced, so this logs it, but the entry is still written.
                    if (!serializableSo) {
                        Debug.LogWarning("Delegate WriteJson - Method: " + del.Method.Name + ". Broken Target: {" + serializableSo.GameObjectName + " (" + serializableSo.GetType() + ")} isn't NULL but VMSSO doesn't exist!. Parent is: " + (serializableSo.Parent != null ? serializableSo.Parent.GameObjectName + " (" + serializableSo.Parent.GetType() + ")" : "null"));
                    }

                    // Names containing a double underscore are treated as anonymous methods, as
                    // the log says, and left out of both arrays.
                    if (del.Method != null && del.Method.Name.Contains("__")) {
                        Debug.LogWarning("Delegate WriteJson - Method is anonymous {" + del.Method.Name + ")}. Target: " + del.Target.GetType());
                        continue;
                    }
                    targets.Add(del.Target);
                    methods.Add(del.Method.Name);
                }
                else if (del.Target is VMScriptableObject so) {
                    if (!so) {
                        Debug.LogWarning("Delegate WriteJson - Method: " + del.Method.Name + ". Broken Target: {" + so.GameObjectName + " (" + so.GetType() + ")} isn't NULL but VMSO doesn't exist!. Parent is: " + (so.Parent != null ? so.Parent.GameObjectName + " (" + so.Parent.GetType() + ")" : "null"));
                    }
                }
            }

            // Output looks like {"t":[target1,target2],"m":["OnHit","OnDie"]}, where index i of
            // each array belongs to the same invocation.
            writer.WriteStartObject();
            writer.WritePropertyName(TargetsPropertyName); 
            serializer.Serialize(writer, targets);
            writer.WritePropertyName(MethodsPropertyName);
            serializer.Serialize(writer, methods);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer) {
            var jObject = JToken.Load(reader);

            // A token with no children, such as {}, reads as null.
            if (jObject.IsEmpty()) {
                return null;
            }

            var jObj = jObject as JObject;

            var targetsJsonArray = jObj[TargetsPropertyName].ToArray();
            var methodsJsonArray = jObj[MethodsPropertyName].ToArray();

            Delegate[] existingList = null;
            var existingCount = 0;
            if (existingValue != null) {
                if (existingValue is Delegate existingDelegate) {
                    existingList = existingDelegate.GetInvocationList();
                    existingCount = existingList.Length;
                }
            }

            // Sized for existing plus read entries: with 2 existing and 3 in JSON there are 5
            // slots, existing at 0–1 and new ones at 2–4.
            var delegates = new Delegate[targetsJsonArray.Length + existingCount];

            var delegatesCount = 0;
            if (existingList != null) {
                foreach (var existingDelegate in existingList) {
                    delegates[delegatesCount] = existingDelegate;
                    delegatesCount++;
                }
            }

            for (var i = 0; i < targetsJsonArray.Length; i++) {
                var target = serializer.Deserialize<object>(targetsJsonArray[i].CreateReader());
                var method = serializer.Deserialize<string>(methodsJsonArray[i].CreateReader());

                try {
                    // Binds an instance method by name on the deserialized target; on failure the
                    // context is logged and the exception rethrown, so nothing is returned.
                    delegates[delegatesCount] = Delegate.CreateDelegate(objectType, target, method);
                } catch (Exception e) {
                    var target_name = "";
                    if (target is VMScriptableObject so) {
                        target_name = so.GameObjectName;
                    }
                    else {
                        target_name += (target != null ? target.ToString() : null);
                    }

                    Debug.LogError(
                        $"Delegate deserialization failed \n[PATH]: {reader.Path}\n[TYPE]:{objectType}\n[ITEM]: {target_name}\n[METHOD]: {methodsJsonArray[i]}\n[TARGET]: {targetsJsonArray[i]}\n{e}");
                    throw;
                }

                delegatesCount++;
            }

            // Combine of an empty array returns null, so an empty "t" with no existing delegate
            // gives null.
            return Delegate.Combine(delegates);
        }

        public override bool CanConvert(Type objectType) {
            return objectType.InheritsFrom(typeof(Delegate));
        }
    }
}
