// Stand-in for Unity UI's layout (UnityEngine.UI: LayoutElement, LayoutGroup, VerticalLayoutGroup, ContentSizeFitter, LayoutRebuilder; UnityEngine.RectOffset): min and preferred sizes after Unity's rules, and a forced rebuild that sizes fitted rectangles and the children of vertical groups. Plain stand-in, not the product; no flexible sizes, child positions or automatic rebuilds.
using System;
using System.Collections.Generic;
using System.Linq;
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

        public int left
        {
            get => m_Left;
            set => m_Left = value;
        }

        public int right
        {
            get => m_Right;
            set => m_Right = value;
        }

        public int top
        {
            get => m_Top;
            set => m_Top = value;
        }

        public int bottom
        {
            get => m_Bottom;
            set => m_Bottom = value;
        }
    }
}

namespace UnityEngine.UI
{
    // Unity's ILayoutElement, as far as the stand-in's layout reads it.
    internal interface ILayoutSource
    {
        int LayoutPriority { get; }

        float GetMinSize(int axis);

        float GetPreferredSize(int axis);
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutSource
    {
        [SerializeField] private float m_MinWidth = -1;
        [SerializeField] private float m_MinHeight = -1;
        [SerializeField] private float m_PreferredWidth = -1;
        [SerializeField] private float m_PreferredHeight = -1;

        public float minWidth
        {
            get => m_MinWidth;
            set => m_MinWidth = value;
        }

        public float minHeight
        {
            get => m_MinHeight;
            set => m_MinHeight = value;
        }

        public float preferredWidth
        {
            get => m_PreferredWidth;
            set => m_PreferredWidth = value;
        }

        public float preferredHeight
        {
            get => m_PreferredHeight;
            set => m_PreferredHeight = value;
        }

        int ILayoutSource.LayoutPriority => 1;

        float ILayoutSource.GetMinSize(int axis) => axis == 0 ? m_MinWidth : m_MinHeight;

        float ILayoutSource.GetPreferredSize(int axis) => axis == 0 ? m_PreferredWidth : m_PreferredHeight;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutSource
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding => m_Padding;

        internal List<RectTransform> RectChildren => transform.Cast<Transform>().OfType<RectTransform>().Where(child => child.gameObject.activeInHierarchy).ToList();

        internal float Padding(int axis) => axis == 0 ? m_Padding.left + m_Padding.right : m_Padding.top + m_Padding.bottom;

        int ILayoutSource.LayoutPriority => 0;

        float ILayoutSource.GetMinSize(int axis) => CalculateSize(axis, false);

        float ILayoutSource.GetPreferredSize(int axis) => CalculateSize(axis, true);

        internal abstract float CalculateSize(int axis, bool preferred);

        internal abstract void SetChildrenAlongAxis(int axis);
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        void GetChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            if (!(axis == 0 ? m_ChildControlWidth : m_ChildControlHeight))
            {
                min = axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
                preferred = min;
            }
            else
            {
                min = LayoutRebuilder.GetMinSize(child, axis);
                preferred = LayoutRebuilder.GetPreferredSize(child, axis);
            }
            flexible = (axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight) ? 1f : 0f;
        }

        void GetTotals(int axis, out float totalMin, out float totalPreferred, out float totalFlexible)
        {
            float padding = Padding(axis);
            bool across = axis == 0;
            var children = RectChildren;
            totalMin = padding;
            totalPreferred = padding;
            totalFlexible = 0f;
            foreach (var child in children)
            {
                GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
                if (across)
                {
                    totalMin = Mathf.Max(min + padding, totalMin);
                    totalPreferred = Mathf.Max(preferred + padding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + m_Spacing;
                    totalPreferred += preferred + m_Spacing;
                    totalFlexible += flexible;
                }
            }
            if (!across && children.Count > 0)
            {
                totalMin -= m_Spacing;
                totalPreferred -= m_Spacing;
            }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
        }

        internal override float CalculateSize(int axis, bool preferred)
        {
            GetTotals(axis, out float totalMin, out float totalPreferred, out _);
            return preferred ? totalPreferred : totalMin;
        }

        internal override void SetChildrenAlongAxis(int axis)
        {
            var rect = ((RectTransform)transform).rect;
            float size = axis == 0 ? rect.width : rect.height;
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            if (!control)
            {
                return;
            }
            if (axis == 0)
            {
                float innerSize = size - Padding(axis);
                foreach (var child in RectChildren)
                {
                    GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
                    child.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred));
                }
                return;
            }
            GetTotals(axis, out float totalMin, out float totalPreferred, out float totalFlexible);
            float surplus = size - totalPreferred;
            float flexibleMultiplier = surplus > 0 && totalFlexible > 0 ? surplus / totalFlexible : 0f;
            float minMaxLerp = totalMin != totalPreferred ? Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin)) : 0f;
            foreach (var child in RectChildren)
            {
                GetChildSizes(child, axis, out float min, out float preferred, out float flexible);
                child.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Lerp(min, preferred, minMaxLerp) + flexible * flexibleMultiplier);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        internal void SetLayoutAlongAxis(int axis)
        {
            var fit = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (fit == FitMode.Unconstrained)
            {
                return;
            }
            var rect = (RectTransform)transform;
            float size = fit == FitMode.MinSize ? LayoutRebuilder.GetMinSize(rect, axis) : LayoutRebuilder.GetPreferredSize(rect, axis);
            rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out the rectangle and, through every rectangle that holds a fitter or a layout group, its children: widths first, then heights.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            Control(layoutRoot, 0);
            Control(layoutRoot, 1);
        }

        static void Control(RectTransform rect, int axis)
        {
            var fitters = rect.GetComponents<ContentSizeFitter>().Where(fitter => fitter.isActiveAndEnabled).ToList();
            var groups = rect.GetComponents<LayoutGroup>().Where(group => group.isActiveAndEnabled).ToList();
            if (fitters.Count == 0 && groups.Count == 0)
            {
                return;
            }
            fitters.ForEach(fitter => fitter.SetLayoutAlongAxis(axis));
            groups.ForEach(group => group.SetChildrenAlongAxis(axis));
            foreach (var child in rect.Cast<Transform>().OfType<RectTransform>())
            {
                Control(child, axis);
            }
        }

        internal static float GetMinSize(RectTransform rect, int axis) => GetLayoutProperty(rect, source => source.GetMinSize(axis));

        internal static float GetPreferredSize(RectTransform rect, int axis) => Mathf.Max(GetMinSize(rect, axis), GetLayoutProperty(rect, source => source.GetPreferredSize(axis)));

        // Unity's LayoutUtility.GetLayoutProperty: the highest priority wins, the largest value among equals; negative values are ignored.
        static float GetLayoutProperty(RectTransform rect, Func<ILayoutSource, float> property)
        {
            float result = 0f;
            int maxPriority = int.MinValue;
            foreach (var source in rect.GetComponents<ILayoutSource>())
            {
                if (source is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                int priority = source.LayoutPriority;
                if (priority < maxPriority)
                {
                    continue;
                }
                float value = property(source);
                if (value < 0)
                {
                    continue;
                }
                if (priority > maxPriority)
                {
                    result = value;
                    maxPriority = priority;
                }
                else if (value > result)
                {
                    result = value;
                }
            }
            return result;
        }
    }
}
