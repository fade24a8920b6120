using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXRANEX.Game;
using UnityEngine;
using Xunit;
using Zenject;

namespace IXRANEX.Tests;

// The game's own runtime state (a root) and the objects it references.
public class SaveHero : VMSerializableScriptableObject
{
    public int Gold;
    [Serializable] public SaveItem Weapon;
    [Serializable] public List<SaveItem> Bag = new List<SaveItem>();
    [Serializable] public Dictionary<string, SaveItem> Stash = new Dictionary<string, SaveItem>();
    [Serializable] public SaveItem Offhand { get; set; }
    [Serializable] private SaveItem Charm { get; set; }
    public SaveItem CharmItem { get => Charm; set => Charm = value; }
    [NonSerialized] public int DeserializedCalls;

    protected override void OnDeserialized()
    {
        DeserializedCalls++;
    }
}

public class SaveItem : VMSerializableScriptableObject
{
    public int Power;
    [Serializable] public SaveItem Gem;
    [Serializable] public SaveHero Owner;
    [NonSerialized] public int DeserializedCalls;

    protected override void OnDeserialized()
    {
        DeserializedCalls++;
    }
}

/// <summary>
/// Exists only as a separate type name. One test renames it in a save file and another swaps it in.
/// </summary>
public class SaveShield : SaveItem
{
}

/// <summary>
/// Points back at the root from a list and a map, next to null entries. This checks that a
/// reference which is already loaded does not stop the later entries from being filled.
/// </summary>
public class SaveTag : SaveItem
{
    [Serializable] public List<SaveHero> Owners = new List<SaveHero>();
    [Serializable] public Dictionary<string, SaveHero> OwnerMap = new Dictionary<string, SaveHero>();
}

public class SaveHeroManager : VMManagerWithState<SaveHero>
{
}

public class SaveGameManager : VMGameManager
{
    [Inject] public SaveHeroManager Heroes;
    [Inject] public VMSerializationManager Serialization;
    [Inject] public VMGenericFactory Factory;

    /// <summary>
    /// The root is looked up by its type, so after a load this returns the freshly built hero.
    /// </summary>
    public SaveHero Hero => (SaveHero)GetRoot(typeof(SaveHero));

    public override void PreInitialize()
    {
        PreInitializeManager(Heroes);
    }

    protected override void InitializeManagers()
    {
    }

    public override void GameLateInitialize()
    {
    }

    /// <summary>
    /// Created through the factory with the root as its parent.
    /// </summary>
    public SaveItem Item(int power, SaveItem gem = null)
    {
        var item = Factory.Create<SaveItem>(Hero);
        item.Power = power;
        item.Gem = gem;
        return item;
    }
}

public class SaveMetaOwner : VMIMetaOwner
{
    public Dictionary<string, string> Meta { get; } = new Dictionary<string, string> { ["Scenario"] = "Rio" };
    public bool Consistent = true;
    public VMSerializationManager.BeforeLoad Handed;

    public bool CheckConsistency(Dictionary<string, string> dataToCompare, VMSerializationManager.BeforeLoad onBeforeLoad)
    {
        Handed = onBeforeLoad;
        return Consistent && dataToCompare["Scenario"] == Meta["Scenario"];
    }
}

public class SaveGameInstaller : VMObservableScriptableObjectInstaller
{
    public VMIMetaOwner MetaOwner;

    public override void InstallBindings()
    {
        BindGenericFactory();
        Container.BindInstance(Container.InstantiateComponentOnNewGameObject<VMSerializationController>());
        QueueInstance(CreateInstance<SaveHeroManager>());
        // Also bound as ISerializableRootsProvider: the serializer gets the roots to save from the
        // game manager.
        QueueInstance<SaveGameManager, ISerializableRootsProvider>(CreateInstance<SaveGameManager>());
        var serialization = CreateInstance<VMSerializationManager>();
        QueueInstance(serialization);
        if (MetaOwner != null)
        {
            Container.Bind<VMIMetaOwner>().FromInstance(MetaOwner);
        }
        // Container.Resolve only finds the factory because BindGenericFactory ran first.
        VMSerializableScriptableObject.SetGenericFactory(Container.Resolve<VMSerializableScriptableObject.VMGenericFactory>());
        VMSerializableScriptableObject.SetSerializationManager(serialization);
    }
}

