/*
 * Drives a loading screen through events instead of drawing it. Show and Hide raise OnShow and
 * OnHide, and whatever performs the transition calls OnShown or OnHidden to raise the matching
 * done event. IsActive becomes true in Show and false only in OnHidden.
 */
using UnityEngine;

namespace IXRANEX.Game.LoadingScreen
{
    [CreateAssetMenu(fileName = "Loading Screen Manager", menuName = "IXRANEX/Game/Loading Screen Manager")]
    public class VMLoadingScreenManager : VMScriptableObject, VMILoadingScreenManager
    {
        public float FadingInTime = 1, FadingOutTime = 0.5f;
        
        public bool IsActive { get; private set; }
        public event System.Action OnShow, OnHide, OnShowDone, OnHideDone;
        
        public void Show(System.Action onShowDone)
        {
            IsActive = true;
            
            if (onShowDone != null)
            {
                // The callback removes itself before running, so it fires once, on the next
                // OnShown; Hide does the same with OnHidden.
                void ShowDoneOnce()
                {
                    OnShowDone -= ShowDoneOnce;
                    onShowDone();
                }
                OnShowDone += ShowDoneOnce;
            }
            
            OnShow?.Invoke();
        }

        public void Hide(System.Action onHideDone = null)
        {
            if (onHideDone != null)
            {
                void HideDoneOnce()
                {
                    OnHideDone -= HideDoneOnce;
                    onHideDone();
                }
                OnHideDone += HideDoneOnce;
            }
            
            OnHide?.Invoke();
        }

        public void OnShown()
        {
            OnShowDone?.Invoke();
        }

        public void OnHidden()
        {
            IsActive = false;
            OnHideDone?.Invoke();
        }
    }

}
