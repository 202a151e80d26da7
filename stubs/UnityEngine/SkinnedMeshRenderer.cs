// Stand-in for the Unity engine: SkinnedMeshRenderer (mesh, bones, and BakeMesh with real linear-blend skinning).
namespace UnityEngine
{
    public partial class SkinnedMeshRenderer : Renderer
    {
        public SkinnedMeshRenderer() { }

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];

        internal override Mesh boundsMesh => sharedMesh;

        // Skins the shared mesh with the bones' current poses, expressed in this renderer's local space.
        public void BakeMesh(Mesh mesh)
        {
            // Blend shapes are not applied here, whereas Unity's BakeMesh also bakes the
            // renderer's current blend shape weights into the mesh.
            mesh.Clear();
            var src = sharedMesh;
            if (src == null) return;
            Vector3[] v = src.vertices, n = src.normals;
            BoneWeight[] w = src.boneWeights;
            Matrix4x4[] bind = src.bindposes;
            if (bones != null && bones.Length > 0 && w.Length == v.Length && bind.Length > 0)
            {
                Matrix4x4 toLocal = transform.localToWorldMatrix.inverse;
                var skin = new Matrix4x4[bones.Length];
                for (int b = 0; b < bones.Length && b < bind.Length; b++)
                    skin[b] = bones[b] != null ? GraphicsMath.Mul(toLocal, GraphicsMath.Mul(bones[b].localToWorldMatrix, bind[b])) : Matrix4x4.identity;
                for (int i = 0; i < v.Length; i++)
                {
                    Matrix4x4 m = Blend(skin, w[i]);
                    v[i] = m.MultiplyPoint3x4(v[i]);
                    if (i < n.Length) n[i] = m.MultiplyVector(n[i]).normalized;
                }
            }
            mesh.vertices = v;
            mesh.normals = n;
            mesh.tangents = src.tangents;
            mesh.uv = src.uv;
            mesh.uv2 = src.uv2;
            mesh.uv4 = src.uv4;
            mesh.colors = src.colors;
            mesh.subMeshCount = src.subMeshCount;
            for (int s = 0; s < src.subMeshCount; s++) mesh.SetIndices(src.GetTriangles(s), MeshTopology.Triangles, s);
            mesh.RecalculateBounds();
        }

        private static Matrix4x4 Blend(Matrix4x4[] skin, BoneWeight bw)
        {
            if (bw.weight0 + bw.weight1 + bw.weight2 + bw.weight3 == 0f) return Matrix4x4.identity;
            var r = new Matrix4x4();
            Add(ref r, skin, bw.boneIndex0, bw.weight0);
            Add(ref r, skin, bw.boneIndex1, bw.weight1);
            Add(ref r, skin, bw.boneIndex2, bw.weight2);
            Add(ref r, skin, bw.boneIndex3, bw.weight3);
            return r;
        }

        private static void Add(ref Matrix4x4 r, Matrix4x4[] skin, int bone, float weight)
        {
            if (weight == 0f || bone < 0 || bone >= skin.Length) return;
            for (int i = 0; i < 16; i++) r[i] += skin[bone][i] * weight;
        }
    }
}
