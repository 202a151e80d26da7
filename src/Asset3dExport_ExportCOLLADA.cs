/*
 * Serializes the first root of an export-node tree into a COLLADA 1.4.1 document and writes it to
 * ExportFilename. DoExport builds the document shell and then walks the tree with
 * AddExportNodeToDAE. That method emits one node per transform and passes shared lists down the
 * recursion. The first time it meets a mesh, material or texture, it appends a geometry, a
 * material with its effect, or an image to those lists. The three _saved lists on the instance
 * record what has been emitted, so later nodes only reference it by id. Unity's left-handed data
 * becomes right-handed by negating X in matrices, positions and normals and by reversing triangle
 * winding.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using COLLADA_Unity;

public class ExportCOLLADA : Asset3dExport
{
    private float progressbar;
    /// <summary>
    /// Used only by UrlEncode to turn a path into UTF-8 bytes before percent-encoding.
    /// </summary>
    private UTF8Encoding utf8encoding = new System.Text.UTF8Encoding();
    /// <summary>
    /// Scratch transform that exists only while DoExport walks the tree; AddExportNodeToDAE
    /// reparents it to measure each node's pose relative to its export parent.
    /// </summary>
    private Transform _tmpNode = null;

    /// <summary>
    /// Meshes already written as geometry, compared by reference; a node whose mesh is listed here
    /// only adds an instance_geometry pointing at the existing id.
    /// </summary>
    private List<Mesh> _savedMeshes = new List<Mesh>();
    /// <summary>
    /// Materials already written to the material and effect lists, so shared materials are emitted
    /// once.
    /// </summary>
    private List<Material> _savedMaterials = new List<Material>();
    /// <summary>
    /// Textures already added as images and saved to disk, so a texture shared by several materials
    /// is written once.
    /// </summary>
    private List<Texture2D> _savedTextures = new List<Texture2D>();

    /// <summary>Meter is used as unit.
    /// The default value "meter" causes DAE to scale everything with 100.
    /// Since we are now using meter in the Unity scene,
    /// it should be exported as UnitInMeter = 1 UnitName = "meter"
    /// http://www.khronos.org/collada/wiki/Import_Export_Guide:Import_and_export_units
    /// http://collada.org/mediawiki/index.php/Unit
    /// </summary>
    private static double UnitInMeter = 1.0d;
    private static string UnitName = "meter";


    /// <summary>
    /// Returns false right away when there are no roots, and returns true only when ExportFilename
    /// is non-empty and serialization finishes without an exception. Only element 0 of
    /// _rootNodesToExport is exported.
    /// </summary>
    public override bool DoExport()
    {
        Logger.Log("exporting to COLLADA");
        if (_rootNodesToExport.Count == 0)
        {
            Logger.LogWarning("Trying to export a null transform, aborting...");
            return false;
        }
        bool success = false;
        
        // Get data objects
        var collada = CreateCollada();
        var items = new List<object>();

        var ln = new List<node>();
        var lp = new List<node>();
        var lg = new List<geometry>();
        var lm = new List<material>();
        var le = new List<effect>();
        var li = new List<image>();
        var lcc = new List<controller>();

        var _nodes = new List<ExportNode>();
        _nodes.Add(_rootNodesToExport[0]);

        // The scratch transform must exist before the recursion starts, because every
        // AddExportNodeToDAE call reparents it; it is destroyed once the walk is done.
        _tmpNode = new GameObject("_tmpNode").transform;
        foreach (var eNode in _nodes)
        {
            AddExportNodeToDAE(eNode, ln, lp, lg, lm, le, li, lcc);
        }
        GameObject.Destroy(_tmpNode.gameObject);

        // Add Lists to library
        if (li.Count != 0)
        {
        // Empty lists are skipped so no empty library element is written. The libraries go into
        // Items in this order: images, materials, effects, geometries, nodes, controllers, then
        // the visual scene.
        var libImages = new library_images();
        libImages.image = li.ToArray();
            items.Add(libImages);
        }

        if (lm.Count != 0)
        {
        var libMaterials = new library_materials();
        libMaterials.material = lm.ToArray();
            items.Add(libMaterials);
        }

        if (le.Count != 0)
        {
        var libEffects = new library_effects();
        libEffects.effect = le.ToArray();
            items.Add(libEffects);
        }

        if (lg.Count != 0)
        {
        var libGeos = new library_geometries();
        libGeos.geometry = lg.ToArray();
            items.Add(libGeos);
        }

        if (lp.Count != 0)
        {
        var libNodes = new library_nodes();
        libNodes.node = lp.ToArray();
            items.Add(libNodes);
        }

        if (lcc.Count != 0)
        {
        var libControllers = new library_controllers();
        libControllers.controller = lcc.ToArray();
            items.Add(libControllers);
        }

        // Create scene
        var scene = new visual_scene();
        // This id must match the "#scene" url that CreateCollada puts in the scene instance.
        scene.id = "scene";
        // ln holds only the top-level node; deeper nodes sit inside their parent's node1 array.
        scene.node = ln.ToArray();

        var libVisualScene = new library_visual_scenes();
        libVisualScene.visual_scene = new visual_scene[] { scene };

        items.Add(libVisualScene);

        collada.Items = items.ToArray();

        // SAVE
        if (ExportFilename.Length != 0)
        {
            try
            {
                // Passing the schema namespace makes every element serialize in the COLLADA
                // namespace.
                var ex = new XmlSerializer(typeof(COLLADA), "http://www.collada.org/2005/11/COLLADASchema");
                // StreamWriter with a path overwrites any existing file, and the using block
                // closes it even when Serialize throws.
                using (TextWriter writer = new StreamWriter(ExportFilename))
                {
                    ex.Serialize(writer, collada);
                }
                Logger.Log(ExportFilename + " was saved");
                success = true; // data is OK, even if textures did not save
            }
            catch (Exception e)
            {
                Logger.LogError("Could not save COLLADA export " + e.Message + "\n" + e.StackTrace);
            }
        }

        return success;
    }

    /// <summary>
    /// Appends a node for exportNode to ln, with its matrix relative to exportNode.Parent and, if
    /// it has an enabled renderer and a mesh, an instance_geometry with material bindings. It then
    /// recurses into exportNode.Children, which collect into the node's own node1 array.
    /// </summary>
    void AddExportNodeToDAE(ExportNode exportNode, List<node> ln, List<node> lp, List<geometry> lg, List<material> lm, List<effect> le, List<image> li, List<controller> lcc)
    {
        var element = new node();
        // Unity instance IDs can be negative, so the underscore prefix keeps the XML id from
        // starting with a digit or a minus sign.
        element.id = "_" + exportNode.Transform.GetInstanceID().ToString();
        element.name = EncodeLocalName(exportNode.Transform.name);

        ln.Add(element);
        if (ln != null)
        {
            // Setting Transform.parent keeps the world pose. The scratch node is first snapped
            // onto exportNode.Transform and then moved under the export parent, or to the scene
            // root when there is none. Its local values are then the node's pose relative to the
            // export parent, which need not be its scene parent.
            _tmpNode.parent = exportNode.Transform;
            _tmpNode.localPosition = Vector3.zero;
            _tmpNode.localRotation = Quaternion.identity;
            _tmpNode.localScale = Vector3.one;
            _tmpNode.parent = exportNode.Parent != null ? exportNode.Parent.Transform : null;

            var localpos = new matrix();
            localpos.Values = new double[16]; // Appears to be a 4x4 matrix translated into an array...
            // The TRS matrix is written row by row, so translation ends up at indices 3, 7 and 11,
            // as the COLLADA matrix layout expects.
            Matrix4x4 m = Matrix4x4.TRS(_tmpNode.localPosition, _tmpNode.localRotation, _tmpNode.localScale);

            // Every element where exactly one of row or column is 0 is negated, which mirrors the
            // matrix across X to match the negated X of positions. Example: a local position of
            // (2, 1, 0) gives Values[3] = -2, Values[7] = 1 and Values[11] = 0.
            localpos.Values[0] = m[0, 0];
            localpos.Values[1] = -m[0, 1];
            localpos.Values[2] = -m[0, 2];
            localpos.Values[3] = -m[0, 3];
            localpos.Values[4] = -m[1, 0];
            localpos.Values[5] = m[1, 1];
            localpos.Values[6] = m[1, 2];
            localpos.Values[7] = m[1, 3];
            localpos.Values[8] = -m[2, 0];
            localpos.Values[9] = m[2, 1];
            localpos.Values[10] = m[2, 2];
            localpos.Values[11] = m[2, 3];
            localpos.Values[12] = -m[3, 0];
            localpos.Values[13] = m[3, 1];
            localpos.Values[14] = m[3, 2];
            localpos.Values[15] = m[3, 3];
            localpos.sid = "matrix";


            element.Items = new object[] { localpos };
            element.ItemsElementName = new ItemsChoiceType7[]
            {
                ItemsChoiceType7.matrix
            };
        }

        // With no geometry list, only the transform node is written and the children are not
        // visited.
        if (lg == null)
            return;

        var mf = exportNode.Transform.GetComponent<MeshFilter>();
        var mRenderer = exportNode.Transform.GetComponent<Renderer>();

        Mesh sharedMesh = null;

        // BakeMesh snapshots the skinned renderer's current pose into a new Mesh. Each call
        // creates a fresh object, so baked meshes never match an entry in _savedMeshes and each
        // skinned renderer gets its own geometry.
        if (mRenderer != null && mRenderer is SkinnedMeshRenderer)
        {
            sharedMesh = new Mesh();
            (mRenderer as SkinnedMeshRenderer).BakeMesh(sharedMesh);
        }
        else if (mf != null)
        {
            sharedMesh = mf.sharedMesh;
        }

        // A missing or disabled renderer leaves the node without geometry, but its children are
        // still visited below.
        if (sharedMesh != null && mRenderer != null && mRenderer.enabled)
        {

            // Built the same way as geo.id in AddMeshtoDAE, so the url resolves to that geometry
            // whether it is written now or was written earlier.
            var geoURL = "_" + sharedMesh.GetInstanceID().ToString();

            var geoInst = new COLLADA_Unity.instance_geometry();
            geoInst.url = "#" + geoURL;

            if (!_savedMeshes.Contains(sharedMesh))
            {
                _savedMeshes.Add(sharedMesh);
                AddMeshtoDAE(sharedMesh, mRenderer.sharedMaterials, lg);
            }

            var ls = new List<instance_material>();
            if (mRenderer.sharedMaterials != null)
            {
                for (var i = 0; i < sharedMesh.subMeshCount; i++)
                {
                    // Submeshes beyond the material count reuse the last material. Example: 3
                    // submeshes and 2 materials give mIndex 0, 1, 1. With no materials, mIndex is
                    // -1 and the submesh gets no binding.
                    var mIndex = Mathf.Min(i, mRenderer.sharedMaterials.Length - 1);
                    if (mIndex < 0 || mRenderer.sharedMaterials[mIndex] == null)
                        continue;
                    var matURL = "_" + mRenderer.sharedMaterials[mIndex].GetInstanceID().ToString();

                    if (!_savedMaterials.Contains(mRenderer.sharedMaterials[mIndex]))
                    {
                        _savedMaterials.Add(mRenderer.sharedMaterials[mIndex]);
                        AddMaterialtoDae(mRenderer.sharedMaterials[mIndex], lm, le, li);
                    }


                    // Binds the symbol "material-N" to the material element whose id is "_" plus
                    // the material's instance ID.
                    var mat = new instance_material("material-" + mIndex.ToString(), "#" + matURL);

                    // TEX0 is tied to TEXCOORD set 0, which is the texcoord name ExportTexture
                    // puts on the diffuse texture.
                    if (mRenderer.sharedMaterials[mIndex] != null && mRenderer.sharedMaterials[mIndex].HasProperty("_MainTex") == true && mRenderer.sharedMaterials[mIndex].GetTexture("_MainTex") != null)
                    {
                        var bindVertexInput = new instance_materialBind_vertex_input()
                        {
                            semantic = "TEX0",
                            input_semantic = "TEXCOORD",
                            input_set = 0
                        };
                        mat.bind_vertex_input = new instance_materialBind_vertex_input[] { bindVertexInput };
                    }
                    else
                    {
                        Debug.LogWarning("no texture bind for " + exportNode.Transform.name + "[" + mIndex.ToString() + "]");
                    }

                    ls.Add(mat);
                }
                // A mesh with no submeshes leaves ls empty, so the bind_material has no entries
                // and an error is logged.
                if (sharedMesh.subMeshCount <= 0)
                {
                    Debug.LogError("no submesh for m=" + sharedMesh.name + " t=" + exportNode.Transform.name + "");
                }
            }
            else
            {
                Debug.LogError("sharedMaterial is null for " + exportNode.Transform.name + "");
            }

            var bm = new bind_material();
            bm.technique_common = ls.ToArray();
            geoInst.bind_material = bm;

            element.instance_geometry = new instance_geometry[] { geoInst };
        }

        // Children go into their own list that becomes node1, so the hierarchy nests instead of
        // flattening into ln.
        var childReps = new List<node>();
        foreach (var eN in exportNode.Children)
        {
            AddExportNodeToDAE(eN, childReps, lp, lg, lm, le, li, lcc);
        }
        element.node1 = childReps.ToArray();
    }

    /// <summary>
    /// Same output as AddExportNodeToDAE, but it walks Unity's own Transform children and uses each
    /// transform's local TRS relative to its scene parent. For skinned renderers it takes the
    /// unbaked sharedMesh, and only when there is no MeshFilter.
    /// </summary>
    void AddObjectToDAE(Transform t, List<node> ln, List<node> lp, List<geometry> lg, List<material> lm, List<effect> le, List<image> li, List<controller> lcc)
    {
        var element = new node();
        element.id = "_" + t.GetInstanceID().ToString();
        element.name = EncodeLocalName(t.name);

        ln.Add(element);
        if (ln != null)
        {
            var localpos = new matrix();
            localpos.Values = new double[16]; // Appears to be a 4x4 matrix translated into an array...
            Matrix4x4 m = Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale);

            localpos.Values[0] = m[0, 0];
            localpos.Values[1] = -m[0, 1];
            localpos.Values[2] = -m[0, 2];
            localpos.Values[3] = -m[0, 3];
            localpos.Values[4] = -m[1, 0];
            localpos.Values[5] = m[1, 1];
            localpos.Values[6] = m[1, 2];
            localpos.Values[7] = m[1, 3];
            localpos.Values[8] = -m[2, 0];
            localpos.Values[9] = m[2, 1];
            localpos.Values[10] = m[2, 2];
            localpos.Values[11] = m[2, 3];
            localpos.Values[12] = -m[3, 0];
            localpos.Values[13] = m[3, 1];
            localpos.Values[14] = m[3, 2];
            localpos.Values[15] = m[3, 3];
            localpos.sid = "matrix";


            element.Items = new object[] { localpos };
            element.ItemsElementName = new ItemsChoiceType7[]
            {
                ItemsChoiceType7.matrix
            };
        }

        if (lg == null)
            return;

        var mf = t.GetComponent<MeshFilter>();
        var mRenderer = t.GetComponent<Renderer>();

        Mesh sharedMesh = null;

        if (mf == null)
        {
            var sk = t.GetComponent<SkinnedMeshRenderer>();
            if(sk!= null){
                sharedMesh = sk.sharedMesh;
            }
        }
        else
        {
            sharedMesh = mf.sharedMesh;
        }

        if (sharedMesh != null && mRenderer != null && mRenderer.enabled)
        {

            var geoURL = "_" + sharedMesh.GetInstanceID().ToString();

            var geoInst = new COLLADA_Unity.instance_geometry();
            geoInst.url = "#" + geoURL;

            if (!_savedMeshes.Contains(sharedMesh))
            {
                _savedMeshes.Add(sharedMesh);
                AddMeshtoDAE(sharedMesh, mRenderer.sharedMaterials, lg);
            }

            var ls = new List<instance_material>();
            if (mRenderer.sharedMaterials != null)
            {
                for (var i = 0; i < sharedMesh.subMeshCount; i++)
                {
                    // The material index is clamped to the last material as in AddExportNodeToDAE.
                    var mIndex = Mathf.Min(i, mRenderer.sharedMaterials.Length - 1);
                    var matURL = "_" + mRenderer.sharedMaterials[mIndex].GetInstanceID().ToString();

                    if (!_savedMaterials.Contains(mRenderer.sharedMaterials[mIndex]))
                    {
                        _savedMaterials.Add(mRenderer.sharedMaterials[mIndex]);
                        AddMaterialtoDae(mRenderer.sharedMaterials[mIndex], lm, le, li);
                    }


                    var mat = new instance_material("material-" + mIndex.ToString(), "#" + matURL);

                    if (mRenderer.sharedMaterials[mIndex] != null && mRenderer.sharedMaterials[mIndex].HasProperty("_MainTex") == true && mRenderer.sharedMaterials[mIndex].GetTexture("_MainTex") != null)
                    {
                        var bindVertexInput = new instance_materialBind_vertex_input()
                        {
                            semantic = "TEX0",
                            input_semantic = "TEXCOORD",
                            input_set = 0
                        };
                        mat.bind_vertex_input = new instance_materialBind_vertex_input[] { bindVertexInput };
                    }
                    else
                    {
                        Logger.LogWarning("no texture bind for " + t.name + "[" + mIndex.ToString() + "]");
                    }

                    ls.Add(mat);
                }
                if (sharedMesh.subMeshCount <= 0)
                {
                    Debug.LogError("no submesh for m=" + sharedMesh.name + " t=" + t.name + "");
                }
            }
            else
            {
                Debug.LogError("sharedMaterial is null for " + t.name + "");
            }

            var bm = new bind_material();
            bm.technique_common = ls.ToArray();
            geoInst.bind_material = bm;

            element.instance_geometry = new instance_geometry[] { geoInst };
        }

        var childReps = new List<node>();
        // Enumerating a Transform yields its direct children only; grandchildren are reached
        // through the recursion.
        foreach (Transform T in t)
        {
            AddObjectToDAE(T, childReps, lp, lg, lm, le, li, lcc);
        }
        element.node1 = childReps.ToArray();
    }

    /// <summary>
    /// With no material array, the whole mesh becomes one triangle list. Otherwise there is one
    /// list per submesh in submesh order, so list position j in the overload matches the submesh
    /// index.
    /// </summary>
    void AddMeshtoDAE(Mesh m, Material[] mats, List<geometry> lg)
    {
        var subs = new List<int[]>();
        if (mats == null)
        {
            subs.Add(m.triangles);
            Debug.LogWarning("no material found for mesh=" + m.name);
        }
        else
        {
            for (var i = 0; i < m.subMeshCount; i++)
            {
                subs.Add(m.GetTriangles(i));
            }
        }
        AddMeshtoDAE(m.GetInstanceID(), m.name, m.vertices, m.normals, m.uv, m.uv2, subs, lg);
    }

    /// <summary>
    /// Builds one geometry with position, normal and UV sources and one triangles element per index
    /// list, and appends it to lg.
    /// </summary>
    void AddMeshtoDAE(int instanceID, string name, Vector3[] vertices, Vector3[] normals, Vector2[] muv, Vector2[] muv2, List<int[]> subs, List<geometry> lg)
    {
        var geo = new geometry();
        geo.id = "_" + instanceID.ToString();
        geo.name = EncodeLocalName(name);

        var sources = new List<source>();
        var li = new List<InputLocalOffset>();

        // Vertices
        sources.Add(ExportData(geo, vertices, "-positions"));
        // Every input uses offset 0, so one index per corner addresses positions, normals and UVs
        // alike; this works because a Unity mesh shares one index across all its vertex channels.
        li.Add(new InputLocalOffset()
        {
            semantic = "VERTEX",
            source = "#" + geo.id + "-vertices",
            offset = 0
        });

        // Normals
        if (normals.Length != 0)
        {
            // Normals go through ExportData, so their X is negated like the positions and they
            // stay consistent with the mirrored geometry.
            sources.Add(ExportData(geo, normals, "-normals"));
            li.Add(new InputLocalOffset()
            {
                semantic = "NORMAL",
                source = "#" + geo.id + "-normals",
                offset = 0
            });
        }

        // UV
        if (muv != null && muv.Length != 0)
        {
            sources.Add(ExportUv(geo, muv, "-uv0"));
            li.Add(new InputLocalOffset("TEXCOORD", "#" + geo.id + "-uv0", 0, 0));
        }

        if (muv2 != null && muv2.Length != 0)
        {
            // The second UV channel is exported as a separate TEXCOORD input with its own source
            // id, -uv1.
            sources.Add(ExportUv(geo, muv2, "-uv1"));
            li.Add(new InputLocalOffset("TEXCOORD", "#" + geo.id + "-uv1", 0, 1));
        }

        // Vertices is our InputLocal
        var verts = new vertices()
        {
            id = geo.id + "-vertices",
            input = new InputLocal[]
                {
                    new InputLocal()
                    {
                        // The VERTEX input points at the vertices element, which in turn points at
                        // the -positions source.
                        source = "#" + geo.id + "-positions",
                        semantic = "POSITION"
                    }
                }
        };

        var tlist = new List<triangles>();

        var j = 0; // material counter
        foreach (var s in subs)
        {
            var vertA = new long[s.Length];
            var k = 0;
            // Swaps the first two indices of each triangle to reverse the winding that mirroring X
            // flips. Example: (0, 1, 2) is written as (1, 0, 2). The loop assumes the length is a
            // multiple of three, as Unity triangle arrays are.
            for (k = 0; k < s.Length; k += 3)
            {
                vertA[k] = s[k + 1];
                vertA[k + 1] = s[k];
                vertA[k + 2] = s[k + 2];
            }

            var tri = new triangles();
            tri.input = li.ToArray();
            tri.Values = vertA;
            // Triangle count, not index count: 36 indices give a count of 12.
            tri.count = (ulong)s.Length / 3;
            tri.material = "material-" + j.ToString();
            j++;

            tlist.Add(tri);
        }
        var msh = new mesh();
        msh.source = sources.ToArray();
        msh.vertices = verts;
        msh.Items = tlist.ToArray();
        geo.Item = msh;
        lg.Add(geo);
    }

    /// <summary>
    /// Writes a material and its Phong effect, linked by the id plus "-fx". The diffuse comes from
    /// _MainTex if that is a Texture2D, else from _Color, else it is opaque white. A null material
    /// adds nothing.
    /// </summary>
    void AddMaterialtoDae(Material umat, List<material> lm, List<effect> le, List<image> li)
    {
        if (umat == null)
            return;

        var material = new material();
        material.id = "_" + umat.GetInstanceID().ToString();
        // UniqueMaterialName's result feeds both the material name and the effect name, so they
        // stay paired.
        var cnf = UniqueMaterialName(umat.name);
        material.name = EncodeLocalName(cnf);
        material.instance_effect = new instance_effect("#" + material.id + "-fx");
        lm.Add(material);

        var e = new effect();
        e.id = material.id + "-fx";
        e.name = cnf + "-fx";

        var fxCom = new effectFx_profile_abstractProfile_COMMON();
        e.Items = new effectFx_profile_abstractProfile_COMMON[] { fxCom };
        fxCom.technique = new effectFx_profile_abstractProfile_COMMONTechnique();
        fxCom.technique.sid = "common";
        var phong = new effectFx_profile_abstractProfile_COMMONTechniquePhong();
        fxCom.technique.Item = phong;
        phong.diffuse = new common_color_or_texture_type();

        // Only a Texture2D takes this branch; any other texture type, or no texture, falls through
        // to the _Color check.
        if (umat.HasProperty("_MainTex") && umat.GetTexture("_MainTex") is Texture2D)
        {
            var tex = umat.GetTexture("_MainTex") as Texture2D;
            phong.diffuse.Item = ExportTexture(tex, li);
            var id = "_" + tex.GetInstanceID().ToString();

            var surface = new common_newparam_type();
            // The reference chain runs from the diffuse texture to "<id>-sampler", then to
            // "<id>-surface", then to the image whose id is "<id>". All three share the texture's
            // instance ID.
            surface.sid = id + "-surface";
            var s2d = new fx_surface_common();
            s2d.type = fx_surface_type_enum.Item2D;
            s2d.init_from = new fx_surface_init_from_common[] { new fx_surface_init_from_common(id) };
            // The format is written as the name of Unity's TextureFormat value.
            s2d.format = tex.format.ToString();
            surface.ItemElementName = ItemChoiceType2.surface;
            surface.Item = s2d;

            var sampler = new common_newparam_type();
            sampler.sid = id + "-sampler";
            var ssd = new fx_sampler2D_common();
            ssd.source = id + "-surface";
            // Trilinear maps to mipmap-linear minification, Point to nearest for both, and any
            // other mode is treated as bilinear.
            if (tex.filterMode == UnityEngine.FilterMode.Trilinear)
            {
                ssd.minfilter = fx_sampler_filter_common.LINEAR_MIPMAP_LINEAR;
                ssd.magfilter = fx_sampler_filter_common.LINEAR;
            }
            else if (tex.filterMode == UnityEngine.FilterMode.Point)
            {
                ssd.minfilter = fx_sampler_filter_common.NEAREST;
                ssd.magfilter = fx_sampler_filter_common.NEAREST;
            }
            else // Bilinear
            {
                ssd.minfilter = fx_sampler_filter_common.LINEAR_MIPMAP_NEAREST;
                ssd.magfilter = fx_sampler_filter_common.LINEAR;
            }

            // Only Clamp maps to CLAMP; every other wrap mode is written as WRAP.
            if (tex.wrapMode == UnityEngine.TextureWrapMode.Clamp)
            {
                ssd.wrap_s = fx_sampler_wrap_common.CLAMP;
                ssd.wrap_t = fx_sampler_wrap_common.CLAMP;
            }
            else
            {
                ssd.wrap_s = fx_sampler_wrap_common.WRAP;
                ssd.wrap_t = fx_sampler_wrap_common.WRAP;
            }
            sampler.ItemElementName = ItemChoiceType2.sampler2D;
            sampler.Item = ssd;

            fxCom.Items = new object[] { surface, sampler };
        }
        else if (umat.HasProperty("_Color"))
        {
            // The color is copied as RGBA in that order into a four-value array.
            var c = umat.GetColor("_Color");
            var diffCol = new common_color_or_texture_typeColor();
            phong.diffuse.Item = diffCol;

            diffCol.Values = new double[4];

            diffCol.Values[0] = c.r;
            diffCol.Values[1] = c.g;
            diffCol.Values[2] = c.b;
            diffCol.Values[3] = c.a;
        }
        else
        {
            Debug.LogWarning("material " + umat.name + " has no texture or color...");
            // Materials with neither property get an opaque white diffuse, so the effect is still
            // valid.
            var diffCol = new common_color_or_texture_typeColor(1.0, 1.0, 1.0, 1.0);
            phong.diffuse.Item = diffCol;
        }
        le.Add(e);
    }

    // returns _<instanceID>-sampler 
    common_color_or_texture_typeTexture ExportTexture(Texture2D utex2d, List<image> li)
    {
        // The same id scheme is used in AddMaterialtoDae, so the returned sampler name matches the
        // sampler sid written there.
        string id = "_" + utex2d.GetInstanceID().ToString();

        var texture = new common_color_or_texture_typeTexture();
        texture.texture = id + "-sampler";
        texture.texcoord = "TEX0";

        // The image entry and the PNG file are produced only the first time a texture is seen;
        // later calls return just the reference.
        if (!_savedTextures.Contains(utex2d))
        {
            _savedTextures.Add(utex2d);

            var image = new COLLADA_Unity.image();
            image.id = id;
            image.name = EncodeLocalName(UniqueTextureName(utex2d.name));
            // The image path is the texture folder, a slash and the image name, percent-encoded.
            // Example: folder "tex" and name "Wood_1" give "tex/Wood_1".
            image.Item = UrlEncode((string.IsNullOrEmpty(_textureFolder) ? "" : _textureFolder + @"/") + image.name);
            li.Add(image);

            SavePNGTextureToDisk(utex2d, image.name);
        }
        return texture;
    }

    /// <summary>
    /// Writes three doubles per vector, with X negated for the handedness change. Example: 2
    /// vectors give a float_array count of 6 and an accessor count of 2 with stride 3.
    /// </summary>
    source ExportData(COLLADA_Unity.geometry geometry, Vector3[] vertices, string type)
    {
        var src = new COLLADA_Unity.source();
        src.id = geometry.id + type;
        var floats = new float_array();

        var v = new double[vertices.Length * 3];
        int i = 0;
        foreach (Vector3 vertice in vertices)
        {
            v[i++] = -vertice.x;
            v[i++] = vertice.y;
            v[i++] = vertice.z;
        }
        floats.Values = v;
        floats.count = (ulong)v.Length;
        floats.id = src.id + "-array";

        var src_t = new sourceTechnique_common();
        src_t.accessor = new accessor();
        src_t.accessor.count = (ulong)vertices.Length;
        src_t.accessor.source = "#" + floats.id;
        src_t.accessor.stride = 3;
        src_t.accessor.param = new param[]{
            new param() { name = "X", type = "float" },
            new param() { name = "Y", type = "float" },
            new param() { name = "Z", type = "float" }
        };
        src.technique_common = src_t;
        src.Item = floats;

        return src;
    }


    /// <summary>
    /// UVs are copied unchanged, two values per coordinate. Example: 4 UVs give an array count of 8
    /// and an accessor count of 4.
    /// </summary>
    source ExportUv(COLLADA_Unity.geometry geometry, Vector2[] uv, string type)
    {
        var src = new COLLADA_Unity.source();
        src.id = geometry.id + type;
        var floats = new float_array();

        var v = new double[uv.Length * 2];
        int i = 0;

        foreach (Vector2 coord in uv)
        {
            v[i++] = coord.x;
            v[i++] = coord.y;
        }
        floats.Values = v;
        floats.count = (ulong)v.Length;
        floats.id = src.id + "-array";

        var src_t = new sourceTechnique_common();
        src_t.accessor = new accessor();
        src_t.accessor.count = (ulong)uv.Length;
        src_t.accessor.source = "#" + floats.id;
        src_t.accessor.stride = 2;
        src_t.accessor.param = new param[]{
            new param() { name = "S", type = "float" },
            new param() { name = "T", type = "float" }
        };
        src.technique_common = src_t;
        src.Item = floats;

        return src;
    }

    /// <summary>
    /// Works on UTF-8 bytes. ASCII letters, digits and "-_/." pass through; every other byte
    /// becomes %XX in uppercase hex. Example: "a b" becomes "a%20b" and "é" becomes "%C3%A9".
    /// </summary>
    string UrlEncode(string s)
    {
        var b = utf8encoding.GetBytes(s);
        var sb = new StringBuilder();
        foreach (var c in b)
        {
            if (
            (c >= 'A' && c <= 'Z') ||
            (c >= 'a' && c <= 'z') ||
            (c >= '0' && c <= '9') ||
            (c == '-' || c == '_' ||
            c == '/' || c == '.'))
            {
                sb.Append((char)c);
            }
            else
            {
                sb.Append('%');
                sb.Append(c.ToString("X2"));
            }
        }
        return sb.ToString();
    }

    string EncodeLocalName(string s)
    {
        // Only outer whitespace is trimmed and only spaces become underscores; " Arm L " becomes
        // "Arm_L", while tabs inside a name are kept.
        return s.Trim().Replace(" ", "_");
    }

    /// <summary>
    /// Builds the root with asset metadata, meter units and Y-up, plus a scene that instances
    /// "#scene"; DoExport fills in Items afterwards.
    /// </summary>
    COLLADA CreateCollada()
    {
        var collada = new COLLADA();
        collada.version = COLLADA_Unity.VersionType.Item141; // 1.4.1

        // asset
        collada.asset = new COLLADA_Unity.asset();
        collada.asset.contributor = new COLLADA_Unity.assetContributor[] { new COLLADA_Unity.assetContributor() };
        collada.asset.contributor[0].authoring_tool = "Unity3D";
        collada.asset.contributor[0].author = "LORREDOR";
        collada.asset.contributor[0].comments = "--";
        collada.asset.contributor[0].copyright = "LORREDOR";
        collada.asset.contributor[0].source_data = "undefined";
        // Both timestamps use local time at the moment of export.
        collada.asset.created = System.DateTime.Now;
        collada.asset.modified = System.DateTime.Now;

        collada.asset.unit = new COLLADA_Unity.assetUnit();
        collada.asset.unit.meter = UnitInMeter;
        collada.asset.unit.name = UnitName;

        // Y-up matches Unity's up axis, so no axis swap is applied beyond the X mirror.
        collada.asset.up_axis = COLLADA_Unity.UpAxisType.Y_UP;

        // scene
        var inst = new InstanceWithExtra();
        inst.url = "#scene";

        var scene = new COLLADAScene();
        scene.instance_visual_scene = inst;
        collada.scene = scene;

        return collada;
    }
}
