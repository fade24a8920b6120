// Stand-in for UnityEngine.Canvas and CanvasGroup (Unity engine, kept beside the UI stand-ins) and UnityEngine.UI.CanvasScaler (Unity UI): root detection, group alpha and raycast blocking. Plain stand-in, not the product; the canvas rectangle is not driven by the screen, the host sizes it.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public bool isRootCanvas
        {
            get
            {
                for (var current = transform.parent; current != null; current = current.parent)
                {
                    var canvas = current.GetComponent<Canvas>();
                    if (canvas && canvas.enabled)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_BlocksRaycasts = true;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
    }
}
