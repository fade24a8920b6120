// Stand-in for Odin Inspector (Sirenix.OdinInspector): SerializedScriptableObject and SerializedMonoBehaviour forwarding Unity's serialization callbacks; the inspector attributes do nothing. Plain stand-in, not the product.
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

    public class SerializedMonoBehaviour : MonoBehaviour, ISerializationCallbackReceiver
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
}
