// Stand-in for UnityEngine.UI.Selectable and ColorBlock (Unity UI): the pointer and select handlers the host calls record whether the pointer is over or held and whether the selectable is selected; its state follows from these and its interactability, and each change goes through DoStateTransition, which tints the target graphic through CrossFadeColor. Plain stand-in, not the product; no navigation, canvas groups, sprite swap or animation transitions.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        private bool PointerOver;
        private bool PointerHeld;
        private bool Focused;

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable != value)
                {
                    m_Interactable = value;
                    DoStateTransition(currentSelectionState, false);
                }
            }
        }

        /// <summary>A held pointer shows as pressed even when it has left; a selected selectable shows as selected even under the pointer.</summary>
        protected SelectionState currentSelectionState
        {
            get
            {
                if (!m_Interactable)
                {
                    return SelectionState.Disabled;
                }
                if (PointerHeld)
                {
                    return SelectionState.Pressed;
                }
                if (Focused)
                {
                    return SelectionState.Selected;
                }
                return PointerOver ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        /// <summary>For Button and Toggle: whether a click or submit does anything.</summary>
        private protected bool Responsive => isActiveAndEnabled && m_Interactable;

        private protected float FadeDuration => m_Colors.fadeDuration;

        protected override void OnEnable()
        {
            base.OnEnable();
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            PointerOver = false;
            PointerHeld = false;
            Focused = false;
            base.OnDisable();
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (m_TargetGraphic == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            m_TargetGraphic.CrossFadeColor(Tint(state) * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        Color Tint(SelectionState state)
        {
            switch (state)
            {
                case SelectionState.Highlighted:
                    return m_Colors.highlightedColor;
                case SelectionState.Pressed:
                    return m_Colors.pressedColor;
                case SelectionState.Selected:
                    return m_Colors.selectedColor;
                case SelectionState.Disabled:
                    return m_Colors.disabledColor;
                default:
                    return m_Colors.normalColor;
            }
        }

        // A handler changes what the selectable knows; while it responds, it shows its new state.
        void Record(ref bool fact, bool value)
        {
            fact = value;
            if (Responsive)
            {
                DoStateTransition(currentSelectionState, false);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Record(ref PointerOver, true);

        public virtual void OnPointerExit(PointerEventData eventData) => Record(ref PointerOver, false);

        public virtual void OnPointerDown(PointerEventData eventData) => Record(ref PointerHeld, true);

        public virtual void OnPointerUp(PointerEventData eventData) => Record(ref PointerHeld, false);

        public virtual void OnSelect(BaseEventData eventData) => Record(ref Focused, true);

        public virtual void OnDeselect(BaseEventData eventData) => Record(ref Focused, false);
    }

    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_PressedColor;
        [SerializeField] private Color m_SelectedColor;
        [SerializeField] private Color m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier;
        [SerializeField] private float m_FadeDuration;

        public Color normalColor
        {
            get => m_NormalColor;
            set => m_NormalColor = value;
        }

        public Color highlightedColor
        {
            get => m_HighlightedColor;
            set => m_HighlightedColor = value;
        }

        public Color pressedColor
        {
            get => m_PressedColor;
            set => m_PressedColor = value;
        }

        public Color selectedColor
        {
            get => m_SelectedColor;
            set => m_SelectedColor = value;
        }

        public Color disabledColor
        {
            get => m_DisabledColor;
            set => m_DisabledColor = value;
        }

        public float colorMultiplier
        {
            get => m_ColorMultiplier;
            set => m_ColorMultiplier = value;
        }

        public float fadeDuration
        {
            get => m_FadeDuration;
            set => m_FadeDuration = value;
        }

        /// <summary>The stand-in's own defaults: white, a light grey under the pointer or selected, a darker grey pressed, that grey half transparent disabled.</summary>
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = Color.white,
            m_HighlightedColor = new Color(0.95f, 0.95f, 0.95f, 1f),
            m_PressedColor = new Color(0.8f, 0.8f, 0.8f, 1f),
            m_SelectedColor = new Color(0.95f, 0.95f, 0.95f, 1f),
            m_DisabledColor = new Color(0.8f, 0.8f, 0.8f, 0.5f),
            m_ColorMultiplier = 1f,
            m_FadeDuration = 0.1f
        };
    }
}
