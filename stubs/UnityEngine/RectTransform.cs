// Stand-in for the Unity engine: RectTransform (anchors, pivot, size and the rect they give; no layout pass).
// localPosition holds the truth: anchoredPosition is localPosition minus the anchor reference point in the parent's rect.
namespace UnityEngine
{
    public partial class RectTransform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_pivot = new Vector2(0.5f, 0.5f), m_sizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        Vector2 ParentSize => m_parent is RectTransform p ? p.rect.size : Vector2.zero;
        Vector2 AnchorReference()
        {
            if (!(m_parent is RectTransform p)) return Vector2.zero;
            var r = p.rect;
            float ax = m_anchorMin.x + (m_anchorMax.x - m_anchorMin.x) * m_pivot.x;
            float ay = m_anchorMin.y + (m_anchorMax.y - m_anchorMin.y) * m_pivot.y;
            return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
        }

        public Vector2 anchoredPosition
        {
            get { var r = AnchorReference(); return new Vector2(m_localPosition.x - r.x, m_localPosition.y - r.y); }
            set { var r = AnchorReference(); localPosition = new Vector3(r.x + value.x, r.y + value.y, m_localPosition.z); }
        }
        public Vector2 anchorMin { get => m_anchorMin; set { var a = anchoredPosition; m_anchorMin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get => m_anchorMax; set { var a = anchoredPosition; m_anchorMax = value; anchoredPosition = a; } }
        public Vector2 pivot { get => m_pivot; set { var a = anchoredPosition; m_pivot = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }

        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                float w = m_sizeDelta.x + ps.x * (m_anchorMax.x - m_anchorMin.x);
                float h = m_sizeDelta.y + ps.y * (m_anchorMax.y - m_anchorMin.y);
                return new Rect(-m_pivot.x * w, -m_pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get { var a = anchoredPosition; return new Vector2(a.x - m_sizeDelta.x * m_pivot.x, a.y - m_sizeDelta.y * m_pivot.y); }
            set
            {
                var o = offsetMin; float dx = value.x - o.x, dy = value.y - o.y; var a = anchoredPosition;
                m_sizeDelta = new Vector2(m_sizeDelta.x - dx, m_sizeDelta.y - dy);
                anchoredPosition = new Vector2(a.x + dx * (1f - m_pivot.x), a.y + dy * (1f - m_pivot.y));
            }
        }
        public Vector2 offsetMax
        {
            get { var a = anchoredPosition; return new Vector2(a.x + m_sizeDelta.x * (1f - m_pivot.x), a.y + m_sizeDelta.y * (1f - m_pivot.y)); }
            set
            {
                var o = offsetMax; float dx = value.x - o.x, dy = value.y - o.y; var a = anchoredPosition;
                m_sizeDelta = new Vector2(m_sizeDelta.x + dx, m_sizeDelta.y + dy);
                anchoredPosition = new Vector2(a.x + dx * m_pivot.x, a.y + dy * m_pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentSize;
            if (axis == Axis.Horizontal) m_sizeDelta = new Vector2(size - ps.x * (m_anchorMax.x - m_anchorMin.x), m_sizeDelta.y);
            else m_sizeDelta = new Vector2(m_sizeDelta.x, size - ps.y * (m_anchorMax.y - m_anchorMin.y));
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            // A null array or one shorter than four throws here; Unity instead logs an error and
            // returns without filling it.
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
