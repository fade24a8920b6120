// Stand-in for Odin Serializer (Sirenix.Serialization): SerializationUtility.SerializeValue over Newtonsoft.Json. Plain stand-in, not the product.
using System.Text;
using Newtonsoft.Json;

namespace Sirenix.Serialization
{
    public enum DataFormat
    {
        Binary
    }

    public static class SerializationUtility
    {
        public static byte[] SerializeValue<T>(T value, DataFormat format)
        {
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All, ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, settings));
        }
    }
}
