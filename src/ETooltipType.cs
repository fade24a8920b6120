/*
 * Lists tooltip kinds: None, Cursor and World.
 */
namespace IXRANEX
{
    public enum ETooltipType
    {
        None,
        Cursor,
        World
    }
}
