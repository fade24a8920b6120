/*
 * Settings asset created from the asset menu and injected into the controller. The controller
 * reads EnableTooltipNesting to choose its view and NestableTooltipViewPrefab to build the
 * nestable view when injected.
 */
using UnityEngine;

namespace IXRANEX
{
    [CreateAssetMenu(menuName = "IXRANEX/FixedTooltips/FixedTooltipData", fileName = "FixedTooltipData")]
    public class VMFixedTooltipData : ScriptableObject
    {
        [SerializeField] public bool EnableTooltipNesting;

        [SerializeField] public VMFixedTooltipView BasicTooltipView;

        [SerializeField] public VMNestableTooltipView NestableTooltipViewPrefab;

        [SerializeField] public float StartShowDelayTime;

        [SerializeField] public float FadeOutTime = 0.2f;
        [SerializeField] public float FadeInTime = 0.2f;
        [SerializeField] public float LockTime = 0.2f;
        
        [SerializeField] public float RaycastBufferSizeIncrease = 40f;
    }
}
