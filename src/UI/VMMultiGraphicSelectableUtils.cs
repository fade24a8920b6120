/*
 * Helpers and data types shared by the multi-graphic button, dropdown and toggle. Each
 * AdditionalTargetGraphic pairs a Graphic with its own ColorBlock. The extension methods tween or
 * sprite-swap a given graphic regardless of which Selectable they are called on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IXRANEX.UI
{
	public static class VMMultiGraphicSelectableExtensions
	{
		/// <summary>
		/// Replaces a block with ColorBlock.defaultColorBlock only when its normal, highlighted,
		/// pressed and disabled colors are all transparent black and its multiplier and fade are
		/// both zero.
		/// </summary>
		public static void SetDefaultIfZero(ref ColorBlock block)
		{
			Color clear = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			if (block.normalColor == clear && block.highlightedColor == clear && block.pressedColor == clear
				&& block.disabledColor == clear && block.colorMultiplier == 0 && block.fadeDuration == 0)
				block = ColorBlock.defaultColorBlock;
		}
	}

	public static class VMMultiGraphicSelectableUtils
	{
		public static void StartColorTween(this Selectable selectable, Graphic TargetGraphic, Color targetColor, bool instant, float FadeDuration = 0f)
		{
			if (TargetGraphic == null)
				return;

			// An instant change uses a duration of 0. The fade ignores time scale and includes
			// alpha.
			TargetGraphic.CrossFadeColor(targetColor, instant ? 0f : FadeDuration, true, true);
        }

		public static void DoSpriteSwap(this Selectable selectable, Image TargetImage, Sprite newSprite)
		{
			if (TargetImage == null)
				return;

			// Passing null clears the override, so the Image shows its own sprite again.
			TargetImage.overrideSprite = newSprite;
		}
	}

	[System.Serializable]
	public class AdditionalTargetGraphic : ISerializationCallbackReceiver
	{
		/// <summary>
		/// Returns null when Graphic is not an Image.
		/// </summary>
		public Image Image { get => Graphic as Image; set => Graphic = value; }
		public Graphic Graphic;
		public ColorBlock Colors;
		[SerializeField] public bool ForceToTakeHighlightedColorIfHighlightedState;
		[SerializeField] public bool ForceToTakeSelectedColorIfSelectedState;
		[SerializeField] public bool ForceToTakePressedColorIfPressedState;
		public List<Graphic> GraphicList = new List<Graphic>();

		public void OnAfterDeserialize()
		{
			// Runs after Unity deserializes the entry, so an all-zero block becomes usable default
			// colors.
			VMMultiGraphicSelectableExtensions.SetDefaultIfZero(ref Colors);
		}
		public void OnBeforeSerialize() { }
	}

	[System.Serializable]
	public class AdditionalToggleTargetGraphic : AdditionalTargetGraphic, ISerializationCallbackReceiver
	{
		public Color IsOnColor = Color.black;
		[Tooltip("This color is used when any other toggle in VMToggleGroup is being hovered or selected and UseColorForToggleGroup is enabled")]
		public Color ColorForToggleGroup = Color.black;
	}
}
