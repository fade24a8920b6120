/*
 * Starts a game by loading the game manager's scene list additively, one scene at a time. It then
 * runs the initialize and start callbacks once every scene is handled and the main scene has
 * reported itself initialized. Run stores the callbacks and starts loading. LoadNextGameScene and
 * OnSceneLoaded advance LoadingSceneIndex in turn through the sceneLoaded event. CheckIfReady is
 * reached both when loading ends and from OnMainSceneInitialized, so whichever of the two finishes
 * last triggers the start.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Zenject;

namespace IXRANEX.Game.Commands
{
    public class VMStartGameCommand : VMSerializableScriptableObject
    {
        /// <summary>
        /// Index into GameManager.GameScenes of the scene being waited on; it equals the list's
        /// count once all scenes are handled.
        /// </summary>
        public int LoadingSceneIndex;
        public bool MainSceneInitialized, IsRunning;
        
        [Inject]
        private VMGameManager GameManager;

        [Inject(Optional = true)] private LoadingScreen.VMILoadingScreenManager LoadingScreenManager;
        
        private System.Action GameInitialize, GameStart;

        public void Run(System.Action gameInitialize, System.Action gameStart)
        {
            Debug.LogFormat("VMStartGameCommand.Run");
            
            GameManager.PreInitialize();

            GameInitialize = gameInitialize;
            GameStart = gameStart;

            IsRunning = true;
            MainSceneInitialized = false;
            
            LoadGameScenes();
        }

        private void LoadGameScenes()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            
            LoadingSceneIndex = 0;
            LoadNextGameScene();
        }

        private void LoadNextGameScene()
        {
            List<string> gameScenes = GameManager.GameScenes;
            // Scenes already loaded, or whose build index is 0, are counted as done. The first
            // scene that needs loading starts an async additive load and returns, and
            // OnSceneLoaded resumes the loop.
            while (LoadingSceneIndex < gameScenes.Count)
            {
                string gameScene = gameScenes[LoadingSceneIndex];
                
                Scene sceneByName = SceneManager.GetSceneByName(gameScene);
                Debug.Log($"{nameof(VMStartGameCommand)}.{nameof(LoadNextGameScene)}[{gameScene}] {LoadingSceneIndex} loaded? {sceneByName.isLoaded} {LoadingScreenManager} {LoadingScreenManager?.IsActive}");
                
                if (sceneByName.isLoaded == false &&
                    sceneByName.buildIndex != 0)
                {
                    Debug.LogFormat( $"{nameof(VMStartGameCommand)}.{nameof(LoadNextGameScene)}[{gameScene}] LoadingSceneIndex[{LoadingSceneIndex}]");
                    SceneManager.LoadSceneAsync(gameScene, LoadSceneMode.Additive);
                    return;
                }
                else
                {
                    Debug.LogFormat( $"{nameof(VMStartGameCommand)}.{nameof(LoadNextGameScene)}[{gameScene}] LoadingSceneIndex[{LoadingSceneIndex}]: scene already loaded or being load {sceneByName.isLoaded}");
                    LoadingSceneIndex++;
                }
            }
            
            
            SceneManager.sceneLoaded -= OnSceneLoaded;
            CheckIfReady();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode sceneMode)
        {
            Debug.LogFormat( $"{nameof(VMStartGameCommand)}.{nameof(OnSceneLoaded)}[{scene.name}] LoadingSceneIndex[{LoadingSceneIndex}]");
            
            // Only the scene this command is waiting for advances the sequence; other scenes
            // loaded meanwhile are ignored. Making the main scene active makes it the scene Unity
            // places newly created objects in.
            if (scene.name == GameManager.GameScenes[LoadingSceneIndex])
            {
                if (scene.name == GameManager.MainScene)
                {
                    SceneManager.SetActiveScene(scene);
                }
                
                GameManager.SceneLoaded();
                LoadingSceneIndex++;
                
                LoadNextGameScene();
            }
        }

        public void OnLoadingScreenHidden()
        {
            
        }

        public void OnMainSceneInitialized()
        {
            MainSceneInitialized = true;
            CheckIfReady();
        }

        private void CheckIfReady()
        {
            // GameInitialize runs before GameStart. With an active loading screen, GameStart is
            // handed to Hide and runs when hiding completes.
            if (MainSceneInitialized &&
                LoadingSceneIndex == GameManager.GameScenes.Count)
            {
                GameInitialize?.Invoke();
                
                if (GameManager.HasActiveLoadingScreen())
                {
                    LoadingScreenManager.Hide(GameStart);
                }
                else
                {
                    GameStart?.Invoke();
                }
            }
        }
    }
}
