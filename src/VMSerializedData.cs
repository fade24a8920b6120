/*
 * Holds two strings, MetaData and SaveData, as a plain container.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace IXRANEX {
    public class VMSerializedData {
        public string MetaData;
        public string SaveData;
    }
}
