/*
 * Boots the example game without a player. StartGame builds a fresh container, injects and runs
 * ExampleInstaller, resolves the roots and lets the caller adjust the container. It then fills the
 * game manager's scene fields from ManagerJson and hooks report to each lifecycle event. A
 * one-shot sceneLoaded handler waits for Boot and adds an injected VMGameController. Frames then
 * play until the game starts or maxFrames runs out, and the manager is returned either way.
 */
using System;
using IXRANEX.Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace IXRANEX.Example
{
    /// <summary>
    /// The host's part, which Unity and Zenject play in a game: names the scenes, builds the container,
    /// runs the installer, gives the game manager its inspector values, loads the boot scene holding
    /// the VMGameController and plays frames until the game has started.
    /// </summary>
    public static class ExampleHost
    {
        /// <summary>
        /// The keys are the backing fields of the auto-properties MainScene and GameScenes, since
        /// FromJsonOverwrite writes fields. The scene names match those passed to Host.SetScenes.
        /// </summary>
        public const string ManagerJson = "{\"<MainScene>k__BackingField\":\"Main\",\"<GameScenes>k__BackingField\":[\"Boot\",\"Main\",\"Hud\"]}";

        /// <summary>
        /// With the default maxFrames, a game that never starts returns after 100 frames with
        /// IsGameStarted still false. beforeStart sees the container after ResolveRoots and before
        /// any scene loads.
        /// </summary>
        public static ExampleGameManager StartGame(Action<string> report, int maxFrames = 100, Action<DiContainer> beforeStart = null)
        {
            Host.SetScenes("Boot", "Main", "Hud");
            var container = new DiContainer();
            var installer = ScriptableObject.CreateInstance<ExampleInstaller>();
            // Injecting first gives the installer the container that InstallBindings then uses as
            // Container.
            container.Inject(installer);
            installer.InstallBindings();
            container.ResolveRoots();
            beforeStart?.Invoke(container);

            var gameManager = installer.GameManager;
            JsonUtility.FromJsonOverwrite(ManagerJson, gameManager);
            gameManager.EventAfterSceneLoaded += () => report($"scene loaded, active scene: {SceneManager.GetActiveScene().name}");
            gameManager.ManagersInitialized += () => report("managers initialized");
            gameManager.AddOnGameInitializedListener(() => report("game initialized"));
            gameManager.AddOnGameLateInitializedListener(() => report("game late-initialized"));
            gameManager.LateInitialized += () => report("game controller late-initialized");
            gameManager.AddOnGameStartedListener(() => report("game started"));

            // The delegate is declared as null first so the lambda can refer to itself and
            // unsubscribe.
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> bootLoaded = null;
            bootLoaded = (scene, mode) =>
            {
                if (scene.name != "Boot")
                {
                    return;
                }
                // The handler is removed on the first Boot load, so a later load never adds a
                // second controller.
                SceneManager.sceneLoaded -= bootLoaded;
                report("boot scene loaded");
                var controllerObject = new GameObject("GameController");
                // The object stays inactive while the controller is added and injected. Its awake
                // and enable code therefore runs only on activation, with its dependencies already
                // set.
                controllerObject.SetActive(false);
                container.Inject(controllerObject.AddComponent<VMGameController>());
                controllerObject.SetActive(true);
            };
            SceneManager.sceneLoaded += bootLoaded;
            SceneManager.LoadSceneAsync("Boot");

            for (int frame = 0; frame < maxFrames && !gameManager.IsGameStarted(); frame++)
            {
                Host.PlayFrame();
            }
            return gameManager;
        }
    }
}
