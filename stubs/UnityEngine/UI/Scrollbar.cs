// Stand-in for UnityEngine.UI.Scrollbar (Unity UI): its value, kept between 0 and 1. Plain stand-in, not the product; no handle or dragging.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Scrollbar : Selectable
    {
        [SerializeField] private float m_Value;

        public float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp01(value);
        }
    }
}
