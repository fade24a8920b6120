namespace IXRANEX
{
    /// <summary>
    /// A tooltip view that a nestable tooltip creates for itself under the controller's nestable root.
    /// </summary>
    public class VMNestableTooltipView : VMFixedTooltipView
    {
    }
}
