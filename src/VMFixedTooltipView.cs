/*
 * Shows a tooltip panel under a given parent and holds one borrowed content object at a time.
 * InsertContent records the content's former parent and moves it under ContentParent, or under the
 * view itself when none is set. RemoveContent deactivates the content and moves it back. A removal
 * flagged by MarkToRemoveContent is carried out by the next Hide.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IXRANEX
{
    public class VMFixedTooltipView : MonoBehaviour
    {
        [SerializeField] private LayoutElement _LayoutElement;
        [SerializeField] private RectTransform ContentParent;

        private VMFixedTooltipContent Content;
        private Transform ContentOrigin;
        private bool ContentMarkedToRemove;

        public LayoutElement LayoutElement => _LayoutElement;

        public RectTransform RectTransform => transform as RectTransform;

        public void Show(RectTransform parent)
        {
            transform.SetParent(parent, false);
            // Last sibling, so the panel draws over the other children of the parent.
            transform.SetAsLastSibling();
            gameObject.SetActive(true);
            // Laid out at once, as the canvas would before drawing, so that the rectangle fits the content it now holds.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
        }

        public void Hide(RectTransform parent)
        {
            // A flagged removal waits until here, so the content stays shown until the view hides.
            if (ContentMarkedToRemove)
            {
                RemoveContent();
            }

            gameObject.SetActive(false);
            transform.SetParent(parent, false);
        }

        public void InsertContent(VMFixedTooltipContent content)
        {
            // Clears any pending flag, so a Hide after this insert does not strip the new content.
            ContentMarkedToRemove = false;
            Content = content;
            ContentOrigin = content.transform.parent;
            content.SetParent(ContentParent ? ContentParent : RectTransform);
            content.gameObject.SetActive(true);
        }

        public void RemoveContent()
        {
            ContentMarkedToRemove = false;
            // Unity's object test, so content destroyed in the meantime is also skipped.
            if (!Content)
            {
                return;
            }

            Content.gameObject.SetActive(false);
            Content.transform.SetParent(ContentOrigin, false);
            Content = null;
        }

        public void MarkToRemoveContent()
        {
            ContentMarkedToRemove = true;
        }
    }
}
