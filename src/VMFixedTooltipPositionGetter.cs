/*
 * Supplies screen positions for special tooltips. A world target is projected through the given
 * camera, and without a target the mouse position is used. Both methods are virtual, so subclass
 * assets can replace either rule.
 */
using UnityEngine;

namespace IXRANEX
{
    [CreateAssetMenu(menuName = "IXRANEX/FixedTooltips/FixedTooltipPositionGetter", fileName = "FixedTooltipPositionGetter")]
    public class VMFixedTooltipPositionGetter : ScriptableObject
    {
        public virtual Vector3 GetFixedTooltipPosition(GameObject tooltipTargetObject, Camera usedCamera)
        {
            if (tooltipTargetObject != null)
            {
                return usedCamera.WorldToScreenPoint(tooltipTargetObject.transform.position);
            }

            return GetDefaultTooltipPosition();
        }

        public virtual Vector3 GetDefaultTooltipPosition()
        {
            return Input.mousePosition;
        }
    }
}
