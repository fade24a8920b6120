/*
 * Base ScriptableObject that keeps a parent/child tree of its instances and a stable name for JSON
 * serialization. SetParent and the CreateInstance helpers register an object in its parent's
 * Children set. On destroy, an object leaves its parent's set and destroys, pools or disposes its
 * remaining children, which cascades down the tree through their own OnDestroy. After JSON
 * deserialization each object adds itself back to its parent's Children, so only the parent link
 * is written. The Destroy and DestroyObject overloads are marked obsolete in favor of
 * DestroyImmediate.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using Zenject;

namespace IXRANEX
{
    [JsonObject(MemberSerialization.OptIn, IsReference = true)]
    public class VMScriptableObject : SerializedScriptableObject
    {
        /// <summary>
        /// Set false on each child by a destroying parent, so the child's OnDestroy does not remove
        /// the child from that parent's Children.
        /// </summary>
        private bool UpdateParent = true;
        private bool IsDuringDestroyingChildren;
        protected bool InternalDestroy;
        
        [Newtonsoft.Json.JsonIgnore, SerializeField]
        private string SerializationID;

        [Newtonsoft.Json.JsonIgnore]
        private int SerializationIDNumber;

        [Obsolete("if this is runtime data use DestroyImmediate")]
        public new static void Destroy(VMScriptableObject vmScriptableObject, float t)
        {
            Destroy((UnityEngine.Object) vmScriptableObject, t);
        }

        [Obsolete("if this is runtime data use DestroyImmediate")]
        public new static void Destroy(VMScriptableObject vmScriptableObject)
        {
            Destroy((UnityEngine.Object) vmScriptableObject);
        }

        [Obsolete("if this is runtime data use DestroyImmediate")]
        public new static void DestroyObject(VMScriptableObject vmScriptableObject, float t)
        {
            DestroyObject((UnityEngine.Object) vmScriptableObject, t);
        }

        [Obsolete("if this is runtime data use DestroyImmediate")]
        public new static void DestroyObject(VMScriptableObject vmScriptableObject)
        {
            DestroyObject((UnityEngine.Object) vmScriptableObject);
        }

        public new static void DestroyImmediate(VMScriptableObject vmScriptableObject, bool allowDestroyingAssets)
        {
            DestroyImmediate((UnityEngine.Object) vmScriptableObject, allowDestroyingAssets);
        }

        public new static void DestroyImmediate(VMScriptableObject vmScriptableObject)
        {
            DestroyImmediate((UnityEngine.Object) vmScriptableObject);
        }

        [field: SerializeField]
        [field: Newtonsoft.Json.JsonIgnore]
        public HashSet<VMScriptableObject> Children { get; private set; } = new HashSet<VMScriptableObject>();
        public bool IsInternalDestroy => InternalDestroy;

        [field: SerializeField]
        [field: Newtonsoft.Json.JsonProperty("$parent", Order = -5)]
        public VMScriptableObject Parent { get; private set; }
        
        [field: SerializeField]
        [field: Newtonsoft.Json.JsonProperty("$name", Order = -4)]
        public string GameObjectName { get; private set; }

        /// <summary>
        /// Hides UnityEngine.Object.name: reads and writes go to the serialized GameObjectName, not
        /// to the Unity object name; on enable it is taken from the Unity name when empty.
        /// </summary>
        public new string name {
            get => GameObjectName;
            set => GameObjectName = value;
        }

        public string GetSerializationID()
        {
            // Without a stored SerializationID, the instance ID captured on enable is turned into
            // one and kept; zero means OnEnable has not run, so nothing is generated.
            if (SerializationID.IsNullOrEmpty() && SerializationIDNumber != 0)
                SerializationID = SerializationIDNumber.ToString();
            return SerializationID;
        }

        private void OnEnable()
        {
            InitializeScriptableObject();
        }
        
        protected void InitializeScriptableObject()
        {
            UpdateSerializationIDNumber();
            if (GameObjectName.IsNullOrEmpty())
                GameObjectName = base.name;
        }

        protected void UpdateSerializationIDNumber()
        {
            SerializationIDNumber = GetInstanceID();
        }
        
        /// <summary>
        /// This static variant takes the parent explicitly; the protected one below makes this
        /// object the parent.
        /// </summary>
        public static T CreateInstance<T>(T parent) where T : VMScriptableObject
        {
            var scriptableObject = ScriptableObject.CreateInstance<T>();
            scriptableObject.SetParent(parent);
            return scriptableObject;
        }
        
        protected T CreateInstance<T>() where T : VMScriptableObject
        {
            var scriptableObject = ScriptableObject.CreateInstance<T>();
            scriptableObject.SetParent(this);
            return scriptableObject;
        }
        
        public void SetInternalDestroy()
        {
            InternalDestroy = true;
        }

        public virtual void SetParent(VMScriptableObject parent)
        {
            // SafeIsUnityNull is true for null or for a destroyed Unity object; a destroyed parent
            // that is not null is rejected, while plain null just detaches.
            var hasParent = !parent.SafeIsUnityNull();
            if(!hasParent && parent is not null)
            {
                Debug.LogError($"{GameObjectName} {GetType()} SetParent() failed: trying to set destroyed {parent} as parent!");
                return;
            }

            // Added before the same-parent check; because Children is a HashSet, repeating
            // SetParent with the current parent adds nothing and returns. Example: for A under P,
            // SetParent(Q) makes Q gain A and P lose A, and Parent becomes Q.
            if(hasParent)
                parent.Children.Add(this);
            if (Parent == parent)
                return;
            if (Parent != null)
                Parent.Children.Remove(this);
            Parent = parent;
        }
        
        public void SetParent(VMScriptableObject parent, string parentGroupName = null)
        {
            SetParent(parent);
        }
        
        public void ClearParent()
        {
            // Only this object's own links are reset; the former parent's set and the children's
            // Parent fields are not changed.
            if (Children is null)
                Children = new HashSet<VMScriptableObject>();
            else
                Children.Clear();
            Parent = null;
        }

        internal void RemoveFromParentAndClearChildren()
        {
            // Parent is a UnityEngine.Object, so this check also skips a parent that is already
            // destroyed.
            if (UpdateParent && Parent)
                Parent.Children.Remove(this);
            CheckHaveUndestroyedChildren();
        }


        public virtual void OnDestroy()
        {
            RemoveFromParentAndClearChildren();
            // Internal destroys also drop the Parent link; otherwise it stays readable on the
            // destroyed object.
            if (InternalDestroy)
                Parent = null;
        }
        
        private void TryDestroyAllChildrenIfNeeded()
        {
            IsDuringDestroyingChildren = true;
            if (Children is not null && Children.Count > 0)
            {
                Debug.LogError($"{this} was destroyed but children not! Destroying them now...");
                var c = new VMScriptableObject[Children.Count];
                Children.CopyTo(c);
                foreach (var child in c)
                {
                    if (child && !child.IsDuringDestroyingChildren)
                    {
                        child.TryDestroyAllChildrenIfNeeded();
                        Debug.LogError($"Destroy: {child}");
                        Children.Remove(child);
                        DestroyImmediate(child);
                    }
                    else
                    {
                        Children.Remove(null);
                    }
                }
            }

            IsDuringDestroyingChildren = false;
        }

        private void SelfDestroy()
        {
            Debug.Log("SelfDestroy " + this);
            DestroyImmediate(this);
        }

        private void CheckHaveUndestroyedChildren()
        {
            if (IsDuringDestroyingChildren)
                return;
            if (Children is not null)
            {
                // Iterates a copy, which leaves Children free to change while the children are
                // processed.
                var childrenArr = Children.ToImmutableList();
                foreach (var item in childrenArr)
                {
                    if (item != null)
                    {
                        item.UpdateParent = false;
                        // Children take on the internal-destroy mode, which decides below whether
                        // they are disposed and whether their own children are cleared.
                        item.InternalDestroy = InternalDestroy;
                        // Only a poolable parent can hand children to the pool manager; a child
                        // accepted by ReturnToPool is skipped rather than destroyed.
                        if (this is IVMPoolable)
                        {
                            var poolManager = VMScriptableObjectsPoolingManager.Instance;
                            if (poolManager && !poolManager.DestroyInsteadPool && poolManager.ReturnToPool(item))
                                continue;
                        }

                        // Dispose runs only for external destroys; internal ones destroy the child
                        // without disposing it.
                        if (!InternalDestroy)
                        {
                            if (item is IDisposable disposableItem)
                                disposableItem.Dispose();
                        }

                        DestroyImmediate(item);
                    }
                }

                // Only internal destroys empty the set; otherwise destroyed children stay listed
                // and read as null afterward.
                if (InternalDestroy)
                {
                    Children.Clear();
                }
            }
        }


        protected virtual bool IsVMSSOHierarchyHidden()
        {
            return false;
        }
        
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Runs when deserialization completes; the Children links are rebuilt first, so
            // HandleDeserialization overrides see the restored hierarchy.
            DeserializeHierarchy();
            HandleDeserialization(context);
        }

        protected virtual void HandleDeserialization(System.Runtime.Serialization.StreamingContext context)
        {
        }
        
        protected void DeserializeHierarchy()
        {
            
            if (Parent)
            {
                // Locks the parent and then its Children set, so concurrent adds under the same
                // parent happen one at a time.
                lock (Parent)
                {
                    lock (Parent.Children)
                    {
                        Parent.Children.Add(this);
                    }
                }
            }
        }
    }
}
