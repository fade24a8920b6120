/*
 * Exposes a tooltip's RectTransform, a Canvas and a canvas RectTransform, with getter and setter
 * pairs for horizontal and vertical offsets.
 */
using UnityEngine;

namespace IXRANEX
{
    public interface IFixedTooltip
    {
        RectTransform RectTransform { get; }
        Canvas Canvas { get; }
        RectTransform CanvasRectTransform { get; }

        void SetHorizontalOffset(float horizontalOffset);

        float GetHorizontalOffset();

        void SetVerticalOffset(float verticalOffset);

        float GetVerticalOffset();
    }
}
