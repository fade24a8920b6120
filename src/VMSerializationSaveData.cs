/*
 * Plain data holders for a save. One class holds a string metadata map. The other holds a main id,
 * a list of root ids, and lookup tables keyed by instance id, serialize id or type name, giving
 * each object's JSON text, type and asset name/type. Neither class has logic.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IXRANEX
{
    [Serializable]
    public class VMSerializationSaveDataMeta
    {
        public const string META_TAG = "META";
        public Dictionary<string, string> Meta = new Dictionary<string, string>();
    }
    
    public class VMSerializationSaveData
    {
        [Serializable]
        public struct AssetDescription
        {
            public string Name;
            public string Type;

            public AssetDescription(string name, string type)
            {
                Name = name;
                Type = type;
            }
        }

        public string MainId;
        public Dictionary<int, string> InstanceId2SerializeId = new Dictionary<int, string>();
        public Dictionary<string, int> Type2InstanceCount = new Dictionary<string, int>();
        public Dictionary<string, string> SerializeId2Json = new Dictionary<string, string>();
        /// <summary>
        /// JsonIgnore leaves this map out of Newtonsoft.Json output. After deserialization it is
        /// just the empty dictionary from its initializer.
        /// </summary>
        [JsonIgnore] public Dictionary<string, string> SerializeId2Type = new Dictionary<string, string>();
        public Dictionary<string, List<String>> Type2SerializeIds = new Dictionary<string, List<string>>();
        public Dictionary<string, AssetDescription> SerializeId2AssetDescription = new Dictionary<string, AssetDescription>();
        
        public List<string> RootsId = new List<string>();   
    }
}
