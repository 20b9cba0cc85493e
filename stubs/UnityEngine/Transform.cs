// Stand-in for the Unity engine (UnityEngine), not the real library: the transform tree and UI
// rectangles laid out against their parent.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 position { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Detach();
            parent = newParent;
            newParent?.children.Add(this);
            Engine.ActiveChanged(gameObject, was);
        }

        internal void Detach()
        {
            parent?.children.Remove(this);
            parent = null;
        }
    }

    /// <summary>
    /// A UI rectangle: anchors are fractions of the parent's rect, the offsets are the corners'
    /// distances from the anchors, and anchoredPosition with sizeDelta say the same thing from the
    /// pivot.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        /// <summary>Size of a canvas root, whose parent is no rectangle.</summary>
        private static readonly Vector2 Screen = new Vector2(1920f, 1080f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Scale(sizeDelta, pivot);
            set
            {
                Vector2 shift = value - offsetMin;
                sizeDelta -= shift;
                anchoredPosition += Scale(shift, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 shift = value - offsetMax;
                sizeDelta += shift;
                anchoredPosition += Scale(shift, pivot);
            }
        }

        /// <summary>The rectangle in its own space, with the pivot at the origin.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = Scale(ParentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The top-left corner, measured right and down from the parent's top-left.</summary>
        internal Vector2 TopLeftInParent
        {
            get
            {
                Vector2 lowerLeft = Scale(ParentSize, anchorMin) + offsetMin;
                return new Vector2(lowerLeft.x, ParentSize.y - lowerLeft.y - rect.height);
            }
        }

        private Vector2 ParentSize => parent is RectTransform rectParent ? rectParent.rect.size : Screen;

        private static Vector2 Scale(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }
    }
}
