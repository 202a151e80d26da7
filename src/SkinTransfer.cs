using UnityEngine;

/// <summary>
/// Dresses a cloth item on an animated mannequin: the cloth mesh gets skinned on the mannequin's bones,
/// each cloth vertex taking the bone weights of the nearest mannequin vertex, so that it follows the mannequin's animations.
/// The mannequin then hides its triangles covered by the cloth.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Behaviours/SkinTransfer")]
public class SkinTransfer : MonoBehaviour
{
    private AnimatedItem m_mannequin;
    private SkinnedMeshRenderer m_skinnedClothRenderer;

    /// <summary>
    /// Node id of the mannequin the cloth is skinned on, -1 if none.
    /// </summary>
    public int CurrentMannequinId { get; private set; } = -1;

    /// <summary>
    /// Renderer of the skinned cloth, null if the cloth is not skinned.
    /// </summary>
    public SkinnedMeshRenderer SkinnedClothRenderer
    {
        get { return m_skinnedClothRenderer; }
    }

    /// <summary>
    /// Skins the cloth object (MeshFilter + MeshRenderer) on the mannequin.
    /// </summary>
    public void TransferSkin(AnimatedItem mannequin, GameObject cloth)
    {
        // Reverts any previous skinning, and refreshes that mannequin's occlusion, before starting
        // a new one. If an early return follows, the cloth stays a plain mesh.
        if (m_skinnedClothRenderer != null)
        {
            Reset(true);
        }
        if (mannequin == null || cloth == null || mannequin.AssetTransform == null)
        {
            return;
        }
        SkinnedMeshRenderer mannequinRenderer = mannequin.AssetTransform.GetComponentInChildren<SkinnedMeshRenderer>();
        MeshFilter clothFilter = cloth.GetComponent<MeshFilter>();
        if (mannequinRenderer == null || mannequinRenderer.sharedMesh == null || clothFilter == null || clothFilter.sharedMesh == null)
        {
            return;
        }
        // Built on demand; every nearest-vertex lookup below needs it.
        if (mannequin.KDTree == null)
        {
            mannequin.BuildKdTree();
        }

        Mesh mannequinMesh = mannequinRenderer.sharedMesh;
        BoneWeight[] mannequinWeights = mannequinMesh.boneWeights;
        Matrix4x4[] mannequinBindposes = mannequinMesh.bindposes;

        // cloth space -> mannequin mesh space
        Matrix4x4 clothToMannequin = mannequinRenderer.transform.worldToLocalMatrix * cloth.transform.localToWorldMatrix;

        // Instantiate copies the mesh, so the shared cloth asset keeps no weights or bindposes.
        Mesh skinnedMesh = Instantiate(clothFilter.sharedMesh);
        Vector3[] vertices = skinnedMesh.vertices;
        BoneWeight[] weights = new BoneWeight[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            // The query point is in mannequin mesh space. An index outside the weight array leaves
            // the default weight, which is bone 0 with zero weight.
            int nearest = mannequin.NearestVertexIndexKDTree(clothToMannequin.MultiplyPoint3x4(vertices[i]));
            if (nearest >= 0 && nearest < mannequinWeights.Length)
            {
                weights[i] = mannequinWeights[nearest];
            }
        }
        Matrix4x4[] bindposes = new Matrix4x4[mannequinBindposes.Length];
        for (int b = 0; b < bindposes.Length; b++)
        {
            // Applying clothToMannequin first means each cloth vertex reaches bone space the same
            // way as its nearest mannequin vertex. This holds for the relative placement at the
            // moment of skinning.
            bindposes[b] = mannequinBindposes[b] * clothToMannequin;
        }
        skinnedMesh.boneWeights = weights;
        skinnedMesh.bindposes = bindposes;

        // a game object holds one renderer: the mesh renderer is replaced by the skinned one
        MeshRenderer clothRenderer = cloth.GetComponent<MeshRenderer>();
        // When the cloth has no MeshRenderer, the mannequin's materials are used instead.
        Material[] materials = clothRenderer != null ? clothRenderer.sharedMaterials : mannequinRenderer.sharedMaterials;
        if (clothRenderer != null)
        {
            // Destroy would only act at the end of the frame, so the old renderer would still
            // block AddComponent.
            DestroyImmediate(clothRenderer);
        }
        m_skinnedClothRenderer = cloth.AddComponent<SkinnedMeshRenderer>();
        m_skinnedClothRenderer.sharedMesh = skinnedMesh;
        m_skinnedClothRenderer.bones = mannequinRenderer.bones;
        m_skinnedClothRenderer.sharedMaterials = materials;

        m_mannequin = mannequin;
        CurrentMannequinId = mannequin.m_id;

        mannequin.ProcessVisibility(m_skinnedClothRenderer);
    }

    /// <summary>
    /// Puts the cloth back as a plain mesh. If refreshOcclusion, the mannequin recomputes its visible triangles.
    /// </summary>
    public void Reset(bool refreshOcclusion)
    {
        if (m_skinnedClothRenderer != null)
        {
            GameObject cloth = m_skinnedClothRenderer.gameObject;
            Material[] materials = m_skinnedClothRenderer.sharedMaterials;
            // The visible state is carried over to the restored MeshRenderer.
            bool enabled = m_skinnedClothRenderer.enabled;
            DestroyImmediate(m_skinnedClothRenderer);
            MeshRenderer clothRenderer = cloth.AddComponent<MeshRenderer>();
            clothRenderer.sharedMaterials = materials;
            clothRenderer.enabled = enabled;
        }
        m_skinnedClothRenderer = null;
        // Fields are cleared before ProcessVisibility runs, so the mannequin sees this component
        // already reset.
        AnimatedItem mannequin = m_mannequin;
        m_mannequin = null;
        CurrentMannequinId = -1;
        if (refreshOcclusion && mannequin != null)
        {
            mannequin.ProcessVisibility(null);
        }
    }

    /// <summary>
    /// Recomputes the mannequin's visible triangles, with or without this cloth.
    /// </summary>
    public void RefreshOcclusion(bool includeCloth)
    {
        if (m_mannequin == null)
        {
            return;
        }
        m_mannequin.ProcessVisibility(includeCloth ? m_skinnedClothRenderer : null);
    }
}
