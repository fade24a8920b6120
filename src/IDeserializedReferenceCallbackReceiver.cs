/*
 * Receives, by id, either a deserialized reference or notice that deserialization failed.
 */
namespace IXRANEX
{
    public interface IDeserializedReferenceCallbackReceiver
    {
        void OnDeserializedReference(string id, VMSerializableScriptableObject reference);
        void OnDeserializationFail(string id);
    }
}
