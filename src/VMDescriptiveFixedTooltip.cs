/*
 * Tooltip whose content prefab is injected by Zenject and filled with the base Text plus three
 * inspector strings: additional info, header and description.
 */
using UnityEngine;
using Zenject;

namespace IXRANEX
{
    public class VMDescriptiveFixedTooltip : VMFixedTooltip
    {
        [SerializeField, TextArea]
        protected string AdditionalInfo = "";
        
        [SerializeField, TextArea]
        protected string Header = "";

        [SerializeField, TextArea]
        protected string Description = "";

        [Inject]
        void Initialize(VMDescriptiveTooltipContent content)
        {
            SetContentPrefab(content);
        }

        public override void SetupContent()
        {
            base.SetupContent();

            // Content<T> creates the instance from the injected prefab if needed; any empty string
            // here hides its field.
            Content<VMDescriptiveTooltipContent>()
                .Setup(Text, AdditionalInfo, Header, Description);
        }
    }
}
