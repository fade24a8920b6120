/*
 * Wraps a tooltip's text label: SetText marks the content as handled and writes to the label if
 * one is assigned, and ContentOfType fetches a more specific content component from the same
 * object.
 */
using TMPro;
using UnityEngine;

namespace IXRANEX
{
    public class VMFixedTooltipContent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Text;
        public bool Handled;

        public virtual bool IsEmpty()
        {
            return Text.text.IsNullOrEmpty();
        }

        public virtual string GetText()
        {
            return Text.text;
        }

        public void SetParent(RectTransform rectTransform)
        {
            gameObject.GetComponent<RectTransform>().SetParent(rectTransform);
        }

        public void SetText(string text)
        {
            // Handled is set even when no label is assigned.
            Handled = true;

            if (Text)
            {
                Text.text = text;
            }
        }

        protected void SetTextActive(bool active)
        {
            Text.gameObject.SetActive(active);
        }

        public T ContentOfType<T>() where T : VMFixedTooltipContent
        {
            try
            {
                // Returns null when no such component exists; the catch logs the failure and then
                // also falls through to null.
                return GetComponent<T>();
            }
            catch (System.Exception)
            {
                Debug.LogError("Failed while getting requested " + nameof(VMFixedTooltipContent) + " type from the GameObject " +
                               gameObject.name, gameObject);
            }

            return null;
        }
    }
}