[Collection("Unity")]
public class SaveGameTests : IDisposable
{
    /// <summary>
    /// Kept so Dispose can put HOME back for the other tests in the collection.
    /// </summary>
    private readonly string Home = Environment.GetEnvironmentVariable("HOME");
    private readonly string Temp = Path.Combine(Path.GetTempPath(), "ixranex-saves-" + Guid.NewGuid().ToString("N"));
    private readonly LogCapture Logs = new LogCapture();
    private string SaveDir;

    public SaveGameTests()
    {
        // MyDocuments is $HOME/Documents on Linux and macOS: the saves go to a temporary folder.
        Directory.CreateDirectory(Path.Combine(Temp, "Documents"));
        Environment.SetEnvironmentVariable("HOME", Temp);
    }

    public void Dispose()
    {
        Logs.Dispose();
        Environment.SetEnvironmentVariable("HOME", Home);
        // HOME is restored before the folder is deleted, so no save path still points into it.
        Directory.Delete(Temp, true);
    }

    private SaveGameManager StartGame(VMIMetaOwner metaOwner = null)
    {
        var container = new DiContainer();
        var installer = ScriptableObject.CreateInstance<SaveGameInstaller>();
        installer.MetaOwner = metaOwner;
        container.Inject(installer);
        installer.InstallBindings();
        container.ResolveRoots();
        var game = container.Resolve<SaveGameManager>();
        game.PreInitialize();
        SaveDir = game.Serialization.GetSaveDir();
        // Stops a test from writing into the real Documents folder when the HOME redirect did not
        // take effect.
        Assert.StartsWith(Temp, SaveDir);
        return game;
    }

    private static void PlayUntil(Func<bool> done)
    {
        // Capped at 30 frames, so a save or load that never finishes fails the assert instead of
        // hanging.
        for (int i = 0; i < 30 && !done(); i++)
        {
            Host.PlayFrame();
        }
        Assert.True(done());
    }

    private string Save(SaveGameManager game, string name, ESaveType type = ESaveType.NormalSave)
    {
        bool saved = false;
        game.Serialization.Save(name, type, () => saved = true);
        PlayUntil(() => saved);
        // The saved file is the name, an underscore, then a generated suffix. Exactly one file
        // must match.
        return Path.GetFileName(Assert.Single(Directory.GetFiles(SaveDir, name + "_*.sav")));
    }

    private SaveHero Load(SaveGameManager game, string file)
    {
        bool loaded = false;
        // GetLoad chooses the file. LoadFromFile then reads it into the game's roots.
        game.Serialization.GetLoad(file);
        game.Serialization.LoadFromFile(game, callback: () => loaded = true);
        PlayUntil(() => loaded);
        return game.Hero;
    }

    private IEnumerable<string> Errors => Logs.Entries.Where(e => e.Type == LogType.Error || e.Type == LogType.Exception).Select(e => e.Message);

    [Fact]
    public void SaveWritesHeaderMetaAndTheRootsData()
    {
        var game = StartGame();
        game.Hero.Gold = 42;
        var file = Save(game, "Game");

        // The name is the save name, then twelve digits and two digits, each after an underscore.
        Assert.Matches(@"^Game_\d{12}_\d{2}\.sav$", file);
        var text = File.ReadAllText(Path.Combine(SaveDir, file));
        // Layout is "META", the meta length in decimal, "!", the meta JSON, then the save data
        // JSON. For example, in "META3!{x}" the 3 covers "{x}".
        var header = Regex.Match(text, @"^META(\d+)!");
        int metaLength = int.Parse(header.Groups[1].Value);
        var meta = JsonUtility.FromJson<VMSerializationManager.SaveDataMeta>(text.Substring(header.Length, metaLength)).Meta;
        Assert.Equal("1", meta["SaveVersion"]);
        Assert.Equal("True", meta["Compressed"]);
        Assert.Equal("NormalSave", meta["SaveType"]);
        Assert.False(meta.ContainsKey("CustomName"));
        var data = JsonUtility.FromJson<VMSerializationManager.SaveData>(text.Substring(header.Length + metaLength));
        Assert.Equal(game.Hero.GetSerializationID(), Assert.Single(data.RootsId));
        Assert.Contains("\"Gold\":42", data.SerializeId2Json[data.RootsId[0]]);
        Assert.Empty(Errors);
    }

