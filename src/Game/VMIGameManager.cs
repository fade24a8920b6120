/*
 * Lifecycle contract for a game manager. It covers main-scene initialized and destroyed
 * notifications and add and remove pairs for initialized, late-initialized and started listeners.
 * It also holds the PreInitialize and GameLateInitialize steps, queries for initialized and
 * started state, and whether a loading screen is active.
 */
namespace IXRANEX.Game
{
    public interface VMIGameManager
    {
        public void OnMainSceneInitialized();

        public void OnMainSceneDestoyed();

        public void AddOnGameInitializedListener(System.Action listener);

        public void RemoveOnGameInitializedListener(System.Action listener);

        public void AddOnGameLateInitializedListener(System.Action listener);

        public void RemoveOnGameLateInitializedListener(System.Action listener);

        public void AddOnGameStartedListener(System.Action listener);

        public void RemoveOnGameStartedListener(System.Action listener);

        public void PreInitialize();
        
        public void GameLateInitialize();
        
        public bool IsGameInitialized();
        
        public bool IsGameStarted();

        public bool HasActiveLoadingScreen();
    }
}
