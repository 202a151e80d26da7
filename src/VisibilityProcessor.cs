/*
 * Works out which triangles of a mesh can be seen from outside. The constructor rebuilds the
 * source mesh so each triangle owns its three vertices and carries its index in the first UV
 * channel. It also sets up a hidden orbiting camera and a queue of 60 view angles. Each
 * RenderCameras call takes views off the queue; for each view, a command buffer draws opaque
 * occluders and the split mesh into a float render texture, then dispatches a compute kernel bound
 * to a per-triangle int buffer. ComputeVisibleTriangles then reads that buffer back, maps counters
 * above zero to the source submeshes' index lists and calls Dispose, so the calls must run in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class TriangleVisibilityProcessor
{
    private Mesh _srcMesh;
    private Mesh _mainMesh;
    /// <summary>
    /// CPU copy of the per-triangle counters, indexed in split-mesh order (submesh 0's triangles
    /// first, then submesh 1's, and so on); it starts all zero and is uploaded once to clear the
    /// buffer.
    /// </summary>
    private int[] _triangleVisibilityArray;
    private ComputeBuffer _triangleVisilibilityBuffer;
    private MeshRenderer _triangleIndexRenderer;
    private RenderTexture _rt;
    private Queue<Vector3> _viewsQueue;
    private ComputeShader _computeShader;
    private Material _triangleIndexMaterial, _occludingMaterial;
    /// <summary>
    /// Opaque occluders keyed by filter, holding their material colors in material order and a main
    /// texture kept only in DXT5 or ARGB32 format; Colors[i] is matched to submesh i when drawing.
    /// </summary>
    private Dictionary<MeshFilter, TextureAndColor> _occludingMeshes;
    private Camera _cam;
    private Transform _camParent;
    private struct TextureAndColor
    {
        public Texture2D Texture;
        public List<Color> Colors;
    }
    
    /// <summary>
    /// These IDs are static but assigned in the constructor, so they must be set before
    /// GetMainTextureOnAnyMaterial or any drawing reads them.
    /// </summary>
    private static int _InputTextureId;
    private static int _TrianglesBufferId;
    private static int _MainTexId;
    private static int _ColorId;
    private static int _DiscardTransparentId;
    private readonly int _kernelIndex;
    private readonly Vector3Int _threadGroups;
    public int NbCameras => _viewsQueue.Count;
    /// <summary>
    /// Set on the first RenderCameras call, once the render texture and buffer are bound to the
    /// kernel.
    /// </summary>
    private bool allSet;
    private bool _isDisposed;

    public TriangleVisibilityProcessor(MeshFilter src, MeshFilter[] occludingMeshes, ComputeShader occlusionComputer, int textureSize = 256)
    {
        if (!SystemInfo.supportsComputeShaders)
        {
            throw new NotSupportedException("Compute shaders not supported on this system!");
        }
        if (occlusionComputer == null)
        {
            throw new ArgumentNullException(nameof(occlusionComputer));
        }

        GraphicUtils.InitComputeShaderKernel(occlusionComputer, "CSMain", out _kernelIndex, out _threadGroups);

        if (src == null || src.sharedMesh == null)
        {
            throw new ArgumentNullException(nameof(src));
        }
        if (occludingMeshes == null)
        {
            throw new ArgumentNullException(nameof(occludingMeshes));
        }
        // Accepted sizes are 1 to 4096 pixels per side.
        if (textureSize <= 0 || textureSize > 4096)
        {
            throw new ArgumentException("Texture size not supported", nameof(textureSize));
        }

        _InputTextureId = Shader.PropertyToID("InputTexture");
        _TrianglesBufferId = Shader.PropertyToID("_Triangles");
        _MainTexId = Shader.PropertyToID("_MainTex");
        _ColorId = Shader.PropertyToID("_Color");
        _DiscardTransparentId = Shader.PropertyToID("_DiscardTransparent");

        // Only filters with a renderer and no null material are kept, and a filter is dropped when
        // every material color has alpha below 1; alphas 1 and 0.5 keep it. A filter listed twice
        // makes Dictionary.Add throw.
        _occludingMeshes = new();
        foreach (var ms in occludingMeshes)
        {
            if (ms == null)
            {
                continue;
            }
            var r = ms.GetComponent<Renderer>();
            if (r == null)
            {
                continue;
            }
            if (!r.sharedMaterials.Any(m => m == null))
            {
                var cols = r.sharedMaterials.Select(m => m.color).ToList();
                if(!cols.All(c=>c.a<1)){
                    var tex = GetMainTextureOnAnyMaterial(r);
                    // A texture in any other format is dropped, so the occluder is drawn without
                    // one.
                    if (tex && tex.format != TextureFormat.DXT5 && tex.format != TextureFormat.ARGB32)
                    {
                        tex = null;
                    }
                    var tc = new TextureAndColor
                    {
                        Colors = cols,
                        Texture = tex
                    };
                    _occludingMeshes.Add(ms, tc);
                }
            }
        }

        _occludingMaterial = new(Shader.Find("VisibilityProcessor/TriangleIndexOcclusion"));
        _triangleIndexMaterial = new(Shader.Find("VisibilityProcessor/TriangleIndex"));

        _srcMesh = src.sharedMesh;
        // The helper object stays inactive; it only holds the transform and material used by
        // explicit DrawMesh calls.
        _triangleIndexRenderer = new GameObject("tmp").AddComponent<MeshRenderer>();
        _triangleIndexRenderer.gameObject.SetActive(false);

        var mainTex = GetMainTextureOnAnyMaterial(src);
        if (mainTex != null)
        {
            // Same format rule as for occluders; with no texture set, RenderToTriangleIndexBuffer
            // takes its single-pass branch.
            if (mainTex.format == TextureFormat.DXT5 || mainTex.format == TextureFormat.ARGB32)
            {
                _triangleIndexMaterial.SetTexture(_MainTexId, mainTex);
            }
        }

        _triangleIndexRenderer.sharedMaterial = _triangleIndexMaterial;
        _triangleIndexRenderer.transform.position = src.transform.position;
        _triangleIndexRenderer.transform.rotation = src.transform.rotation;
        _triangleIndexRenderer.transform.localScale = src.transform.localScale;
        var meshFilter = _triangleIndexRenderer.gameObject.AddComponent<MeshFilter>();

        _mainMesh = CreateSplitMesh(_srcMesh);
        meshFilter.sharedMesh = _mainMesh;

        // The split mesh holds every triangle of every source submesh, e.g. submeshes with 30 and
        // 12 indices give 14 counters.
        int triangles = _mainMesh.triangles.Length / 3;
        _triangleVisibilityArray = new int[triangles];
        _triangleVisilibilityBuffer = new(triangles, sizeof(int));
        _triangleVisilibilityBuffer.SetData(_triangleVisibilityArray);

        // Single-channel float color plus a 24-bit depth buffer, so surfaces behind others are
        // rejected by depth while a view is drawn.
        _rt = new RenderTexture(textureSize, textureSize, 24, RenderTextureFormat.RFloat);

        _computeShader = occlusionComputer;

        SetupCamera();

    }

    private void SetupCamera()
    {
        _cam = new GameObject("_renderView").AddComponent<Camera>();
        // Disabled so it never renders on its own; only its matrices are used.
        _cam.enabled = false;
        const float FOV = 60;
        _cam.fieldOfView = FOV;
        _cam.nearClipPlane = 0.01f;

        //Trig = a/sin(alpha) = hilfpotenuse / sin 90
        // hilfpotenuse = radius des Schnittkreises zwischen Boundingbox und Horizontaler Kamerarotatations
        // a = z.Abstand
        float dist = _triangleIndexRenderer.bounds.size.magnitude / 2;
        // Half the bounds diagonal is a radius enclosing the mesh, and dividing by sin(30°)=0.5
        // doubles it. For example, bounds size (2,2,1) gives radius 1.5 and puts the camera 3
        // units back, which is just far enough for that sphere to fit the 60° field of view.
        _cam.transform.position = (dist / Mathf.Sin(FOV / 2 * Mathf.Deg2Rad)) * Vector3.back;

        _camParent = new GameObject("_renderViewParent").transform;
        _cam.transform.SetParent(_camParent);
        // Rotating this parent about the bounds center orbits the camera around the mesh while it
        // keeps facing the center.
        _camParent.transform.position = _triangleIndexRenderer.bounds.center;
        SetupCameraViewPoints();
    }

    private void SetupCameraViewPoints()
    {
        _viewsQueue = new Queue<Vector3>();
        // 5 yaw offsets × 4 quarter turns × 3 pitches (-45, 0, 45) give 60 views; e.g. v=18, i=1,
        // j=2 gives Euler (45, 108, 0).
        var verticalRotsIndex = new[] { 0, 18, 36, 54, 72 };
        
        foreach (var v in verticalRotsIndex)
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    _viewsQueue.Enqueue(new Vector3((j-1)*45, v+i*90, 0));
                }
            }
        }
    }

    

    private Texture2D GetMainTextureOnAnyMaterial(MeshFilter mf)
    {
        var r = mf.GetComponent<Renderer>();
        if (r != null)
        {
            return GetMainTextureOnAnyMaterial(r);
        }
        return null;
    }

    /// <summary>
    /// Returns the first Texture2D found under _MainTex across the renderer's materials, skipping
    /// null materials; returns null when none has one.
    /// </summary>
    private Texture2D GetMainTextureOnAnyMaterial(Renderer renderer)
    {
        Texture2D tex = null;
        var mats = renderer.sharedMaterials;
        if (mats != null)
        {
            foreach (var m in mats)
            {
                if (m == null)
                {
                    continue;
                }
                tex = m.GetTexture(_MainTexId) as Texture2D;
                if (tex != null)
                {
                    break;
                }
            }
        }

        return tex;
    }

    /// <summary>
    /// Renders up to camerasToRender queued views, with -1 meaning all remaining, and any other
    /// value of zero or below renders nothing. Views are dequeued, so repeated calls continue the
    /// sequence: 20 followed by -1 renders 20 views, then the other 40.
    /// </summary>
    public void RenderCameras(int camerasToRender = -1)
    {
        if (!allSet)
        {
            allSet = true;
            // Bindings persist on the kernel, so they are made only once.
            _computeShader.SetTexture(_kernelIndex, _InputTextureId, _rt);
            _computeShader.SetBuffer(_kernelIndex, _TrianglesBufferId, _triangleVisilibilityBuffer);
        }

        if (camerasToRender == -1)
        {
            camerasToRender = _viewsQueue.Count;
        }

        for (int i = 0; _viewsQueue.Count > 0 && i < camerasToRender; i++)
        {
            var v = _viewsQueue.Dequeue();
            RenderToTriangleIndexBuffer(v);
        }
    }

    /// <summary>
    /// Concatenates all submeshes into one in submesh order and gives every index its own vertex.
    /// The triangle at position t thus has vertices 3t to 3t+2 with uv.x = 1 + t, e.g. vertices 6,
    /// 7 and 8 get 3. uv4 carries the source UV per corner, or zero when the source has none.
    /// </summary>
    private Mesh CreateSplitMesh(Mesh m)
    {
        Mesh newMesh = new Mesh();

        Vector3[] verts = m.vertices;
        Vector2[] uv1s = m.uv;

        List<int> triIdxs = new List<int>();
        for (int i = 0; i < m.subMeshCount; i++)
        {
            int[] tmp = m.GetTriangles(i);
            triIdxs.AddRange(tmp);
        }

        Vector3[] triVerts = new Vector3[triIdxs.Count];
        Vector2[] triUVs = new Vector2[triVerts.Length];
        Vector2[] triUVs4 = new Vector2[triVerts.Length];
        int[] indecies = new int[triIdxs.Count];
        for (int i = 0; i < triVerts.Length; i++)
        {
            triVerts[i] = verts[triIdxs[i]];
            indecies[i] = i;
            triUVs[i] = new Vector2(1 + i / 3, 0);
            triUVs4[i] = uv1s.Length > 0 ? uv1s[triIdxs[i]] : Vector2.zero;
        }

        // 32-bit indices once the vertex count passes 65536, e.g. 30000 triangles make 90000
        // vertices.
        newMesh.indexFormat = triVerts.Length > 65536 ? IndexFormat.UInt32 : IndexFormat.UInt16;
        newMesh.vertices = triVerts;
        newMesh.triangles = indecies;
        newMesh.uv = triUVs;
        newMesh.uv4 = triUVs4;
        newMesh.RecalculateBounds();
        return newMesh;
    }

    /// <summary>
    /// Reads the counters back from the GPU and walks the source submeshes in the same order
    /// CreateSplitMesh used, so count is the offset of the current submesh's first triangle. A
    /// triangle whose counter is above zero keeps its three original indices, and one array is
    /// returned per submesh, possibly empty.
    /// </summary>
    public List<int[]> ComputeVisibleTriangles()
    {
        _triangleVisilibilityBuffer.GetData(_triangleVisibilityArray);
        int count = 0;
        List<int[]> triArr = new List<int[]>();
        for (int i = 0; i < _srcMesh.subMeshCount; i++)
        {
            var tri = _srcMesh.GetTriangles(i);
            List<int> indecies = new List<int>();
            for (int j = 0; j < tri.Length / 3; j++)
            {
                if (_triangleVisibilityArray[count + j] > 0)
                {
                    indecies.Add(tri[j * 3]);
                    indecies.Add(tri[j * 3 + 1]);
                    indecies.Add(tri[j * 3 + 2]);
                }
            }
            count += tri.Length / 3;
            triArr.Add(indecies.ToArray());
        }

        // Releases the GPU buffer and helper objects, so this is the last call on the instance.
        Dispose();
        
        return triArr;
    }
    
    public void Dispose()
    {
        // The flag makes repeat calls do nothing. The editor, which includes edit mode where
        // deferred Destroy cannot be used, destroys immediately.
        if (!_isDisposed)
        {
            if (!Application.isEditor)
            {
                UnityEngine.Object.Destroy(_rt);
                UnityEngine.Object.Destroy(_mainMesh);
                UnityEngine.Object.Destroy(_triangleIndexRenderer.gameObject);
                UnityEngine.Object.Destroy(_camParent.gameObject);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(_rt);
                UnityEngine.Object.DestroyImmediate(_mainMesh);
                UnityEngine.Object.DestroyImmediate(_triangleIndexRenderer.gameObject);
                UnityEngine.Object.DestroyImmediate(_camParent.gameObject);
            }

            _triangleVisilibilityBuffer.Dispose();
            _isDisposed = true;
        }
    }
    
    /// <summary>
    /// Each view clears the color to red 1 and the depth, draws occluders and then the split mesh,
    /// and dispatches the kernel over the texture.
    /// </summary>
    private void RenderToTriangleIndexBuffer(Vector3 angle)
    {
        var cmd = new CommandBuffer();
        cmd.SetRenderTarget(_rt);
        cmd.ClearRenderTarget(true, true, new Color(1, 0, 0, 1));
        // The rotation must come before the matrices are read, or the previous view's camera would
        // be used.
        _camParent.localRotation = Quaternion.Euler(angle);
        cmd.SetViewProjectionMatrices(_cam.worldToCameraMatrix, _cam.projectionMatrix);
        var mats = new MaterialPropertyBlock();
        foreach (var kvp in _occludingMeshes)
        {
            if (kvp.Value.Texture != null)
            {
                mats.SetTexture(_MainTexId, kvp.Value.Texture);
            }
            else
            {
                // Clearing drops the previous occluder's texture, so an untextured occluder does
                // not inherit it.
                mats.Clear();
            }

            for (int i = 0; i < kvp.Key.sharedMesh.subMeshCount; i++)
            {
                // Submeshes whose material color is transparent are skipped; with null Colors or
                // fewer colors than submeshes, the rest are drawn.
                if (kvp.Value.Colors?.Count > i && kvp.Value.Colors[i].a<1)
                {
                    //has transparent color 
                    continue;
                }
                cmd.DrawMesh(kvp.Key.sharedMesh, kvp.Key.transform.localToWorldMatrix, _occludingMaterial, i, 0, mats);
            }
        }

        mats.Clear();
        // A textured main mesh is drawn twice. The first draw has _DiscardTransparent at 1 and
        // gets its own dispatch and execution. A fresh buffer then draws again without clearing,
        // keeping the first pass's color and depth, with the flag at 0 and a second dispatch.
        if (_triangleIndexMaterial.GetTexture(_MainTexId) != null)
        {
            mats.SetInt(_DiscardTransparentId, 1);
            cmd.DrawMesh(_mainMesh, _triangleIndexRenderer.transform.localToWorldMatrix, _triangleIndexRenderer.sharedMaterial, 0, 0, mats);
            // Group counts use integer division; if _threadGroups.x were 8, a 256-pixel texture
            // would give 32 groups.
            cmd.DispatchCompute(_computeShader, _kernelIndex, _rt.width / _threadGroups.x, _rt.height / _threadGroups.y, _threadGroups.z);
            Graphics.ExecuteCommandBuffer(cmd);
            cmd = new CommandBuffer();
            cmd.SetRenderTarget(_rt);
            // The fresh buffer needs its target and matrices set again.
            cmd.SetViewProjectionMatrices(_cam.worldToCameraMatrix, _cam.projectionMatrix);
            mats.SetInt(_DiscardTransparentId, 0);
            cmd.DrawMesh(_mainMesh, _triangleIndexRenderer.transform.localToWorldMatrix, _triangleIndexRenderer.sharedMaterial, 0, 0, mats);
        }
        else
        {
            cmd.DrawMesh(_mainMesh, _triangleIndexRenderer.transform.localToWorldMatrix, _triangleIndexRenderer.sharedMaterial, 0, 0, mats);
        }
        
        cmd.DispatchCompute(_computeShader, _kernelIndex, _rt.width / _threadGroups.x, _rt.height / _threadGroups.y, _threadGroups.z);
        Graphics.ExecuteCommandBuffer(cmd);
    }
}
