/*
 * Fills a tooltip content view with a title and three optional text fields, in one of two ways.
 * The four-string Setup shows each field only when its string is non-empty, and wraps that work
 * between two virtual hooks. The parameterless Setup hides the three extra fields and returns
 * this, so the Set methods can be chained to show just the fields they fill.
 */
using TMPro;
using UnityEngine;

namespace IXRANEX
{
    public class VMDescriptiveTooltipContent : VMFixedTooltipContent
    {
        [SerializeField]
        private TextMeshProUGUI AdditionalInfo;
        [SerializeField]
        private TextMeshProUGUI Header;
        [SerializeField]
        private TextMeshProUGUI Description;

        public void Setup(string title = "", string additionalInfo = "", string header = "", string description = "")
        {
            DisableAdditionalComponents();
            // An empty title is hidden, but its text is still passed to SetText.
            SetTextActive(title != "");
            SetText(title);

            SetupTextField(AdditionalInfo, additionalInfo);
            SetupTextField(Header, header);
            SetupTextField(Description, description);

            BaseSetupCompleted();
        }
        
        /// <summary>
        /// Can be overriden for setuping additional components in a specific IXRANEX View
        /// </summary>
        public virtual void DisableAdditionalComponents()
        {
        }
        
        /// <summary>
        /// Can be overriden for setuping additional components in a specific IXRANEX View
        /// </summary>
        public virtual void BaseSetupCompleted()
        {
        }

        /// <summary>
        /// True once Description is active, whether it was set by the four-string Setup or by
        /// SetDescription.
        /// </summary>
        public bool ShouldDecorSeparatorBeVisible()
        {
           return Description.gameObject.activeSelf;
        }

        /// <summary>
        /// Chain start: for example, Setup().SetHeader(h).SetDescription(d) leaves additional info
        /// hidden, and the title's visibility stays as it was.
        /// </summary>
        public VMDescriptiveTooltipContent Setup()
        {
            AdditionalInfo.gameObject.SetActive(false);
            Header.gameObject.SetActive(false);
            Description.gameObject.SetActive(false);

            return this;
        }

        public VMDescriptiveTooltipContent SetTitle(string text)
        {
            SetText(text);
            SetTextActive(true);

            return this;
        }

        public VMDescriptiveTooltipContent SetAdditionalInfo(string text)
        {
            AdditionalInfo.text = text;
            AdditionalInfo.gameObject.SetActive(true);

            return this;
        }

        public VMDescriptiveTooltipContent SetHeader(string text)
        {
            Header.text = text;
            Header.gameObject.SetActive(true);

            return this;
        }

        public VMDescriptiveTooltipContent SetDescription(string text)
        {
            Description.text = text;
            Description.gameObject.SetActive(true);

            return this;
        }

        private void SetupTextField(TextMeshProUGUI field, string text)
        {
            // Only the exact empty string hides the field; whitespace still shows it.
            if (text != "")
            {
                field.gameObject.SetActive(true);
                field.text = text;
            }
            else
                field.gameObject.SetActive(false);
        }

    }
}
