/*
 * Declares a VMSerializableScriptableObject subclass that adds no members.
 */
using UnityEngine;

namespace IXRANEX {
    public class VMSerializationContainerScriptableObject : VMSerializableScriptableObject { }
}
