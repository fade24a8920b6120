/*
 * A checkmark object that, when its toggle is on, shows tinted clones of the toggle's graphics
 * laid over the originals and hides the originals. Clones are created on demand and kept in a
 * pool, reused by index on later calls, and extra clones are deactivated.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IXRANEX.UI
{
	public class VMMultiGraphicCheckmark : MonoBehaviour
	{
		[SerializeField] Color IsOnColor = Color.black;
		[SerializeField] bool HideOnIsOn;
		List<Graphic> InstantiatedGraphics = new List<Graphic>();
		bool IsOn;
		internal void Set(List<Graphic> graphics, bool isOn)
		{
			// In hide mode, the checkmark object is only shown while the toggle is off, and no
			// clones are made.
			if (HideOnIsOn)
			{
				gameObject.SetActive(!isOn);
				return;
			}
			IsOn = isOn;
			
			gameObject.SetActive(IsOn);

			int i = 0;
			foreach (Graphic graphic in graphics)
			{
				Graphic newGraphic;

				// Clone i is reused for source graphic i. Only a list longer than any earlier one
				// creates new clones.
				if (i < InstantiatedGraphics.Count)
				{
					newGraphic = InstantiatedGraphics[i];
				}
				else
				{
					newGraphic = Instantiate(graphic, gameObject.transform);
					InstantiatedGraphics.Add(newGraphic);
				}

				newGraphic.gameObject.SetActive(true);
				SetGraphic(newGraphic, graphic);
				i++;
			}

			// Leftover clones from a longer earlier list are turned off.
			for (; i < InstantiatedGraphics.Count; i++)
			{
				Graphic graphic = InstantiatedGraphics[i];
				if (graphic.gameObject.activeSelf)
					graphic.gameObject.SetActive(false);
			}
		}

		void SetGraphic(Graphic instantiatedGraphic, Graphic baseGraphic)
		{
			instantiatedGraphic.rectTransform.anchorMin = baseGraphic.rectTransform.anchorMin;
			instantiatedGraphic.rectTransform.anchorMax = baseGraphic.rectTransform.anchorMax;
			instantiatedGraphic.rectTransform.localScale = baseGraphic.rectTransform.localScale;
			instantiatedGraphic.rectTransform.pivot = baseGraphic.rectTransform.pivot;
			instantiatedGraphic.rectTransform.anchoredPosition = baseGraphic.rectTransform.anchoredPosition;
			instantiatedGraphic.rectTransform.sizeDelta = baseGraphic.rectTransform.sizeDelta;
			// When on, the original is hidden and its clone shown in IsOnColor. When off, the
			// reverse applies.
			baseGraphic.gameObject.SetActive(!IsOn);
			instantiatedGraphic.gameObject.SetActive(IsOn);
			instantiatedGraphic.color = IsOnColor;
		}
	}
}
