// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic and Image (Unity UI): colour, material and the cross-faded tint, kept where a test can read it. Plain stand-in, not the product; nothing is rendered.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material DefaultMaterial;
        static Texture WhiteTexture;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public virtual Material material
        {
            get => m_Material != null ? m_Material : DefaultMaterial ??= new Material { name = "Default UI Material" };
            set => m_Material = value;
        }

        public virtual Texture mainTexture => WhiteTexture ??= new Texture { name = "UnityWhite" };

        /// <summary>Stand-in only: the tint the last CrossFadeColor asked for (Unity fades the CanvasRenderer's colour towards it); white until a cross-fade.</summary>
        public Color CrossFadedColor { get; private set; } = Color.white;

        /// <summary>Stand-in only: the duration the last CrossFadeColor was given (0 when instant).</summary>
        public float CrossFadeDuration { get; private set; }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            var current = CrossFadedColor;
            CrossFadedColor = new Color(targetColor.r, targetColor.g, targetColor.b, useAlpha ? targetColor.a : current.a);
            CrossFadeDuration = duration;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
#pragma warning disable CS0649 // given by the serializer (JsonUtility / Instantiate), as in Unity
        [SerializeField] private Sprite m_Sprite;
#pragma warning restore CS0649
        private Sprite m_OverrideSprite;

        public Sprite overrideSprite
        {
            get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
            set => m_OverrideSprite = value;
        }
    }
}
