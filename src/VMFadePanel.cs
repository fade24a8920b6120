/*
 * Fades a CanvasGroup's alpha in and out with LeanTween, unaffected by time scale. ShowTweenID and
 * HideTweenID each hold the running tween id, or -1 when there is none; Show and Hide check them
 * to ignore repeated calls and to cancel each other. OnShow and OnHide set the final alpha,
 * raycast blocking and active state. OnHide also raises Hidden and the one-shot callback.
 */
using UnityEngine;
using System;

namespace IXRANEX
{
	[RequireComponent(typeof(CanvasGroup))]
	public class VMFadePanel : MonoBehaviour
	{
		/// <summary>
		/// Raised at the end of every OnHide, including hides that finish at once without a tween.
		/// </summary>
		public event Action Hidden;
		
		public CanvasGroup canvasGroup;

		/// <summary>
		/// When set, blocksRaycasts is turned off as soon as hiding starts and turned on as soon as
		/// showing starts.
		/// </summary>
		public bool WithBlocksRaycastsToggle;
		public bool DontDeactivateIfBlocksRaycastsDisabled;

		public bool IgnoreWhenDragging;

		public float ShowedAtTimestamp { get { return ShowTimestamp; } }
		public Vector2 CursorPosWhenShowed { get { return _CursorPosWhenShowed; } }

		private float ShowTimestamp;

		/// <summary>
		/// Cleared after its first call, so a callback set once fires for a single hide.
		/// </summary>
		private Action OnHideOnceCallback;
		
		public void Hide()
		{
			if (HideTweenID >= 0 && LeanTween.isTweening(HideTweenID))
				return;

			if (ShowTweenID >= 0 && LeanTween.isTweening(ShowTweenID))
			{
				LeanTween.cancel(ShowTweenID);
				ShowTweenID = -1;
			}

			if (canvasGroup && WithBlocksRaycastsToggle)
				canvasGroup.blocksRaycasts = false;

			// Without an active object, a CanvasGroup or a UI manager, the hide completes at once.
			if (gameObject && gameObject.activeSelf && canvasGroup && VMUIManager.Get())
			{
				HideTweenID = LeanTween.alphaCanvas(canvasGroup, 0, VMUIManager.Get().VMDefaults.PanelFadeOutTime * 1f).
					setIgnoreTimeScale(true).setOnComplete(() => OnHide()).id;
			}
			else
				OnHide();
		}

		public void Show(bool force = false, float delay = 0f, bool withFade = true)
		{
			// The && binds tighter than ||, so force skips the IgnoreWhenDragging check; otherwise
			// the panel must be inactive or below full alpha and not set to ignore while dragging.
			if (force || (!transform.gameObject.activeSelf || (canvasGroup && canvasGroup.alpha < 1f)) && !IgnoreWhenDragging)
			{
				if (ShowTweenID >= 0 && LeanTween.isTweening(ShowTweenID))
					return;
				if (canvasGroup && WithBlocksRaycastsToggle)
					canvasGroup.blocksRaycasts = true;

				float fadeTime = VMUIManager.Get().VMDefaults.PanelFadeInTime * 1f;
				// With no fade, fadeTime becomes 0, so showAction calls OnShow directly and no
				// tween starts.
				if (!withFade)
				{
					fadeTime = 0;
					if (canvasGroup)
					{
						canvasGroup.alpha = 1f;
						canvasGroup.gameObject.TrySetActive(true);
					}
				}
				else if (!transform.gameObject.activeSelf)
				{
					if (canvasGroup)
					{
						canvasGroup.alpha = 0f;
						canvasGroup.gameObject.TrySetActive(true);
					}
				}
				else if (canvasGroup)
					fadeTime = Mathf.Max(0.0001f, (fadeTime) * (1 - canvasGroup.alpha) );
				else
					fadeTime = Mathf.Max(0.0001f, fadeTime);

				// Any running hide is cancelled only when this runs, so with a delay the hide
				// keeps going until the delay ends.
				var showAction = new Action(() => {
					if (HideTweenID >= 0 && LeanTween.isTweening(HideTweenID))
					{
						LeanTween.cancel(HideTweenID);
						HideTweenID = -1;
					}
					ShowTweenID = -1;
					if (this.gameObject && canvasGroup)
					{
						this.canvasGroup.gameObject.TrySetActive(true);
						if (VMUIManager.Get() && fadeTime > 0)
						{
							ShowTweenID = LeanTween.alphaCanvas(this.canvasGroup, 1, fadeTime).
								setIgnoreTimeScale(true).setOnComplete(() => OnShow()).id;
						}
						else
							OnShow();
					}
				});
				if (delay > 0f)
				{
					// The delayed call's id is kept in ShowTweenID, so a second Show during the
					// delay returns early and CancelTwean can stop it.
					ShowTweenID = LeanTween.delayedCall(gameObject, delay, () => {
						if (showAction != null)
							showAction();
					}).setIgnoreTimeScale(true).id;
				}
				else
				{
					if (showAction != null)
						showAction();
				}
			}
		}

