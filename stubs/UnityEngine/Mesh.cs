// Stand-in for the Unity engine: Mesh (real vertex and index data, bounds, normals, tangents) and MeshTopology.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public partial class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private Vector2[] _uv = new Vector2[0], _uv2 = new Vector2[0], _uv4 = new Vector2[0];
        private Color[] _colors = new Color[0];
        private BoneWeight[] _boneWeights = new BoneWeight[0];
        private Matrix4x4[] _bindposes = new Matrix4x4[0];
        private List<int[]> _subIndices = new List<int[]> { new int[0] };
        private List<MeshTopology> _subTopology = new List<MeshTopology> { MeshTopology.Triangles };
        private Bounds _bounds;
        internal object instanceOwner;

        public Mesh() { }

        private static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public Vector3[] vertices { get => Copy(_vertices); set => _vertices = Copy(value); }
        public Vector3[] normals { get => Copy(_normals); set => _normals = Copy(value); }
        public Vector4[] tangents { get => Copy(_tangents); set => _tangents = Copy(value); }
        public Vector2[] uv { get => Copy(_uv); set => _uv = Copy(value); }
        public Vector2[] uv2 { get => Copy(_uv2); set => _uv2 = Copy(value); }
        public Vector2[] uv4 { get => Copy(_uv4); set => _uv4 = Copy(value); }
        public Color[] colors { get => Copy(_colors); set => _colors = Copy(value); }
        public BoneWeight[] boneWeights { get => Copy(_boneWeights); set => _boneWeights = Copy(value); }
        public Matrix4x4[] bindposes { get => Copy(_bindposes); set => _bindposes = Copy(value); }
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public int vertexCount => _vertices.Length;
        public Bounds bounds { get => _bounds; set => _bounds = value; }

        public int subMeshCount
        {
            get => _subIndices.Count;
            set
            {
                _subIndices = new List<int[]>(_subIndices);
                _subTopology = new List<MeshTopology>(_subTopology);
                while (_subIndices.Count > value) { _subIndices.RemoveAt(_subIndices.Count - 1); _subTopology.RemoveAt(_subTopology.Count - 1); }
                while (_subIndices.Count < value) { _subIndices.Add(new int[0]); _subTopology.Add(MeshTopology.Triangles); }
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < _subIndices.Count; i++)
                    if (_subTopology[i] == MeshTopology.Triangles) all.AddRange(_subIndices[i]);
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                _subIndices[0] = Copy(value);
                _subTopology[0] = MeshTopology.Triangles;
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh) =>
            _subTopology[submesh] == MeshTopology.Triangles ? Copy(_subIndices[submesh]) : new int[0];

        public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);

        /// <summary>
        /// A submesh index past the end grows subMeshCount here, and the indices are not checked
        /// against the vertex count; Unity reports an error for an out-of-range submesh and for
        /// indices past the last vertex.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            subMeshCount = System.Math.Max(subMeshCount, submesh + 1);
            _subIndices[submesh] = Copy(indices);
            _subTopology[submesh] = topology;
            RecalculateBounds();
        }

        public void Clear()
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _tangents = new Vector4[0];
            _uv = new Vector2[0]; _uv2 = new Vector2[0]; _uv4 = new Vector2[0];
            _colors = new Color[0]; _boneWeights = new BoneWeight[0];
            _subIndices = new List<int[]> { new int[0] };
            _subTopology = new List<MeshTopology> { MeshTopology.Triangles };
            _bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { _bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each face adds its unnormalised cross product (length = twice its area) to its corners.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int s = 0; s < _subIndices.Count; s++)
            {
                if (_subTopology[s] != MeshTopology.Triangles) continue;
                var t = _subIndices[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = _vertices[t[i]], b = _vertices[t[i + 1]], c = _vertices[t[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        // Per-triangle UV gradients accumulated per vertex, then orthogonalised against the normal.
        public void RecalculateTangents()
        {
            int count = _vertices.Length;
            var tan = new Vector3[count];
            var bit = new Vector3[count];
            bool hasUv = _uv.Length == count;
            for (int s = 0; s < _subIndices.Count; s++)
            {
                if (_subTopology[s] != MeshTopology.Triangles || !hasUv) continue;
                var t = _subIndices[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int i0 = t[i], i1 = t[i + 1], i2 = t[i + 2];
                    Vector3 e1 = _vertices[i1] - _vertices[i0], e2 = _vertices[i2] - _vertices[i0];
                    Vector2 d1 = _uv[i1] - _uv[i0], d2 = _uv[i2] - _uv[i0];
                    float det = d1.x * d2.y - d2.x * d1.y;
                    if (Math.Abs(det) < 1e-12f) continue;
                    float r = 1f / det;
                    Vector3 sd = (e1 * d2.y - e2 * d1.y) * r;
                    Vector3 td = (e2 * d1.x - e1 * d2.x) * r;
                    tan[i0] += sd; tan[i1] += sd; tan[i2] += sd;
                    bit[i0] += td; bit[i1] += td; bit[i2] += td;
                }
            }
            var result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 n = i < _normals.Length ? _normals[i] : Vector3.up;
                Vector3 tg = tan[i] - n * Vector3.Dot(n, tan[i]);
                if (tg.sqrMagnitude < 1e-12f)
                {
                    tg = Vector3.Cross(n, Math.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right);
                    tg = Vector3.Cross(tg, n);
                }
                tg = tg.normalized;
                float w = Vector3.Dot(Vector3.Cross(n, tg), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(tg.x, tg.y, tg.z, w);
            }
            _tangents = result;
        }

        // The private copy that MeshFilter.mesh and SkinnedMeshRenderer hand out (arrays are never changed in place).
        internal Mesh CloneMesh() => new Mesh
        {
            name = name + " Instance",
            _vertices = _vertices, _normals = _normals, _tangents = _tangents, _uv = _uv, _uv2 = _uv2, _uv4 = _uv4,
            _colors = _colors, _boneWeights = _boneWeights, _bindposes = _bindposes, _bounds = _bounds,
            _subIndices = new List<int[]>(_subIndices), _subTopology = new List<MeshTopology>(_subTopology),
            indexFormat = indexFormat,
        };
    }
}
