/*
 * Keeps returned VMScriptableObjects in one list per runtime type and exposes the most recently
 * enabled manager as Instance. ReturnToPool detaches an item from its parent, lets an IVMPoolable
 * item run OnReturnToPool, then stores it. It returns false only for a null or destroyed item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXRANEX
{
    /// <summary>
    /// Takes the children of a destroyed poolable parent instead of letting them be destroyed.
    /// </summary>
    public class VMScriptableObjectsPoolingManager : ScriptableObject
    {
        public static VMScriptableObjectsPoolingManager Instance { get; private set; }

        [SerializeField] public bool DestroyInsteadPool;

        private readonly Dictionary<Type, List<VMScriptableObject>> Pool = new Dictionary<Type, List<VMScriptableObject>>();

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // Cleared only when still this, so a manager enabled later keeps the slot.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public bool ReturnToPool(VMScriptableObject item)
        {
            if (!item)
            {
                return false;
            }

            if (!Pool.TryGetValue(item.GetType(), out var pooled))
            {
                pooled = new List<VMScriptableObject>();
                Pool.Add(item.GetType(), pooled);
            }

            // An item already pooled is not detached or notified again, yet the call still returns
            // true.
            if (!pooled.Contains(item))
            {
                item.ClearParent();
                (item as IVMPoolable)?.OnReturnToPool();
                pooled.Add(item);
            }

            return true;
        }
    }
}
