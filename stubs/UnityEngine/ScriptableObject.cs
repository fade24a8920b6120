// Stand-in for UnityEngine.ScriptableObject (Unity engine): CreateInstance with Awake and OnEnable, OnDisable and OnDestroy on destroy. Plain stand-in, not the product.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializationRules.InitializeEmptyFields(instance);
            instance.Initialize();
            return instance;
        }

        /// <summary>Marks the asset for saving in the editor; there is no editor here.</summary>
        public void SetDirty()
        {
        }

        internal void Initialize()
        {
            Messages.Send(this, "Awake");
            Messages.Send(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
            MarkDestroyed();
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
