/*
 * Extends the UI Button so each state change also tints a list of extra graphics, each with its
 * own ColorBlock, and can optionally repeat onClick while the button is held. DoStateTransition
 * runs on every state change and passes each entry, and optionally each graphic in its
 * GraphicList, to ChangeGraphicState. Update polls for the Pressed state to drive a repeat-click
 * timer whose interval moves step by step toward a final value. While the button is not
 * interactable, OnSelect and OnDeselect queue end-of-frame coroutines that give one flagged entry
 * its selected or disabled tint.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace IXRANEX.UI
{
	public class VMMultiGraphicButton : Button
	{
		/// <summary>
		/// Only SetInteractibilityListenable raises this; assigning interactable directly does not.
		/// </summary>
		public event System.Action<bool> EventChangeInteractibility;
		public event System.Action EventButtonSelected;
		public event System.Action EventButtonDeselected;

		[SerializeField]
		public UnityEvent EventPointerEnter;
		[SerializeField]
		public UnityEvent EventPointerExit;

		/// <summary>
		/// DoStateTransition skips a null array and then changes only the base target graphic.
		/// </summary>
		public AdditionalTargetGraphic[] AdditionalTargetGraphics;
		bool Initialized;
		/// <summary>
		/// When set, every graphic in an entry's GraphicList also takes that entry's colors.
		/// </summary>
		[SerializeField] bool UseAdditionalGraphicList;

		[Header("Long Press Properties")]
		[SerializeField] bool UseRepeatClickEventOnLongPress;
		[SerializeField] float LongPressThreshold = 0.4f;
		[SerializeField] float InitialIntervalBetweenLongPressEvents = 0.2f;
		[SerializeField] float FinalIntervalBetweenLongPressEvents = 0.05f;
		[SerializeField] int StepsToReachFinalIntervalValue = 10;
		float LongPressLastEventStartTime;
		/// <summary>
		/// This is the wait between repeated clicks. Each repeat moves it by
		/// StepBetweenLongPressEvents until it reaches FinalIntervalBetweenLongPressEvents.
		/// </summary>
		float CurrentIntervalBetweenLongPressEvents = 1f;
		float StepBetweenLongPressEvents = 0.1f;
		bool LongPressActive;
		bool LongPressStarted;
		/// <summary>
		/// Chooses the clamp in Update: Min when the interval grows toward a slower final value,
		/// Max when it shrinks.
		/// </summary>
		bool IsFinalIntervalSlower;
		public bool ThisButtonIsHovered { get; set; }

		private void Awake()
		{
			if (!UseRepeatClickEventOnLongPress) return;
			// With the defaults, (0.05 - 0.2) / 10 = -0.015, so the repeat gaps run 0.2, 0.185,
			// 0.17 and so on, and reach 0.05 after ten repeats. These values are computed only if
			// repeating was enabled when Awake ran.
			StepBetweenLongPressEvents = (FinalIntervalBetweenLongPressEvents - InitialIntervalBetweenLongPressEvents) / StepsToReachFinalIntervalValue;
			CurrentIntervalBetweenLongPressEvents = InitialIntervalBetweenLongPressEvents;
			LongPressLastEventStartTime = 0f;
			IsFinalIntervalSlower = FinalIntervalBetweenLongPressEvents > InitialIntervalBetweenLongPressEvents;
		}

		private void Update()
		{
			if (!UseRepeatClickEventOnLongPress) return;
			if (currentSelectionState == SelectionState.Pressed)
			{
				// The timer starts on the first frame the button is seen as Pressed.
				if (!LongPressStarted) LongPressLastEventStartTime = Time.unscaledTime;
				LongPressStarted = true;
				// With the defaults, after 0.4 s of holding, the elapsed time already exceeds the
				// 0.2 s interval, so the first repeat fires on the same frame that long press
				// turns on. Each later repeat resets the timer.
				if (!LongPressActive && Time.unscaledTime - LongPressLastEventStartTime >= LongPressThreshold) LongPressActive = true;
				if (!LongPressActive || Time.unscaledTime - LongPressLastEventStartTime < CurrentIntervalBetweenLongPressEvents) return;
				LongPressLastEventStartTime = Time.unscaledTime;
				onClick?.Invoke();
				// Once the final interval is reached, it is not stepped again. The Min/Max clamp
				// makes it land exactly on the final value despite float steps.
				if (CurrentIntervalBetweenLongPressEvents.Equals(FinalIntervalBetweenLongPressEvents)) return;
				CurrentIntervalBetweenLongPressEvents = IsFinalIntervalSlower ? Mathf.Min(FinalIntervalBetweenLongPressEvents, CurrentIntervalBetweenLongPressEvents + StepBetweenLongPressEvents) : Mathf.Max(FinalIntervalBetweenLongPressEvents, CurrentIntervalBetweenLongPressEvents + StepBetweenLongPressEvents);
			}
			else if (LongPressActive || LongPressStarted)
			{
				// Any state other than Pressed resets the timer, so the next press again waits the
				// full threshold and starts at the initial interval.
				LongPressActive = false;
				LongPressStarted = false;
				CurrentIntervalBetweenLongPressEvents = InitialIntervalBetweenLongPressEvents;
			}
		}

		public void SetInteractibilityListenable(bool _interactable)
		{
			interactable = _interactable;
			EventChangeInteractibility?.Invoke(interactable);
		}

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			// The base call tints the built-in targetGraphic, and the loop then tints the
			// additional entries.
			base.DoStateTransition(state, instant);

			if (AdditionalTargetGraphics == null)
				return;

			foreach (AdditionalTargetGraphic graphicData in AdditionalTargetGraphics)
			{
				ChangeGraphicState(state, instant, graphicData, graphicData.Graphic);
				if (UseAdditionalGraphicList)
				{
					foreach (Graphic graphicObject in graphicData.GraphicList)
						ChangeGraphicState(state, instant, graphicData, graphicObject);
				}
			}
		}

		public void ForceRefreshState()
		{
			// Reapplies the current state's colors with no fade, for example after Colors was
			// changed at runtime.
			DoStateTransition(currentSelectionState, true);
		}

		/// <summary>
		/// Picks the ColorBlock entry for the state and multiplies it by colorMultiplier. For
		/// example, Pressed with multiplier 1 tweens to pressedColor.
		/// </summary>
		void ChangeGraphicState(SelectionState state, bool instant, AdditionalTargetGraphic targetGraphicData, Graphic targetGraphicObject)
		{
			Color tintColor;
			switch (state)
			{
				case Selectable.SelectionState.Normal:
					tintColor = targetGraphicData.Colors.normalColor;
					break;
				case Selectable.SelectionState.Highlighted:
					tintColor = targetGraphicData.Colors.highlightedColor;
					break;
				case Selectable.SelectionState.Pressed:
					tintColor = targetGraphicData.Colors.pressedColor;
					break;
				case Selectable.SelectionState.Selected:
					tintColor = targetGraphicData.Colors.selectedColor;
					break;
				case Selectable.SelectionState.Disabled:
					tintColor = targetGraphicData.Colors.disabledColor;
					break;
				default:
					tintColor = Color.white;
					break;
			}

			// Graphics on an object that is inactive in the hierarchy are not tweened.
			if (gameObject.activeInHierarchy)
			{
				this.StartColorTween(targetGraphicObject, tintColor * targetGraphicData.Colors.colorMultiplier, instant, targetGraphicData.Colors.fadeDuration);

				if (instant)
				{
					// On an instant change, a TextMeshPro target rebuilds its mesh right away.
					TextMeshProUGUI targetTextMeshObject = targetGraphicObject as TextMeshProUGUI;
					if (targetTextMeshObject != null)
						targetTextMeshObject.ForceMeshUpdate();
				}
			}
		}

		public void Initialize()
		{
			if (AdditionalTargetGraphics != null)
				foreach (AdditionalTargetGraphic graphicData in AdditionalTargetGraphics)
				{
					// Negative fade durations are clamped to 0. Active entries lose any override
					// sprite and snap to white.
					graphicData.Colors.fadeDuration = Mathf.Max(graphicData.Colors.fadeDuration, 0.0f);
					if (isActiveAndEnabled)
					{
						this.DoSpriteSwap(graphicData.Image, null);
						this.StartColorTween(graphicData.Graphic, Color.white, true, 0f);
					}
				}
			if (!Initialized) Initialized = true;
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			EventButtonSelected?.Invoke();

			if (!interactable)
			{
				// Only the first entry with the selected flag is used. By the end of the frame,
				// the base state transition has already applied the disabled tint, so the
				// coroutine's color overwrites it.
				List<AdditionalTargetGraphic> graphics = AdditionalTargetGraphics.ToList();
				AdditionalTargetGraphic graphic = graphics.Find(g => g.ForceToTakeSelectedColorIfSelectedState);
				// The coroutine is started by its method name, so renaming
				// SetSelectedColorAtTheEndOfFrame breaks this call without a compile error. The
				// same holds for the disabled variant below.
				if (graphic != null) StartCoroutine("SetSelectedColorAtTheEndOfFrame", graphic);
			}
		}
		IEnumerator SetSelectedColorAtTheEndOfFrame(AdditionalTargetGraphic graphic)
		{
			yield return new WaitForEndOfFrame();
			this.StartColorTween(graphic.Graphic, graphic.Colors.selectedColor * graphic.Colors.colorMultiplier, true, graphic.Colors.fadeDuration);
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			EventButtonDeselected?.Invoke();

			if (!interactable)
			{
				List<AdditionalTargetGraphic> graphics = AdditionalTargetGraphics.ToList();
				AdditionalTargetGraphic graphic = graphics.Find(g => g.ForceToTakeSelectedColorIfSelectedState);

				if (graphic != null) StartCoroutine("SetDisabledColorAtTheEndOfFrame", graphic);
			}
		}
		IEnumerator SetDisabledColorAtTheEndOfFrame(AdditionalTargetGraphic graphic)
		{
			yield return new WaitForEndOfFrame();
			this.StartColorTween(graphic.Graphic, graphic.Colors.disabledColor * graphic.Colors.colorMultiplier, true, graphic.Colors.fadeDuration);
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			EventPointerEnter?.Invoke();
			// ThisButtonIsHovered follows pointer enter and exit only, not selection.
			ThisButtonIsHovered = true; 
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			EventPointerExit?.Invoke();
			ThisButtonIsHovered = false;
		}
	}
}