		public void ForceHideImmediate()
		{
			// When a hide tween was interrupted, CancelTwean has already run OnHide, so OnHide
			// runs once either way.
			if (!CancelTwean())
				OnHide();
		}

		/// <summary>
		/// Cancels both tweens and resets both ids. OnHide runs only for an interrupted hide, and
		/// fromShow true keeps alpha and active state as they are while still firing the callbacks.
		/// Returns true only in that case.
		/// </summary>
		public bool CancelTwean(bool fromShow = false)
		{
			bool hideCancelled = false;

			if (ShowTweenID >= 0 && LeanTween.isTweening(ShowTweenID))
				LeanTween.cancel(ShowTweenID);
			ShowTweenID = -1;

			if (HideTweenID >= 0 && LeanTween.isTweening(HideTweenID))
			{
				LeanTween.cancel(HideTweenID);
				OnHide(fromShow);
				hideCancelled = true;
			}
			HideTweenID = -1;
			return hideCancelled;
		}

		public bool IsDuringHiding() { return HideTweenID >= 0 && LeanTween.isTweening(HideTweenID); }
		public bool IsDuringShowing() { return ShowTweenID >= 0 && LeanTween.isTweening(ShowTweenID); }

		private int ShowTweenID = -1, HideTweenID = -1;

		public void SetOnHideOnceCallback(Action onHideCallback) { OnHideOnceCallback = onHideCallback; }

		private void OnHide(bool fromShow = false)
		{
			HideTweenID = -1;
			if (!fromShow && canvasGroup)
			{
				canvasGroup.alpha = 0f;
				if (WithBlocksRaycastsToggle)
					canvasGroup.blocksRaycasts = false;
				// Deactivates unless DontDeactivateIfBlocksRaycastsDisabled is set while
				// blocksRaycasts is false.
				if (!DontDeactivateIfBlocksRaycastsDisabled || (DontDeactivateIfBlocksRaycastsDisabled && canvasGroup.blocksRaycasts))
					canvasGroup.gameObject.TrySetActive(false);
			}
			if (OnHideOnceCallback != null)
			{
				OnHideOnceCallback();
				OnHideOnceCallback = null;
			}

			if (Hidden != null)
				Hidden();
		}

		private Vector2 _CursorPosWhenShowed = Vector2.zero;

		/// <summary>
		/// Saves the unscaled time and mouse position at the moment the show finishes.
		/// </summary>
		private void OnShow()
		{
			ShowTimestamp = Time.unscaledTime;
			_CursorPosWhenShowed = Input.mousePosition;
			ShowTweenID = -1;
			if (canvasGroup)
			{
				canvasGroup.alpha = 1f;
				if (WithBlocksRaycastsToggle)
					canvasGroup.blocksRaycasts = true;
			}
		}
	}
}
