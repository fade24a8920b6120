// Stand-in for UnityEngine.Transform and RectTransform (Unity engine): hierarchy, sibling order, local and world placement, UI rectangles placed by anchors, pivot and anchored position. Plain stand-in, not the product.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform Parent;
        internal readonly List<Transform> Children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        public Transform parent
        {
            get => Parent;
            set => SetParent(value);
        }

        internal Transform root => Parent == null ? this : Parent.root;


        public Vector3 localPosition
        {
            get => LocalPosition;
            set => LocalPosition = value;
        }

        internal virtual Vector3 LocalPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        /// <summary>
        /// This multiplies the local scales component by component and ignores rotation; Unity
        /// derives lossyScale from the full world matrix, so the two differ under a rotated parent
        /// with non-uniform scale.
        /// </summary>
        internal Vector3 lossyScale => Parent == null ? m_LocalScale : Vector3.Scale(Parent.lossyScale, m_LocalScale);

        internal Quaternion rotation
        {
            get => Parent == null ? m_LocalRotation : Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = Parent == null ? value : Inverse(Parent.rotation) * value;
        }

        public Vector3 position
        {
            get => Parent == null ? LocalPosition : Parent.TransformPoint(LocalPosition);
            set => LocalPosition = Parent == null ? value : Parent.InverseTransformPoint(value);
        }

        static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        internal Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        internal Vector3 InverseTransformPoint(Vector3 point) => Divide(Inverse(rotation) * (point - position), lossyScale);

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == Parent)
            {
                return;
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            Parent?.Children.Remove(this);
            Parent = newParent;
            if (newParent != null)
            {
                newParent.Children.Add(this);
            }
            else
            {
                // Unparenting moves the object into the active scene here; Unity leaves it in the
                // scene it was already in.
                gameObject.MoveToScene(SceneManagement.SceneManager.GetActiveScene().handle);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                m_LocalScale = Parent == null ? worldScale : Divide(worldScale, Parent.lossyScale);
            }
            if (wasActive != gameObject.activeInHierarchy)
            {
                gameObject.PropagateActiveChange(gameObject.activeInHierarchy);
            }
        }

        internal void MoveHierarchyTo(Transform other)
        {
            other.Parent = Parent;
            if (Parent != null)
            {
                Parent.Children[Parent.Children.IndexOf(this)] = other;
            }
            other.Children.AddRange(Children);
            Children.ForEach(child => child.Parent = other);
            other.LocalPosition = m_LocalPosition;
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
        }

        internal void SetSiblingIndex(int index)
        {
            // A root transform's sibling index does not change here; Unity reorders root objects
            // within their scene.
            if (Parent == null)
            {
                return;
            }
            Parent.Children.Remove(this);
            Parent.Children.Insert(System.Math.Clamp(index, 0, Parent.Children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.Children.FirstOrDefault(child => child.gameObject.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }


        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchoredPosition = Vector2.zero;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => m_AnchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => m_AnchorMax = value;
        }

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set => m_AnchoredPosition = value;
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => m_Pivot = value;
        }

        Vector2 ParentSize => Parent is RectTransform parentRect ? parentRect.rect.size : Vector2.zero;

        // Unity's placement: the pivot lies anchoredPosition away from the anchor reference point, the point of the anchors' rectangle
        // within the parent's rect that the pivot picks; localPosition follows from it, and setting localPosition or position moves anchoredPosition.
        Vector2 AnchorReference
        {
            get
            {
                if (Parent is not RectTransform parentRect)
                {
                    return Vector2.zero;
                }
                var parentRectangle = parentRect.rect;
                return new Vector2(parentRectangle.x + parentRectangle.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                    parentRectangle.y + parentRectangle.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
            }
        }

        internal override Vector3 LocalPosition
        {
            get
            {
                var reference = AnchorReference;
                return new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, base.LocalPosition.z);
            }
            set
            {
                var reference = AnchorReference;
                m_AnchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
                base.LocalPosition = value;
            }
        }

        public Rect rect
        {
            get
            {
                var parentSize = ParentSize;
                float width = m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * parentSize.x;
                float height = m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * parentSize.y;
                return new Rect(-m_Pivot.x * width, -m_Pivot.y * height, width, height);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parentSize = ParentSize;
            if (axis == Axis.Horizontal)
            {
                m_SizeDelta.x = size - (m_AnchorMax.x - m_AnchorMin.x) * parentSize.x;
            }
            else
            {
                m_SizeDelta.y = size - (m_AnchorMax.y - m_AnchorMin.y) * parentSize.y;
            }
        }


        public enum Axis
        {
            Horizontal,
            Vertical
        }
    }
}
