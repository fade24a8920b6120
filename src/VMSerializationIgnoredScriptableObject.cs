/*
 * Declares a class-level marker attribute and a VMSerializableScriptableObject subclass that
 * carries it.
 */
using System;

namespace IXRANEX {
    [JsonIgnoreClassSerialization]
    public class VMSerializationIgnoredScriptableObject : VMSerializableScriptableObject { }

    public sealed class JsonIgnoreClassSerializationAttribute : Attribute { }
}
