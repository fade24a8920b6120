/*
 * Extends the UI Toggle so its extra graphics take state colors, or IsOnColor while on, and a
 * VMMultiGraphicCheckmark mirrors those graphics. Initialize runs on the first state transition:
 * it collects the graphics for the checkmark and hooks onValueChanged to SetCheckmark. Update
 * compares isOn with VisuallyIsOn each frame, so a change that skipped SetCheckmark is still
 * redrawn. The toggle registers with a VMToggleGroup while enabled, and exposes
 * DoStateTransitionFromToggleGroup and ResetVisualsToCurrentState to apply and undo a group tint.
 * A second click within QuickToggleThreshold raises EventQuickToggle.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace IXRANEX.UI
{
	public class VMMultiGraphicToggle : Toggle
	{
		public event System.Action<bool> EventChangeInteractibility;
		public event System.Action<VMMultiGraphicToggle, int> EventToggleChangedState;

		[SerializeField]
		private UnityEvent EventPointerEnter;
		[SerializeField]
		private UnityEvent EventPointerExit;
		[SerializeField]
		public UnityEvent EventToggleOn;
		[SerializeField]
		public UnityEvent EventToggleOff;

		public AdditionalToggleTargetGraphic[] AdditionalTargetGraphics;

		public CanvasGroup CanvasGroup;
		public VMMultiGraphicCheckmark Checkmark;

		bool Initialized;

		List<Graphic> AdditionalGraphics = new List<Graphic>();
		/// <summary>
		/// Set by SetCheckmark and compared with isOn in Refresh.
		/// </summary>
		bool VisuallyIsOn;
		protected bool ThisToggleIsHovered;

		/// <summary>
		/// Set when a group tint is applied, and cleared by any normal state transition because
		/// that overwrites the tint.
		/// </summary>
		bool WasColorChangedByToggleGroup;

		public bool IsHover { get { return ThisToggleIsHovered; } }

		public bool isOnWithoutNotify { get => isOn; set => SetIsOnWithoutNotify(value); }

		public void SetIsOnWithoutNotifyAndRefreshVisualState(bool value)
		{
			// VisuallyIsOn is set first so that Update's Refresh does not also redraw instantly.
			// The transition below then fades to the new colors.
			VisuallyIsOn = value;
			SetIsOnWithoutNotify(value);
			if (group is VMToggleGroup visualManagementGroup && visualManagementGroup.UseColorForToggleGroup)
			{
				visualManagementGroup.RefreshIsOnVisuals(value);
			}

			SetIsOnWithoutNotify(value);
			DoStateTransition(currentSelectionState, false);
		}

		void Update()
		{
			Refresh(false);
		}

		public void Refresh(bool forceRefresh = false)
		{
			// Runs every frame from Update, but only redraws when the drawn on-state differs from
			// isOn or a refresh is forced.
			if (VisuallyIsOn != isOn || forceRefresh)
			{
				DoStateTransition(currentSelectionState, true);
				SetCheckmark();
			}
		}

		protected override void Start()
		{
			base.Start();
			SetCheckmark();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetCheckmark();
			// Registration happens after base.OnEnable and is undone in OnDisable before
			// base.OnDisable, so the group only tracks enabled toggles.
			if (group is VMToggleGroup visualManagementGroup)
				visualManagementGroup.RegisterToggleForCustomEvents(this);
		}

		protected override void OnDisable()
		{
			if (group is VMToggleGroup visualManagementGroup)
				visualManagementGroup.UnregisterToggleFromCustomEvents(this);
			base.OnDisable();
		}

		public void SetInteractibilityListenable(bool _interactable)
		{
			interactable = _interactable;
			EventChangeInteractibility?.Invoke(interactable);
		}

		public void DoStateTransitionFromToggleGroup(bool changeOnlyIsOnToggles = false)
		{
			if (AdditionalTargetGraphics == null)
				return;

			Color tintColor;
			foreach (AdditionalToggleTargetGraphic graphicData in AdditionalTargetGraphics)
			{
				tintColor = graphicData.ColorForToggleGroup;

				// Because isOn does not change inside the loop, an off toggle with
				// changeOnlyIsOnToggles set returns before any graphic is tinted.
				if (changeOnlyIsOnToggles && !isOn)
					return;

				if (gameObject.activeInHierarchy)
				{
					this.StartColorTween(graphicData.Graphic, tintColor * graphicData.Colors.colorMultiplier, false, graphicData.Colors.fadeDuration);
					WasColorChangedByToggleGroup = true;
				}
			}
		}

		public int ProvideCurrentToggleState { get { return (int)currentSelectionState; } }

		public void ResetVisualsToCurrentState(bool changeOnlyIsOnToggles = false)
		{
			if (changeOnlyIsOnToggles && !isOn)
				return;
			if (!WasColorChangedByToggleGroup)
				return;

			// Listeners of EventToggleChangedState are not notified of this purely visual reset.
			CallEventToggleChangedState = false;
			DoStateTransition(currentSelectionState, false);
			CallEventToggleChangedState = true;
			WasColorChangedByToggleGroup = false;
		}

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			// Cleared first because this transition overwrites any group tint.
			WasColorChangedByToggleGroup = false;
			base.DoStateTransition(state, instant);
			Initialize();

			if (AdditionalTargetGraphics == null)
				return;

			Color tintColor;
			foreach (AdditionalToggleTargetGraphic graphicData in AdditionalTargetGraphics)
			{
				tintColor = StateColor(state, graphicData);
				
				// Priority is the state-forcing flags, then IsOnColor while on, then the state
				// color. For example, an on toggle in Highlighted takes highlightedColor if its
				// highlight flag is set, otherwise IsOnColor.
				if (graphicData.ForceToTakeSelectedColorIfSelectedState && state == SelectionState.Selected)
					tintColor = graphicData.Colors.selectedColor;
				else if (graphicData.ForceToTakeHighlightedColorIfHighlightedState && state == SelectionState.Highlighted)
					tintColor = graphicData.Colors.highlightedColor;
				else if (graphicData.ForceToTakePressedColorIfPressedState && state == SelectionState.Pressed)
					tintColor = graphicData.Colors.pressedColor;
				else if (isOn)
					tintColor = graphicData.IsOnColor;

				if (gameObject.activeInHierarchy)
					this.StartColorTween(graphicData.Graphic, tintColor * graphicData.Colors.colorMultiplier, instant, graphicData.Colors.fadeDuration);
			}

			if (CallEventToggleChangedState)
				EventToggleChangedState?.Invoke(this, (int)state);
		}

		private bool CallEventToggleChangedState = true;

		public void Initialize()
		{
			if (Initialized) return;
			if (AdditionalTargetGraphics != null)
				foreach (AdditionalToggleTargetGraphic graphicData in AdditionalTargetGraphics)
				{
					// AdditionalGraphics holds the source graphics that the checkmark clones. It
					// stays empty until Initialize has run.
					AdditionalGraphics.Add(graphicData.Graphic);
					graphicData.Colors.fadeDuration = Mathf.Max(graphicData.Colors.fadeDuration, 0.0f);
					if (isActiveAndEnabled)
					{
						this.DoSpriteSwap(graphicData.Image, null);
						this.StartColorTween(graphicData.Graphic, Color.white, true, 0f);
					}
				}

			// The Initialized guard adds this listener only once, so a value change redraws the
			// checkmark.
			onValueChanged.AddListener((bool value) => { SetCheckmark(); });

			Initialized = true;
		}

		public void SetCheckmark()
		{
			Color tintColor;
			foreach (AdditionalToggleTargetGraphic graphicData in AdditionalTargetGraphics)
			{
				if (isOn)
				{
					// If any forcing flag is set, an on toggle shows its current state color
					// instead of IsOnColor.
					if (graphicData.ForceToTakeSelectedColorIfSelectedState || graphicData.ForceToTakeHighlightedColorIfHighlightedState || graphicData.ForceToTakePressedColorIfPressedState)
						tintColor = StateColor(currentSelectionState, graphicData);
					else
						tintColor = graphicData.IsOnColor;
					VisuallyIsOn = true;
				}
				else
				{
					tintColor = StateColor(currentSelectionState, graphicData);
					VisuallyIsOn = false;
				}

				// Unlike DoStateTransition, this always tints, with no fade, even when the object
				// is inactive in the hierarchy.
				this.StartColorTween(graphicData.Graphic, tintColor * graphicData.Colors.colorMultiplier, true, graphicData.Colors.fadeDuration);
			}
			if (Checkmark)
				Checkmark.Set(AdditionalGraphics, isOn);
		}

		static Color StateColor(SelectionState state, AdditionalTargetGraphic target)
		{
			switch (state)
			{
				case Selectable.SelectionState.Normal:
					return target.Colors.normalColor;
				case Selectable.SelectionState.Highlighted:
					return target.Colors.highlightedColor;
				case Selectable.SelectionState.Pressed:
					return target.Colors.pressedColor;
				case Selectable.SelectionState.Selected:
					return target.Colors.selectedColor;
				case Selectable.SelectionState.Disabled:
					return target.Colors.disabledColor;
				default:
					return Color.white;
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			EventPointerEnter?.Invoke();
			ThisToggleIsHovered = true; 
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			EventPointerExit?.Invoke();
			ThisToggleIsHovered = false; 
		}

		public override void OnSubmit(BaseEventData eventData)
		{
			base.OnSubmit(eventData);
			// base.OnSubmit has already flipped isOn, so the event matches the new value.
			if (isOn)
				EventToggleOn?.Invoke();
			else
				EventToggleOff?.Invoke();
		}

		public float QuickToggleThreshold = 0.3f;
		public bool WithQuickToggle;
		[SerializeField]
		public UnityEvent EventQuickToggle;
		float QuickToggleStartTime;

		public override void OnPointerClick(PointerEventData eventData)
		{
			if (WithQuickToggle)
				OnPointerClickWithQuickToggle(eventData);
			// The quick-toggle check runs before the base click flips the value, so both clicks
			// still toggle it.
			base.OnPointerClick(eventData);
			if (isOn)
				EventToggleOn?.Invoke();
			else
				EventToggleOff?.Invoke();
		}
		void OnPointerClickWithQuickToggle(PointerEventData eventData)
		{
			// Clicks at 5.00 s and 5.25 s are 0.25 s apart, which is within 0.3 s, so the event
			// fires. The start time is then overwritten with the current click's time either way.
			if (Time.unscaledTime - QuickToggleStartTime <= QuickToggleThreshold)
			{
				EventQuickToggle?.Invoke();
				QuickToggleStartTime = 0f;
			}
			QuickToggleStartTime = Time.unscaledTime;
		}
	}
}
