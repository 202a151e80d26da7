// Stand-in for the Unity engine: MeshFilter (shared mesh reference; `mesh` hands out a private copy on first use).
namespace UnityEngine
{
    public partial class MeshFilter : Component
    {
        public MeshFilter() { }

        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh { instanceOwner = this };
                else if (sharedMesh.instanceOwner != this) { sharedMesh = sharedMesh.CloneMesh(); sharedMesh.instanceOwner = this; }
                return sharedMesh;
            }
            set { sharedMesh = value; if (value != null && value.instanceOwner == null) value.instanceOwner = this; }
        }
    }
}
