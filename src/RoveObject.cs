/*
 * Mirrors one Unity mesh object into the Rove renderer. Start checks for an enabled RoveAPI, a
 * renderer and a mesh, and removes the component when any is missing; a skinned mesh is baked once
 * into a static copy. On the first visible frame after setup succeeds, Update gathers one
 * RoveMaterial ID per submesh, matching Unity materials when needed, and imports the mesh. It then
 * pushes the upscaled world matrix whenever the transform has changed. Disabling or destroying the
 * component frees the imported mesh, and a mesh_id equal to RoveAPI.ERROR marks that nothing is
 * imported.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Handles the internal representation of a scene's object.
/// </summary>
public class RoveObject : MonoBehaviour {
    public const float SCENE_UPSCALE = 10f; // Scales up the internal representation of the scene
    /// <summary>
    /// Shared cache mapping each Unity material to its RoveMaterial, filled by
    /// RoveLORREDORMaterial.
    /// </summary>
    public static Dictionary<Material, RoveMaterial> materials;

    /// <summary>
    /// Holds RoveAPI.ERROR while no mesh is imported; Update imports the mesh when it sees this
    /// value.
    /// </summary>
    uint mesh_id;
    RoveAPI rove_api;
    Mesh mesh;
    Renderer mesh_renderer;
    /// <summary>
    /// Indexed by submesh and resized to the submesh count before use.
    /// </summary>
    public RoveMaterial[] roveMaterials = new RoveMaterial[1]; // Contains the complete list of materials that can be Pushed
    public bool matchUnityPbrMaterialsAtRuntime = true;
    /// <summary>
    /// Raised after the material IDs are collected and before ImportMesh.
    /// </summary>
    public Action<RoveObject> OnMaterialsReady;


    void Start() {
        mesh_id = RoveAPI.ERROR;
        rove_api = RoveAPI.Instance;

        // Unity's bool conversion treats a missing or destroyed RoveAPI as false.
        if (!rove_api || !rove_api.enabled) {
            Debug.LogError("Rove: Could not find an active RoveAPI component.");
            Destroy(this);
            return;
        }

        mesh_renderer = GetComponent<Renderer>();
        if (mesh_renderer == null) {
            Debug.LogError("Rove: Could not find a renderer on object.");
            Destroy(this);
            return;
        }

        var skinnedMeshRenderer = mesh_renderer as SkinnedMeshRenderer;
        if (skinnedMeshRenderer != null) {
            mesh = new Mesh();
            // The bake is a one-time snapshot of the current pose and is not repeated later.
            skinnedMeshRenderer.BakeMesh(mesh);
            if (mesh == null) {
                Debug.LogError("Rove: Could not find a mesh on the SkinnedMeshRenderer.");
                Destroy(this);
                return;
            }
        } else {
            var mesh_filter = GetComponent<MeshFilter>();
            if (mesh_filter == null) {
                Debug.LogError("Rove: Could not find a mesh filter on object.");
                Destroy(this);
                return;
            }

            mesh = mesh_filter.sharedMesh;
            if (mesh == null) {
                Debug.LogError("Rove: Could not find a mesh on the MeshFilter.");
                Destroy(this);
                return;
            }
        }

        gameObject.transform.hasChanged = true; // Ensures an early update of the Transform
    }

    // Update is called once per frame
    void Update() {
        if (!rove_api.setup_success) {
            return;
        }

        // Invisible objects skip both import and transform updates; hasChanged stays set, so the
        // pending transform is sent once the object becomes visible.
        if (!mesh_renderer.isVisible) {
            return;
        }

        if (mesh_id == RoveAPI.ERROR) {
            CheckRoveMaterialListLength();

            int submeshes_count = mesh.subMeshCount;
            uint[] materials_ids = new uint[submeshes_count];
            for (int i = 0; i < submeshes_count; ++i) {
                // Slots left null while matching is off keep ID 0 from the new array.
                if (roveMaterials[i] != null) {
                    roveMaterials[i].Register();
                    materials_ids[i] = roveMaterials[i].RoveID;

                } else if (matchUnityPbrMaterialsAtRuntime) {
                    RoveMaterial roveMaterial = RoveLORREDORMaterial.CreateMaterialMatchingPbrUnityMaterial(mesh_renderer, i);
                    roveMaterials[i] = roveMaterial;
                    materials_ids[i] = roveMaterials[i].RoveID;
                }
            }

            if (OnMaterialsReady != null) {
                OnMaterialsReady(this);
            }
            mesh_id = rove_api.ImportMesh(mesh, materials_ids);
            // A failed import removes the component, so no further import is attempted.
            if (mesh_id == RoveAPI.ERROR) {
                Destroy(this);
                return;
            }
        }

        if (gameObject.transform.hasChanged) {
            float[] matrix = new float[16];
            Matrix4x4 transform = gameObject.transform.localToWorldMatrix;
            TranslateIfVisual(gameObject, ref transform);
            for (int i = 0; i < 16; ++i) {
                // Matrix4x4 indexes column-major, so i % 4 == 3 is the bottom row, which is kept
                // as is; every other entry, translation included, is multiplied by 10, so a
                // position x of 2 becomes 20.
                matrix[i] = transform[i] * (i % 4 == 3 ? 1f : SCENE_UPSCALE);
            }

            rove_api.SetMeshTransform(mesh_id, matrix);
            gameObject.transform.hasChanged = false;
        }
    }

    void TranslateIfVisual(GameObject go, ref Matrix4x4 mat)
    {
        // Only objects under a VisualItem whose mesh is flat in local y, with an extent of at most
        // 1e-5, are shifted.
        if (go.transform.GetComponentInParent<VisualItem>() == null)
        {
            return;
        }
        if (mesh.bounds.extents.y > 1e-5f)
        {
            return;
        }

        // The shift is 1e-4 along the object's up axis in world units and is added before
        // upscaling, so it ends up as 1e-3 in Rove space.
        Vector3 shift = go.transform.up * 1e-4f;

        mat[12] += shift.x;
        mat[13] += shift.y;
        mat[14] += shift.z;
    }

    void OnEnable() {
        // Forces a transform push after re-enabling, because OnDisable freed the mesh and it will
        // be imported again.
        gameObject.transform.hasChanged = true;
    }

    void OnDisable() {
        if (!rove_api.setup_success) {
            return;
        }

        // Resetting mesh_id makes the next visible Update import the mesh again.
        if (mesh_id != RoveAPI.ERROR) {
            rove_api.FreeMesh(mesh_id);
            mesh_id = RoveAPI.ERROR;
        }
    }

    void OnDestroy() {
        // Both teardown paths check mesh_id, so a mesh already freed in OnDisable is not freed
        // again here.
        if (enabled && rove_api != null) {
            if (!rove_api.setup_success) {
                return;
            }

            if (mesh_id != RoveAPI.ERROR) {
                rove_api.FreeMesh(mesh_id);
                mesh_id = RoveAPI.ERROR;
            }
        }
    }

    void CheckRoveMaterialListLength() {
        // Keeps the common prefix, then pads with null or truncates; 1 entry against 3 submeshes
        // gives [m, null, null].
        if (roveMaterials.Length != mesh.subMeshCount) {
            RoveMaterial[] newList = new RoveMaterial[mesh.subMeshCount];
            for (int i = 0; i < Mathf.Min(mesh.subMeshCount, roveMaterials.Length); ++i) {
                newList[i] = roveMaterials[i];
            }
            roveMaterials = newList;
        }
    }

    public void ReassignMaterials() {
        if (mesh_id != RoveAPI.ERROR) { // pBRT renderer will use the list *roveMaterials* to override values stored in the mesh instead of the Unity Standard Shader
            CheckRoveMaterialListLength();
            for (uint i = 0; i < roveMaterials.Length; ++i) {
                if (roveMaterials[i]) {
                    roveMaterials[i].Register();
                }
                // Null slots are sent as ID 0.
                rove_api.ChangeSubMeshMaterial(mesh_id, i, roveMaterials[i] != null ? roveMaterials[i].RoveID : 0);
            }
        }
    }
}
