// Stand-in for Odin Inspector's serialized base classes (Sirenix.OdinInspector): SerializedScriptableObject forwarding Unity's serialization callbacks to its overridable hooks, and SerializedMonoBehaviour. Plain stand-in, not the product.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedScriptableObject : ScriptableObject, ISerializationCallbackReceiver
    {
        void ISerializationCallbackReceiver.OnBeforeSerialize() => OnBeforeSerialize();

        void ISerializationCallbackReceiver.OnAfterDeserialize() => OnAfterDeserialize();

        protected virtual void OnBeforeSerialize()
        {
        }

        protected virtual void OnAfterDeserialize()
        {
        }
    }

    public class SerializedMonoBehaviour : MonoBehaviour
    {
    }
}