    [Fact]
    public void GameSavedByOneManagerLoadsIntoFreshRootsThroughAnother()
    {
        var first = StartGame();
        var sword = first.Item(5);
        first.Hero.Gold = 7;
        first.Hero.Weapon = sword;
        var file = Save(first, "Game");

        var second = StartGame();
        bool setCallback = false;
        second.Serialization.SetLoadCallback(() => setCallback = true);
        var hero = Load(second, file);

        Assert.NotSame(first.Hero, hero);
        Assert.Equal(7, hero.Gold);
        Assert.NotSame(sword, hero.Weapon);
        // Uses Unity's bool conversion, which is true only for a live object.
        Assert.True(hero.Weapon);
        Assert.Equal(5, hero.Weapon.Power);
        // Each loaded object gets exactly one OnDeserialized call.
        Assert.Equal(1, hero.DeserializedCalls);
        Assert.Equal(1, hero.Weapon.DeserializedCalls);
        Assert.True(setCallback);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SharedListedAndMappedReferencesAreLinkedAfterLoading()
    {
        var first = StartGame();
        var gem = first.Item(1);
        var sword = first.Item(2, gem);
        var shield = first.Item(3, gem);
        sword.Owner = first.Hero;
        first.Hero.Weapon = sword;
        first.Hero.Offhand = sword;
        first.Hero.CharmItem = shield;
        // The null slot and the repeated sword must both survive the round trip.
        first.Hero.Bag = new List<SaveItem> { sword, null, shield, sword };
        first.Hero.Stash = new Dictionary<string, SaveItem> { ["best"] = sword, ["old"] = shield, ["none"] = null };
        var file = Save(first, "Game");

        var second = StartGame();
        var hero = Load(second, file);

        Assert.Equal(2, hero.Weapon.Power);
        Assert.Same(hero.Weapon, hero.Offhand);
        // After loading, duplicates in the list are the same instance and the null slot stays.
        Assert.Equal(new[] { hero.Weapon, null, hero.Stash["old"], hero.Weapon }, hero.Bag);
        Assert.Same(hero.Weapon, hero.Stash["best"]);
        Assert.Null(hero.Stash["none"]);
        Assert.Equal(3, hero.Stash["old"].Power);
        Assert.Same(hero.Stash["old"], hero.CharmItem);
        Assert.Same(hero.Weapon.Gem, hero.Stash["old"].Gem);
        Assert.Equal(1, hero.Weapon.Gem.Power);
        Assert.Same(hero, hero.Weapon.Owner);
        Assert.Empty(Errors);
    }

    [Fact]
    public void EmptiesAfterAnAlreadyLoadedReferenceStillCompleteTheListAndMap()
    {
        var first = StartGame();
        var tag = first.Factory.Create<SaveTag>(first.Hero);
        tag.Owners = new List<SaveHero> { first.Hero, null };
        tag.OwnerMap = new Dictionary<string, SaveHero> { ["me"] = first.Hero, ["none"] = null };
        first.Hero.Weapon = tag;
        var file = Save(first, "Game");

        var hero = Load(StartGame(), file);

        var loaded = Assert.IsType<SaveTag>(hero.Weapon);
        Assert.Equal(new[] { hero, null }, loaded.Owners);
        Assert.Same(hero, loaded.OwnerMap["me"]);
        Assert.Null(loaded.OwnerMap["none"]);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ReferenceThatCannotBeFoundIsDroppedAndTheLoadCompletes()
    {
        var first = StartGame();
        var sword = first.Item(2);
        var shield = first.Factory.Create<SaveShield>(first.Hero);
        first.Hero.Weapon = sword;
        first.Hero.Offhand = shield;
        first.Hero.Bag = new List<SaveItem> { shield, sword };
        var file = Save(first, "Game");
        // The shield's class is gone from the game that loads the save.
        var path = Path.Combine(SaveDir, file);
        // The type name no longer resolves, so the shield cannot be rebuilt.
        File.WriteAllText(path, File.ReadAllText(path).Replace(typeof(SaveShield).FullName, "IXRANEX.Tests.LostShield"));

        var second = StartGame();
        var hero = Load(second, file);

        Assert.Equal(2, hero.Weapon.Power);
        // An unresolved field becomes null. An unresolved list entry is removed: the bag goes from
        // two entries to one.
        Assert.Null(hero.Offhand);
        Assert.Equal(new[] { hero.Weapon }, hero.Bag);
        Assert.Equal(1, hero.DeserializedCalls);
        Assert.Contains(Errors, e => e.Contains("FAILSAFE"));
    }

    [Fact]
    public void MetaRecordsOwnersCustomNameAndVersionAndOwnersGuardTheLoad()
    {
        var owner = new SaveMetaOwner();
        var game = StartGame(owner);
        game.Hero.Gold = 9;
        bool saved = false;
        // The overload taking a custom name and the roots to save.
        game.Serialization.Save("Slot", "My save", "", "", ESaveType.QuickSave, () => saved = true, game.Hero);
        PlayUntil(() => saved);

        var (file, meta) = Assert.Single(game.Serialization.GetAllSavesMeta());
        // A quick save puts "_QuickSave" after the slot name.
        Assert.Matches(@"^Slot_QuickSave_\d{12}_\d{2}\.sav$", file);
        Assert.Equal("My save", meta.Meta["CustomName"]);
        Assert.Equal("QuickSave", meta.Meta["SaveType"]);
        // The meta owner's own entries are written into the file's meta.
        Assert.Equal("Rio", meta.Meta["Scenario"]);

        int loadings = 0;
        game.Serialization.LoadingGame += () => loadings++;
        owner.Consistent = false;
        // While the owner reports an inconsistency, nothing raises LoadingGame, even though this
        // callback calls load. The owner is still handed the BeforeLoad.
        game.Serialization.GetLoad(file, false, load => load());
        Assert.Equal(0, loadings);
        Assert.NotNull(owner.Handed);

        owner.Consistent = true;
        Action handed = null;
        // Once the owner agrees, LoadingGame is raised during GetLoad, before the handed delegate
        // runs.
        game.Serialization.GetLoad(file, false, load => handed = load);
        Assert.Equal(1, loadings);
        game.Hero.Gold = 0;
        handed();
        // SaveVersion is static. Raising it makes the version-1 file go through the version
        // repair, which logs its old version. The finally block resets it for the other tests.
        VMSerializationManager.SaveVersion = 2;
        try
        {
            bool loaded = false;
            game.Serialization.LoadFromFile(game, callback: () => loaded = true);
            PlayUntil(() => loaded);
        }
        finally
        {
            VMSerializationManager.SaveVersion = 1;
        }
        Assert.Equal(9, game.Hero.Gold);
        Assert.Contains(Logs.Entries, e => e.Message == "OnAfterLoadSaveVersionRepair:1");
    }

    [Fact]
    public void SavesAreListedFoundAndDeletedByType()
    {
        var game = StartGame();
        var manager = game.Serialization;
        var normal = Save(game, "Normal");
        var quick = Save(game, "Quick", ESaveType.QuickSave);
        Save(game, "Timed", ESaveType.TimeSave);
        Assert.Equal(3, manager.GetAllSavesMeta().Count);

        Assert.True(manager.TryGetQuickSave(out var found));
        Assert.Equal(quick, found);
        manager.GetQuickLoad(found);
        // The last load request is kept without the ".sav" extension.
        Assert.Equal(Path.GetFileNameWithoutExtension(quick), manager.LastLoadRequestFileName);

        manager.DeleteQuickSaves();
        Assert.False(manager.TryGetQuickSave(out _));
        Assert.False(manager.IsFileExistWithExtension(quick));
        Assert.True(manager.IsFileExistWithExtension(normal));

        // Removes only the time saves.
        manager.TimeSaveCleanup();
        Assert.Equal(new[] { normal }, manager.GetAllSavesMeta().Keys);

        var normalName = Path.GetFileNameWithoutExtension(normal);
        Assert.True(manager.IsFileExist(normalName));
        manager.DeleteSaveGame(normalName);
        Assert.False(manager.IsFileExist(normalName));
        Assert.Empty(manager.GetAllSavesMeta());
    }

    [Fact]
    public void BrokenSavesAreLeftOutOfTheListingAndKeptByTheTimeCleanup()
    {
        var game = StartGame();
        var manager = game.Serialization;
        var normal = Save(game, "Normal");
        var timed = Save(game, "Timed", ESaveType.TimeSave);
        for (int i = 0; i < 3; i++)
        {
            // The header reads as valid, but the 3 meta characters are not JSON.
            File.WriteAllText(Path.Combine(SaveDir, $"Broken{i}.sav"), "META3!{x}");
        }

        Assert.Equal(new[] { normal, timed }.Order(), manager.GetAllSavesMeta().Keys.Order());
        // The listing has closed every file it read: each opens with no sharing.
        foreach (var path in Directory.GetFiles(SaveDir))
        {
            // Opening each file with FileShare.None fails if any handle is still open.
            File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        // Even with a write time an hour ahead, the time save is removed, while the unreadable
        // files stay.
        File.SetLastWriteTime(Path.Combine(SaveDir, timed), DateTime.Now.AddHours(1));
        manager.TimeSaveCleanup();
        Assert.Equal(new[] { "Broken0.sav", "Broken1.sav", "Broken2.sav", normal }.Order(), Directory.GetFiles(SaveDir).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void ASecondSaveWhileOneRunsIsRefused()
    {
        var game = StartGame();
        bool saved = false;
        game.Serialization.Save("One", "", "", "", ESaveType.NormalSave, () => saved = true, game.Hero);
        // Issued while the first save is still running: it is refused and writes no file.
        game.Serialization.Save("Two", "", "", "", ESaveType.NormalSave, null, game.Item(1));
        PlayUntil(() => saved);
        // One more frame, so a queued second save would have had time to appear.
        Host.PlayFrame();

        var file = Assert.Single(Directory.GetFiles(SaveDir));
        Assert.Contains("One_", file);
        var text = File.ReadAllText(file);
        Assert.Contains($"\"RootsId\":[\"{game.Hero.GetSerializationID()}\"]", text);
    }

    [Fact]
    public void EachLoadStartsAfreshSoTheLaterSaveWins()
    {
        var first = StartGame();
        first.Hero.Weapon = first.Item(12);
        // A name holding ".sav" keeps it: only the extension is cut off.
        var early = Save(first, "Early.save");
        first.Hero.Weapon.Power = 30;
        var late = Save(first, "Late");

        var second = StartGame();
        // The second load does not reuse objects from the first, so each file's power is read
        // back.
        Assert.Equal(12, Load(second, early).Weapon.Power);
        Assert.Equal(30, Load(second, late).Weapon.Power);
        // A save from another session, in which the weapon's id names a shield.
        File.WriteAllText(Path.Combine(SaveDir, "Other.sav"), File.ReadAllText(Path.Combine(SaveDir, late)).Replace(typeof(SaveItem).FullName + ",", typeof(SaveShield).FullName + ","));
        // The loaded weapon takes the type written in the file, although an item under that id was
        // loaded earlier.
        Assert.IsType<SaveShield>(Load(second, "Other.sav").Weapon);
    }

    [Fact]
    public void SnapshotRestoresAnObjectAndItsReferencesInMemory()
    {
        var game = StartGame();
        var hero = game.Hero;
        var sword = game.Item(4);
        hero.Gold = 3;
        hero.Weapon = sword;
        var manager = game.Serialization;

        // Saving with true returns save-data JSON whose MainId is the saved object's id.
        var data = JsonUtility.FromJson<VMSerializationManager.SaveData>(manager.Save(hero, true));
        Assert.Equal(hero.GetSerializationID(), data.MainId);

        hero.Gold = 99;
        sword.Power = 0;
        // Restores into the existing hero in memory, including the sword it references.
        manager.Load(data.MainId, hero);
        Assert.Equal(3, hero.Gold);
        Assert.Equal(4, hero.Weapon.Power);

        // Loading JSON by type builds a new instance rather than overwriting the hero.
        var copy = (SaveHero)manager.Load(manager.Save(hero), typeof(SaveHero));
        Assert.NotSame(hero, copy);
        Assert.Equal(3, copy.Gold);
        Assert.Equal(4, copy.Weapon.Power);
        Assert.Empty(Errors);
    }
}
