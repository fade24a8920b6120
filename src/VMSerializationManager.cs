/*
 * Saves and loads a graph of VMSerializableScriptableObject instances as JSON inside .sav files,
 * and manages those files in a per-user folder. Saving starts from root objects: each is written
 * with JsonUtility, and objects they reference are collected through RegisterToSerialize into
 * ToSerializeSet, which is drained in rounds until empty. Every object's JSON and
 * assembly-qualified type are stored in SaveData under its serialization id. A file holds a
 * "META<n>!" header, n bytes of UTF-8 metadata JSON from the injected meta owners, then the
 * SaveData JSON. Loading runs in stages. GetLoad reads the file into the static serializedData,
 * and LoadFromFile parses it into Data and starts LoadCoroutine. LoadCoroutine overwrites the
 * roots, then keeps creating objects for ids requested through TryToGetReference until no requests
 * remain or ten rounds have passed.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace IXRANEX
{
    /// <summary>
    /// A ScriptableObject asset whose dependencies arrive by Zenject injection. The static fields
    /// below are shared by every instance of the asset, while Data and the tracking dictionaries
    /// belong to each instance.
    /// </summary>
    [CreateAssetMenu(fileName = "VMSerializationManager", menuName = "IXRANEX/Serialization Manager")]
    public class VMSerializationManager : VMScriptableObject
    {
        /// <summary>
        /// Prefix of the file header. The header is the tag, the metadata length in bytes as
        /// decimal text, then '!'. For example, 57 bytes of metadata give "META57!".
        /// </summary>
        const string META_TAG = "META";
        /// <summary>
        /// Appended to every save name when building paths. GetLoad strips it from requested names,
        /// so callers may pass a name with or without it.
        /// </summary>
        const string SAVE_EXTENSION = ".sav";
        /// <summary>
        /// Full SaveData JSON. CoroutineSave and Save(toFile) write it and SaveFile writes it to
        /// disk. On the load side GetLoad, PreloadData and DoLoadGame set it, and LoadFromFile
        /// parses it. Because it is static, one pending value is shared by all instances.
        /// </summary>
        static string serializedData;
        /// <summary>
        /// Version read from the metadata during GetLoad. It stays 0 when the file has no metadata,
        /// no SaveVersion key or an unparsable value. Any difference from SaveVersion triggers the
        /// repair hooks before and after the load.
        /// </summary>
        static int serializedDataVersion;
        /// <summary>
        /// Metadata JSON produced by SerializeMetaData and written by SaveFile, so
        /// SerializeMetaData has to run first on each save.
        /// </summary>
        private string serializedMetaData;
        /// <summary>
        /// Written into every save's metadata and compared with serializedDataVersion on load.
        /// </summary>
        public static int SaveVersion = 1;
        /// <summary>
        /// Objects already materialised during the current load, keyed by serialization id. It is
        /// filled by OnDeserializedAsReference, consulted by TryToGetReference, and cleared at the
        /// start of every save and load.
        /// </summary>
        private Dictionary<string, VMSerializableScriptableObject> Deserialized = new Dictionary<string, VMSerializableScriptableObject>();
        /// <summary>
        /// Pending reference requests: id mapped to the receivers still waiting for that object.
        /// Load rounds keep running while this is non-empty, and OnDeserializedAsReference removes
        /// an id once its object arrives.
        /// </summary>
        private Dictionary<string, List<IDeserializedReferenceCallbackReceiver>> NotifyWhenDeserialized = new Dictionary<string, List<IDeserializedReferenceCallbackReceiver>>();

        /// <summary>
        /// The whole save payload. One JSON blob per object, its type name, the instance-to-id
        /// mapping and the list of root ids, all serialised with JsonUtility.
        /// </summary>
        [Serializable]
        public class SaveData
        {
            // front; it contains key (id) which is needed to choose correct json
            [SerializeField]
            public string MainId;
            /// <summary>
            /// Unity instance id mapped to serialization id. RegisterToSerialize uses it so each
            /// instance is queued at most once per save, and Serialize records an entry for every
            /// object it writes.
            /// </summary>
            [SerializeField]
            public InstanceId2SerializeIdDictionary InstanceId2SerializeId = new InstanceId2SerializeIdDictionary();
            [System.Serializable]
            public class InstanceId2SerializeIdDictionary : SerializableDictionary<int, string> { };
            /// <summary>
            /// Serialization id mapped to that object's JsonUtility JSON. Load methods read it when
            /// overwriting or creating objects.
            /// </summary>
            [SerializeField]
            public SerializeId2JsonDictionary SerializeId2Json = new SerializeId2JsonDictionary();
            [System.Serializable]
            public class SerializeId2JsonDictionary : SerializableDictionary<string, string> { };
            /// <summary>
            /// Serialization id mapped to the assembly-qualified type name, which Type.GetType
            /// resolves on load to know what to create.
            /// </summary>
            [SerializeField]
            public SerializeId2TypeDictionary SerializeId2Type = new SerializeId2TypeDictionary();
            [System.Serializable]
            public class SerializeId2TypeDictionary : SerializableDictionary<string, string> { };
            /// <summary>
            /// Ids of the objects passed as roots to CoroutineSave, in that order. LoadCoroutine
            /// overwrites these first, before resolving any references.
            /// </summary>
            [SerializeField]
            public List<string> RootsId = new List<string>();
        }

        /// <summary>
        /// String key/value metadata stored ahead of the save data. The keys used here are
        /// SaveVersion, Compressed, CustomName and SaveType. Owners may add others through their
        /// Meta.
        /// </summary>
        [Serializable]
        public class SaveDataMeta
        {
            [SerializeField]
            public SerializeMetaDictionary Meta= new SerializeMetaDictionary();
            [System.Serializable]
            public class SerializeMetaDictionary : SerializableDictionary<string, string> { };
        }

        /// <summary>
        /// Host for every coroutine started here: saving, LoadCoroutine and the nested
        /// DoCoroutineLoad.
        /// </summary>
        [Inject] public VMSerializationController Controller;

        /// <summary>
        /// Supplies the roots for Save(string, ESaveType, Action). In LoadCoroutine it is asked for
        /// the existing root object of each stored type, and it is overwritten itself when it has
        /// none.
        /// </summary>
        [SerializeField]
        [Inject]
        private ISerializableRootsProvider RootsProvider = null;
        /// <summary>
        /// Creates a fresh instance of a stored type for each pending id during loading, and for
        /// Load(string, Type).
        /// </summary>
        [Inject]
        private VMSerializableScriptableObject.VMGenericFactory GenericFactory;

        // saving & loading
        public bool Saving = false;
        /// <summary>
        /// True while one of the load methods is running. It is cleared when that method finishes.
        /// </summary>
        public bool Loading = false;
        List<Component> components = new List<Component>();
        /// <summary>
        /// Snapshot of the pending ids for one load round. Iterating a copy matters because
        /// OnDeserializedAsReference removes entries from NotifyWhenDeserialized while the round is
        /// creating objects.
        /// </summary>
        List<string> toDeserialize = new List<string>();
        GameObject[] gameObjects = new GameObject[]{};
        /// <summary>
        /// Meta owners contribute keys to saved metadata and can veto a load in GetLoad through
        /// CheckConsistency.
        /// </summary>
        [SerializeField, Inject(Optional = true)]
        private List<VMIMetaOwner> metaOwners;

        /// <summary>
        /// Name of the last file GetLoad was asked for, stored after the extension is stripped and
        /// before the file is read. It is set even when the load is later refused.
        /// </summary>
        public string LastLoadRequestFileName { get; private set; }

        [SerializeField] private string serializablesSceneName = "VMSerializableGameObjectsPool";

        [SerializeField]
        public VMSerializationManager.SaveData Data;
        /// <summary>
        /// Open generic definitions used by GetSerializableFields to classify fields. They are
        /// compared against each field's own generic definition.
        /// </summary>
        System.Type SerializableType = typeof (VMSerializableScriptableObject);
        System.Type ListType = typeof (List<>);
        System.Type DictionaryType = typeof (Dictionary<,>);
        System.Type ConcurrentDictionaryType= typeof (ConcurrentDictionary<,>);

        /// <summary>
        /// Per-type reflection results. They are filled on first request and never cleared, so each
        /// type is scanned once.
        /// </summary>
        Dictionary<Type, List<SerializableField>> SerializableFieldsCache = new Dictionary<Type, List<SerializableField>>();
        Dictionary<Type, List<PropertyInfo>> SerializablePropertyCache = new Dictionary<Type, List<PropertyInfo>>();
        Dictionary<string, Component> serializableId2Component = new Dictionary<string, Component>();

        /// <summary>
        /// Id-to-type lookups for the current Data. It is cleared at the start of DoLoad and
        /// DoCoroutineLoad because ids can map to other types in another save.
        /// </summary>
        Dictionary<string, Type> serializeId2TypeCache = new Dictionary<string, Type>();

        private static bool isStarted;
        /// <summary>
        /// Static map from each serializable type found in the scene to a list of saved components.
        /// GetSerializables empties the lists and adds keys.
        /// </summary>
        private static Dictionary<Type, List<SavedComponent>> type2savedComponents = new Dictionary<Type, List<SavedComponent>>();
        private static Type SerializeType = typeof(VMSerializableScriptableObject);

        /// <summary>
        /// Fills the static types array with the types in this assembly whose short Name appears in
        /// typeNames and that derive from VMSerializableScriptableObject. Matching is by Name
        /// alone, so namespaces are ignored.
        /// </summary>
        private static void SetTypes()
        {
            types = Assembly.GetAssembly(typeof(VMSerializationManager)).GetTypes().Where(a => typeNames.Contains(a.Name) && a.IsSubclassOf(typeof(VMSerializableScriptableObject))).ToArray();
        }
        /// <summary>
        /// Empties every existing list in type2savedComponents but keeps the keys. It then adds an
        /// empty list for the type of each live VMSerializableScriptableObject, unless the type's
        /// Name is in typeNameNotToSerialize or the type is already a key.
        /// </summary>
        private void GetSerializables()
        {
            foreach(KeyValuePair<Type, List<SavedComponent>> attached in type2savedComponents)
            {
                attached.Value.Clear();
            }
            foreach (VMSerializableScriptableObject s in FindObjectsOfType<VMSerializableScriptableObject>())
            {
                Type t = s.GetType();
                if (!typeNameNotToSerialize.Contains(t.Name) && !type2savedComponents.ContainsKey(t))
                {
                    type2savedComponents[t] = new List<SavedComponent>();
                }
            }
        }
        /// <summary>
        /// Clears the fields and properties declared directly on the component's own type.
        /// DeclaredOnly leaves inherited members untouched. "name" is kept and "tag" becomes
        /// "Untagged". Generic List, Dictionary and ConcurrentDictionary members keyed by or
        /// holding VMSerializableScriptableObject types are replaced with new empty collections.
        /// Other generic members keep their value. Every non-generic member is set to null.
        /// </summary>
        static void ResetComponent(Component component)
        {
            BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Type type = component.GetType();
            foreach (var field in type.GetFields(flags))
            {
                if (field.Name != "name")
                {
                    if (field.Name == "tag")
                    {
                        field.SetValue(component, "Untagged");
                    }
                    else if (field.FieldType.IsGenericType)
                    {
                        Type genericType = field.FieldType.GetGenericTypeDefinition();
                        Type listType = typeof(List<>);
                        Type dictionaryType = typeof(Dictionary<,>);
                        Type concurrentDictionaryType = typeof(ConcurrentDictionary<,>);

                        // Compares open generic definitions, so a field declared as List<T> takes
                        // this branch.
                        if (genericType.IsAssignableFrom(listType))
                        {
                            Type valuesType = field.FieldType.GetGenericArguments()[0];
                            // Only lists whose element type is VMSerializableScriptableObject or a
                            // subclass are emptied. A List<int> field keeps its contents.
                            if (valuesType == SerializeType || valuesType.IsSubclassOf(SerializeType))
                            {
                                // The new list uses the field's exact element type, so it can be
                                // assigned back through reflection.
                                var emptyList = Activator.CreateInstance(listType.MakeGenericType(new Type[] { valuesType }));
                                field.SetValue(component, emptyList);
                            }
                        }
                        else if (genericType.IsAssignableFrom(dictionaryType))
                        {
                            Type[] dictTypes = field.FieldType.GetGenericArguments();
                            Type keyType = dictTypes[0];
                            Type valueType = dictTypes[1];
                            // Only the key type decides. Dictionary<X, int> with X a serializable
                            // subclass is replaced, while Dictionary<string, X> keeps its entries.
                            if (keyType == SerializeType || keyType.IsSubclassOf(SerializeType))
                            {
                                var dictionary = Activator.CreateInstance(dictionaryType.MakeGenericType(new Type[] { keyType, valueType }));
                                field.SetValue(component, dictionary);
                            }
                        }
                        else if (genericType.IsAssignableFrom(concurrentDictionaryType))
                        {
                            Type[] dictTypes = field.FieldType.GetGenericArguments();
                            Type keyType = dictTypes[0];
                            Type valueType = dictTypes[1];
                            if (keyType == SerializeType || keyType.IsSubclassOf(SerializeType))
                            {
                                var dictionary = Activator.CreateInstance(concurrentDictionaryType.MakeGenericType(new Type[] { keyType, valueType }));
                                field.SetValue(component, dictionary);
                            }
                        }
                    }
                    else
                    {
                        // Every non-generic field other than name and tag is set to null,
                        // including references to other objects.
                        field.SetValue(component, null);
                    }
                }
            }
            // Same rules for declared properties, but read-only properties are skipped because
            // SetValue would fail on them.
            foreach (var property in type.GetProperties(flags))
            {
                if (property.Name != "name" && property.CanWrite)
                {
                    if (property.Name == "tag")
                    {
                        property.SetValue(component, "Untagged", null);
                    }
                    else if (property.PropertyType.IsGenericType)
                    {
                        Type propertyType= property.PropertyType;
                        Type genericType = propertyType.GetGenericTypeDefinition();
                        Type listType = typeof(List<>);
                        Type dictionaryType = typeof(Dictionary<,>);
                        Type concurrentDictionaryType = typeof(ConcurrentDictionary<,>);

                        if (genericType.IsAssignableFrom(listType))
                        {
                            Type valuesType = propertyType.GetGenericArguments()[0];
                            if (valuesType == SerializeType || valuesType.IsSubclassOf(SerializeType))
                            {
                                var emptyList = Activator.CreateInstance(listType.MakeGenericType(new Type[] { valuesType }));
                                property.SetValue(component, emptyList, null);
                            }
                        }
                        else if (genericType.IsAssignableFrom(dictionaryType))
                        {
                            Type[] dictTypes = propertyType.GetGenericArguments();
                            Type keyType = dictTypes[0];
                            Type valueType = dictTypes[1];
                            if (keyType == SerializeType || keyType.IsSubclassOf(SerializeType))
                            {
                                var dictionary = Activator.CreateInstance(dictionaryType.MakeGenericType(new Type[] { keyType, valueType }));
                                property.SetValue(component, dictionary, null);
                            }
                        }
                        else if (genericType.IsAssignableFrom(concurrentDictionaryType))
                        {
                            Type[] dictTypes = propertyType.GetGenericArguments();
                            Type keyType = dictTypes[0];
                            Type valueType = dictTypes[1];
                            if (keyType == SerializeType || keyType.IsSubclassOf(SerializeType))
                            {
                                var dictionary = Activator.CreateInstance(concurrentDictionaryType.MakeGenericType(new Type[] { keyType, valueType }));
                                property.SetValue(component, dictionary, null);
                            }
                        }
                    }
                    else
                    {
                        property.SetValue(component, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a pass over the given objects inside VMLog.StopWatch, labelled with their count.
        /// Null entries are skipped.
        /// </summary>
        private static void ResetComponents(GameObject[] gameObjects)
        {
            VMLog.StopWatch("Reset Components " + gameObjects.Length, () =>
            {
                for (int i = 0; i < gameObjects.Length; i++)
                {
                    GameObject gameObject = gameObjects[i];
                    if (gameObject != null)
                    {
                        _ = gameObject.GetComponent<VMSerializableScriptableObject>() == null;
                    }
                }
            });
        }

        /// <summary>
        /// Pairs a component with a state: None by default, or Added, Reused or Destroyed.
        /// </summary>
        private class SavedComponent
        {
            public enum StateEnum
            {
                None,
                Added,
                Reused,
                Destroyed
            }
            public SavedComponent(Component component, StateEnum state= StateEnum.None)
            {
                State = state;
                Component = component;
            }
            public Component Component;
            public StateEnum State;
        }

        private struct Stat
        {
            public string TypeName;
            public string State;
            public Stat(string typeName, string state)
            {
                TypeName = typeName;
                State = state;
            }

            /// <summary>
            /// Formats as "State(TypeName, State)", for example "State(Foo, Added)".
            /// </summary>
            public override string ToString()
            {
                return $"State({TypeName}, {State})";
            }
        }

        /// <summary>
        /// Reflection data for one field plus the classification flags set by
        /// GetSerializableFields. IsGeneric mirrors the field type. IsList, IsDictionary and
        /// IsReference are set according to what that method recognises.
        /// </summary>
        public class SerializableField
        {
            public bool IsGeneric { get; set; }
            public bool IsList { get; set; }
            public bool IsDictionary { get; set; }
            public bool IsReference { get; set; }
            public bool IsNotSerializable { get; set; }
            public FieldInfo Info { get; set; }

            public SerializableField(FieldInfo fieldInfo, bool isGenericType)
            {
                Info = fieldInfo;
                IsGeneric = isGenericType;
            }
        }

        /// <summary>
        /// Filled by SetTypes with the whitelisted serializable types.
        /// </summary>
        private static Type[] types= new Type[] { };
        /// <summary>
        /// Static per-type queues of inactive, pre-created components, filled by
        /// CreateSerializableTypesComponentsQueues. A type keeps its queue for the lifetime of the
        /// domain.
        /// </summary>
        private static Dictionary<Type, Queue<Component>> types2Components = new Dictionary<Type, Queue<Component>>();
        /// <summary>
        /// Whitelist of short type names used by SetTypes. A name only takes effect if a matching
        /// subclass of VMSerializableScriptableObject exists in this assembly.
        /// </summary>
        private static string[] typeNames = new string[] 
        {
            "CharacterAttribute",
            "CharacterAttributeModifier",
            "CharacterDirt",
            "CharacterDirtData",
            "CharacterEmployee",
            "CharacterFact",
            "CharacterFactData",
            "CharacterHiddenProperty",
            "CharacterHiddenPropertyData",
            "CharacterInterestTopicData",
            "CharacterRequestData",
            "CharacterRequestManager",
            "CharacterSkillGroup",
            "CharacterTask",
            "CityAdvertisementManager",
            "CityEmployeeManager",
            "CityInstance",
            "CityPoint",
            "CityPointActivityData",
            "CityPointCultivation",
            "CityPointDistribution",
            "CityPointFacadeData",
            "Competition",
            "CompetitionActivity",
            "CompetitionBatch",
            "CompetitionCharacter",
            "CompetitionCharacterPreset",
            "CompetitionEvent",
            "CompetitionEventManager",
            "CultivationEquipmentData",
            "CultivationLightData",
            "CultivationLog",
            "CultivationMediumData",
            "CultivationSlot",
            "CultivationSlotGround",
            "CultivationSlotGroundEquipment",
            "CultivationSlotGroundPlant",
            "CultivationSlotGroundPlantTask",
            "CultivationSlotLight",
            "CultivationSlotLightLight",
            "DistributionBatch",
            "DistributionCityPointMarket",
            "DistributionTransaction",
            "DistributionTransactionElement",
            "EconomicDataLoan",
            "EconomicDataUpkeepBilling",
            "LegislationInstance",
            "LegislationMapStateManager",
            "LegislationPolitician",
            "LegislationPoliticianPreset",
            "LegislationPoliticianVoterPresence",
            "MapPoint",
            "MapPoliticianManager",
            "MapState",
            "MapVehicle",
            "MarketingMediaData",
            "NPCharacter",
            "PoliceCity",
            "PoliceCityEvent",
            "PoliceCityEventManager",
            "PoliceCityPoint",
            "PoliceEvent",
            "PoliceEventManager",
            "PolicePoliceman",
            "PolicePolicemanPreset",
            "PoliceState",
            "PoliceVigilance",
            "ProgressChallenge",
            "ProgressChallengeConditionScheme",
            "ProgressChallengeCondtition",
            "ProgressChallengeManager",
            "ProgressChallengeOrder",
            "ProgressChallengeOrderList",
            "ProgressHint",
            "ProgressPerk",
            "ProgressPerkBillRatingByPartyBonus",
            "ProgressPerkCategory",
            "ProgressPerkCultivationFasterInSeason",
            "ProgressPerkCultivationUpkeepCostLowered",
            "ProgressPerkGroupsPrefferedPriceUp",
            "ProgressPerkTreatmentRatio",
            "ProgressPerkUnlock",
            "ProgressScenario",
            "ProgressScenarioQuest",
            "ProgressScenarioQuestObjectiveBuyBuilding",
            "ProgressScenarioQuestReward",
            "SocialCustomerGroup",
            "SocialGroup",
            "SocialGroupPresence",
            "SocialGroupStatePresence",
            "StateMarketing",
            "StrainBreedingProcess",
            "WeedBatch",
            "WeedEffect",
            "WeedStash",
            "WeedStrain",
            "WeedTaste",
            "WeedTraitsList",
            "WeedTraitsMatrix",
            "WOWEventLabel",
            "WOWNotificationLogEntry",
            "WOWNotificationLogSourceData",
            "WOWNotificationMiniEvent",
            "WOWNotificationTagBreeding",
            "WOWNotificationTagCharacter",
            "WOWNotificationTagCityInstance",
            "WOWNotificationTagCityPoint",
            "WOWNotificationTagCultivation",
            "WOWNotificationTagLegislation",
            "WOWNotificationTagMedia",
            "WOWNotificationTagPolice",
            "WOWNotificationTagPolitic",
            "WOWNotificationTagState",
            "WOWNotificationTagTrends"
        };

        /// <summary>
        /// Type names that GetSerializables never adds to type2savedComponents, matched by short
        /// Name.
        /// </summary>
        private static string[] typeNameNotToSerialize = new string[] 
        {
            "AudioMusicClip",
            "AudioSound",
            "AudioSoundGroup",
            "AudioSoundState",
            "BreedingGameState",
            "CharacterGameState",
            "CityGameState",
            "CompetitionGameState",
            "CultivationGameState",
            "EconomicDataGameState",
            "EmployeesGameState",
            "LegislationGameState",
            "MapGameState",
            "MapVehicleGameState",
            "MarketingGameState",
            "NotificationLogGameState",
            "NPCGameState",
            "PoliceGameState",
            "PoliceVigilanceSource",
            "ProgressContentBlockGameState",
            "ProgressGameState",
            "SmugglingEvent",
            "SmugglingEventManager",
            "SmugglingGameState",
            "SmugglingMethod",
            "SocialGroupGameState",
            "WeedGameState",
            "WOWEventLabelManager",
            "WOWGameState",
            "WOWPlayerGameState"
        };
   
        /// <summary>
        /// Cleared at the start of every load. After all reference rounds finish,
        /// CallOnDeserialized is invoked on each entry in list order, so cross references are
        /// already set or reported failed by then.
        /// </summary>
        public List<VMSerializableScriptableObject> AfterDeserializeList = new List<VMSerializableScriptableObject>();
        /// <summary>
        /// Objects discovered during a save that still need their JSON written. The set keeps an
        /// instance from being queued twice, and Serialize removes each object as it is written.
        /// </summary>
        HashSet<VMSerializableScriptableObject> ToSerializeSet = new HashSet<VMSerializableScriptableObject>();
        /// <summary>
        /// Raised by GetLoad after consistency checks pass and the version hook has run, just
        /// before the data is staged.
        /// </summary>
        public event Action LoadingGame;

        void Awake()
        {
           
        }

        /// <summary>
        /// On Android the folder sits next to persistentDataPath. For example "/a/b/files" is cut
        /// to "/a/b" and the fixed folder name is appended. Every other platform uses the fixed
        /// folder under the user's Documents folder.
        /// </summary>
        public string GetSaveDir()
        {

            string additional = "Weedcraft Inc";
            var platform = Application.platform;
            if (platform == RuntimePlatform.Android)
            {
                string path = Application.persistentDataPath;
                path = path.Substring(0, path.LastIndexOf('/'));
                path = Path.Combine(path, additional);
                return path;
            }
            
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), additional);
        }

        /// <summary>
        /// Accepts a name with or without the extension by trying both paths. For "slot" the first
        /// check deletes slot.sav. For "slot.sav" the first check looks for slot.sav.sav and
        /// misses, and the second deletes slot.sav.
        /// </summary>
        public void DeleteSaveGame(string fileName)
        {
            if (IsFileExist(fileName))
            {
                File.Delete(GetSaveDir()+"/" +fileName + SAVE_EXTENSION);
            }
            if (IsFileExistWithExtension(fileName))
            {
                File.Delete(GetSaveDir() + "/" + fileName);
            }
        }

        /// <summary>
        /// Appends .sav to the name. Use IsFileExistWithExtension when the name already carries it.
        /// </summary>
        public bool IsFileExist(string fileName)
        {
            string path = GetSaveDir();
            return Directory.Exists(path) && File.Exists(path + "/" + fileName + SAVE_EXTENSION);
        }

        public bool IsFileExistWithExtension(string fileName)
        {
            string path = GetSaveDir();
            return Directory.Exists(path) && File.Exists(path + "/" + fileName);
        }

        /// <summary>
        /// Writes the header, then the metadata bytes, then the save data bytes back to back with
        /// no separator. Readers split the two parts using only the byte count in the header.
        /// </summary>
        private void SaveFile(string name, string extension)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            using (FileStream fs = File.Create(GetSaveDir() + "/" + name + extension))
            {
                // UTF8Encoding.GetBytes never emits a byte-order mark, so these lengths are pure
                // content bytes. A character such as 'é' counts as two bytes, which is why the
                // header stores bytes rather than string length.
                byte[] metaDataInfo = new UTF8Encoding(true).GetBytes(serializedMetaData);
                byte[] saveDataInfo = new UTF8Encoding(true).GetBytes(serializedData);

                // For example 57 metadata bytes give "META57!". GetSerializedDataFromFile
                // re-encodes the same text to find where the metadata starts.
                byte[] metaDataSizeHeader = new UTF8Encoding(true).GetBytes($"{META_TAG}{metaDataInfo.Length}!");
                // Add some information to the file.
                fs.Write(metaDataSizeHeader, 0, metaDataSizeHeader.Length);
                fs.Write(metaDataInfo, 0, metaDataInfo.Length);
                fs.Write(saveDataInfo, 0, saveDataInfo.Length);
            }
        }

        /// <summary>
        /// Creates the save folder if it is missing, then writes Name plus .sav. serializedMetaData
        /// and serializedData must already be filled.
        /// </summary>
        public void SaveDataToFile(string Name, string fileNameForAutoSave)
        {
            Directory.CreateDirectory(GetSaveDir());
            SaveFile(Name, SAVE_EXTENSION);
        }

        /// <summary>
        /// Loads a quick save with the default options: meta checks on and no before-load hook.
        /// </summary>
        public void GetQuickLoad(string quickSaveName)
        {
            GetLoad(quickSaveName);
        }

        /// <summary>
        /// Deletes every save whose metadata SaveType equals QuickSave. Keys from GetAllSavesMeta
        /// include ".sav", so DeleteSaveGame deletes them through its with-extension branch.
        /// </summary>
        public void DeleteQuickSaves()
        {
            var dictionary= GetAllSavesMeta();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            foreach (var kvp in dictionary)
            {
                if(kvp.Value.Meta.TryGetValue("SaveType", out string t) && t== ESaveType.QuickSave.ToString())
                {
                    DeleteSaveGame(kvp.Key);
                }
            }
        }

        /// <summary>
        /// Returns the first quick save in the dictionary's enumeration order. The name includes
        /// ".sav", which GetLoad strips. With no quick save it returns false and an empty name.
        /// </summary>
        public bool TryGetQuickSave(out string fileName)
        {
            fileName = "";
            var dictionary = GetAllSavesMeta();
            foreach (var kvp in dictionary)
            {
                if (kvp.Value.Meta.TryGetValue("SaveType", out string t) && t == ESaveType.QuickSave.ToString())
                {
                    fileName=kvp.Key;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// return name of autoSaveName file that was overiden of empty string if none was overriden, error shouldn't occur
        /// </summary>
        public string AutoSaveOverider(string autoSaveName)
        {
            // Picks which auto-save name to write. The candidates are the given name and the same
            // name suffixed "1" and "2", each starting with DateTime.MinValue before the existing
            // files are checked.
            string overridenFileName = string.Empty;
            // For "X" the candidates are "X", "X1" and "X2".
            string[]  all = new string[] { autoSaveName, autoSaveName + "1", autoSaveName + "2" };
            var lastDates = new Dictionary<string, DateTime>();
            foreach(string saveName in all)
            {
                lastDates.Add(saveName, DateTime.MinValue);    
            }
            // The folder is created when missing so GetFiles below has a directory to list.
            var info = new DirectoryInfo(GetSaveDir());
            if (!info.Exists)
            {
                info.Create();
            }
            var fileInfo = info.GetFiles("*.sav");
            foreach (var f in fileInfo)
            {
                var saveName = f.Name;
                // Strips ".sav" so the bare name can be compared with the candidates. Each
                // matching candidate takes that file's last write time.
                saveName = saveName.Remove(saveName.Length - SAVE_EXTENSION.Length);
                for(int i = 0; i < all.Length; i++)
                {
                    if (saveName == all[i])
                    {
                        lastDates[all[i]] = f.LastWriteTime;
                    }
                }
            }
            var lowestDate = DateTime.MaxValue;
            for (int i = 0; i < all.Length; i++)
            {
                if (lastDates[all[i]] <= lowestDate)
                {
                    lowestDate = lastDates[all[i]];
                    overridenFileName = all[i];
                    return overridenFileName;// we can return because most probably we took MinValue
                }
            }
            return overridenFileName;
        }

        /// <summary>
        /// Deletes every .sav file whose metadata SaveType is TimeSave. A file with no metadata
        /// entry, or no SaveType key, counts as AutoSave and is kept. Any exception is logged and
        /// stops the whole cleanup.
        /// </summary>
        public void TimeSaveCleanup()
        {
            try
            {
                if (!Directory.Exists(GetSaveDir()))
                {
                    return;
                }

                var info = new DirectoryInfo(GetSaveDir());
                var fileInfo = info.GetFiles("*.sav");
                var dictionary = GetAllSavesMeta();
                FileInfo[] filesNewestFirst = fileInfo.OrderByDescending(x => x.LastWriteTime).ToArray();
                var saveType = "";
                List<string> filesToDelete = new List<string>();
                foreach (FileInfo file in filesNewestFirst)
                {
                    saveType = "";
                    // TryGetValue sets saveType to null when the key is missing, so it is reset to
                    // "" for the Length test below. When the file has no metadata entry at all,
                    // saveType keeps the "" from the line above.
                    if (dictionary.TryGetValue(file.Name, out
                            SaveDataMeta data) && data != null &&
                        data.Meta != null && !data.Meta.TryGetValue("SaveType", out saveType)
                    )
                    {
                        saveType = "";
                    }

                    // Enum.Parse throws on a value that is not an ESaveType name. The catch below
                    // then ends the cleanup, and nothing is deleted because deletion only happens
                    // after the loop.
                    ESaveType current = saveType.Length > 0
                        ? (ESaveType) System.Enum.Parse(typeof(ESaveType), saveType)
                        : ESaveType.AutoSave;
                    if (current == ESaveType.TimeSave)
                    {
                        filesToDelete.Add(file.FullName);
                    }
                }

                dictionary.Clear();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // Files are deleted only after the scan, so the file list is not changed while it
                // is being examined.
                filesToDelete.ForEach(File.Delete);
            }
            catch (Exception e)
            {
                Debug.LogError("VMSerializationManager.TimeSaveCleanup: error ["+e.Message+"]");
            }
        }

        /// <summary>
        /// Reads a .sav file into metadata and save-data strings. With the header, it reads the
        /// size digits up to '!', seeks to the byte right after the header, reads exactly that many
        /// metadata bytes, then optionally the rest as save data. Without the header the whole file
        /// is save data and MetaData stays null. A missing file yields both null.
        /// </summary>
        private VMSerializedData GetSerializedDataFromFile(string filename, bool onlyMeta)
        {
            var temp = new VMSerializedData();
            if (IsFileExist(filename))
            {
                string savePath = GetSaveDir() + "/" + filename + SAVE_EXTENSION;
                var utf8 = new UTF8Encoding(true);
                using StreamReader reader = new StreamReader(savePath, utf8);
                using FileStream st = File.OpenRead(savePath);
                // Reads as many characters as the tag has, to test for the header.
                char[] buffer = new char[META_TAG.Length];
                reader.Read(buffer, 0, buffer.Length);
                if (META_TAG.Equals(new string(buffer)))
                {
                    StringBuilder sizeString = new StringBuilder();
                    while (reader.Peek() >= 0)
                    {
                        char readChar = Convert.ToChar(reader.Read());
                        if(readChar == '!')
                        {
                            break;
                        }
                        sizeString.Append(readChar);
                    }
                    // Re-encodes the header to get its byte length. For size "120", "META120!" is
                    // 8 bytes, so reading resumes at offset 8.
                    int headerSize = utf8.GetBytes($"{META_TAG}{sizeString.ToString()}!").Length;
                    // Seeking on BaseStream is needed because StreamReader reads ahead in blocks,
                    // so the underlying stream has already moved past the header.
                    reader.BaseStream.Seek(headerSize, SeekOrigin.Begin);

                    // Int32.Parse throws if the characters before '!' are not a number.
                    // GetAllSavesMeta catches that per file.
                    var metaBytes = new byte[Int32.Parse(sizeString.ToString())];
                    reader.BaseStream.Read(metaBytes, 0, metaBytes.Length);
                    temp.MetaData = utf8.GetString(metaBytes);

                    if (!onlyMeta)
                    {
                        // All bytes left after the metadata are the SaveData JSON.
                        metaBytes= new byte[reader.BaseStream.Length - reader.BaseStream.Position];
                        reader.BaseStream.Read(metaBytes, 0, metaBytes.Length);

                        temp.SaveData = utf8.GetString(metaBytes);
                    }
                }
                else
                {
                    if (!onlyMeta)
                    {
                        temp.SaveData = File.ReadAllText(savePath);
                    }
                }
                reader.Close();
            }

            return temp;
        }
        /// <summary>
        /// Hook that receives the load as a continuation. The caller decides when, or whether, to
        /// run it. GetLoad also passes it to each meta owner's CheckConsistency.
        /// </summary>
        public delegate void BeforeLoad(Action action);
        /// <summary>
        /// Reads a save file and stages its JSON in serializedData through DoLoadGame. It does not
        /// build objects. LoadFromFile must run afterwards to parse Data and overwrite the roots.
        /// Consistency checks by meta owners can stop the load unless ignoreMetaConsistency is set.
        /// </summary>
        public void GetLoad(string filename, bool ignoreMetaConsistency= false, BeforeLoad onBeforeLoad= null)
        {
            // DoLoadGame overwrites the static serializedData that a running save writes to disk,
            // so load requests during a save are dropped.
            if (Saving)
            {
                return;
            }

            // "slot.sav" becomes "slot", because the file helpers append the extension themselves.
            if (filename.EndsWith(SAVE_EXTENSION))
            {
                filename = filename.Substring(0, filename.Length - SAVE_EXTENSION.Length);
            }
            if (!Directory.Exists(GetSaveDir()))
            {
                Directory.CreateDirectory(GetSaveDir());
            }
            LastLoadRequestFileName = filename;
            var serializedFileData = GetSerializedDataFromFile(filename,false);

            bool proceedLoading= true;
            // Reset so a file without a SaveVersion entry reads as version 0. That differs from
            // SaveVersion 1 and runs both repair hooks.
            serializedDataVersion= 0;
            bool compressed= false;
            SaveDataMeta saveDataMeta= null;
            if (!string.IsNullOrEmpty(serializedFileData.MetaData))
            {
                saveDataMeta = JsonUtility.FromJson<SaveDataMeta>(serializedFileData.MetaData);
                if (saveDataMeta.Meta.ContainsKey("Compressed"))
                {
                    // TryParse leaves false on an unparsable value, and the version TryParse below
                    // leaves 0.
                    Boolean.TryParse(saveDataMeta.Meta["Compressed"], out compressed);
                }
                if (saveDataMeta.Meta.ContainsKey("SaveVersion"))
                {
                    Int32.TryParse(saveDataMeta.Meta["SaveVersion"], out serializedDataVersion);
                }
            }

            if (saveDataMeta != null && !ignoreMetaConsistency)
            {
                // The first owner that rejects the metadata stops the loop, and the load does not
                // proceed.
                foreach(var v in metaOwners)
                {
                    if (!v.CheckConsistency(saveDataMeta.Meta, onBeforeLoad))
                    {
                        proceedLoading = false;
                        break;
                    }
                }
            }
            // Also covers a missing file, since GetSerializedDataFromFile then returns empty data.
            // This check runs after the consistency checks, so owners may already have been
            // consulted.
            if (string.IsNullOrEmpty(serializedFileData.SaveData))
            {
                Debug.LogError("We shouldn't be here!");
                return;
            }
            if (proceedLoading)
            {
                // Runs before any data is staged, with the version read from the file.
                if (serializedDataVersion != SaveVersion)
                {
                    OnPreLoadSaveVersionRepair(serializedDataVersion);
                }
                LoadingGame?.Invoke();
                if (onBeforeLoad != null)
                {
                    // DoLoadGame runs only when the hook invokes the action it was given, which
                    // may be later or not at all.
                    onBeforeLoad(()=>DoLoadGame(serializedFileData));
                }
                else
                {
                    DoLoadGame(serializedFileData);
                }
            }
        }

        /// <summary>
        /// Only stages the save JSON. LoadFromFile parses it into Data afterwards.
        /// </summary>
        private void DoLoadGame(VMSerializedData serializedFileData)
        {
            serializedData = serializedFileData.SaveData;
        }

        /// <summary>
        /// Logs a warning carrying the version read from the file's metadata.
        /// </summary>
        void OnPreLoadSaveVersionRepair(int saveVersionFromMeta)
        {
            Debug.LogWarning("OnPreLoadSaveVersionRepair:" + saveVersionFromMeta);
        }
        void OnAfterLoadSaveVersionRepair(int saveVersionFromMeta)
        {
            Debug.LogWarning("OnAfterLoadSaveVersionRepair:" + saveVersionFromMeta);
        }

        /// <summary>
        /// Runs onBeforeLoad, waits one frame, then runs action if it is not null.
        /// </summary>
        private IEnumerator DelayedLoadGame(Action onBeforeLoad, Action action)
        {
            onBeforeLoad();
            yield return null;
            action?.Invoke();
        }

        /// <summary>
        /// Returns the cached field list for the object's runtime type, building it on first use.
        /// Without DeclaredOnly, GetFields returns public inherited fields but not private ones
        /// declared on base types. Fields are kept when IsDefined reports SerializableAttribute,
        /// checking inherited attributes too.
        /// </summary>
        public List<SerializableField> GetSerializableFields(VMSerializableScriptableObject serializable)
        {
            Type type= serializable.GetType();
            if (SerializableFieldsCache.ContainsKey(type))
            {
                return SerializableFieldsCache[type];
            }

            var flags = BindingFlags.Instance |
                        BindingFlags.NonPublic |
                        BindingFlags.Public;
            
            var fields= type.GetFields(flags);
            List<SerializableField> list= new List<SerializableField>();
            foreach (FieldInfo fieldInfo in fields)
            {
                if (fieldInfo.IsDefined(typeof(SerializableAttribute), true))
                {
                    // Local alias of the base serializable type, used to accept lists of exactly
                    // that type.
                    Type fieldType=SerializeType;
                    var serializableField = new SerializableField(fieldInfo, fieldInfo.FieldType.IsGenericType);
                    if (fieldInfo.FieldType.IsGenericType)
                    {
                        Type genericType = fieldInfo.FieldType.GetGenericTypeDefinition();
                        if (genericType.IsAssignableFrom(ListType))
                        {
                            Type arrayType = fieldInfo.FieldType.GetGenericArguments()[0];
                            // List<T> counts as a list only when T is the base type, a subclass of
                            // it or any interface. A List<int> field is kept with just IsGeneric
                            // set.
                            if (arrayType == fieldType || arrayType.IsSubclassOf(SerializableType) || arrayType.IsInterface)
                            {
                                serializableField.IsList= true;
                            }
                        }
                        else if (genericType.IsAssignableFrom(DictionaryType))
                        {
                            // Dictionaries are flagged whatever their key and value types.
                            serializableField.IsDictionary = true;
                        }
                        else if (genericType.IsAssignableFrom(ConcurrentDictionaryType))
                        {
                            serializableField.IsDictionary = true;
                        }
                    }
                    else
                    {
                        // Every non-generic field is flagged as a reference, including value
                        // types.
                        serializableField.IsReference = true;
                    }
                    list.Add(serializableField);
                }
                
            }
            // The list is cached even when empty, so later calls skip the reflection scan.
            SerializableFieldsCache[type]= list;
            return list;
        }

        /// <summary>
        /// Same scheme as GetSerializableFields for properties, cached per runtime type, including
        /// properties without setters.
        /// </summary>
        public List<PropertyInfo> GetSerializableProperties(VMSerializableScriptableObject serializable)
        {
            Type type = serializable.GetType();
            if (SerializablePropertyCache.ContainsKey(type))
            {
                return SerializablePropertyCache[type];
            }

            var flags = BindingFlags.Instance |
                        BindingFlags.NonPublic |
                        BindingFlags.Public;

            var properties = type.GetProperties(flags);

            List<PropertyInfo> list = new List<PropertyInfo>();
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (propertyInfo.IsDefined(typeof(SerializableAttribute), true))
                {
                    list.Add(propertyInfo);
                }
            }

            SerializablePropertyCache[type] = list;
            return list;
        }

        /// <summary>
        /// Scene-unload handler. It loads the singleton scene additively, then unsubscribes itself
        /// so a later unload does not load it again.
        /// </summary>
        void Unloaded(Scene scene)
        {
            SceneManager.LoadSceneAsync("WOWSingletons", LoadSceneMode.Additive);
            SceneManager.sceneUnloaded -= Unloaded;
        }

        /// <summary>
        /// Maps each .sav file name, including its extension, to its parsed metadata. A file that
        /// fails is logged and skipped. A failure listing the folder is logged, and whatever was
        /// collected so far is returned.
        /// </summary>
        public Dictionary<string, SaveDataMeta> GetAllSavesMeta()
        {
            Dictionary<string, SaveDataMeta> whole = new Dictionary<string, SaveDataMeta>();
            string name = "";
            try
            {
                if (Directory.Exists(GetSaveDir()))
                {
                    var info = new DirectoryInfo(GetSaveDir());
                    FileInfo[] fileInfo = info.GetFiles("*.sav");
                    foreach (FileInfo f in fileInfo)
                    {
                        name = f.Name;
                        // The extension is removed because GetSerializedDataFromFile appends it
                        // again.
                        name = name.Remove(name.Length - SAVE_EXTENSION.Length);
                        try
                        {
                            whole.Add(f.Name, JsonUtility.FromJson<SaveDataMeta>(GetSerializedDataFromFile(name, true).MetaData));
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("VMSerializationManager.GetAllSavesMeta: error while collecting metas ["+ex.Message+"]");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("VMSerializationManager.GetAllSavesMeta: error while collecting metas ["+ex.Message+"]");
            }
            return whole;
        }
        /// <summary>
        /// Synchronous save of one object and everything it registers. With toFile the main object
        /// is stored under its id, MainId is set, and the whole SaveData JSON is returned and kept
        /// in serializedData. Otherwise only the main object's own JSON is returned, while
        /// referenced objects stay in Data. It does not check Saving first.
        /// </summary>
        public string Save(VMSerializableScriptableObject toSerialize, bool toFile= false)
        {
            Data = new SaveData();
            Deserialized.Clear();
            NotifyWhenDeserialized.Clear();
            ToSerializeSet.Clear();
            Saving = true;

            string result = Serialize(toSerialize);
            while (ToSerializeSet.Count > 0)
            {
                var list = new List<VMSerializableScriptableObject>();
                // Copying before clearing lets the set gain new entries while this round
                // serializes. Those entries are picked up by the next round, and the loop ends
                // when a round adds nothing.
                list.AddRange(ToSerializeSet);
                ToSerializeSet.Clear();
                foreach (VMSerializableScriptableObject serializable in list)
                {
                    Data.SerializeId2Json.Add(serializable.GetSerializationID(), Serialize(serializable));
                }
            }
            if (toFile)
            {
                // The main object is added last, after all referenced objects, so its id is not
                // also present from the drain loop unless it was registered there.
                Data.SerializeId2Json.Add(toSerialize.GetSerializationID(), result);
                Data.MainId = toSerialize.GetSerializationID();
                serializedData = JsonUtility.ToJson(Data);
            }
            Saving = false;
            
            return toFile ? serializedData : result;
        }

        /// <summary>
        /// Builds metadata by merging every owner's Meta, where a later owner wins on a shared key.
        /// It then overrides SaveVersion, sets Compressed to "True", sets CustomName only when a
        /// non-empty custom name is given, and sets SaveType. bool.ToString gives "True", which
        /// Boolean.TryParse in GetLoad accepts.
        /// </summary>
        private void SerializeMetaData(string saveName, string customSaveName, string scenarioID, string questID, ESaveType saveType )
        {
            var meta = new SaveDataMeta();
            foreach (var owner in metaOwners)
            {
                foreach (var v in owner.Meta)
                {
                    meta.Meta[v.Key] = v.Value;
                }
            }
            if (!meta.Meta.ContainsKey("SaveVersion"))
            {
                meta.Meta.Add("SaveVersion", SaveVersion.ToString());
            }
            else
            {
                meta.Meta["SaveVersion"] = SaveVersion.ToString();
            }

            if (!meta.Meta.ContainsKey("Compressed"))
            {
                meta.Meta.Add("Compressed", true.ToString());
            }
            else
            {
                meta.Meta["Compressed"] = true.ToString();
            }
            if (!string.IsNullOrEmpty(customSaveName))
            {
                if (!meta.Meta.ContainsKey("CustomName"))
                {
                    meta.Meta.Add("CustomName", customSaveName);
                }
                else
                {
                    meta.Meta["CustomName"] = customSaveName;
                }
            }

            if (!meta.Meta.ContainsKey("SaveType"))
            {
                meta.Meta.Add("SaveType", saveType.ToString());
            }
            else
            {
                meta.Meta["SaveType"] = saveType.ToString();
            }

            serializedMetaData = JsonUtility.ToJson(meta);
        }
        /// <summary>
        /// Saves the given roots to disk over several frames. The file name, with its timestamp, is
        /// fixed at the start. Roots are serialised first and listed in RootsId. Then each frame
        /// drains one round of registered objects. Finally the JSON and metadata are written and
        /// onSaved is called. Saving stays true throughout, so Save calls made meanwhile are
        /// ignored.
        /// </summary>
        IEnumerator CoroutineSave(string saveName, string customSaveName, string scenarioID, string questID, ESaveType saveType, Action onSaved, params VMSerializableScriptableObject[] roots )
        {
            var fileName= GetFileNameForSaveType(saveName, saveType);
            Data = new SaveData();
            Deserialized.Clear();
            NotifyWhenDeserialized.Clear();
            ToSerializeSet.Clear();
            Saving = true;

            foreach (var root in roots )
            {
                string jsonData = Serialize(root);
                // An empty id is logged, but the root is still added under it.
                if (string.IsNullOrEmpty(root.GetSerializationID()))
                {
                    Debug.LogError(root.name + " GetSerializationID() == NULL!");
                }
                Data.SerializeId2Json.Add(root.GetSerializationID(), jsonData);
                Data.RootsId.Add(root.GetSerializationID());
            }
            // From here on each round runs in its own frame, spreading the cost of large saves.
            yield return null;
            List<VMSerializableScriptableObject> temp= new List<VMSerializableScriptableObject>();

            while (ToSerializeSet.Count > 0)
            {
                temp.Clear();
                temp.AddRange(ToSerializeSet.Distinct());
                ToSerializeSet.Clear();
                foreach (VMSerializableScriptableObject serializable in temp)
                {
                    if (string.IsNullOrEmpty(serializable.GetSerializationID()))
                    {
                        Debug.LogError(serializable.name+" GetSerializationID() == NULL!");
                    }

                    // Unity's bool conversion is false for destroyed objects, so those are logged
                    // and skipped instead of serialised.
                    if (serializable)
                    {
                        Data.SerializeId2Json.Add(serializable.GetSerializationID(), Serialize(serializable));
                    }
                    else
                    {
                        Debug.LogError("VMSerializationManager.CoroutineSave: Serializable from ToSerializeSet is null - ignoring");
                    }
                }
                yield return null;
            }
            serializedData = JsonUtility.ToJson(Data);

            var autoSaveName = GetFileNameForSaveType(saveName, ESaveType.AutoSave);
            // When the name equals the auto-save or time-save name for saveName,
            // AutoSaveOverider's result replaces it.
            if(fileName == autoSaveName || fileName == GetFileNameForSaveType(saveName, ESaveType.TimeSave))
            {
                fileName = AutoSaveOverider(fileName);
            }

            try
            {
                // Metadata must be built before SaveDataToFile, which writes serializedMetaData. A
                // failure here or in writing is logged, onSaved is not called, and Saving is still
                // cleared below.
                SerializeMetaData(saveName, customSaveName, scenarioID, questID, saveType);
                SaveDataToFile(fileName, autoSaveName);
                SendSaveAnalytics(scenarioID);
                if (onSaved != null)
                {
                    onSaved();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex,this);
                Debug.LogError("VMSerializationManager.CoroutineSave: error while saving to file["+ GetFileNameForSaveType(saveName, saveType)+ "]["+ex.Message+"]");
            }

            Saving = false;
            yield return null;
        }

        private static void SendSaveAnalytics(string scenarioID)
        {
        }

        /// <summary>
        /// Saves the roots from RootsProvider with no custom name, scenario or quest.
        /// </summary>
        public void Save(string saveName, ESaveType saveType, Action onSaved)
        {
            Save(saveName, "", "", "", saveType, onSaved, RootsProvider.GetRoots());
        }
        /// <summary>
        /// Starts CoroutineSave unless a save is already running. The coroutine body runs until its
        /// first yield inside StartCoroutine, so Saving is already true when this returns, and a
        /// second call in the same frame is ignored.
        /// </summary>
        public void Save(string saveName, string customSaveName, string scenarioID, string questID, ESaveType saveType, Action onSaved, params VMSerializableScriptableObject[] roots  )
        {

            if (!Saving)
            {
                try
                {
                    Controller.StartCoroutine(CoroutineSave(saveName, customSaveName, scenarioID, questID, saveType, onSaved, roots));
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex,this);
                    Debug.LogError("VMSerializationManager.Save: error while saving to file["+ GetFileNameForSaveType(saveName, saveType)+ "]["+ex.Message+"]");
                    Saving = false;
                }
            }
        }

        /// <summary>
        /// Overwrites an existing object with the JSON stored for serializedId in the current Data,
        /// then resolves its pending references synchronously through DoLoad. Data must already
        /// hold that id, for example from Save or LoadFromFile.
        /// </summary>
        public void Load(string serializedId, VMSerializableScriptableObject objectToOverwrite)
        {
            Loading = true;
            AfterDeserializeList.Clear();
            Deserialized.Clear();
            NotifyWhenDeserialized.Clear();
            JsonUtility.FromJsonOverwrite(Data.SerializeId2Json[serializedId], objectToOverwrite);
            DoLoad();
            Loading = false;
        }

        /// <summary>
        /// One-shot callback, static and shared. The end of DoLoad or DoCoroutineLoad invokes it,
        /// then clears it.
        /// </summary>
        static Action OnLoadCallback;
        /// <summary>
        /// Coroutine load from Data. Roots are overwritten one per frame, DoCoroutineLoad then
        /// resolves references while this waits, and afterwards the repair hook runs if the version
        /// differs. Loading is cleared before callback is invoked.
        /// </summary>
        public IEnumerator LoadCoroutine(Action callback)
        {
            Loading = true;
            AfterDeserializeList.Clear();
            Deserialized.Clear();
            NotifyWhenDeserialized.Clear();
            foreach (string root in Data.RootsId)
            {
                // we overwrite roots
                if (RootsProvider.GetRoot(Type.GetType(Data.SerializeId2Type[root])) != null )
                {
                    JsonUtility.FromJsonOverwrite(Data.SerializeId2Json[root], RootsProvider.GetRoot(Type.GetType(Data.SerializeId2Type[root])));
                }
                else
                {
                    // When the provider has no root of that type, the provider object itself
                    // receives the root's JSON.
                    JsonUtility.FromJsonOverwrite(Data.SerializeId2Json[root], RootsProvider);
                }
                yield return null;
            }
            // Yielding the nested coroutine makes this one wait until reference resolution
            // finishes.
            yield return Controller.StartCoroutine( DoCoroutineLoad());
            if (serializedDataVersion != SaveVersion)
            {
                OnAfterLoadSaveVersionRepair(serializedDataVersion);
            }
            Loading = false;
            callback?.Invoke();
        }

        /// <summary>
        /// Creates a fresh instance of type through the factory, fills it from the given JSON,
        /// resolves its references synchronously, and returns it.
        /// </summary>
        public VMSerializableScriptableObject Load( string serializedObject, Type type)
        {
            Loading = true;
            AfterDeserializeList.Clear();
            Deserialized.Clear();
            NotifyWhenDeserialized.Clear();
            var scriptableObject= GenericFactory.Create(type, false, type, null);
            JsonUtility.FromJsonOverwrite(serializedObject, scriptableObject);
            DoLoad();
            Loading = false;
            return scriptableObject;
        }

        public string GetFileNameForSaveType(string baseSaveName, ESaveType saveType)
        {
            // Drops characters that are invalid in file names, so "A/B" becomes "AB".
            baseSaveName = string.Join("", baseSaveName.Split(Path.GetInvalidFileNameChars()));
            // NormalSave keeps the bare name. Other types append "_" and the enum name, for
            // example "AB_QuickSave".
            string fileName = saveType == ESaveType.NormalSave ? baseSaveName : baseSaveName + "_" + saveType.ToString();
            // Appends the current local time as "_yyyyMMddHHmm_ss", so two calls in different
            // seconds give different names.
            return fileName+"_"+ DateTime.Now.ToString("yyyyMMddHHmm_ss");
        }

        /// <summary>
        /// Resolves an id's stored type name, caching the result. It returns null when Data has no
        /// type for the id, and caches null when Type.GetType cannot resolve the name.
        /// </summary>
        Type GetCachedType(string serializableId)
        {
            if (serializeId2TypeCache.ContainsKey(serializableId))
            {
                return serializeId2TypeCache[serializableId];
            }

            string t;
            if (!Data.SerializeId2Type.TryGetValue(serializableId, out t))
            {
                return null;
            }

            var type= Type.GetType(t);
            serializeId2TypeCache[serializableId] = type;
            return type;
        }
        
        /// <summary>
        /// Resolves pending references one round per frame. Each round creates and fills an object
        /// for every id that receivers asked for. Objects reporting back through
        /// OnDeserializedAsReference remove their ids, and any requests they raise start the next
        /// round. Afterwards the post-load steps and the one-shot callback run.
        /// </summary>
        private IEnumerator DoCoroutineLoad()
        {
            int safetyCount = 0;

            components.Clear();
            toDeserialize.Clear();
            serializableId2Component.Clear();
            serializeId2TypeCache.Clear();
            List<Stat> stats = new List<Stat>();
            Dictionary<Type, int> type2Count = new Dictionary<Type, int>();

            while (NotifyWhenDeserialized.Count > 0)
            {
                serializableId2Component.Clear();
                toDeserialize.Clear();
                toDeserialize.AddRange(NotifyWhenDeserialized.Keys);
                // Empty ids cannot name a stored object, so they are dropped from the snapshot.
                // The key is removed below so it cannot keep the loop alive.
                toDeserialize.RemoveAll(a => string.IsNullOrEmpty(a));
                NotifyWhenDeserialized.Remove(string.Empty);
                int toDeserializeCount = toDeserialize.Count;

                VMLog.StopWatch("serializableId2Component serializableId2Component.Add " + toDeserializeCount, () =>
                {
                    for (int i = 0; i < toDeserializeCount; i++)
                    {
                        string si = toDeserialize[i];
                        Type type = GetCachedType(si);

                        if (type == null)
                        {
                            // An id with no stored type is skipped and stays pending into the next
                            // round.
                            continue;
                        }

                        VMSerializableScriptableObject t = GenericFactory.Create(type, false, type, null);
                        JsonUtility.FromJsonOverwrite(Data.SerializeId2Json[si], t);
                    }
                });
                // The count rises after every round and the check runs even if nothing is left. If
                // references need more rounds, the tenth round still ends the loop, every waiting
                // receiver gets OnDeserializationFail for its id, and loading moves on. A graph
                // resolved in three rounds exits via the while condition first.
                if (++safetyCount == 10)
                {
                    var count = toDeserialize.Count;
                    Debug.LogError(count + " VMSerializationMananger.Load FAILSAFE - we should not be here!!!");
                    foreach (string key in NotifyWhenDeserialized.Keys)
                    {
                        foreach (IDeserializedReferenceCallbackReceiver receiver in NotifyWhenDeserialized[key])
                        {
                            receiver.OnDeserializationFail(key);
                        }
                    }
                    break;
                }
                yield return null;
            }
            // Each entry of components is cast to VMSerializableScriptableObject, so the list may
            // only hold such objects.
            VMLog.StopWatch( "foreach Component",()=> components.Cast<VMSerializableScriptableObject>().ForEach((a) => a.PrintWaitingForDeserialization()));
            // Runs only after all rounds, so each object's references are set or reported failed
            // before its deserialization callback.
            VMLog.StopWatch( "foreach CallOnDeserialized " + AfterDeserializeList.Count, () => AfterDeserializeList.ForEach((a) => a.CallOnDeserialized()));

            VMLog.StopWatch("OnLoadCallback", () =>
            {
                if (OnLoadCallback != null)
                {
                    OnLoadCallback();
                    OnLoadCallback = null;
                }
            });
        }

        /// <summary>
        /// Synchronous version of DoCoroutineLoad with the same rounds, ten-round limit and
        /// post-load steps, all in one frame inside a single timing block. Load(string, object) and
        /// Load(string, Type) use it.
        /// </summary>
        private void DoLoad()
        {
            int safetyCount = 0;

            components.Clear();
            toDeserialize.Clear();
            serializableId2Component.Clear();
            serializeId2TypeCache.Clear();
            List<Stat> stats = new List<Stat>();
            Dictionary<Type, int> type2Count = new Dictionary<Type, int>();

            VMLog.StopWatch("while NotifyWhenDeserialized rest", () => { 
                while (NotifyWhenDeserialized.Count > 0)
                {
                    serializableId2Component.Clear();
                    toDeserialize.Clear();
                    toDeserialize.AddRange(NotifyWhenDeserialized.Keys);
                    toDeserialize.RemoveAll(a => string.IsNullOrEmpty(a));
                    NotifyWhenDeserialized.Remove(string.Empty);

                    int toDeserializeCount = toDeserialize.Count;

                    VMLog.StopWatch("serializableId2Component serializableId2Component.Add " + toDeserializeCount, () =>
                    {
                        for (int i = 0; i < toDeserializeCount; i++)
                        {
                            string si = toDeserialize[i];
                            Type type = GetCachedType(si);
                            if (type == null)
                            {
                                continue;
                            }
                            VMSerializableScriptableObject t = GenericFactory.Create(type, false, type, null);

                            JsonUtility.FromJsonOverwrite(Data.SerializeId2Json[si], t);
                        }
                    }); 
                    if (++safetyCount == 10)
                    {
                        var count = toDeserialize.Count;
                        Debug.LogError(count + " VMSerializationMananger.Load FAILSAFE - we should not be here!!!");
                        foreach (string key in NotifyWhenDeserialized.Keys)
                        {
                            foreach (IDeserializedReferenceCallbackReceiver receiver in NotifyWhenDeserialized[key])
                            {
                                receiver.OnDeserializationFail(key);
                            }
                        }
                        break;
                    }
                }
            });
            VMLog.StopWatch("foreach Component", () => components.Cast<VMSerializableScriptableObject>().ForEach((a) => a.PrintWaitingForDeserialization()));
            VMLog.StopWatch("foreach CallOnDeserialized "+AfterDeserializeList.Count, () => AfterDeserializeList.ForEach((a) => a.CallOnDeserialized()));

            VMLog.StopWatch("OnLoadCallback", () =>
            {
                if (OnLoadCallback != null)
                {
                    OnLoadCallback();
                    OnLoadCallback = null;
                }
            });
        }

        /// <summary>
        /// Replaces any callback already set. It fires once, at the end of the next reference
        /// resolution by either load path.
        /// </summary>
        public void SetLoadCallback(Action loadCallback)
        {
            OnLoadCallback = loadCallback;
        }

        /// <summary>
        /// Stages save JSON directly without reading a file. LoadFromFile then parses it like data
        /// staged by GetLoad.
        /// </summary>
        public void PreloadData(string saveString)
        {
            serializedData = saveString;
        }

        /// <summary>
        /// Parses the staged serializedData into Data and starts LoadCoroutine with callback.
        /// GetLoad or PreloadData must have staged data first. If parsing yields null, an error is
        /// logged and nothing is loaded.
        /// </summary>
        public void LoadFromFile(ISerializableRootsProvider rootsProvider, string saveString = "NONE", Action callback=null)
        {
            Data = null;
            {
                VMLog.StopWatch("JsonUtility.FromJson", () => Data = JsonUtility.FromJson<SaveData>(serializedData));
            }

            if (Data == null)
            {
                Debug.LogError("LoadFromFile failed!");
                return;
            }

            // The timing covers starting the coroutine and its part before the first yield, not
            // the whole load.
            VMLog.StopWatch("Load(rootsProvider", () => Controller.StartCoroutine( LoadCoroutine(callback)));
        }

        public void Load(Action callback = null)
        {
            Controller.StartCoroutine(LoadCoroutine(callback));
        }

        /// <summary>
        /// Called when an object with id has been materialised. Empty ids are ignored, and only the
        /// first object reported for an id is kept. Every receiver waiting for that id is notified,
        /// then its entry is removed, which is how load rounds shrink.
        /// </summary>
        public void OnDeserializedAsReference(string id, VMSerializableScriptableObject deserialized)
        {
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            if (!Deserialized.ContainsKey(id))
            {
                Deserialized.Add(id, deserialized);
                List<IDeserializedReferenceCallbackReceiver> callbackReceivers;
                if (NotifyWhenDeserialized.TryGetValue(id, out callbackReceivers))
                {
                    foreach (IDeserializedReferenceCallbackReceiver receiver in callbackReceivers)
                    {
                        receiver.OnDeserializedReference(id, deserialized);
                    }
                    NotifyWhenDeserialized.Remove(id);
                }
            }
        }

        /// <summary>
        /// Returns the object's JSON and records its type and instance mapping in Data. A null
        /// object gives an empty string and records nothing. Removing the object from
        /// ToSerializeSet keeps an object that was queued, then written directly, from being
        /// written a second time.
        /// </summary>
        public string Serialize(VMSerializableScriptableObject toSerialize)
        {
            if(toSerialize == null)
            {
                return string.Empty;
            }
            string id = toSerialize.GetSerializationID();
            string serialized = JsonUtility.ToJson(toSerialize);
            Data.SerializeId2Type.Add(id, toSerialize.GetType().AssemblyQualifiedName);
            if (!Data.InstanceId2SerializeId.ContainsKey(toSerialize.GetInstanceID()))
            {
                Data.InstanceId2SerializeId.Add(toSerialize.GetInstanceID(), id);
            }

            ToSerializeSet.Remove(toSerialize);
            return serialized;
        }

        /// <summary>
        /// Returns the id to store as a reference to toSerialize. The first registration of an
        /// instance in a save queues it in ToSerializeSet, and later calls return the recorded id
        /// without queueing. Objects already written by Serialize have a mapping, so they are not
        /// queued again. Null gives an empty id.
        /// </summary>
        public string RegisterToSerialize(VMSerializableScriptableObject toSerialize)
        {
            if(toSerialize == null)
            {
                return string.Empty;
            }
            string id;
            if (!Data.InstanceId2SerializeId.TryGetValue(toSerialize.GetInstanceID(), out id))
            {
                id = toSerialize.GetSerializationID();
                Data.InstanceId2SerializeId.Add(toSerialize.GetInstanceID(), id);
                 ToSerializeSet.Add(toSerialize);
            }
            return id;
        }

        /// <summary>
        /// With an empty id it drops pending requests under the empty key and returns null.
        /// Otherwise it creates a new GameObject, adds a component of the stored type, and fills it
        /// from the stored JSON.
        /// </summary>
        public Component Deserialize(string serializedId)
        {
            if (string.IsNullOrEmpty(serializedId))
            {
                VMLog.StopWatch("NotifyWhenDeserialized.Remove", () => NotifyWhenDeserialized.Remove(serializedId));

            }
            else
            {
                GameObject go = new GameObject();
                Component component = go.AddComponent(Type.GetType(Data.SerializeId2Type[serializedId]));
                VMLog.StopWatch("JsonUtility.FromJsonOverwrite " + serializedId, () => JsonUtility.FromJsonOverwrite(Data.SerializeId2Json[serializedId], component));

                return component;
            }
            return null;
        }

        /// <summary>
        /// If elem is already deserialized, the receiver is called at once. Otherwise it is queued
        /// once per id, and queued ids drive the next load round. Deserialized never holds an empty
        /// id, so an empty elem is queued under "", which the load loops discard. A null elem makes
        /// the Dictionary lookup throw ArgumentNullException.
        /// </summary>
        public void TryToGetReference(IDeserializedReferenceCallbackReceiver receiver, string elem)
        {
            VMSerializableScriptableObject serializableScriptableObject;
            if (Deserialized.TryGetValue(elem, out serializableScriptableObject))
            {
                receiver.OnDeserializedReference(elem, serializableScriptableObject);
            }
            else
            {
                List<IDeserializedReferenceCallbackReceiver> receivers;
                if (!NotifyWhenDeserialized.TryGetValue(elem, out receivers))
                {
                    receivers = new List<IDeserializedReferenceCallbackReceiver>();
                    NotifyWhenDeserialized.Add(elem, receivers);
                }
                if (!receivers.Contains(receiver))
                {
                    receivers.Add(receiver);
                }
            }
        }

        /// <summary>
        /// For each concrete serializable type in this assembly without a queue yet, it counts the
        /// live objects of that type and pre-creates that many inactive GameObjects named after it,
        /// each with a component of the type. With three live objects the queue gets three
        /// components. With none it gets an empty queue. Types that already have a queue are
        /// skipped on later calls.
        /// </summary>
        public void CreateSerializableTypesComponentsQueues()
        {
            var types = Assembly.GetAssembly(GetType()).GetTypes().Where(a => !a.IsAbstract && a.IsSubclassOf(SerializableType));
            foreach (var t in types)
            {
                if (!types2Components.ContainsKey(t))
                {
                    var size = FindObjectsOfType(t).Length;
                    var queue = new Queue<Component>();
                    for (int i = 0; i < size; i++)
                    {
                        var gameObject = new GameObject(t.Name);
                        gameObject.SetActive(false);
                       var component= gameObject.AddComponent(t);
                        queue.Enqueue(component);
                    }
                    types2Components[t] = queue;
                }
            }
        }

        /// <summary>
        /// Read-only access to the serialised scene name, which defaults to the value set on the
        /// field.
        /// </summary>
        public string SerializablesSceneName
        {
            get
            {
                return serializablesSceneName;
            }
        }
    }
}
