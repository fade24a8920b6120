/*
 * Declares an attribute that carries a list of types, and a Serializable attribute tagged with
 * VMSerializableScriptableObject through it.
 */
using System;

namespace IXRANEX {
    public class SerializableOnlyAttribute : Attribute {
        public Type[] Types { get; private set; }

        public SerializableOnlyAttribute(params Type[] types) {
            Types = types;
        }
    }

    [SerializableOnly(typeof(VMSerializableScriptableObject))]
    public class SerializableAttribute : Attribute { }
}
