// Stand-in for Unity UI's layout (UnityEngine.UI: LayoutElement, VerticalLayoutGroup, ContentSizeFitter, LayoutRebuilder; UnityEngine.RectOffset): a vertical group stacks its children with padding and spacing and takes its preferred size from theirs, a fitter gives its rectangle that preferred size, and a forced rebuild does both. Plain stand-in, not the product; no min or flexible sizes, no child positions, no automatic rebuilds; a LayoutElement gives no sizes.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left;
        [SerializeField] int m_Right;
        [SerializeField] int m_Top;
        [SerializeField] int m_Bottom;

        public int left => m_Left;

        public int right => m_Right;

        public int top => m_Top;

        public int bottom => m_Bottom;
    }
}

namespace UnityEngine.UI
{
    // A component with a preferred size of its own (a text, a group); axis 0 is the width, 1 the height.
    internal interface ILayoutSource
    {
        float GetPreferredSize(int axis);
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class VerticalLayoutGroup : UIBehaviour, ILayoutSource
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        [SerializeField] private float m_Spacing;
        [SerializeField] private bool m_ChildControlWidth = true;
        [SerializeField] private bool m_ChildControlHeight = true;

        public RectOffset padding => m_Padding;

        /// <summary>Across, the widest child; down, the children's heights and the spacing between them; padding around.</summary>
        float ILayoutSource.GetPreferredSize(int axis)
        {
            var children = Children();
            float size = 0f;
            foreach (var child in children)
            {
                size = axis == 0 ? Mathf.Max(size, ChildSize(child, 0)) : size + ChildSize(child, 1);
            }
            if (axis == 1 && children.Count > 1)
            {
                size += m_Spacing * (children.Count - 1);
            }
            return size + Padding(axis);
        }

        /// <summary>Where the group controls the children's size: each as wide as the group inside its padding, as high as it prefers.</summary>
        internal void SizeChildren(int axis)
        {
            if (!Controls(axis))
            {
                return;
            }
            float width = ((RectTransform)transform).rect.width - Padding(0);
            foreach (var child in Children())
            {
                child.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, axis == 0 ? width : LayoutRebuilder.PreferredSize(child, 1));
            }
        }

        bool Controls(int axis) => axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;

        float Padding(int axis) => axis == 0 ? m_Padding.left + m_Padding.right : m_Padding.top + m_Padding.bottom;

        // A child the group does not size counts with its own size.
        float ChildSize(RectTransform child, int axis)
        {
            if (Controls(axis))
            {
                return LayoutRebuilder.PreferredSize(child, axis);
            }
            return axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
        }

        List<RectTransform> Children()
        {
            var children = new List<RectTransform>();
            foreach (Transform child in transform)
            {
                if (child is RectTransform rect && child.gameObject.activeInHierarchy)
                {
                    children.Add(rect);
                }
            }
            return children;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        // Numbered as the inspector saves them; the stand-in fits preferred sizes only.
        enum FitMode
        {
            Unconstrained = 0,
            PreferredSize = 2
        }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

        internal void Fit(int axis)
        {
            if ((axis == 0 ? m_HorizontalFit : m_VerticalFit) == FitMode.PreferredSize)
            {
                var rect = (RectTransform)transform;
                rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutRebuilder.PreferredSize(rect, axis));
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Widths first, as wrapped text's height depends on its width, then heights: the rectangle's fitter and group size it and its
        /// children, and so on down through the children; the walk stops at a rectangle that has neither.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            Rebuild(layoutRoot, 0);
            Rebuild(layoutRoot, 1);
        }

        static void Rebuild(RectTransform rect, int axis)
        {
            var fitter = rect.GetComponent<ContentSizeFitter>();
            var group = rect.GetComponent<VerticalLayoutGroup>();
            bool fits = fitter != null && fitter.isActiveAndEnabled;
            bool stacks = group != null && group.isActiveAndEnabled;
            if (!fits && !stacks)
            {
                return;
            }
            if (fits)
            {
                fitter.Fit(axis);
            }
            if (stacks)
            {
                group.SizeChildren(axis);
            }
            foreach (Transform child in rect)
            {
                if (child is RectTransform childRect)
                {
                    Rebuild(childRect, axis);
                }
            }
        }

        /// <summary>The largest preferred size among the rectangle's enabled texts and groups; 0 without any.</summary>
        internal static float PreferredSize(RectTransform rect, int axis)
        {
            float size = 0f;
            foreach (var source in rect.GetComponents<ILayoutSource>())
            {
                if (source is Behaviour behaviour && behaviour.isActiveAndEnabled)
                {
                    size = Mathf.Max(size, source.GetPreferredSize(axis));
                }
            }
            return size;
        }
    }
}
