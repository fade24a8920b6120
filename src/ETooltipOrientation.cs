/*
 * Lists tooltip placement directions, with None as the last value.
 */
namespace IXRANEX
{
    public enum ETooltipOrientation
    {
        Bottom,
        BottomRight,
        BottomLeft,
        Right,
        Left,
        Top,
        TopRight,
        TopLeft,
        None
    }
}
