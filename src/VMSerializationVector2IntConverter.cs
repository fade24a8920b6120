/*
 * Writes a Vector2Int as {"x":…,"y":…} and reads it back from those two properties, returning null
 * for an empty object such as {}.
 */
using System;
using ModestTree;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace IXRANEX {
    public class VMSerializationVector2IntConverter : JsonConverter {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            Vector2Int v = (Vector2Int) value;
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            serializer.Serialize(writer, v.x);
            writer.WritePropertyName("y");
            serializer.Serialize(writer, v.y);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer) {
            var jObject = JToken.Load(reader);

            if (jObject.IsEmpty()) {
                return null;
            }

            var jObj = jObject as JObject;
            var x = jObj["x"];
            var y = jObj["y"];
            // A missing "x" or "y" leaves that token null, so CreateReader on it throws instead of
            // defaulting to zero.
            return new Vector2Int(serializer.Deserialize<int>(x.CreateReader()), serializer.Deserialize<int>(y.CreateReader()));
        }

        public override bool CanConvert(Type objectType) {
            // Only the exact Vector2Int type is claimed.
            return objectType == typeof(Vector2Int);
        }
    }
}
