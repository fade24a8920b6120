/*
 * Starts the example game through ExampleHost.StartGame and checks the order of its steps, the
 * loading screen's show and hide callbacks, and a start command that runs again after a return to
 * the menu. The second half tests the observable installer helpers and both generic factories. It
 * uses Injected types that keep the container they were injected by.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRANEX.Example;
using IXRANEX.Game;
using IXRANEX.Game.Commands;
using IXRANEX.Game.LoadingScreen;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace IXRANEX.Tests;

[Collection("Unity")]
public class GameStartTests
{
    [Fact]
    public void StartingTheGameLoadsTheScenesAndRaisesTheEventsOnceInOrder()
    {
        var steps = new List<string>();
        // Each start step reports its name through steps.Add, so the list shows the order.
        var gameManager = ExampleHost.StartGame(steps.Add);

        Assert.True(gameManager.IsGameStarted());
        // Without a loading screen, the game controller late-initializes right after the boot
        // scene. The next test shows it after "game initialized" instead. The main scene's load is
        // reported twice with Main active.
        Assert.Equal(new[]
        {
            "boot scene loaded", "game controller late-initialized",
            "scene loaded, active scene: Main", "scene loaded, active scene: Main",
            "managers initialized", "game initialized", "game late-initialized", "game started"
        }, steps);
        Assert.All(gameManager.GameScenes, scene => Assert.True(SceneManager.GetSceneByName(scene).isLoaded));
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        // The world state's grandparent is the game manager.
        Assert.Same(gameManager, gameManager.WorldState.Parent.Parent);
    }

    [Fact]
    public void AShownLoadingScreenIsHiddenBeforeTheGameStarts()
    {
        var steps = new List<string>();
        VMLoadingScreenManager loadingScreen = null;
        var gameManager = ExampleHost.StartGame(steps.Add, 20, container =>
        {
            loadingScreen = (VMLoadingScreenManager)container.Resolve<VMILoadingScreenManager>();
            loadingScreen.OnHide += () => steps.Add("hide");
            // Show is given no callback. The loading screen stays shown, so the start has to wait
            // for it.
            loadingScreen.Show(null);
        });

        // The game does not start while the screen is shown. OnHidden finishes the hide, and the
        // start follows, with "hide" logged before "game started".
        Assert.False(gameManager.IsGameStarted());
        loadingScreen.OnHidden();

        Assert.True(gameManager.IsGameStarted());
        Assert.False(loadingScreen.IsActive);
        Assert.Equal(new[]
        {
            "boot scene loaded", "scene loaded, active scene: Main", "scene loaded, active scene: Main",
            "managers initialized", "game initialized", "game controller late-initialized", "game late-initialized",
            "hide", "game started"
        }, steps);
    }

    [Fact]
    public void AGameWithoutALoadingScreenStarts()
    {
        // With the loading screen binding removed, the start must still complete.
        var gameManager = ExampleHost.StartGame(_ => { }, 20, container => container.Unbind<VMILoadingScreenManager>());

        Assert.True(gameManager.IsGameStarted());
    }

    [Fact]
    public void LoadingScreenShowsAndHidesWithItsCallbacks()
    {
        var loadingScreen = ScriptableObject.CreateInstance<VMLoadingScreenManager>();
        var calls = new List<string>();
        loadingScreen.OnShow += () => calls.Add("show");
        loadingScreen.OnHide += () => calls.Add("hide");

        loadingScreen.Show(() => calls.Add("shown"));
        // Show only begins the transition. The callback waits for OnShown, and IsActive stays true
        // until OnHidden ends the hide.
        Assert.True(loadingScreen.IsActive);
        loadingScreen.OnShown();
        loadingScreen.Hide(() => calls.Add("hidden"));
        Assert.True(loadingScreen.IsActive);
        loadingScreen.OnHidden();

        Assert.False(loadingScreen.IsActive);
        Assert.Equal(new[] { "show", "shown", "hide", "hidden" }, calls);
    }

    [Fact]
    public void EachLoadingScreenCallbackRunsOnceForItsOwnShowOrHide()
    {
        var loadingScreen = ScriptableObject.CreateInstance<VMLoadingScreenManager>();
        var calls = new List<string>();
        for (int run = 0; run < 2; run++)
        {
            // A for loop shares one variable across runs. Copying it gives each lambda its own run
            // number; otherwise both runs would print 2.
            int current = run;
            loadingScreen.Show(() => calls.Add($"shown {current}"));
            loadingScreen.OnShown();
            loadingScreen.Hide(() => calls.Add($"hidden {current}"));
            loadingScreen.OnHidden();
        }

        // Each callback runs once, for its own Show or Hide. The run 0 callbacks are not repeated
        // in run 1.
        Assert.Equal(new[] { "shown 0", "hidden 0", "shown 1", "hidden 1" }, calls);
    }

    [Fact]
    public void AStartCommandRunAgainAfterReturningToTheMenuWaitsForTheMainScene()
    {
        DiContainer container = null;
        var gameManager = ExampleHost.StartGame(_ => { }, 100, c => container = c);
        // a game keeping its start command (CreateStartGameCommand is virtual) runs it again after going back to the menu
        var command = container.Resolve<VMSerializableScriptableObject.VMGenericFactory>().Create<VMStartGameCommand>(gameManager);
        var calls = new List<string>();

        for (int run = 0; run < 2; run++)
        {
            SceneManager.LoadSceneAsync("Boot"); // back to the menu: Main and Hud unload
            Host.PlayFrame();
            // Tells the game manager the main scene is gone before the command runs again.
            gameManager.OnMainSceneDestoyed();
            // Run must hold back even over five frames. "initialize" and "start" appear only after
            // OnMainSceneInitialized, in both runs.
            command.Run(() => calls.Add("initialize"), () => calls.Add("start"));
            for (int frame = 0; frame < 5; frame++)
            {
                Host.PlayFrame();
            }
            calls.Add("main scene initialized");
            command.OnMainSceneInitialized();
        }

        Assert.Equal(new[] { "main scene initialized", "initialize", "start", "main scene initialized", "initialize", "start" }, calls);
    }
}

/// <summary>
/// Keeps the container it was injected with, so tests can check who injected it.
/// </summary>
public class Injected : VMSerializableScriptableObject
{
    [Inject] public DiContainer Container;
}

public class InjectedChild : Injected
{
}

public class InjectedBehaviour : MonoBehaviour
{
    [Inject] public DiContainer Container;
}

public class TestInstaller : VMObservableScriptableObjectInstaller
{
    /// <summary>
    /// Collects every object passed to the three injection events.
    /// </summary>
    public readonly List<UnityEngine.Object> Raised = new List<UnityEngine.Object>();
    public Injected Queued;

    public override void InstallBindings()
    {
        BindGenericFactory();
        Container.Bind<GenericMonoFactory>().AsCached();
        InstanceInjected += Raised.Add;
        VMSSOInstanceInjected += Raised.Add;
        VMSOInstanceInjected += Raised.Add;
        Queued = ScriptableObject.CreateInstance<Injected>();
        // The queued instance is expected to be injected after the container resolves its roots.
        // The test then resolves it both as Injected and as VMSerializableScriptableObject.
        QueueInstance<Injected, VMSerializableScriptableObject>(Queued);
    }

    /// <summary>
    /// Each of the four creation overloads is expected to raise one injection event. The last call
    /// binds an InjectedChild under the id "id" and returns it.
    /// </summary>
    public Injected CreateAll()
    {
        CreateScriptableObject<Injected>(Container);
        CreateScriptableObject<Injected>(Container, typeof(InjectedChild), true);
        CreateScriptableObject<Injected>(new InjectContext(Container));
        return CreateScriptableObject<Injected>(Container, typeof(InjectedChild), true, typeof(Injected), "id");
    }
}

[Collection("Unity")]
public class InjectionTests
{
    private static (DiContainer Container, TestInstaller Installer) Install()
    {
        var container = new DiContainer();
        var installer = ScriptableObject.CreateInstance<TestInstaller>();
        container.Inject(installer);
        installer.InstallBindings();
        // Resolves the roots, as Zenject does when a context starts, before any test looks at the
        // queued instance.
        container.ResolveRoots();
        return (container, installer);
    }

    [Fact]
    public void InstallerHelpersBindInjectAndRaiseTheirEvents()
    {
        var (container, installer) = Install();
        Assert.Same(container, installer.Queued.Container);
        Assert.Same(installer.Queued, container.Resolve<VMSerializableScriptableObject>());

        var withId = installer.CreateAll();

        Assert.Equal(4, installer.Raised.Count);
        Assert.All(installer.Raised.Cast<Injected>(), created => Assert.Same(container, created.Container));
        Assert.IsType<InjectedChild>(container.Resolve<InjectedChild>());
        // Creating through CreateAll leaves the queued instance as what resolves for Injected.
        Assert.Same(installer.Queued, container.Resolve<Injected>());
        Assert.True(container.UnbindId<Injected>("id"));
        Assert.IsType<InjectedChild>(withId);
    }

    [Fact]
    public void GenericFactoryCreatesBindsAndUnbinds()
    {
        var (container, installer) = Install();
        var factory = container.Resolve<VMSerializableScriptableObject.VMGenericFactory>();
        var parent = factory.Create<Injected>();

        // Passing a parent sets the child's Parent, and the child is injected by the same
        // container.
        var child = factory.Create<Injected>(parent);
        Assert.Same(parent, child.Parent);
        Assert.Same(container, child.Container);
        // CreateByResolve returns the bound instance rather than making a new one: first the
        // queued instance, then whatever CreateAndBind bound last.
        Assert.Same(installer.Queued, factory.CreateByResolve<Injected>());

        var bound = factory.CreateAndBind<Injected>(parent);
        Assert.Same(bound, factory.CreateByResolve<Injected>());
        var boundAs = factory.CreateAndBind<InjectedChild, VMSerializableScriptableObject>(parent);
        Assert.Same(boundAs, factory.CreateByResolve<VMSerializableScriptableObject>());
        factory.CreateAndBindWithId<Injected>(parent, 7);
        // UnbindId is true only while a binding with that id exists, so the second call returns
        // false.
        Assert.True(factory.UnbindId<Injected>(7));
        Assert.False(factory.UnbindId<Injected>(7));

        // Rebind replaces the Injected binding with child. Unbind then returns true once and false
        // after that.
        factory.Rebind(child);
        Assert.Same(child, factory.CreateByResolve<Injected>());
        Assert.True(factory.Unbind<Injected>());
        Assert.False(factory.Unbind<Injected>());
    }

    [Fact]
    public void GenericMonoFactoryInjectsEveryCreatedBehaviour()
    {
        var (container, _) = Install();
        var factory = container.Resolve<GenericMonoFactory>();
        var prefab = new GameObject("Prefab").AddComponent<InjectedBehaviour>();
        var parent = new GameObject("Parent").transform;

        var created = new[]
        {
            factory.Create(prefab),
            factory.Create(prefab, parent),
            factory.Create(prefab, new Vector3(1, 2, 3), Quaternion.identity, parent),
            factory.Create<InjectedBehaviour>(parent),
            factory.Create<InjectedBehaviour>(new GameObject("Existing"))
        };

        Assert.All(created, behaviour => Assert.Same(container, behaviour.Container));
        // Only the clones are injected; the prefab is left as it was.
        Assert.Null(prefab.Container);
        // Only the three objects created with the parent become its children, in creation order.
        Assert.Equal(new[] { created[1].transform, created[2].transform, created[3].transform }, parent.Cast<Transform>());
        Assert.Equal(new Vector3(1, 2, 3), created[2].transform.position);
        // Create on an existing GameObject adds the component to that object rather than creating
        // a new one.
        Assert.Equal("Existing", created[4].gameObject.name);
    }
}
