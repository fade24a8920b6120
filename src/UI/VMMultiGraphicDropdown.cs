/*
 * Extends the TMP dropdown so each state change also tints a set of extra graphics from their own
 * ColorBlocks. DoStateTransition first runs Initialize once, then tints each entry with the color
 * StateColor picks for the state. Pointer enter and exit are forwarded to inspector UnityEvents,
 * and SetInteractibilityListenable reports changes in interactable.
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
	public class VMMultiGraphicDropdown : TMP_Dropdown
	{
		public event System.Action<bool> EventChangeInteractibility;
		public AdditionalToggleTargetGraphic[] AdditionalTargetGraphics;

		[SerializeField]
		private UnityEvent EventPointerEnter;
		[SerializeField]
		private UnityEvent EventPointerExit;

		public CanvasGroup CanvasGroup;

		bool Initialized;

		List<Graphic> AdditionalGraphics = new List<Graphic>();
		public void SetInteractibilityListenable(bool _interactable)
		{
			interactable = _interactable;
			EventChangeInteractibility?.Invoke(interactable);
		}
		protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);
			// Initialize is guarded by its flag, so calling it on every transition sets up the
			// graphics only once, on the first state change.
			Initialize();
			if (AdditionalTargetGraphics == null)
				return;

			Color tintColor;
			foreach (AdditionalToggleTargetGraphic graphicData in AdditionalTargetGraphics)
			{
				tintColor = StateColor(state, graphicData);
				
				// The selected and highlighted flags select the same ColorBlock entry for their
				// state. IsOnColor is not used by the dropdown.
				if (graphicData.ForceToTakeSelectedColorIfSelectedState && state == SelectionState.Selected)
					tintColor = graphicData.Colors.selectedColor;
				else if (graphicData.ForceToTakeHighlightedColorIfHighlightedState && state == SelectionState.Highlighted)
					tintColor = graphicData.Colors.highlightedColor;

				// Graphics on an object that is inactive in the hierarchy keep their previous
				// color.
				if (gameObject.activeInHierarchy)
					this.StartColorTween(graphicData.Graphic, tintColor * graphicData.Colors.colorMultiplier, instant, graphicData.Colors.fadeDuration);
			}
		}

		public void Initialize()
		{
			if (Initialized) return;
			if (AdditionalTargetGraphics != null)
				foreach (AdditionalToggleTargetGraphic graphicData in AdditionalTargetGraphics)
				{
					// Negative fade durations are clamped to 0. Graphics of active entries lose
					// any override sprite and snap to white.
					graphicData.Colors.fadeDuration = Mathf.Max(graphicData.Colors.fadeDuration, 0.0f);
					if (isActiveAndEnabled)
					{
						this.DoSpriteSwap(graphicData.Image, null);
						this.StartColorTween(graphicData.Graphic, Color.white, true, 0f);
					}
				}
			Initialized = true;
		}

		/// <summary>
		/// Maps a selection state to its ColorBlock field. Any unlisted state yields white.
		/// </summary>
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
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			EventPointerExit?.Invoke();
		}
	}
}
