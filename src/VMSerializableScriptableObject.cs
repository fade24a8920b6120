/*
 * Saves and restores links between VMSerializableScriptableObject instances by id, through Unity's
 * serialization callbacks. On save, while the static manager is saving, OnBeforeSerialize reflects
 * over marked fields and properties. It registers each referenced object with the manager and
 * stores the returned id (or a JSON id list or map for lists and dictionaries) in the Serialized
 * dictionary, keyed by member name. On load, OnAfterDeserialize reads those entries back and
 * records every pending id in a DeserializingInProcess table before asking the manager for the
 * object. OnDeserializedReference and OnDeserializationFail then fill members in, null them or
 * drop their elements as ids come back. Once nothing is pending, the object is put on the
 * manager's AfterDeserializeList. The manager and the Zenject-based generic factory are static,
 * shared by every instance, and are set through the static setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Zenject;
using UnityEngine;

using Newtonsoft.Json;

namespace IXRANEX
{
    /// <summary>
    /// Subclasses mark the members to save with the Serializable attribute; everything else here
    /// works on those members by reflection.
    /// </summary>
    public class VMSerializableScriptableObject : VMScriptableObject, ISerializationCallbackReceiver, IDeserializedReferenceCallbackReceiver
    {
        /// <summary>
        /// Shared by every instance; null until SetGenericFactory is called, and the GenericFactory
        /// property just returns it.
        /// </summary>
        private static VMGenericFactory _GenericFactory;
        /// <summary>
        /// Cached base type for member type checks; IsSubclassOf is false for the type itself, so
        /// each check also compares for equality.
        /// </summary>
        private static Type SerializeType = typeof(VMSerializableScriptableObject);

        // ---------------------------------------------------------------------------------
        // ---- Вся магия тут----- РАБОТА НАД ДЕСЕРИАЛИЗАЦИЕЙ
        // ---------------------------------------------------------------------------------

        // Здесь хранится вся необходимая информация, чтобы десериализовать Serializable поля VMSerializableScriptableObject
        [NonSerialized, HideInInspector]
        private DeserializingInProcess WaitingForDeserialization;

        /// <summary>
        /// Shared by every instance; while it is null, both serialization hooks do nothing beyond
        /// the base class.
        /// </summary>
        private static VMSerializationManager _SerializationManager;

        protected VMGenericFactory GenericFactory
        {
            get { return _GenericFactory; }
        }
        protected VMScriptableObjectsPoolingManager PoolingManager
        {
            get { return VMScriptableObjectsPoolingManager.Instance; }
        }

        public static void SetGenericFactory(VMGenericFactory genericFactory)
        {
            _GenericFactory = genericFactory;
        }

        protected VMSerializationManager SerializationManager
        {
            get { return _SerializationManager; }
        }

        protected virtual bool CanHaveChildren { get { return true; } }

        public static void SetSerializationManager(VMSerializationManager serializationManager)
        {
            _SerializationManager = serializationManager;
        }

        /// <summary>
        /// Diagnostic for after loading: logs this object's name, the number of distinct ids it
        /// still waits for and each waiting entry; prints nothing if nothing is pending or loading
        /// never started for it.
        /// </summary>
        public void PrintWaitingForDeserialization()
        {
            if (WaitingForDeserialization != null && WaitingForDeserialization.IsWaiting())
            {
                Debug.LogError("WaitingForDeserialization for object: " + name);
                Debug.LogError("WaitingForDeserialization count: " + WaitingForDeserialization.GetWaitingCount());
                WaitingForDeserialization.PrintWaitings();
            }
        }

        // При загрузке сцены Unity находит все объекты VMSerializableScriptableObject автоматически(!) и вызывает этот метод. Если SerializationManager в режиме загрузки - начинает процесс загрузки
        protected override void OnAfterDeserialize()
        {
            // The base hook runs first; the rest only happens while the static manager is in
            // loading mode.
            base.OnAfterDeserialize();
            var manager = SerializationManager;
            if (manager != null && manager.Loading)
            {
                // A fresh pending table for each load. InOnAfterDeserialize stays true during the
                // member loops, so if a reference resolves while they run, the table does not add
                // this object to AfterDeserializeList early; that is done once after the loops.
                WaitingForDeserialization = new DeserializingInProcess { InOnAfterDeserialize = true };
                // GameObjectName is inherited and becomes the Unity object name used in the error
                // messages below.
                name = GameObjectName;

                // The manager decides which fields count; generic ones that are neither list nor
                // dictionary are skipped, and every non-generic one is treated as a single
                // reference.
                var serializable = manager.GetSerializableFields(this);
                foreach (var s in serializable)
                {
                    if (s.IsGeneric)
                    {
                        if (s.IsList)
                        {
                            DeserializeList(s.Info);
                        }
                        else if (s.IsDictionary)
                        {
                            DeserializeDictionary(s.Info);
                        }
                    }
                    else
                    {
                        DeserializeReference(s.Info);
                    }
                }

                // Properties are always single references; there is no list or dictionary handling
                // for them.
                var serializableProperties = manager.GetSerializableProperties(this);
                foreach (var prop in serializableProperties)
                {
                    DeserializeReference(prop);
                }

                // Clearing the flag hands completion over to DeserializingInProcess: from now on,
                // the last resolved or failed id adds this object to AfterDeserializeList.
                WaitingForDeserialization.InOnAfterDeserialize = false;
                // If every id resolved during the loops, or there were none, completion is
                // recorded here instead.
                if (!WaitingForDeserialization.IsWaiting())
                {
                    manager.AfterDeserializeList.Add(this);
                }

                // Reports this object under its own serialization id, whether or not its own
                // members are complete yet.
                manager.OnDeserializedAsReference(GetSerializationID(), this);
            }
        }

        /// <summary>
        /// Resolves one reference field. A missing key is logged and then handled like an empty id,
        /// so the field becomes null; a declared type outside the VMSerializableScriptableObject
        /// hierarchy is also nulled.
        /// </summary>
        private void DeserializeReference(FieldInfo field)
        {
            string referenceId = "";
            try
            {
                referenceId = Serialized[field.Name];
            }
            catch (KeyNotFoundException)
            {
                Debug.LogError("IXRANEX.Serializable.DeserializeReference - [" + name + "] doesn't contains field: " + field.Name);
            }

            if (string.IsNullOrEmpty(referenceId))
            {
                field.SetValue(this, null);
                return;
            }

            if (field.FieldType != SerializeType
                && !field.FieldType.IsSubclassOf(SerializeType))
            {
                Debug.LogError("IXRANEX.Serialize.DeserializeReference field [" + field.Name + "] is not subclass of IXRANEX.Serialize");
                field.SetValue(this, null);
                return;
            }

            // The waiting entry is registered before asking the manager so that a callback
            // arriving during TryToGetReference finds it; in the other order, OnReference would
            // only log that nobody is waiting and the field would not be set by that callback.
            WaitingForDeserialization.Add(Serialized[field.Name], new DeserializingReference(field));

            // Results reach this object only through OnDeserializedReference or
            // OnDeserializationFail, which forward to the pending table.
            SerializationManager.TryToGetReference(this, Serialized[field.Name]);
        }

        /// <summary>
        /// Same steps as the field overload; the pending entry keeps the PropertyInfo, so the value
        /// is written through the property setter.
        /// </summary>
        private void DeserializeReference(PropertyInfo property)
        {
            string referenceId = "";
            try
            {
                referenceId = Serialized[property.Name];
            }
            catch (KeyNotFoundException)
            {
                Debug.LogError("IXRANEX.Serializable.DeserializeReference - [" + name + "] doesn't contains field: " + property.Name);
            }

            if (string.IsNullOrEmpty(referenceId))
            {
                property.SetValue(this, null);
                return;
            }

            if (property.PropertyType != SerializeType
                && !property.PropertyType.IsSubclassOf(SerializeType))
            {
                Debug.LogError("IXRANEX.Serialize.DeserializeReference field [" + property.Name + "] is not subclass of IXRANEX.Serialize");
                property.SetValue(this, null);
                return;
            }

            WaitingForDeserialization.Add(Serialized[property.Name], new DeserializingReference(property));

            SerializationManager.TryToGetReference(this, Serialized[property.Name]);
        }

        /// <summary>
        /// Rebuilds a list field from a JSON array of ids. Unlike the single-reference case, a
        /// missing key only logs and leaves the field unchanged; an empty string sets it to null.
        /// </summary>
        private void DeserializeList(FieldInfo field)
        {
            if (!Serialized.ContainsKey(field.Name))
            {
                Debug.LogError("IXRANEX.Serializable.DeserializeList - [" + name + "] doesn't contains field: " + field.Name);
                return;
            }

            string serializedListJson = Serialized[field.Name];

            if (string.IsNullOrEmpty(serializedListJson))
            {
                field.SetValue(this, null);
                return;
            }

            // JsonUtility needs a wrapper object, so the ids are read into SerializationList,
            // matching what SerializeList wrote.
            SerializationList serializedList = new SerializationList();
            JsonUtility.FromJsonOverwrite(serializedListJson, serializedList);

            // One tracker is shared by every id of this list, so a repeated id puts the same
            // tracker in that id's waiting list more than once.
            var deserialization = new DeserializingList(field, serializedList);

            foreach (var id in serializedList.List)
            {
                if (!string.IsNullOrEmpty(id))
                {
                    WaitingForDeserialization.Add(id, deserialization);
                    SerializationManager.TryToGetReference(this, id);
                }
                else
                {
                    // Empty ids stand for null elements; counting them lets CheckField tell when
                    // the list is complete without waiting on them.
                    deserialization.EmptyElementsCount++;
                }
            }
            // Covers lists that need no lookups, such as an empty list (0 == 0) or one with only
            // empty ids, and lists whose ids all resolved during the loop; otherwise the tracker
            // assigns the field later.
            deserialization.CheckField(this);
        }

        /// <summary>
        /// Dictionary counterpart of DeserializeList: the JSON holds key-to-id pairs, only the
        /// values are looked up, and the keys stay strings.
        /// </summary>
        private void DeserializeDictionary(FieldInfo field)
        {
            if (!Serialized.ContainsKey(field.Name))
            {
                Debug.LogError("IXRANEX.Serializable.DeserializeDictionary - - [" + name + "] doesn't contains field: " + field.Name);
                return;
            }

            string serializedDictionaryJson = Serialized[field.Name];

            if (string.IsNullOrEmpty(serializedDictionaryJson))
            {
                field.SetValue(this, null);
                return;
            }

            SerializationDictionary serializedDictionary = new SerializationDictionary();
            JsonUtility.FromJsonOverwrite(serializedDictionaryJson, serializedDictionary);

            // Same shared tracker and empty-id counting as the list case; an id used under several
            // keys is added once per key.
            var deserialization = new DeserializingDictionary(field, serializedDictionary);

            foreach (var id in serializedDictionary.Values)
            {
                if (!string.IsNullOrEmpty(id))
                {
                    WaitingForDeserialization.Add(id, deserialization);
                    SerializationManager.TryToGetReference(this, id);
                }
                else
                {
                    deserialization.EmptyElementsCount++;
                }
            }
            deserialization.CheckField(this);
        }

        /// <summary>
        /// JSON wrapper for a list of ids, since JsonUtility cannot write a bare list at top level.
        /// </summary>
        [Serializable]
        class SerializationList
        {
            [SerializeField]
            public List<string> List = new List<string>();
        }

        /// <summary>
        /// String key to string id map, written as JSON for dictionary fields.
        /// </summary>
        [Serializable]
        class SerializationDictionary : SerializableDictionary<string, string>
        {
        }

        /// <summary>
        /// Base for the trackers stored in the pending table; each receives OnReference or OnFail
        /// once for every time it was added under that id.
        /// </summary>
        abstract class Deserializing
        {
            /// <summary>
            /// Exactly one of Field and Property is set; list and dictionary trackers only use
            /// Field.
            /// </summary>
            public FieldInfo Field; // either that
            public PropertyInfo Property; // or that

            public int ReferencesCount;
            /// <summary>
            /// Counts OnReference calls for an id already in References, i.e. repeated ids in a
            /// list or shared values in a dictionary.
            /// </summary>
            public int MoreSerializationsCount;

            public abstract void OnReference(string id, VMSerializableScriptableObject reference, VMSerializableScriptableObject parent);
            public abstract void OnFail(string id, VMSerializableScriptableObject parent);
        }

        /// <summary>
        /// Collects resolved list elements by id and builds the list once every slot is accounted
        /// for.
        /// </summary>
        class DeserializingList : Deserializing
        {
            public SerializationList SerializedList;
            public Dictionary<string, VMSerializableScriptableObject> References = new Dictionary<string, VMSerializableScriptableObject>();

            public int EmptyElementsCount;

            public DeserializingList(FieldInfo field, SerializationList serializedList)
            {
                Field = field;
                SerializedList = serializedList;
            }

            /// <summary>
            /// The first call for an id stores the object; later calls for the same id come from
            /// repeated ids and only bump MoreSerializationsCount, so each slot is counted once.
            /// Example: for ids a, empty, a, after the first call 1 + 0 + 1 = 2, after the second 1
            /// + 1 + 1 = 3, which equals the length, and the list becomes [a, null, a].
            /// </summary>
            public override void OnReference(string id, VMSerializableScriptableObject reference, VMSerializableScriptableObject parent)
            {
                if (References.ContainsKey(id))
                {
                    MoreSerializationsCount++;
                }
                else
                {
                    References.Add(id, reference);
                    ReferencesCount++;
                }

                CheckField(parent);
            }

            /// <summary>
            /// A failed id is dropped from the list rather than stored as null. Remove takes out
            /// one occurrence, and a repeated id gets one OnFail per occurrence. Example: for ids
            /// a, b with b failing, the list shrinks to [a] and the field becomes a one-element
            /// list once a resolves.
            /// </summary>
            public override void OnFail(string id, VMSerializableScriptableObject parent)
            {
                Debug.LogError(string.Format("DeserializingList.OnFail: ParentName[{0}] ParentType[{1}] Field[{2}] id[{3}]", parent.name, parent.GetType(), Field.Name, id));

                SerializedList.List.Remove(id);

                CheckField(parent);
            }

            /// <summary>
            /// Completion test: distinct resolved ids plus repeats plus empty slots must equal the
            /// remaining id count. The list is built with Activator from the field's own type, so
            /// that type needs a parameterless constructor and must implement IList; slots keep the
            /// serialized order.
            /// </summary>
            public void CheckField(VMSerializableScriptableObject parent)
            {
                if (References.Count + MoreSerializationsCount + EmptyElementsCount == SerializedList.List.Count)
                {
                    var list = (IList)Activator.CreateInstance(Field.FieldType);

                    foreach (var id in SerializedList.List)
                    {
                        if (string.IsNullOrEmpty(id))
                        {
                            list.Add(null);
                        }
                        else
                        {
                            list.Add(References[id]);
                        }
                    }

                    Field.SetValue(parent, list);
                }
            }
        }

        /// <summary>
        /// Dictionary version of the list tracker: keys come from the serialized map, values from
        /// the resolved objects.
        /// </summary>
        class DeserializingDictionary : Deserializing
        {
            public SerializationDictionary SerializedDictionary;
            public Dictionary<string, VMSerializableScriptableObject> References = new Dictionary<string, VMSerializableScriptableObject>();

            public int EmptyElementsCount;

            public DeserializingDictionary(FieldInfo field, SerializationDictionary serializedDictionary)
            {
                Field = field;
                SerializedDictionary = serializedDictionary;
            }

            /// <summary>
            /// Same counting as the list tracker: one References entry per distinct id, and repeats
            /// counted separately.
            /// </summary>
            public override void OnReference(string id, VMSerializableScriptableObject reference, VMSerializableScriptableObject parent)
            {
                if (References.ContainsKey(id))
                {
                    MoreSerializationsCount++;
                }
                else
                {
                    References.Add(id, reference);
                    ReferencesCount++;
                }

                CheckField(parent);
            }

            /// <summary>
            /// Removes every key mapped to the failed id in one call; further OnFail calls for that
            /// id, one per extra key, find nothing left and only rerun the check. The keys are
            /// copied with ToList so entries can be removed while looping.
            /// </summary>
            public override void OnFail(string id, VMSerializableScriptableObject parent)
            {
                Debug.LogError(string.Format("DeserializingDictionary.OnFail: ParentName[{0}] ParentType[{1}] Field[{2}] id[{3}]", parent.name, parent.GetType(), Field.Name, id));
                foreach (var key in SerializedDictionary.Keys.ToList())
                {
                    if (SerializedDictionary[key] == id)
                    {
                        Debug.LogError(string.Format("DeserializingDictionary.OnFail: key[{0}]", key));
                        SerializedDictionary.Remove(key);
                    }
                }

                CheckField(parent);
            }

            /// <summary>
            /// Completes when resolved ids, repeats and empty values add up to the remaining entry
            /// count; the field's type is created with Activator and must implement IDictionary and
            /// accept string keys.
            /// </summary>
            public void CheckField(VMSerializableScriptableObject parent)
            {
                if (References.Count + MoreSerializationsCount + EmptyElementsCount == SerializedDictionary.Count)
                {
                    var dictionary = (IDictionary)Activator.CreateInstance(Field.FieldType);
                    foreach (var key in SerializedDictionary.Keys)
                    {
                        var id = SerializedDictionary[key];
                        if (string.IsNullOrEmpty(id))
                        {
                            dictionary.Add(key, null);
                        }
                        else
                        {
                            dictionary.Add(key, References[id]);
                        }
                    }

                    Field.SetValue(parent, dictionary);
                }
            }
        }

        /// <summary>
        /// Tracker for a single field or property; it writes the member directly on each result and
        /// takes no part in counting.
        /// </summary>
        class DeserializingReference : Deserializing
        {
            bool IsField;
            public DeserializingReference(FieldInfo field)
            {
                IsField = true;
                Field = field;
            }

            public DeserializingReference(PropertyInfo property)
            {
                IsField = false;
                Property = property;
            }

            public override void OnReference(string id, VMSerializableScriptableObject reference, VMSerializableScriptableObject parent)
            {
                if (IsField)
                {
                    Field.SetValue(parent, reference);
                }
                else
                {
                    Property.SetValue(parent, reference);
                }
            }

            /// <summary>
            /// A failed lookup leaves the member null and is logged with the parent's name and
            /// type.
            /// </summary>
            public override void OnFail(string id, VMSerializableScriptableObject parent)
            {
                if (IsField)
                {
                    Debug.LogError(string.Format("DeserializingReference.OnFail: ParentName[{0}] ParentType[{1}] Field[{2}] id[{3}]", parent.name, parent.GetType(), Field.Name, id));
                    Field.SetValue(parent, null);
                }
                else
                {
                    Debug.LogError(string.Format("DeserializingReference.OnFail: ParentName[{0}] ParentType[{1}] Property[{2}] id[{3}]", parent.name, parent.GetType(), Property.Name, id));
                    Property.SetValue(parent, null);
                }
            }
        }

        // ---------------------------------------------------------------------------------
        // Здесь хранится вся необходимая информация, чтобы десериализовать Serializable поля VMSerializableScriptableObject
        // Всю магию производит наш любимый Dictionary
        class DeserializingInProcess
        {
            // Словарь ожиданий
            // Ключом является id VMSerializableScriptableObject который должен быть десериализован
            Dictionary<string, List<Deserializing>> Waiting = new Dictionary<string, List<Deserializing>>();

            /// <summary>
            /// True only while OnAfterDeserialize is still registering members; while it is set,
            /// the table does not add the parent to AfterDeserializeList.
            /// </summary>
            public bool InOnAfterDeserialize;

            /// <summary>
            /// Several trackers can wait on one id: different members pointing at the same object,
            /// or one list or dictionary tracker added more than once.
            /// </summary>
            public void Add(string id, Deserializing deserializing)
            {
                List<Deserializing> waitingList;
                if (Waiting.TryGetValue(id, out waitingList))
                {
                    waitingList.Add(deserializing);
                }
                else
                {
                    waitingList = new List<Deserializing> { deserializing };
                    Waiting[id] = waitingList;
                }
            }

            /// <summary>
            /// Delivers a resolved object to every tracker waiting on the id, then drops the id.
            /// When the table empties outside OnAfterDeserialize, the parent is complete and goes
            /// on the manager's AfterDeserializeList.
            /// </summary>
            public void OnReference(string id, VMSerializableScriptableObject reference, VMSerializableScriptableObject parent)
            {
                List<Deserializing> waitingList = null;
                if (Waiting.TryGetValue(id, out waitingList))
                {
                    foreach (var field in waitingList)
                    {
                        field.OnReference(id, reference, parent);
                    }

                    // Once removed, a later callback for the same id only logs a warning.
                    Waiting.Remove(id);

                    if (Waiting.Count == 0)
                    {
                        if (!InOnAfterDeserialize)
                        {
                            // reference.SerializationManager and parent.SerializationManager both
                            // read the same static field.
                            reference.SerializationManager.AfterDeserializeList.Add(parent);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("VMSerializable.WaitingForDeserialization.OnReference: Nobody is waiting for [" + id + "]");
                }
            }

            /// <summary>
            /// Same bookkeeping as OnReference for a failed id, so a failure also counts towards
            /// completion.
            /// </summary>
            public void OnFail(string id, VMSerializableScriptableObject parent)
            {
                List<Deserializing> waitingList = null;
                if (Waiting.TryGetValue(id, out waitingList))
                {
                    foreach (var field in waitingList)
                    {
                        field.OnFail(id, parent);
                    }

                    Waiting.Remove(id);

                    if (Waiting.Count == 0)
                    {
                        if (!InOnAfterDeserialize)
                        {
                            parent.SerializationManager.AfterDeserializeList.Add(parent);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("VMSerializable.WaitingForDeserialization.OnFail: Nobody is waiting for [" + id + "]");
                }
            }

            public bool IsWaiting()
            {
                return Waiting.Count != 0;
            }

            /// <summary>
            /// Number of distinct ids still pending, not of members waiting on them.
            /// </summary>
            public int GetWaitingCount()
            {
                return Waiting.Count;
            }

            /// <summary>
            /// Logs each pending id with its tracker list and, for each tracker, the Field it
            /// holds.
            /// </summary>
            public void PrintWaitings()
            {
                foreach (var waiting in Waiting)
                {
                    Debug.LogError(waiting.Key + " - " + waiting.Value);
                    if (waiting.Value != null)
                    {
                        foreach (var v in waiting.Value)
                        {
                            Debug.LogError(string.Format("Deserializing[{0}] Field[{1}] FieldName[{2}]", v, v.Field, v.Field.Name));
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------
        // ---- // РАБОТА НАД ДЕСЕРИАЛИЗАЦИЕЙ
        // ---------------------------------------------------------------------------------


        // ---------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------
        // ----- ВАЖНО! ДЕСЕРИАЛИЗАЦИЯ ZENJECTA

        // --------- Factories
        public class VMGenericFactory : PlaceholderFactory<System.Type, bool, Type, object, VMSerializableScriptableObject>
        {
            /// <summary>
            /// Zenject container passed in at construction; only the resolve, unbind and rebind
            /// helpers use it directly.
            /// </summary>
            DiContainer _container;
            public VMGenericFactory(DiContainer container)
            {
                _container = container;
            }

            /// <summary>
            /// Each Create and CreateAndBind overload calls the inherited factory Create with four
            /// values: the concrete type, whether to bind, the type to bind under, and an id (null
            /// here). The result is cast to T, which throws InvalidCastException if it is not a T.
            /// </summary>
            public T Create<T>() where T : VMSerializableScriptableObject
            {
                return (T)Create(typeof(T), false, typeof(T), null);
            }

            /// <summary>
            /// Same as Create&lt;T&gt;(), then SetParent attaches the new object to parent.
            /// </summary>
            public T Create<T>(VMSerializableScriptableObject parent) where T : VMSerializableScriptableObject
            {
                Type fieldType = typeof(T);
                var newSO = (T)Create(fieldType, false, fieldType, null);
                newSO.SetParent(parent);
                return newSO;
            }

            /// <summary>
            /// Also passes parentGroupName on to SetParent.
            /// </summary>
            public T Create<T>(VMSerializableScriptableObject parent, string parentGroupName) where T : VMSerializableScriptableObject
            {
                Type fieldType = typeof(T);
                var newSO = (T)Create(fieldType, false, fieldType, null);
                newSO.SetParent(parent, parentGroupName);
                return newSO;
            }

            /// <summary>
            /// Passes true for binding, with T itself as the bind type.
            /// </summary>
            public T CreateAndBind<T>() where T : VMSerializableScriptableObject
            {
                Type fieldType = typeof(T);
                return (T)Create(fieldType, true, fieldType, null);
            }

            public T CreateAndBind<T>(VMSerializableScriptableObject parent) where T : VMSerializableScriptableObject
            {
                Type fieldType = typeof(T);
                var newSO = (T)Create(fieldType, true, fieldType, null);
                newSO.SetParent(parent);
                return newSO;
            }

            /// <summary>
            /// TBind lets the object be created as T but passed on under another type; it has no
            /// constraint here.
            /// </summary>
            public T CreateAndBind<T, TBind>(VMSerializableScriptableObject parent) where T : VMSerializableScriptableObject
            {
                var newSO = (T)Create(typeof(T), true, typeof(TBind), null);
                newSO.SetParent(parent);
                return newSO;
            }

            public T CreateAndBind<T, TBind>(VMSerializableScriptableObject parent, string parentGroupName) where T : VMSerializableScriptableObject
            {
                var newSO = (T)Create(typeof(T), true, typeof(TBind), null);
                newSO.SetParent(parent, parentGroupName);
                return newSO;
            }

            /// <summary>
            /// Forwards id as the fourth value; UnbindId&lt;T&gt; takes the same kind of id on the
            /// container side.
            /// </summary>
            public T CreateAndBindWithId<T>(VMSerializableScriptableObject parent, object id) where T : VMSerializableScriptableObject
            {
                Type fieldType = typeof(T);
                var newSO = (T)Create(fieldType, true, fieldType, id);
                newSO.SetParent(parent);
                return newSO;
            }

            public T CreateAndBindWithId<T, TBind>(VMSerializableScriptableObject parent, object id) where T : VMSerializableScriptableObject
            {
                var newSO = (T)Create(typeof(T), true, typeof(TBind), id);
                newSO.SetParent(parent);
                return newSO;
            }

            /// <summary>
            /// Bypasses the factory and resolves T straight from the container.
            /// </summary>
            public T CreateByResolve<T>()
            {
                return _container.Resolve<T>();
            }

            /// <summary>
            /// Returns the container's result, which tells whether a binding was removed.
            /// </summary>
            public bool Unbind<T>()
            {
                return _container.Unbind<T>();
            }

            public bool UnbindId<T>(object id)
            {
                return _container.UnbindId<T>(id);
            }

            /// <summary>
            /// Replaces any existing TBind binding with this instance, cached so later resolves get
            /// that same object.
            /// </summary>
            public void Rebind<TBind>(TBind instance) where TBind : VMSerializableScriptableObject
            {
                _container.Rebind<TBind>().FromInstance(instance).AsCached();
            }
        }

        /// <summary>
        /// Plain Zenject placeholder factory for one concrete VMSerializableScriptableObject type,
        /// taking no parameters.
        /// </summary>
        public class TrueGenericFactory<TValue> : PlaceholderFactory<TValue> where TValue : VMSerializableScriptableObject
        { }
        // ----- END ВАЖНО!

        /// <summary>
        /// OnDeserializedCallback is called after (De)serialization is USER created the action
        /// To be work should be bind in:
        ///     Awake();
        /// to be sure it is called after (De)serialization
        /// </summary>
        [System.NonSerialized]
        public Action OnDeserializedAction;
        /// <summary>
        /// Called with an id this object asked for and the loaded object; forwards to the pending
        /// table, which must already exist from OnAfterDeserialize in loading mode.
        /// </summary>
        public void OnDeserializedReference(string id, VMSerializableScriptableObject reference)
        {
            WaitingForDeserialization.OnReference(id, reference, this);
        }

        /// <summary>
        /// Failure counterpart: the waiting members are nulled or their entries dropped, and the id
        /// still counts towards completion.
        /// </summary>
        public void OnDeserializationFail(string id)
        {
            WaitingForDeserialization.OnFail(id, this);
        }

        /// <summary>
        /// By default this only raises OnDeserializedAction; overrides that still want the action
        /// to fire should call base.
        /// </summary>
        protected virtual void OnDeserialized()
        {
            if (OnDeserializedAction != null)
            {
                OnDeserializedAction();
            }
        }

        /// <summary>
        /// Public entry to the protected hook, so code outside the class hierarchy can trigger it.
        /// </summary>
        public void CallOnDeserialized()
        {
            OnDeserialized();
        }

        // ---------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------


        // ---------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------
        // ----- ВАЖНО! СЕРИАЛИЗАЦИЯ
        [HideInInspector, JsonIgnore, SerializeField]
        private VMDict Serialized;

        /// <summary>
        /// Maps member name to stored text: an id for a single reference, or the JSON of the id
        /// list or map for lists and dictionaries.
        /// </summary>
        [System.Serializable]
        public class VMDict : SerializableDictionary<string, string> { }

        /// <summary>
        /// Runs only while the static manager is saving, and rebuilds Serialized by reflection over
        /// instance fields and properties. GetFields on the runtime type does not return private
        /// fields declared on base classes, only that type's fields and inherited non-private ones.
        /// </summary>
        protected override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            if (SerializationManager != null && SerializationManager.Saving)
            {
                var fields = GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                if (Serialized == null)
                {
                    Serialized = new VMDict();
                }
                // Cleared on every save so entries for members that no longer apply do not linger.
                Serialized.Clear();


                foreach (var field in fields)
                {
                    // Only members carrying the Serializable attribute take part; the lookup
                    // includes inherited attributes.
                    if (field.IsDefined(typeof(SerializableAttribute), true))
                    {
                        if (field.FieldType.IsGenericType)
                        {
                            Type genericTypeDefinition = field.FieldType.GetGenericTypeDefinition();
                            // Comparing open generic definitions, this is true only for List<>
                            // fields. Elements must be the base type, a subclass or any interface,
                            // otherwise the field is skipped without a message.
                            if (genericTypeDefinition.IsAssignableFrom(typeof(List<>)))
                            {
                                var arg = field.FieldType.GetGenericArguments()[0];
                                if (arg == SerializeType || arg.IsSubclassOf(SerializeType) || arg.IsInterface)
                                {
                                    SerializeList(field);
                                }
                            }
                            else if (genericTypeDefinition.IsAssignableFrom(typeof(Dictionary<,>)) ||
                                     genericTypeDefinition.IsAssignableFrom(typeof(ConcurrentDictionary<,>)))
                            {
                                // Dictionary and ConcurrentDictionary fields are written without
                                // an element type check; other generic types are ignored.
                                SerializeDictionary(field, GameObjectName);
                            }
                        }
                        else
                        {
                            // Every marked non-generic field is handled as a single reference;
                            // SerializeReference itself rejects wrong types.
                            SerializeReference(field);
                        }
                    }
                }

                // All marked properties are single references, mirroring the load side.
                var properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (var property in properties)
                {
                    if (property.IsDefined(typeof(SerializableAttribute), true))
                    {
                        SerializeReference(property);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the manager's id for the referenced object. A field of the wrong type gets an
        /// empty id, which DeserializeReference turns back into null.
        /// </summary>
        private void SerializeReference(FieldInfo field)
        {
            if (field.FieldType != SerializeType
                && !field.FieldType.IsSubclassOf(SerializeType))
            {
                Debug.LogError("IXRANEX.Serialize.SerializeReference field [" + field.Name + "] is not subclass of IXRANEX.Serialize");
                Serialized.Add(field.Name, "");
                return;
            }

            string id = SerializationManager.RegisterToSerialize((VMSerializableScriptableObject)field.GetValue(this));
            Serialized.Add(field.Name, id);
        }

        /// <summary>
        /// Property version of the same step; the value is read through the getter.
        /// </summary>
        private void SerializeReference(PropertyInfo property)
        {
            if (property.PropertyType != SerializeType
                && !property.PropertyType.IsSubclassOf(SerializeType))
            {
                Debug.LogError("IXRANEX.Serialize.SerializeReference property [" + property.Name + "] is not subclass of IXRANEX.Serialize");
                Serialized.Add(property.Name, "");
                return;
            }

            string id = SerializationManager.RegisterToSerialize((VMSerializableScriptableObject)property.GetValue(this));
            Serialized.Add(property.Name, id);
        }

        /// <summary>
        /// Writes a list field as a JSON id array through SerializationList. An element whose cast
        /// fails is logged and left out, so the saved list can be shorter than the live one.
        /// </summary>
        private void SerializeList(FieldInfo field)
        {
            var list = (IList)field.GetValue(this);

            SerializationList serializedList = new SerializationList();

            foreach (var elem in list)
            {
                try
                {
                    var obj = (VMSerializableScriptableObject)elem;

                    string id = SerializationManager.RegisterToSerialize(obj);

                    serializedList.List.Add(id);
                }
                catch (Exception e)
                {
                    Debug.LogError(
                        e +
                        "\nGetType().Name[" + GetType().Name +
                        "]\ngameObject.name[" + name +
                        "]\nfield.Name[" + field.Name + "]" +
                        elem.ToString() + " " + elem.GetType().ToString() + " " + elem.GetHashCode().ToString()
                        );
                }
            }
            // Stored as JSON so DeserializeList can read it back with
            // JsonUtility.FromJsonOverwrite.
            Serialized.Add(field.Name, JsonUtility.ToJson(serializedList));
        }

        /// <summary>
        /// Writes each entry as its key cast to string plus the manager's id for its value; gName
        /// only feeds the log message. A non-string key or a value that is not a
        /// VMSerializableScriptableObject throws InvalidCastException, since nothing is caught
        /// here.
        /// </summary>
        private void SerializeDictionary(FieldInfo field, string gName)
        {
            var dictionary = (IDictionary)field.GetValue(this);

            SerializationDictionary serializedDictionary = new SerializationDictionary();

            foreach (var key in dictionary.Keys)
            {
                if (dictionary[key]?.GetType() == typeof(List<>))
                {
                    Debug.LogError("You can't serialize List as MonoBehaviour! " + gName + " " + field.Name + " " + dictionary[key].ToString() + " " + dictionary[key].GetType().ToString() + " " + dictionary[key].GetHashCode().ToString());
                }

                var obj = (VMSerializableScriptableObject)dictionary[key];

                string id = SerializationManager.RegisterToSerialize(obj);
                serializedDictionary.Add((string)key, id);
            }

            // Same JSON wrapping as the list case, read back by DeserializeDictionary.
            Serialized.Add(field.Name, JsonUtility.ToJson(serializedDictionary));
        }
        // ---------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------
    }
}
