// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic and Image (Unity UI): colour, material and the cross-faded tint, kept where a test can read it. Plain stand-in, not the product; nothing is rendered.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Texture PlainTexture;

        [SerializeField] private Material m_Material;
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public virtual Material material
        {
            get => m_Material;
            set => m_Material = value;
        }

        /// <summary>One plain texture for every graphic: the stand-in draws nothing.</summary>
        public virtual Texture mainTexture => PlainTexture ??= new Texture();

        /// <summary>Stand-in only: the tint the last CrossFadeColor asked for (Unity fades the CanvasRenderer's colour towards it); white until a cross-fade.</summary>
        public Color CrossFadedColor { get; private set; } = Color.white;

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            var current = CrossFadedColor;
            CrossFadedColor = new Color(targetColor.r, targetColor.g, targetColor.b, useAlpha ? targetColor.a : current.a);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite overrideSprite { get; set; }
    }
}
