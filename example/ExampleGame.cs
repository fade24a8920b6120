/*
 * Defines the example game's runtime state, a manager that holds it, the game manager and the
 * installer that wires them together. InstallBindings sets the shared generic factory first, then
 * creates WorldManager, then creates ExampleGameManager and binds that same instance under both
 * VMGameManager and VMIGameManager. PreInitialize passes the injected WorldManager to
 * PreInitializeManager. The two events let a host hear when InitializeManagers and
 * GameLateInitialize run.
 */
using System;
using IXRANEX.Game;
using IXRANEX.Game.LoadingScreen;
using UnityEngine;

namespace IXRANEX.Example
{
    /// <summary>The game's runtime state, created by its manager's PreInitialize.</summary>
    public class WorldState : VMSerializableScriptableObject
    {
    }

    /// <summary>A game manager with a runtime state.</summary>
    public class WorldManager : VMManagerWithState<WorldState>
    {
    }

    /// <summary>The game's own VMGameManager.</summary>
    public class ExampleGameManager : VMGameManager
    {
        /// <summary>
        /// The container fills this when it injects the game manager. WorldState and PreInitialize
        /// both read it, so injection has to come before either of them.
        /// </summary>
        [Zenject.Inject]
        private WorldManager WorldManager;

        public event Action ManagersInitialized;
        public event Action LateInitialized;

        public WorldState WorldState => WorldManager.GetState();

        public override void PreInitialize()
        {
            PreInitializeManager(WorldManager);
        }

        protected override void InitializeManagers()
        {
            ManagersInitialized?.Invoke();
        }

        public override void GameLateInitialize()
        {
            LateInitialized?.Invoke();
        }
    }

    /// <summary>The game's installer: binds the generic factory, the managers and the loading screen.</summary>
    public class ExampleInstaller : VMObservableScriptableObjectInstaller
    {
        public ExampleGameManager GameManager { get; private set; }

        public override void InstallBindings()
        {
            BindGenericFactory();
            // The factory is resolved right after BindGenericFactory and handed to the static
            // SetGenericFactory before any of the game's scriptable objects are created below.
            VMSerializableScriptableObject.SetGenericFactory(Container.Resolve<VMSerializableScriptableObject.VMGenericFactory>());

            QueueInstance<VMILoadingScreenManager>(ScriptableObject.CreateInstance<VMLoadingScreenManager>());
            // This is created ahead of ExampleGameManager, whose WorldManager field the container
            // injects.
            CreateScriptableObject<WorldManager>(Container, typeof(WorldManager), true);
            GameManager = CreateScriptableObject<ExampleGameManager>(Container, typeof(ExampleGameManager), true);
            BindInterfaceToInstance<ExampleGameManager, VMGameManager>(GameManager);
            BindInterfaceToInstance<ExampleGameManager, VMIGameManager>(GameManager);
        }
    }
}
