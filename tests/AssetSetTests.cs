/*
 * Defines a small fruit game with a data row, sheet, asset, set, instance, state, managers, game
 * manager and installer. These types are used to test the asset set refresh, naming by data id,
 * and how managers create their states. Tests build ScriptableObjects with CreateInstance.
 * Serialized references are filled through JsonUtility.FromJsonOverwrite in Unity's own field
 * format, as if loaded from disk. Each test that touches assets starts from a freshly created
 * asset database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRANEX.Game;
using UnityEngine;
using UnityQuickSheet;
using Xunit;
using Zenject;

namespace IXRANEX.Tests
{
    [Serializable]
    public class FruitData : IBaseData
    {
        [SerializeField] private string id;

        public FruitData()
        {
        }

        public FruitData(string id)
        {
            this.id = id;
        }

        public string ID => id;
    }

    public class FruitSheet : ScriptableObject, IBaseDataSet<FruitData>
    {
        public List<string> Rows = new List<string>();
        [SerializeField] private FruitData[] dataArray = new FruitData[0];

        public FruitData[] DataArray => dataArray;

        /// <summary>
        /// Returns false when there are no rows and leaves DataArray untouched. Otherwise DataArray
        /// is the additive data (empty when null) followed by one FruitData per row. For example,
        /// additive [apple] and rows [plum] give apple, plum. defaultTuple is not read.
        /// </summary>
        public bool TryLoad(FruitData defaultTuple, FruitData[] additiveData)
        {
            if (Rows.Count == 0)
            {
                return false;
            }
            dataArray = (additiveData ?? new FruitData[0]).Concat(Rows.Select(row => new FruitData(row))).ToArray();
            return true;
        }

        public string GetWorksheetName() => "Fruits";
    }

    public class FruitAsset : VMAsset<FruitData>
    {
    }

    public class FruitSet : VMAssetSet<FruitAsset, FruitSheet, FruitData>
    {
    }

    public class FruitInstance : VMAssetInstance<FruitAsset, FruitData, FruitInstance>
    {
    }

    public class FruitState : VMSerializableScriptableObject
    {
    }

    public class FruitManager : VMAssetManagerWithState<FruitAsset, FruitSheet, FruitData, FruitState>
    {
    }

    public class ScoreManager : VMManagerWithState<FruitState>
    {
    }

    public class ShopManager : VMSerializableManagerWithState<FruitState>
    {
    }

    public class FruitGame : VMGameManager
    {
        [Inject] private ScoreManager Scores;

        /// <summary>
        /// Only the score manager goes through PreInitializeManager here. The state test expects
        /// this to record the score manager's state under its type.
        /// </summary>
        public override void PreInitialize() => PreInitializeManager(Scores);

        protected override void InitializeManagers()
        {
        }

        public override void GameLateInitialize()
        {
        }

        /// <summary>
        /// Exposes the game's recorded state for a type, so the test can compare it with the
        /// manager's own state.
        /// </summary>
        public VMSerializableScriptableObject StateOf(Type type) => RuntimeStateByType[type];
    }

    public class FruitInstaller : VMObservableScriptableObjectInstaller
    {
        /// <summary>
        /// The generic factory is bound and given to VMSerializableScriptableObject before the
        /// three managers and the game are created. Each is created and bound under its own type.
        /// </summary>
        public override void InstallBindings()
        {
            BindGenericFactory();
            VMSerializableScriptableObject.SetGenericFactory(Container.Resolve<VMSerializableScriptableObject.VMGenericFactory>());
            CreateScriptableObject<ScoreManager>(Container, typeof(ScoreManager), true);
            CreateScriptableObject<FruitManager>(Container, typeof(FruitManager), true);
            CreateScriptableObject<ShopManager>(Container, typeof(ShopManager), true);
            CreateScriptableObject<FruitGame>(Container, typeof(FruitGame), true);
        }
    }

    [Collection("Unity")]
    public class AssetSetTests
    {
        /// <summary>
        /// Destroys every database still loaded, including ones from earlier tests, before creating
        /// a new one. This way each test starts with no registered assets. The refresh test expects
        /// assets made by a set to show up in this new instance.
        /// </summary>
        internal static VMSerializationAssetDatabase CreateDatabase()
        {
            foreach (var old in Resources.FindObjectsOfTypeAll<VMSerializationAssetDatabase>())
            {
                UnityEngine.Object.DestroyImmediate(old);
            }
            return ScriptableObject.CreateInstance<VMSerializationAssetDatabase>();
        }

        internal static FruitAsset CreateAsset(string id)
        {
            var asset = ScriptableObject.CreateInstance<FruitAsset>();
            // The database looks assets up by name, so the name carries the id.
            asset.name = id;
            return asset;
        }

        private static FruitSet CreateSet(FruitSheet sheet)
        {
            var set = ScriptableObject.CreateInstance<FruitSet>();
            // Writes DataSet as an object reference by instance ID. A sheet with ID 1234 gives
            // {"DataSet":{"instanceID":1234}}. A null sheet writes 0, and the missing-sheet test
            // expects an "is null" error for it.
            JsonUtility.FromJsonOverwrite($"{{\"DataSet\":{{\"instanceID\":{(sheet ? sheet.GetInstanceID() : 0)}}}}}", set);
            return set;
        }

        [Fact]
        public void RefreshCreatesOneAssetPerRowAndTakesTheDefaultOut()
        {
            var database = CreateDatabase();
            var apple = CreateAsset("apple");
            var count = 0;
            // apple is registered before the refresh, so the set is expected to reuse it rather
            // than create a new asset.
            database.AddAssetToDictionary(apple, ref count);
            var sheet = ScriptableObject.CreateInstance<FruitSheet>();
            // The DefaultAssetTuple row is expected to become the set's DefaultAssetTuple, not one
            // of its assets.
            sheet.Rows.AddRange(new[] { "apple", "pear", "DefaultAssetTuple" });
            var set = CreateSet(sheet);

            Assert.True(set.RefreshDataSetWithAssets());
            // pear is kept so the test can check the additive refresh keeps this same object.
            var pear = set.GetCategory("pear");
            sheet.Rows = new List<string> { "plum" };
            // The additive refresh loads only plum but must keep apple and pear and append plum,
            // rather than replace the list.
            Assert.True(set.RefreshDataSetWithAssets(isAdditive: true));

            Assert.Equal(new[] { "apple", "pear", "plum" }, set.GetAssets().Select(a => a.name));
            // Assets follow the row order, and the first entry is the object that was already
            // registered.
            Assert.Same(apple, set.GetAssets()[0]);
            Assert.Same(pear, set.GetCategory("pear"));
            // Assets the set creates are registered in the database under their type and row name.
            Assert.True(database.TryGetAsset(typeof(FruitAsset), "plum", out var plum));
            Assert.Same(plum, set.GetCategory("plum"));
            Assert.Equal("DefaultAssetTuple", set.DefaultAssetTuple.ID);
            // Three untyped assets: apple, pear and plum, without the default row.
            Assert.Equal(3, set.GetUntypedAssets().Count);
            Assert.Equal("Fruits", set.GetWorksheetName());
            // SetAssetSet replaces the whole list with the given objects.
            set.SetAssetSet(new List<object> { plum });
            Assert.Equal(new[] { plum }, set.GetAssets());
        }

        [Fact]
        public void RefreshReportsMissingDataSetAndFailedLoad()
        {
            CreateDatabase();
            using var log = new LogCapture();

            // A set without a sheet logs an error ending in "is null". A sheet with no rows makes
            // TryLoad fail, which is reported as "Couldn't reload". Both refreshes return false.
            Assert.False(CreateSet(null).RefreshDataSetWithAssets());
            Assert.False(CreateSet(ScriptableObject.CreateInstance<FruitSheet>()).RefreshDataSetWithAssets());

            Assert.Contains(log.Entries, e => e.Type == LogType.Error && e.Message.EndsWith("is null"));
            Assert.Contains(log.Entries, e => e.Type == LogType.Error && e.Message.Contains("Couldn't reload"));
        }

        [Fact]
        public void AssetAndInstanceAreNamedByTheDataId()
        {
            var asset = ScriptableObject.CreateInstance<FruitAsset>();
            asset.Data = new FruitData("kiwi");
            // InitializeScriptableObject names the asset after Data.ID. The instance then takes
            // both its name and its id from the asset it is initialized with.
            asset.InitializeScriptableObject();
            var instance = ScriptableObject.CreateInstance<FruitInstance>();
            instance.Initialize(asset);

            Assert.Equal("kiwi", asset.name);
            Assert.Equal("kiwi", instance.name);
            Assert.Equal("kiwi", instance.GetId());
        }

        [Fact]
        public void ManagersCreateTheirStateAsChildAndTheGameRecordsIt()
        {
            var container = new DiContainer();
            var installer = ScriptableObject.CreateInstance<FruitInstaller>();
            // The installer is injected before InstallBindings because InstallBindings works
            // through its Container.
            container.Inject(installer);
            installer.InstallBindings();
            var game = container.Resolve<FruitGame>();
            var scores = container.Resolve<ScoreManager>();

            // The game pre-initializes only the score manager. The other two managers are
            // pre-initialized directly, and each returns its state.
            game.PreInitialize();
            var states = new VMScriptableObject[] { scores.GetState(), container.Resolve<FruitManager>().PreInitialize(), container.Resolve<ShopManager>().PreInitialize() };

            // The state the game recorded for FruitState is the score manager's own state, and the
            // game is the score manager's parent.
            Assert.Same(scores.GetState(), game.StateOf(typeof(FruitState)));
            Assert.Same(game, scores.Parent);
            // Each state is listed among its parent's children, and each parent is the manager
            // that made it.
            Assert.All(states, state => Assert.Contains(state, state.Parent.Children));
            Assert.Equal(new VMScriptableObject[] { scores, container.Resolve<FruitManager>(), container.Resolve<ShopManager>() }, states.Select(s => s.Parent));
        }
    }
}
