// Stand-in for UnityEngine.UI.Button (Unity UI): onClick raised by the click and submit handlers the host calls; a submit shows the pressed state for the colours' fade duration. Plain stand-in, not the product.
using System.Collections;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        [SerializeField] private UnityEvent m_OnClick = new UnityEvent();

        public UnityEvent onClick => m_OnClick;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Responsive)
            {
                m_OnClick.Invoke();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!Responsive)
            {
                return;
            }
            DoStateTransition(SelectionState.Pressed, false);
            StartCoroutine(ShowStateAfterFade());
            m_OnClick.Invoke();
        }

        IEnumerator ShowStateAfterFade()
        {
            float end = Time.unscaledTime + FadeDuration;
            while (Time.unscaledTime < end)
            {
                yield return null;
            }
            DoStateTransition(currentSelectionState, false);
        }
    }
}
