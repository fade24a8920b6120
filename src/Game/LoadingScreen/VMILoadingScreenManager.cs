/*
 * Contract for a loading screen that reports whether it is active and can be hidden.
 */
namespace IXRANEX.Game.LoadingScreen
{
    public interface VMILoadingScreenManager
    {
        public bool IsActive { get; }

        public void Hide(System.Action gameStart);
    }
}
