// Stand-in for the Unity engine: Renderer (materials, enabled, world bounds from the mesh) and MeshRenderer.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        private Material[] _materials = new Material[0];
        private bool _hasLocalBounds;
        private Bounds _localBounds;

        public Renderer() { }

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // The array is replaced, never changed in place: a cloned renderer may share it.
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                var a = _materials.Length == 0 ? new Material[1] : (Material[])_materials.Clone();
                a[0] = value;
                _materials = a;
            }
        }

        // Reading `material(s)` gives this renderer its own copies, as Unity does.
        public Material material
        {
            get
            {
                if (_materials.Length == 0 || _materials[0] == null) return null;
                if (_materials[0].instanceOwner != this) sharedMaterial = Owned(_materials[0]);
                return _materials[0];
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                var a = (Material[])_materials.Clone();
                for (int i = 0; i < a.Length; i++)
                    if (a[i] != null) a[i] = Owned(a[i]);
                _materials = a;
                return (Material[])a.Clone();
            }
            set => sharedMaterials = value;
        }

        private Material Owned(Material m) =>
            m.instanceOwner == this ? m : new Material(m) { name = m.name + " (Instance)", instanceOwner = this };

        internal virtual Mesh boundsMesh
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }

        public Bounds localBounds
        {
            get
            {
                if (_hasLocalBounds) return _localBounds;
                var m = boundsMesh;
                return m != null ? m.bounds : new Bounds(Vector3.zero, Vector3.zero);
            }
            set { _localBounds = value; _hasLocalBounds = true; }
        }

        // World-space box around the local bounds carried through the transform.
        public Bounds bounds
        {
            get
            {
                if (!_hasLocalBounds && boundsMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds lb = localBounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = m.MultiplyPoint3x4(lb.center), e = lb.extents;
                var ext = new Vector3(
                    System.Math.Abs(m.m00) * e.x + System.Math.Abs(m.m01) * e.y + System.Math.Abs(m.m02) * e.z,
                    System.Math.Abs(m.m10) * e.x + System.Math.Abs(m.m11) * e.y + System.Math.Abs(m.m12) * e.z,
                    System.Math.Abs(m.m20) * e.x + System.Math.Abs(m.m21) * e.y + System.Math.Abs(m.m22) * e.z);
                return new Bounds(c, ext * 2f);
            }
        }

        /// <summary>
        /// True whenever the renderer is enabled, active and has a mesh; Unity's isVisible is true
        /// only while some camera sees it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy && boundsMesh != null;
    }

    public partial class MeshRenderer : Renderer
    {
        public MeshRenderer() { }
    }
}
