// Stand-in for the Unity engine: Transform (hierarchy, local and world position/rotation/scale, space conversions).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public partial class Transform
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        public bool hasChanged { get; set; } = true;
        void Changed()
        {
            hasChanged = true;
            foreach (var c in m_children) c.Changed();
        }

        // ---- hierarchy ----
        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make '" + name + "' a child of its own descendant."); return; }
            Vector3 pos = default, scale = default; Quaternion rot = default;
            if (worldPositionStays) { pos = position; rot = rotation; scale = lossyScale; }
            var go = m_gameObject;
            if (m_parent != null) m_parent.m_children.Remove(this);
            else if (go.m_inScene) Host.s_roots.Remove(go);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else if (go.m_inScene) Host.s_roots.Add(go);
            if (worldPositionStays)
            {
                m_localRotation = p == null ? rot : Quaternion.Inverse(p.rotation) * rot;
                m_localPosition = p == null ? pos : p.InverseTransformPoint(pos);
                m_localScale = Vector3.one;
                var ls = p == null ? Vector3.one : lossyScale;
                m_localScale = new Vector3(Div(scale.x, ls.x), Div(scale.y, ls.y), Div(scale.z, ls.z));
            }
            Changed();
            if (go.m_inScene) Host.Refresh(go);
        }

        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index)
        {
            // An out-of-range index throws ArgumentOutOfRangeException here; Unity throws a
            // UnityException with the same message.
            if (index < 0 || index >= m_children.Count) throw new System.ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            return m_children[index];
        }
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_children.Count; i++) yield return m_children[i];
        }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                if (part == "..") found = t.m_parent;
                else foreach (var c in t.m_children) if (c.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_parent) if (t == parent) return true;
            return false;
        }
        public void DetachChildren()
        {
            foreach (var c in m_children.ToArray()) c.SetParent(null, true);
        }

        IList SiblingList() => m_parent != null ? (IList)m_parent.m_children : m_gameObject.m_inScene ? Host.s_roots : null;
        object SiblingItem() => m_parent != null ? (object)this : m_gameObject;
        public int GetSiblingIndex() => SiblingList()?.IndexOf(SiblingItem()) ?? 0;
        public void SetSiblingIndex(int index)
        {
            var list = SiblingList();
            if (list == null) return;
            var item = SiblingItem();
            list.Remove(item);
            list.Insert(index < 0 ? 0 : index > list.Count ? list.Count : index, item);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // ---- local and world TRS ----
        public Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; Changed(); } }
        public Quaternion localRotation { get => m_localRotation; set { m_localRotation = value; Changed(); } }
        public Vector3 localScale { get => m_localScale; set { m_localScale = value; Changed(); } }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale
        {
            get
            {
                if (m_parent == null) return m_localScale;
                var inv = Quaternion.Inverse(rotation);
                return new Vector3((inv * TransformVector(Vector3.right)).x, (inv * TransformVector(Vector3.up)).y, (inv * TransformVector(Vector3.forward)).z);
            }
        }

        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Vector3 x = TransformVector(Vector3.right), y = TransformVector(Vector3.up), z = TransformVector(Vector3.forward), p = position;
                return new Matrix4x4
                {
                    m00 = x.x, m10 = x.y, m20 = x.z,
                    m01 = y.x, m11 = y.y, m21 = y.z,
                    m02 = z.x, m12 = z.y, m22 = z.z,
                    m03 = p.x, m13 = p.y, m23 = p.z, m33 = 1f
                };
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        // ---- conversions ----
        public Vector3 TransformPoint(Vector3 position)
        {
            var v = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 vector)
        {
            var v = m_localRotation * Vector3.Scale(m_localScale, vector);
            return m_parent == null ? v : m_parent.TransformVector(v);
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            return DivScale(Quaternion.Inverse(m_localRotation) * (p - m_localPosition));
        }
        public Vector3 InverseTransformVector(Vector3 vector)
        {
            var v = m_parent == null ? vector : m_parent.InverseTransformVector(vector);
            return DivScale(Quaternion.Inverse(m_localRotation) * v);
        }
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        Vector3 DivScale(Vector3 v) => new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        // ---- movement ----
        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo) => ApplyRotation(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo) => ApplyRotation(Quaternion.AngleAxis(angle, axis), relativeTo);
        void ApplyRotation(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }
}
