/*
 * Builds and manages the Unity object hierarchy for one item variant. It can build it from an
 * asset-bundle prefab, from image variant info through AssetManager, or by cloning another
 * variant. The asset-bundle path runs a fixed pipeline over the prefab: it reads the shader
 * dictionary and asset version, detects mannequins, scales, hides renderers, replaces shaders,
 * reswizzles normals for older assets, fixes tangents, swaps uniform textures, duplicates
 * materials, applies the facing texture and color, then renames, hides, disables shadows and sets
 * the layer. Both building constructors then walk the hierarchy by lowercase object name to add
 * colliders, snap colliders and Pickable components, and they throw when no Pickable results.
 * Show, Hide and Destroy act on those collected Pickables and on the root object.
 */
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

/// <seealso cref="Variant" />
/// <inheritdoc cref="IVariant" />
/// <summary>
///     Represents a variant of an item
/// </summary>
public partial class Variant : IVariant
{
    /// <summary>
    /// The manager singletons are fetched only by the two building constructors; the copy
    /// constructor leaves them unset, and it runs none of the private pipeline methods that read
    /// them.
    /// </summary>
    private readonly GraphicsManager _graphicsManager;
    private readonly AssetManager _assetManager;
    private readonly UserSettings _userSettings;
    /// <summary>
    /// GetShaderNameForMaterial returns this in place of a shader name when no dictionary was
    /// parsed, and the value is passed on to the shader setters like any other name.
    /// </summary>
    private const string DICTIONARY_UNAVAILABLE = "dictionary_unavailable";
    /// <summary>
    /// Parsed from the bundle's JSON text in CreateFromAssetbundle; it stays null for image-built
    /// and copied variants and when the bundle has no dictionary asset.
    /// </summary>
    private ShaderDictionary _shaderDictionary;

    /// <summary>
    /// _itemType is compared with _itemTypes.Cloth.Name and, together with _shape, selects the box
    /// collider built for laid cloth; _shape also supplies the name prefix in
    /// PrefixNameByShapeType.
    /// </summary>
    private readonly string _itemType;
    private readonly ItemTypes _itemTypes;
    private readonly ShapeType _shape;

    public string Id { get; }

    public Transform Transform { get; private set; }

    /// <summary>
    /// Set by ScaleToSize either to the measured hierarchy bounds or to the requested size; the
    /// image path never assigns it, so it stays the zero vector there.
    /// </summary>
    public Vector3 Size { get; private set; }

    /// <summary>
    /// Only CheckIsMannequin sets this to true, and nothing in this class resets it to false.
    /// </summary>
    public bool IsMannequin { get; set; }

    public bool IsDefault { get; }

    /// <summary>
    /// Slots scanned in this order by GetAllTexturesFromMaterial; when one texture sits in several
    /// of them, the first slot found is kept unless the texture's name maps it elsewhere.
    /// </summary>
    private static readonly string[] ShaderTexturePropertyNames = {
        "_MainTex", "_SpecGlossMap", "_MetallicGlossMap", "_BumpMap", "_OcclusionMap"
    };

    /// <summary>
    /// Filled during the name-based component walk, one entry for each mesh or skinned-mesh node
    /// that gets a Pickable; both building constructors treat an empty list as a failed build.
    /// </summary>
    public List<Pickable> Pickables { get; set; } = new List<Pickable>();

    /// <summary>
    ///     Constructor from assetbundle
    /// </summary>
    /// <param name="id">Variant system name, unique in a category</param>
    /// <param name="itemType">A string representing the type of the item</param>
    /// <param name="shape">The shape of this variant</param>
    /// <param name="transform">the transform/prefab of the variant</param>
    /// <param name="assetbundleContent">the struct containing assetbundle variant prefab, shader dictionary and assets version</param>
    /// <param name="texture">If a texture is defined, the texture to use</param>
    /// <param name="color">If a texture is defined, the color to apply. Else, the default color</param>
    /// <param name="size">If defined, the rectangular box the displayed variant mesh will fit in (the variant preserves its aspect ratio). Otherwise, the variant will be displayed with default scale.</param>
    /// <param name="forceCutoutShader">Force the old presentation shader to be a "cut-out" one.</param>
    /// <param name="isDefault">true if this variant is the default variant of its item, false otherwise.</param>
    public Variant(string id, string itemType, ShapeType shape, Transform transform, Model3DAssetbundleContent assetbundleContent, Texture2D texture, Color color, Vector3 size, bool forceCutoutShader, bool isDefault)
    {
        // Empty strings are rejected the same way as null. A zero size component is allowed and
        // means that axis has no target in ScaleToSize, and an all-zero size disables scaling
        // entirely.
        if (string.IsNullOrEmpty(id))
            throw new ArgumentNullException("id");

        if (string.IsNullOrEmpty(itemType))
            throw new ArgumentNullException("itemType");

        if (size.x < 0 || size.y < 0 || size.z < 0)
            throw new ArgumentOutOfRangeException("size");

        // The passed transform is adopted and edited in place rather than instantiated, so every
        // pipeline step below changes the caller's object; Transform must be set before
        // CreateFromAssetbundle because each step reads it.
        Id = id;
        Transform = transform;
        IsDefault = isDefault;

        _graphicsManager = GraphicsManager.GetInstance();
        _assetManager = AssetManager.GetInstance();
        _userSettings = UserSettings.GetInstance();
        _itemTypes = ItemTypes.GetInstance();
        _itemType = itemType;
        _shape = shape;

        // Components are added only after the full visual pipeline, so the render-queue tweaks in
        // the component walk act on the per-renderer material copies made by DuplicateMaterials.
        CreateFromAssetbundle(assetbundleContent, texture, color, size, forceCutoutShader);
        AddMissingComponents();

        // Fails when the walk added no Pickable, for example when every mesh in the prefab is
        // named as an _mc collider, a snap helper or sits under a tag_ node.
        if (Pickables == null || Pickables.Count == 0)
        {
            throw new Exception("No pickables found on variant " + Id);
        }
    }

    /// <summary>
    ///     Constructor from an existing 3D item
    /// </summary>
    /// <param name="variantInfo">Infos about the variant</param>
    /// <param name="itemType">A string representing the type of the item</param>
    /// <param name="contour">The contour to use, expressed in meters</param>
    /// <param name="material">The material base to use for the contour</param>
    /// <param name="textureSize">The size of the material's texture, if any</param>
    public Variant(IVariantInfo variantInfo, string itemType, List<Vector2> contour, Material material, Vector2 textureSize)
    {
        // Null arguments raise NullReferenceException, while a non-image info type or the
        // mannequin shape raises ArgumentException; _userSettings is not assigned here because
        // this path never calls ReplaceShaders.
        if (variantInfo == null) { throw new NullReferenceException("variantInfo"); }
        if (string.IsNullOrEmpty(variantInfo.Id)) { throw new NullReferenceException("Id"); }
        if (variantInfo.Type != VariantType.IMAGE) { throw new ArgumentException("Can't generate a variant from image for a non-image type variant info"); }
        if (variantInfo.ShapeType == ShapeType.Mannequin) { throw new ArgumentException("Can't generate a variant from image for the mannequin shape"); }
        if (string.IsNullOrEmpty(itemType)) { throw new ArgumentNullException("itemType"); }
        if (material == null) { throw new NullReferenceException("material"); }
        if (contour == null) { throw new NullReferenceException("contour"); }

        Id = variantInfo.Id;
        IsDefault = variantInfo.IsDefault;

        _assetManager = AssetManager.GetInstance();
        _graphicsManager = GraphicsManager.GetInstance();
        _itemTypes = ItemTypes.GetInstance();
        _itemType = itemType;
        _shape = variantInfo.ShapeType;

        // The image path skips shader, texture, scaling and color work, keeping only visibility,
        // naming, hierarchy hiding, shadows and layer, then runs the same component walk.
        CreateFromImageVariantInfo(variantInfo, contour, material, textureSize);
        AddMissingComponents();

        if (Pickables == null || Pickables.Count == 0)
        {
            throw new Exception("No pickables found on variant " + Id);
        }
    }

    /// <summary>
    ///     Constructor that duplicates input variant.
    /// </summary>
    /// <param name="variant">Variant to duplicate</param>
    public Variant(IVariant variant)
    {
        // Copies the public state only; _shape, _itemType and the manager fields keep their
        // defaults on the copy.
        if (variant == null)
            throw new NullReferenceException("variant");

        Id = variant.Id;
        // Instantiating the source game object clones the components the earlier walk added, so
        // the copy is not walked again.
        Transform = Object.Instantiate(variant.Transform.gameObject).transform;
        Size = variant.Size;
        IsMannequin = variant.IsMannequin;
        // Pickables are re-collected from the clone rather than copied, so the list points at the
        // clone's components; GetComponentsInChildren without its include-inactive flag skips
        // inactive objects.
        Pickables = Transform.GetComponentsInChildren<Pickable>().ToList();
        IsDefault = variant.IsDefault;
    }

    /// <summary>
    /// Only the Pickable IsActive flags change here; renderer enabled states are left as they are.
    /// </summary>
    public void Show()
    {
        foreach (Pickable pickable in this.Pickables)
        {
            pickable.IsActive = true;
        }
    }

    public void Hide()
    {
        foreach (Pickable pickable in this.Pickables)
        {
            pickable.IsActive = false;
        }
    }

    /// <summary>
    /// Immediate destruction removes the object at once, while the default defers it to the end of
    /// the frame; the Pickables list is not cleared either way. Unity's overloaded null check also
    /// treats an already destroyed object as null.
    /// </summary>
    public virtual void Destroy(bool immediate = false)
    {
        if (this.Transform != null)
        {
            if (immediate)
            {
                Object.DestroyImmediate(this.Transform.gameObject);
            }
            else
            {
                Object.Destroy(this.Transform.gameObject);
            }
        }
    }

    /// <summary>
    /// The order matters: bounds are measured before renderers are hidden, shaders are set before
    /// textures are swapped, and materials are duplicated before the facing texture and colors are
    /// written.
    /// </summary>
    private void CreateFromAssetbundle(Model3DAssetbundleContent assetbundleContent, Texture2D texture, Color color, Vector3 size, bool forceCutoutShader)
    {
        // get shader dictionnary if any
        if (assetbundleContent.ShaderDictionaryJson != null)
        {
            this._shaderDictionary = JsonUtility.FromJson<ShaderDictionary>(assetbundleContent.ShaderDictionaryJson.text);
        }
        // A missing dictionary is only logged, with the transform as context; processing continues
        // and every material receives DICTIONARY_UNAVAILABLE as its shader name.
        if (this._shaderDictionary == null)
        {
            Debug.LogError("shader dictionary is null", this.Transform);
        }

        // get asset version that put this item to maximum compatibility
        var assetVersion = Version.Parse("5.4.3");
        // Without a version asset the default 5.4.3 is used, which is below 2017.2.0 and therefore
        // triggers the normal reswizzle further down.
        if (assetbundleContent.AssetVersion != null)
        {
            // For example, "2017.2.0f3" parses to 2017.2.0, which is not below the threshold, so
            // reswizzling is skipped; "5.6.1f1" parses to 5.6.1, so it runs.
            assetVersion = ParseUnityVersion(assetbundleContent.AssetVersion.text, assetVersion);
        }

        // Must run before scaling or renaming, since it reads the root's own mesh name.
        this.CheckIsMannequin();

        // ScaleToSize enables every renderer in order to measure, so the next call turns them all
        // off again; the variant therefore leaves construction invisible.
        this.ScaleToSize(size);

        this.SetRenderersVisibility(this.Transform, false);

        this.ReplaceShaders(forceCutoutShader);

        // Version.CompareTo returns a negative value only for versions strictly older than
        // 2017.2.0.
        if (assetVersion.CompareTo(Version.Parse("2017.2.0")) < 0)
        {
            this.ReswizzleAllNormals();
        }

        this.FixMeshTangents();

        // Works on the bundle's shared materials, before DuplicateMaterials creates per-renderer
        // copies.
        this.ReplaceUniformTextures();

        // After this call, sharedMaterials on each renderer return the copies, so the facing
        // texture and color writes below reach only this variant's materials.
        this.DuplicateMaterials();

        this.ReplaceFacingTexture(texture);

        // The second argument says whether a facing texture was supplied, which sets the decal
        // mask on the "Front" materials.
        this.PlugColor(color, texture != null);

        // Renaming runs last so that name-based lookups earlier in the pipeline still see the
        // prefab's own names.
        this.PrefixNameByShapeType();
        this.HideInHierarchy();
        this.DisableShadows();
        this.SetDefaultLayer();
    }

    private void CreateFromImageVariantInfo(IVariantInfo variantInfo, List<Vector2> contour, Material material, Vector2 textureSize)
    {
        // Transform comes from AssetManager, which builds the object from the contour, material
        // and texture size.
        this.Transform = this._assetManager.GenerateVariantFromImageVariantInfo(variantInfo, contour, material, textureSize);
        this.SetRenderersVisibility(this.Transform, false);

        PrefixNameByShapeType();
        HideInHierarchy();
        DisableShadows();
        SetDefaultLayer();
    }

    /// <summary>
    /// The existence of a ScreenshoterManager instance chooses the lighter pass, which only strips
    /// helper components and adds Pickables, over the full display pass with colliders and
    /// snapping.
    /// </summary>
    private void AddMissingComponents()
    {
        if (ScreenshoterManager.GetInstance() == null)
        {
            AddMissingComponentsDisplayContext(Transform);
            return;
        }
        AddMissingComponentsScreenshoterContext(Transform);
    }

    /// <summary>
    /// Visits the hierarchy parent-first: each node is classified by its lowercased name, gets its
    /// components, and then its children are visited, unless it is a tag node or was scheduled for
    /// destruction.
    /// </summary>
    private void AddMissingComponentsDisplayContext(Transform transform)
    {
        GameObject gameObject = transform.gameObject;
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        SkinnedMeshRenderer skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();

        // Only the text before the first space is kept for matching, so "PivotSnap (1)" becomes
        // "pivotsnap" and "Body_MC (2)" becomes "body_mc".
        string transformName = transform.name.ToLower();
        string[] splitName = transformName.Split(' ');

        if (splitName != null && splitName.Length > 1)
        {
            transformName = splitName[0];
        }

        // Returning here also skips recursion, so nothing anywhere under a tag node gets colliders
        // or Pickables.
        if (transformName.StartsWith("tag_g2dmapping") || transformName.StartsWith("tag_modularpointofsale") || transformName.StartsWith("tag_modularobject"))
        {
            return;
        }
        else if (transformName.StartsWith("pivotsnap") || transformName.StartsWith("hangerpivotsnap")) // must be added before mesh_collider
        {
            // A pivot snap without a mesh is an empty marker: the snap collider goes onto its
            // parent, and later markers under the same parent are only added as extra snap
            // transforms.
            if (meshFilter == null)
            {
                Transform parentTransform = transform.parent;
                PivotSnapCollider snapCollider;
                if (parentTransform != null)
                {
                    snapCollider = parentTransform.GetComponent<PivotSnapCollider>();
                    if (snapCollider == null)
                    {
                        // The parent's layer is read before AddComponent and written back after
                        // it, so the parent keeps its layer across the call.
                        var metalLayer = parentTransform.gameObject.layer;
                        if (transformName.StartsWith("hangerpivotsnap"))
                        {
                            snapCollider = parentTransform.gameObject.AddComponent<HangerPivotSnapCollider>();
                        }
                        else
                        {
                            snapCollider = parentTransform.gameObject.AddComponent<PivotSnapCollider>();
                        }
                        snapCollider.AddSnapTransform(transform);
                        parentTransform.gameObject.layer = metalLayer;

                        // Relies on the parent's Pickable-type component, which the parent-first
                        // order of this walk has already added; when none is found, the problem is
                        // only logged.
                        PickableBase pickableBase = parentTransform.GetComponent<PickableBase>();
                        if (pickableBase != null)
                        {
                            pickableBase.ShareColliderWithSnapCollider(snapCollider);
                        }
                        else
                        {
                            Logger.LogError("Unable to find any parent Pickable or PickableCollider for this pivot snap!\n");
                        }
                    }
                    else
                    {
                        snapCollider.AddSnapTransform(transform);
                    }
                }
                else
                {
                    Logger.LogError("Unable to find pivot snap parent!\n");
                }
            }
            else
            {
                // A pivot snap with its own mesh becomes a collider: the renderer is removed and
                // the mesh moves into a CustomMeshCollider before the filter is destroyed, because
                // sharedMesh is read from that filter.
                Renderer meshRenderer = gameObject.GetComponent<Renderer>();
                if (meshRenderer != null)
                {
                    Object.DestroyImmediate(meshRenderer);
                }
                CustomMeshCollider meshCollider = gameObject.AddComponent<CustomMeshCollider>();
                // DestroyImmediate removes the filter at once, so no later lookup in this pass
                // finds it.
                meshCollider.SetMesh(meshFilter.sharedMesh);
                Object.DestroyImmediate(meshFilter);

                if (transformName.StartsWith("hangerpivotsnap"))
                {
                    HangerPivotSnapCollider pivotSnapCollider = gameObject.AddComponent<HangerPivotSnapCollider>();
                    RegisterSnapColliderWithCollider(pivotSnapCollider);
                }
                else
                {
                    PivotSnapCollider pivotSnapCollider = gameObject.AddComponent<PivotSnapCollider>();
                    RegisterSnapColliderWithCollider(pivotSnapCollider);
                }
            }
        }
        else if (transformName.Equals("axissnap"))
        {
            // This branch needs an exact name after the space cut, so "axissnap_1" falls through
            // to later branches; unlike pivot, top-edge and vertex snaps, the renderer and mesh
            // filter are left in place.
            if (meshFilter != null)
            {
                CustomMeshCollider meshCollider = gameObject.AddComponent<CustomMeshCollider>();
                meshCollider.SetMesh(meshFilter.sharedMesh);
                AxisSnapCollider pivotSnapCollider = gameObject.AddComponent<AxisSnapCollider>();
                RegisterSnapColliderWithCollider(pivotSnapCollider);
            }
            else
            {
                Logger.LogError("Unable to find axis snap mesh!\n");
            }
        }
        else if (transformName.Equals("baseaxissnap"))
        {
            // Same exact-name rule and handling as the axis snap branch, but it adds a
            // BaseAxisSnapCollider.
            if (meshFilter != null)
            {
                CustomMeshCollider meshCollider = gameObject.AddComponent<CustomMeshCollider>();
                meshCollider.SetMesh(meshFilter.sharedMesh);
                BaseAxisSnapCollider baseSnapCollider = gameObject.AddComponent<BaseAxisSnapCollider>();
                RegisterSnapColliderWithCollider(baseSnapCollider);
            }
            else
            {
                Logger.LogError("Unable to find Base axis snap mesh!\n");
            }
        }
        else if (transformName.StartsWith("topedgesnap"))
        {
            // Remove renderer if any
            Renderer meshRenderer = gameObject.GetComponent<Renderer>();
            if (meshRenderer != null)
            {
                Object.DestroyImmediate(meshRenderer);
            }
            // The mesh is handed to the collider before the filter is destroyed; without a mesh,
            // only an error is logged and the node gets no collider.
            if (meshFilter != null)
            {
                CustomMeshCollider meshCollider = gameObject.AddComponent<CustomMeshCollider>();
                meshCollider.SetMesh(meshFilter.sharedMesh);
                TopEdgeSnapCollider pivotSnapCollider = gameObject.AddComponent<TopEdgeSnapCollider>();
                RegisterSnapColliderWithCollider(pivotSnapCollider);
                Object.DestroyImmediate(meshFilter);
            }
            else
            {
                Logger.LogError("Unable to top edge snap mesh!\n");
            }
        }

        else if (transformName.StartsWith("vertexsnap"))
        {
            // Remove renderer if any
            Renderer meshRenderer = gameObject.GetComponent<Renderer>();
            if (meshRenderer != null)
            {
                Object.DestroyImmediate(meshRenderer);
            }
            // Same steps as the top edge snap branch, with a VertexSnapCollider; none of the snap
            // branches add a Pickable.
            if (meshFilter != null)
            {
                CustomMeshCollider meshCollider = gameObject.AddComponent<CustomMeshCollider>();
                meshCollider.SetMesh(meshFilter.sharedMesh);
                VertexSnapCollider vertexSnapCollider = gameObject.AddComponent<VertexSnapCollider>();
                RegisterSnapColliderWithCollider(vertexSnapCollider);
                Object.DestroyImmediate(meshFilter);
            }
            else
            {
                Logger.LogError("Unable to find vertex snap mesh filter on vertex snap\n", transform);
            }
        }
        else if (transformName.StartsWith("contour_nc") || transformName.StartsWith("contours_nc"))
        {
            // Object.Destroy is deferred to the end of the frame, so the object still exists here;
            // nulling the local variable is what stops the walk from descending into its children.
            Object.Destroy(gameObject);
            gameObject = null;
        }
        //mesh collider
        else if (transformName.EndsWith("_mc"))
        {
            // Collider nodes receive a PickableCollider and Snapable but no Pickable, so they
            // never count toward Pickables.
            CustomMeshCollider meshCollider = gameObject.AddComponent<CustomMeshCollider>();
            // if there is a mesh, remove it and add the mesh collider
            if (meshFilter != null)
            {
                meshCollider.SetMesh(meshFilter.sharedMesh);
                Object.DestroyImmediate(meshFilter);
            }
            else
            {
                // if there is a mesh collider, just add the meshcollider
                MeshCollider goMC = gameObject.GetComponent<MeshCollider>();
                if (goMC != null)
                {
                    meshCollider.SetMesh(goMC.sharedMesh);
                    Object.DestroyImmediate(goMC);
                }
                else
                {
                    Logger.LogError("Unable to add MeshCollider to object : " + gameObject.name + "\n", gameObject);
                }
            }
            // The visible bounds mesh is removed so the collider shape is never drawn.
            MeshRenderer boundsRenderer = gameObject.GetComponent<MeshRenderer>();
            if (boundsRenderer != null)
            {
                Object.DestroyImmediate(boundsRenderer);
            }

            gameObject.AddComponent<PickableCollider>();

            gameObject.AddComponent<Snapable>();
        }
        else
        {
            // Workaround to manage transparent items sorting.
            // We can't use renderQueue from FBX.
            if (transformName.Contains("_rp"))
            {
                // The number comes from the last "_rp" in the name. For "glass_rp12_a", the text
                // after it is "12_a", which is cut at "_" to "12", giving priority 12.
                int index = transformName.LastIndexOf("_rp");

                if (index >= 0)
                {
                    string number = transformName.Substring(index + 3);
                    index = number.IndexOf('_');

                    if (index >= 0)
                    {
                        number = number.Substring(0, index);
                    }

                    // The regex keeps the first run of digits, so "_rpx" yields an empty string
                    // and is skipped; a digit run too large for int makes TryParse fail, and
                    // nothing changes.
                    number = new Regex(@"\d+").Match(number).Value; // ignore any non digital characters

                    if (!string.IsNullOrEmpty(number))
                    {
                        int renderQueue = 0;

                        if (int.TryParse(number, out renderQueue))
                        {
                            Renderer renderer = gameObject.GetComponent<Renderer>();

                            if (renderer != null)
                            {
                                Material[] materials = renderer.sharedMaterials;

                                if (materials != null && materials.Length > 0)
                                {
                                    for (int i = 0; i < materials.Length; i++)
                                    {
                                        Material mat = materials[i];

                                        // Only materials already in the transparent range (queue
                                        // 3000 or more) are moved. With priority 12 they get 4000
                                        // - 12 = 3988, so a larger number draws earlier.
                                        if (mat != null && mat.renderQueue >= (int) RenderQueue.Transparent)
                                        {
                                            //4000 is used to ensure that query will be rendered before the skybox.
                                            mat.renderQueue = (int) RenderQueue.Overlay - renderQueue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // if found mesh but no collider OR skinned mesh renderer, add picakable collider for clicks
            if (meshFilter != null || skinnedMeshRenderer != null)
            {
                // Nodes with "_nc" in the name or ending in "shadow" still get a Pickable but no
                // collider or Snapable; only the laid-cloth case passes an explicit mesh to the
                // collider here.
                if (transformName.IndexOf("_nc") == -1 && !transformName.EndsWith("shadow"))
                {
                    CustomMeshCollider meshCollider = gameObject.AddComponent<CustomMeshCollider>();
                    if (_itemType == _itemTypes.Cloth.Name && meshFilter != null && _shape == ShapeType.Laid)
                    {
                        // Setting mesh one box on cloth _mains because the ratio
                        // between mesh box part and UV fabric part does not fit
                        Bounds boundingBox = meshFilter.sharedMesh.bounds;
                        // The box spans the mesh bounds, so a 1 x 0.002 x 1 fabric main gets a box
                        // collider of exactly that extent at the bounds center.
                        Mesh boxMesh = CreateBoxMesh(boundingBox.size, boundingBox.center);
                        meshCollider.SetMesh(boxMesh, false);
                    }

                    gameObject.AddComponent<Snapable>();
                }

                // Every mesh or skinned-mesh node that reaches this branch adds exactly one
                // Pickable, and these are what the constructors count.
                Pickables.Add(gameObject.AddComponent<Pickable>());
            }
        }

        // add children meshes recursively
        if (gameObject != null)
        {
            // childCount is read live, so a child destroyed with the deferred Object.Destroy is
            // still visited in this frame.
            int childCount = transform.childCount;

            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    AddMissingComponentsDisplayContext(transform.GetChild(i));
                }
            }
        }
    }

    /// <summary>
    /// Snap colliders are registered with the parent's PickableBase; a missing parent or component
    /// is only logged and the snap stays unregistered.
    /// </summary>
    private void RegisterSnapColliderWithCollider(SnapCollider snapCollider)
    {
        Transform parentTransform = snapCollider.transform.parent;
        if (parentTransform != null)
        {
            PickableBase pickableBase = parentTransform.GetComponent<PickableBase>();
            if (pickableBase != null)
            {
                pickableBase.RegisterSnapColliderWithCollider(snapCollider);
            }
            else
            {
                Logger.LogError("Unable to find any parent Pickable or PickableCollider for this snap collider!\n");
            }
        }
        else
        {
            Logger.LogError("unable to find parent transform!\n");
        }
    }

    /// <summary>
    /// Instantiate makes a new mesh, so the AssetManager template is left untouched while its
    /// vertices are rewritten.
    /// </summary>
    Mesh CreateBoxMesh(Vector3 size, Vector3 center)
    {
        var g2dTransform = _assetManager.m_g2dTemplate;
        var g2dMesh = g2dTransform.GetComponent<MeshFilter>().sharedMesh;
        var mesh = Object.Instantiate(g2dMesh);
        var verts = mesh.vertices;

        // Fabric _mains are always 1m x 1m in LORREDOR, so we can
        // scale and translate the box vertices directly
        for (int i = 0; i < verts.Length; ++i)
        {
            // Each vertex is scaled per axis and then shifted. With size (2, 0.1, 3) and center
            // (0, 0.05, 0), the vertex (0.5, 0.5, 0.5) becomes (1, 0.1, 1.5).
            verts[i].Scale(size);
            verts[i] += center;
        }

        mesh.vertices = verts;
        mesh.RecalculateBounds();

        return mesh;
    }

    /// <summary>
    /// Uses the same name rules as the display pass but only strips helper renderers, filters and
    /// mesh colliders; no colliders, snap components or Snapable are added.
    /// </summary>
    private void AddMissingComponentsScreenshoterContext(Transform transform)
    {
        GameObject gameObject = transform.gameObject;
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        SkinnedMeshRenderer skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();

        string transformName = transform.name.ToLower();
        string[] splitName = transformName.Split(' ');

        if (splitName != null && splitName.Length > 1)
        {
            transformName = splitName[0];
        }

        // Tag subtrees are skipped completely, as in the display pass.
        if (transformName.StartsWith("tag_g2dmapping") || transformName.StartsWith("tag_modularpointofsale") || transformName.StartsWith("tag_modularobject"))
        {
            return;
        }
        else if (transformName.StartsWith("pivotsnap") || transformName.StartsWith("hangerpivotsnap") || transformName.StartsWith("axissnap") || transformName.StartsWith("baseaxissnap") || transformName.StartsWith("topedgesnap") || transformName.StartsWith("vertexsnap"))
        {
            // Axis snaps are matched with StartsWith here, where the display pass needs an exact
            // name; only a MeshRenderer is removed, and the filter stays.
            Renderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                Object.DestroyImmediate(meshRenderer);
            }
        }
        else if (transformName.StartsWith("contour_nc") || transformName.StartsWith("contours_nc"))
        {
            // Deferred destruction; nulling the variable prevents the recursion into its children.
            UnityEngine.Object.Destroy(gameObject);
            gameObject = null;
        }
        //mesh collider
        else if (transformName.EndsWith("_mc"))
        {
            // if there is a mesh, remove it and add the mesh collider
            if (meshFilter != null)
            {
                // Collider nodes lose their filter, or else their MeshCollider, and then their
                // renderer, so they render nothing and get no Pickable.
                Object.DestroyImmediate(meshFilter);
            }
            else
            {
                // if there is a mesh collider, just add the meshcollider
                MeshCollider goMC = gameObject.GetComponent<MeshCollider>();
                if (goMC != null)
                {
                    Object.DestroyImmediate(goMC);
                }
            }

            MeshRenderer boundsRenderer = gameObject.GetComponent<MeshRenderer>();
            if (boundsRenderer != null)
            {
                Object.DestroyImmediate(boundsRenderer);
            }
        }
        else
        {
            // Workaround to manage transparent items sorting.
            // We can't use renderQueue from FBX.
            if (transformName.Contains("_rp"))
            {
                int index = transformName.LastIndexOf("_rp");

                if (index >= 0)
                {
                    string number = transformName.Substring(index + 3);

                    index = number.IndexOf('_');

                    if (index >= 0)
                    {
                        number = number.Substring(0, index);
                    }

                    number = new Regex(@"\d+").Match(number).Value; // ignore any non digital characters

                    if (!string.IsNullOrEmpty(number))
                    {
                        int renderQueue = 0;

                        if (int.TryParse(number, out renderQueue))
                        {
                            Renderer renderer = gameObject.GetComponent<Renderer>();

                            if (renderer != null)
                            {
                                Material[] materials = renderer.sharedMaterials;

                                if (materials != null && materials.Length > 0)
                                {
                                    for (int i = 0; i < materials.Length; i++)
                                    {
                                        Material mat = materials[i];

                                        if (mat != null && mat.renderQueue >= (int) RenderQueue.Transparent)
                                        {
                                            //4000 is used to ensure that query will be rendered before the skybox.
                                            mat.renderQueue = (int) RenderQueue.Overlay - renderQueue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // if found mesh but no collider OR skinned mesh renderer, add picakable collider for clicks
            if (meshFilter != null || skinnedMeshRenderer != null)
            {
                // Unlike the display pass, _nc and shadow nodes get a Pickable with no other
                // components.
                Pickables.Add(gameObject.AddComponent<Pickable>());
            }
        }

        // add children meshes recursively
        if (gameObject != null)
        {
            int childCount = transform.childCount;

            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    AddMissingComponentsScreenshoterContext(transform.GetChild(i));
                }
            }
        }
    }

    /// <summary>
    /// Replaces textures that the processor reports as uniform with resized versions, processing
    /// each texture at most once across all materials of the hierarchy, including inactive ones.
    /// </summary>
    private void ReplaceUniformTextures()
    {
        UniformTextureProcessor uniformTextureProcessor = null;

        try
        {
            // If the processor cannot be built from the compute shader, the whole step is skipped
            // after logging, and the textures stay as they are.
            uniformTextureProcessor = new UniformTextureProcessor(this._graphicsManager.UniformTexComputeShader);
        }
        catch (Exception e)
        {
            Logger.LogError("Could not create UniformTextureChecker, will not replace uniform textures" + "\n" + e);
            return;
        }

        List<Material> materialList = new List<Material>();

        // Unity cannot set texture name to null, and won't let you watch processed texture from outside of the scope
        // without copying it. So we need a cache to:
        // - Reuse the same uniform texture for different materials
        // - Remember the same texture slot for materials using the same texture
        // - Destroy the uniform texture instances that won't be used anymore to free memory
        Dictionary<Texture2D, Texture2D> originalToResized = new Dictionary<Texture2D, Texture2D>();

        foreach (Renderer renderer in Transform.GetComponentsInChildren<Renderer>(true))
        {
            // Same material could be used on multiple Renderers, so we need to keep track
            // even by iterating over the renderers.
            foreach (Material m in renderer.sharedMaterials)
            {
                // materialList makes sure a material shared by several renderers is processed only
                // once.
                if (m == null || materialList.Contains(m)) continue;
                materialList.Add(m);
                foreach (var pair in GetAllTexturesFromMaterial(m))
                {
                    // Read the result of an already processed texture instead of processing it again.
                    Texture2D initialTexture = pair.Key;
                    // A texture already converted for an earlier material is reused directly from
                    // the cache.
                    if (originalToResized.TryGetValue(initialTexture, out Texture2D resizedTexture))
                    {
                        m.SetTexture(pair.Value, resizedTexture);
                        continue;
                    }

                    // Set the resized texture only if it needs resizing
                    var isNormalMap = pair.Value.Equals("_BumpMap");
                    // resizedTexture is passed by ref and is only used when the call succeeds;
                    // textures that fail are not cached, so another material may try them again.
                    var success = uniformTextureProcessor.TryGetResizedUniform(initialTexture, ref resizedTexture, isNormalMap);
                    if (success)
                    {
                        originalToResized.Add(initialTexture, resizedTexture);
                        m.SetTexture(pair.Value, resizedTexture);
                    }
                }
            }
        }

        // Since some materials could still point to old intermediate keys, we need to remove
        // only the unused textures to avoid null textures and error prefabs
        foreach (Texture2D orig in originalToResized.Keys)
        {
            // Only originals that were replaced by a resized texture are destroyed here.
            Object.DestroyImmediate(orig);
        }
    }

    /// <summary>
    /// Builds a texture-to-slot map for one material, so each distinct texture is reported once,
    /// with a single slot.
    /// </summary>
    private Dictionary<Texture2D, string> GetAllTexturesFromMaterial(Material m)
    {
        var allTextures = new Dictionary<Texture2D, string>();

        foreach (var texName in ShaderTexturePropertyNames)
        {
            Texture2D tex = GetMaterialTextureByName(m, texName);
            if (tex == null) continue;

            // A texture found in a second slot may be moved by its name. For example,
            // "Wall_Normal" seen first in _MainTex and again in _BumpMap is remapped to _BumpMap,
            // so only that slot is rewritten later.
            if (allTextures.ContainsKey(tex))
            {
                if (TryGetTargetSlotByTextureName(tex.name, out string alternativeSlot))
                {
                    allTextures[tex] = alternativeSlot;
                }

                Logger.LogError(tex.name + " already is used at slots " + allTextures[tex] + " and " + texName + ". Will be assigned to " + alternativeSlot);
                continue;
            }

            allTextures.Add(tex, texName);
        }

        return allTextures;
    }

    /// <summary>
    /// HasProperty guards shaders that lack the slot, and the "as" cast turns non-2D textures such
    /// as cubemaps or render textures into null, which the caller skips.
    /// </summary>
    private Texture2D GetMaterialTextureByName(Material m, string texName)
    {
        return m.HasProperty(texName) ? m.GetTexture(texName) as Texture2D : null;
    }

    private bool TryGetTargetSlotByTextureName(string texName, out string slot)
    {
        slot = null;

        // The checks run in a fixed order, so "RoughMetallicNormal" ends in "normal" and maps to
        // _BumpMap before "metallic" is tested; names matching none of them return false.
        if (texName.ToLower().EndsWith("normal"))
        {
            slot = "_BumpMap";
        }
        else if (texName.ToLower().EndsWith("albedotransparency"))
        {
            slot = "_MainTex";
        }
        else if (texName.ToLower().Contains("metallic"))
        {
            slot = "_MetallicGlossMap";
        }
        else if (texName.ToLower().Contains("specular"))
        {
            slot = "_SpecGlossMap";
        }
        else if (texName.ToLower().EndsWith("ao"))
        {
            slot = "_OcclusionMap";
        }

        return slot != null;
    }

    /// <summary>
    /// Duplicates the materials of the Variant.
    /// We tweak the variant directly because we don't use variant pool,
    /// and we don't have surface descriptor scripts in variants loaded from asset bundle.
    /// </summary>
    private void DuplicateMaterials()
    {
        Renderer[] renderers = Transform.GetComponentsInChildren<Renderer>();

        if (renderers != null && renderers.Length > 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                // Reading .materials makes Unity instantiate copies of the shared materials for
                // that renderer and assign them, so later edits through sharedMaterials touch only
                // this variant; the result itself is discarded.
                _ = renderers[i].materials;
            }
        }
    }

    /// <summary>
    /// Disables renderers on helper nodes before the bounds are measured; names are not cut at
    /// spaces here, so "axissnap (1)" does not match the exact axis snap test.
    /// </summary>
    private void HideNonPickableRenderers(Transform iRoot)
    {
        string name = iRoot.name.ToLower();
        if (name.StartsWith("pivotsnap") || name.StartsWith("hangerpivotsnap") || name.Equals("axissnap") || name.Equals("baseaxissnap") || name.StartsWith("topedgesnap") || name.StartsWith("vertexsnap") || name.StartsWith("contour_nc") || name.StartsWith("contours_nc") || name.EndsWith("_mc"))
        {
            Renderer iRenderer = iRoot.GetComponent<Renderer>();
            if (iRenderer != null)
            {
                iRenderer.enabled = false;
            }
        }
        // Every renderer under a tag_ node is disabled, not just the node's own.
        if (name.StartsWith("tag_"))
        {
            SetRenderersVisibility(iRoot, false);
        }

        // call recursively all over children
        for (int i = 0; i < iRoot.childCount; i++)
        {
            HideNonPickableRenderers(iRoot.GetChild(i));
        }
    }

    /// <summary>
    ///     Scales the mesh to a given size.
    /// </summary>
    /// <param name="sizeToReach">
    ///     The rectangular box the displayed variant mesh will fit in (the variant preserves its
    ///     aspect ratio). Unit is cm.
    /// </param>
    private void ScaleToSize(Vector3 sizeToReach)
    {
        //make sure to enable all renderers to get the correct size
        this.SetRenderersVisibility(this.Transform, true);

        // This must follow the enable-all call, or the helper geometry would be left hidden before
        // measuring only by chance of its earlier state.
        this.HideNonPickableRenderers(this.Transform);

        // The measured size is in the hierarchy's current units and includes the root's current
        // scale.
        Vector3 actualSize = MiscUtils.GetHierarchicalBounds(this.Transform).size;

        // Shortcut : scaling not requested
        if (sizeToReach.x < Mathf.Epsilon && sizeToReach.y < Mathf.Epsilon && sizeToReach.z < Mathf.Epsilon)
        {
            this.Size = actualSize;
            return;
        }

        // Each axis is scaled on its own; an axis whose target is zero or whose measured size is
        // at most 0.0001 keeps a factor of 1. For measured (50, 100, 20) and target (100, 0, 0),
        // the scale is (2, 1, 1).
        Vector3 scale = Vector3.one;

        if (actualSize.x > 0.0001f && sizeToReach.x > Mathf.Epsilon)
        {
            scale = new Vector3(sizeToReach.x / actualSize.x, scale.y, scale.z);
        }

        if (actualSize.y > 0.0001f && sizeToReach.y > Mathf.Epsilon)
        {
            scale = new Vector3(scale.x, sizeToReach.y / actualSize.y, scale.z);
        }

        if (actualSize.z > 0.0001f && sizeToReach.z > Mathf.Epsilon)
        {
            scale = new Vector3(scale.x, scale.y, sizeToReach.z / actualSize.z);
        }

        //don't scale if the scale ratio is too small
        if (scale.x >= 0.95f && scale.x <= 1.05f &&
            scale.y >= 0.95f && scale.y <= 1.05f &&
            scale.z >= 0.95f && scale.z <= 1.05f)
        {
            // When every factor lies within 0.95 to 1.05, nothing is scaled and the measured size
            // is kept; a target of (102, 100, 20) against (100, 100, 20) gives (1.02, 1, 1) and is
            // ignored.
            this.Size = actualSize;
            return;
        }
        // The factors multiply the existing local scale, and Size records the requested vector,
        // zero axes included, e.g. (100, 0, 0) in the first example.
        Vector3 localScale = this.Transform.localScale;
        localScale.Scale(scale);
        this.Transform.localScale = localScale;
        this.Size = sizeToReach;
        return;
    }

    private Version ParseUnityVersion(string unityVersion, Version defaultValue)
    {
        Version parsed;
        //We need to crop the string before parsing. A Unity version looks like that : 2017.2.0f3
        //However, in .Net, version only accept a Major.Minor.MajorRevision.MinorRevision format.
        //Moreover, in unity, the revision (major and minor) is optional.
        //So, we need to crop
        Match matchString = new Regex("[A-Za-z]").Match(unityVersion);
        // The string is cut at its first letter, so "2017.2.0f3" becomes "2017.2.0"; a string
        // starting with a letter becomes empty.
        string cropString = matchString.Success ? unityVersion.Substring(0, matchString.Index) : unityVersion;
        try
        {
            // Version.Parse needs two to four numeric parts, so "2017" or an empty string throws
            // and the default is returned after logging.
            parsed = Version.Parse(cropString);
        }
        catch (Exception exception)
        {
            Logger.LogError("Could not parse version " + unityVersion + ". Returning " + defaultValue + "\n" + exception);
            parsed = defaultValue;
        }
        return parsed;
    }

    /// <summary>
    ///     Sets the renderers visibility.
    /// </summary>
    /// <param name="root">The transform root of the variant</param>
    /// <param name="visible">Whether or not it is visible</param>
    private void SetRenderersVisibility(Transform root, bool visible)
    {
        // GetComponentsInChildren includes the root but, without its include-inactive flag, skips
        // renderers on inactive objects.
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>();

        if (renderers != null && renderers.Length > 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = visible;
            }
        }
    }

    private void ReplaceShaders(bool forceCutoutShader)
    {
        // The screenshot context always asks for HD shaders; otherwise the user's HD setting
        // decides, and a failed lookup leaves it false after logging.
        bool replaceHDShader = ScreenshoterManager.GetInstance() != null;

        if (!replaceHDShader)
        {
            try
            {
                this._userSettings.GetSetting(Setting.HD, out replaceHDShader);
            }
            catch (Exception e)
            {
                Logger.LogError("Could not get HD setting: " + e.Message);
            }
        }

        // HD replacement is attempted only for legacy shaders, and the LD pass below always runs
        // after it on the same materials.
        if (replaceHDShader && !StandardMaterialUtils.useStandardShaders)
        {
            this.ReplaceHDShaders();
        }

        this.ReplaceLDShaders(forceCutoutShader);
    }

    private void ReplaceHDShaders()
    {
        Renderer[] renderers = this.Transform.GetComponentsInChildren<Renderer>();

        if (renderers != null && renderers.Length > 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                Material[] materials = renderers[i].sharedMaterials;

                if (materials != null && materials.Length > 0)
                {
                    for (int j = 0; j < materials.Length; j++)
                    {
                        Material mat = materials[j];

                        if (mat != null)
                        {
                            // Checks if it is possible to assign an HD shader and then assign it
                            this._graphicsManager.TryReplaceHDShader(mat);
                        }
                    }
                }
            }
        }
    }

    private void ReplaceLDShaders(bool forceCutoutShader)
    {
        // Materials are tracked in a list so a material shared across renderers gets its shader
        // set only once.
        Renderer[] renderers = this.Transform.GetComponentsInChildren<Renderer>();
        List<Material> materialList = new List<Material>();

        if (renderers != null && renderers.Length > 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];

                Material[] materials = renderer.sharedMaterials;

                if (materials != null && materials.Length > 0)
                {
                    for (int j = 0; j < materials.Length; j++)
                    {
                        Material mat = materials[j];

                        if (mat == null)
                        {
                            Logger.LogWarning(j + "th material is null in  item " + renderer.name);
                            continue;
                        }

                        if (!materialList.Contains(mat))
                        {
                            string shaderName = this.GetShaderNameForMaterial(mat.name);

                            // A missing shader name is logged but still handed to the shader
                            // setters below.
                            if (shaderName == null)
                            {
                                Debug.LogError("shader is null for " + mat.name + " on object " + this.Transform.name, this.Transform);
                            }

                            materialList.Add(mat);

                            if (StandardMaterialUtils.useStandardShaders)
                            {
                                StandardMaterialUtils.SetStandardShader(mat, forceCutoutShader, shaderName);
                            }
                            else
                            {
                                this._graphicsManager.SetLegacyLDShader(mat, shaderName, forceCutoutShader);
                            }
                        }
                    }
                }
            }
        }

        // Material setup runs after every material has its final shader, once per distinct
        // material.
        foreach (var m in materialList)
        {
            StandardMaterialUtils.SetUpStandardLORREDORMaterial(m);
        }
    }

    /// <summary>
    /// Falls back to the placeholder constant when no dictionary was parsed; otherwise the
    /// dictionary decides, keyed by material name.
    /// </summary>
    private string GetShaderNameForMaterial(string matName)
    {
        if (this._shaderDictionary == null)
        {
            return DICTIONARY_UNAVAILABLE;
        }
        return this._shaderDictionary.GetShader(matName);
    }

    private void ReswizzleAllNormals()
    {
        // Inactive renderers are included, and each normal texture is mapped to all the materials
        // that use it so it is converted once.
        Renderer[] renderers = Transform.GetComponentsInChildren<Renderer>(true);
        List<Material> materialList = new List<Material>();

        // Scan all materials, find textures, prepare for swap
        Dictionary<Texture2D, List<Material>> textureToMaterials = new Dictionary<Texture2D, List<Material>>();

        foreach (Renderer renderer in renderers)
        {
            foreach (Material m in renderer.sharedMaterials)
            {
                if (m == null) continue;
                if (materialList.Contains(m)) continue;
                // Materials without a _BumpMap slot are skipped and not even recorded in the list.
                if (!m.HasProperty("_BumpMap")) continue;
                materialList.Add(m);

                Texture2D normal = m.GetTexture("_BumpMap") as Texture2D;
                if (normal == null) continue;
                // Textures already named with the "Reswizzled" suffix are skipped, so a second
                // pass over the same materials converts nothing again.
                if (normal.name.EndsWith("Reswizzled")) continue;

                if (!textureToMaterials.TryGetValue(normal, out List<Material> materials))
                {
                    textureToMaterials.Add(normal, new List<Material> { m });
                }
                else if (!materials.Contains(m))
                {
                    materials.Add(m);
                }
            }
        }

        // perform swap
        foreach (Texture2D normal in textureToMaterials.Keys)
        {
            // When conversion returns null, the original texture and its materials are left
            // unchanged.
            Texture2D reswizzled = ReswizzleNormal(normal);
            if (reswizzled == null) continue;

            List<Material> materials = textureToMaterials[normal];
            // The original is destroyed with allowDestroyingAssets set before its materials
            // receive the replacement.
            Object.DestroyImmediate(normal, true);

            foreach (Material mat in materials)
            {
                mat.SetTexture("_BumpMap", reswizzled);
            }
        }
    }
    /// <summary>
    /// Converts one normal map by blitting it through the graphics manager's reswizzle material and
    /// reading the result back into a new compressed texture.
    /// </summary>
    private Texture2D ReswizzleNormal(Texture2D normal)
    {
        if (normal == null)
        {
            Debug.LogWarning("Normal is null and can't be reswizzled");
            return null;
        }

        Texture2D resizedNormal = null;
        try
        {
            // A linear ARGB32 temporary target keeps the blit free of sRGB conversion.
            RenderTexture rt = RenderTexture.GetTemporary(normal.width, normal.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            Graphics.Blit(normal, rt, this._graphicsManager._reswizzleNormalsMaterial);

            // The new texture is linear (last argument true), has mipmaps only if the source had
            // more than one level, and copies the source's name, filtering, wrap and aniso
            // settings.
            resizedNormal = new Texture2D(normal.width, normal.height, TextureFormat.ARGB32, normal.mipmapCount > 1, true)
            {
                name = normal.name + "Reswizzled",
                filterMode = normal.filterMode,
                wrapMode = normal.wrapMode,
                anisoLevel = normal.anisoLevel
            };
            // Graphics.Blit leaves rt as the active render target, which ReadPixels reads from.
            resizedNormal.ReadPixels(new Rect(0, 0, normal.width, normal.height), 0, 0, false);
            // Apply uploads the read pixels before compression; Compress(false) uses the faster,
            // lower-quality mode.
            resizedNormal.Apply();
            // Compress to Normal Map format
            resizedNormal.Compress(false);

            RenderTexture.ReleaseTemporary(rt);
        }
        catch (Exception e)
        {
            Debug.LogError("Could not reswizzle normal: " + e.Message);
        }
        return resizedNormal;
    }

    private void CheckIsMannequin()
    {
        Mesh sharedMesh = null;
        // The root's own MeshFilter wins; only without one does the first active
        // SkinnedMeshRenderer in the hierarchy supply the mesh.
        MeshFilter mf = Transform.GetComponent<MeshFilter>();
        if (mf == null)
        {
            SkinnedMeshRenderer smr = Transform.GetComponentInChildren<SkinnedMeshRenderer>();
            if (smr != null)
            {
                sharedMesh = smr.sharedMesh;
            }
        }
        else
        {
            sharedMesh = mf.sharedMesh;
        }

        // The match is case-insensitive and anywhere in the name, so "Body_Mannequin_LOD0" counts.
        if (sharedMesh != null && sharedMesh.name != null && sharedMesh.name.ToLower().Contains("_mannequin"))
        {
            IsMannequin = true;
        }
    }

    /// <summary>
    /// Check if there are tangents in the model - in main asset bundle called tangent.w that are equal to -1
    /// these tangents need to be recalculated since this will produce black artifacts on this variant
    /// </summary>
    private void FixMeshTangents()
    {
        // iterate through every component in this item
        MeshFilter[] filters = Transform.GetComponentsInChildren<MeshFilter>();
        // Only active objects are checked; the shared mesh is edited, so every renderer using that
        // mesh sees the new tangents.
        MeshFilter filter;
        for (int index = 0; index < filters.Length; index++)
        {
            filter = filters[index];

            Mesh itemMesh = filter.sharedMesh;

            // bypass if the mesh is empty
            if (itemMesh == null)
            {
                continue;
            }
            // bypass if only one submesh
            if (itemMesh.subMeshCount == 1)
            {
                // Single-submesh meshes are left alone whatever their tangents.
                continue;
            }

            // do the check
            bool recalculateTang = false;
            // A mesh without tangents returns an empty array, so it is never recalculated.
            Vector4[] meshTangents = itemMesh.tangents;

            for (int i = 0; i < meshTangents.Length; i++)
            {
                // Any tangent whose w has magnitude below 1, such as 0 or 0.5, triggers
                // recalculation; w of exactly 1 or -1 does not.
                if (Mathf.Abs(meshTangents[i].w) < 1)
                {
                    recalculateTang = true;
                    break;
                }
            }

            // perform the recalc
            if (recalculateTang)
            {
                itemMesh.RecalculateTangents();
            }
        }
    }

    /// <summary>
    /// Without a user texture, the prefab's textures stay; otherwise, every material whose main
    /// texture name starts with "facing" (case-insensitive) gets the user texture.
    /// </summary>
    private void ReplaceFacingTexture(Texture2D facing)
    {
        if (facing == null)
        {
            // no facing found in the user texture, original materials textures are used
            return;
        }

        //replace old facing mainTexture with the texture selected by the user
        List<Material> mats = this.GetMaterialUsingTexture("Facing");
        if (mats.Count > 0)
        {
            foreach (Material mat in mats)
            {
                if (mat != null)
                {
                    mat.mainTexture = facing;
                }
            }
        }
    }
    private void PlugColor(Color color, bool hasFacingTexture)
    {
        // get all materials containing 'Front'
        List<Material> mats = this.GetMaterialsByName(this.Transform, "Front");

        // apply color on them
        for (int idx = 0; idx < mats.Count; idx++)
        {
            Material iMat = mats[idx];

            // "Front" materials take the full color, alpha included, and _DecalMask is 1 when a
            // facing texture was supplied and 0 when not.
            iMat.color = color;

            // force shading off
            iMat.SetFloat("_DecalMask", hasFacingTexture ? 1.0f : 0.0f);
        }

        // Each item will have a "Side_A" material in its shader.
        // These will get the plain color.
        mats = this.GetMaterialsByName(this.Transform, "Side");

        for (int idx = 0; idx < mats.Count; idx++)
        {
            Material iMat = mats[idx];
            // "Side" materials keep their own alpha. Color (1, 0, 0, 1) on a side with alpha 0.5
            // gives (1, 0, 0, 0.5).
            float originalAlpha = iMat.color.a;

            iMat.color = new Color(color.r, color.g, color.b, originalAlpha);
        }
    }

    /// <summary>
    /// Collects materials from active renderers whose main texture name starts with the given text,
    /// case-insensitive; a material shared by two renderers appears twice.
    /// </summary>
    private List<Material> GetMaterialUsingTexture(string textureName)
    {
        textureName = textureName.ToLower();

        Renderer[] renderers = this.Transform.GetComponentsInChildren<Renderer>();
        List<Material> matList = new List<Material>();

        if (renderers != null && renderers.Length > 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                Material[] materials = renderers[i].sharedMaterials;

                if (materials != null && materials.Length > 0)
                {
                    for (int j = 0; j < materials.Length; j++)
                    {
                        Material mat = materials[j];

                        if (mat != null)
                        {
                            // The HasProperty check comes first because reading mainTexture on a
                            // shader without _MainTex is not meaningful here.
                            if (mat.HasProperty("_MainTex") && mat.mainTexture != null && mat.mainTexture.name.ToLower().StartsWith(textureName))
                            {
                                matList.Add(mat);
                            }
                        }
                    }
                }
            }
        }

        return matList;
    }

    /// <summary>
    /// Case-insensitive prefix match on material names; instance names like "Front_A (Instance)"
    /// created by DuplicateMaterials still match "front".
    /// </summary>
    private List<Material> GetMaterialsByName(Transform iRoot, string iMaterialName)
    {
        List<Material> ret = new List<Material>();

        GetMaterialsByName(iRoot, iMaterialName, ret);

        return ret;
    }

    private void GetMaterialsByName(Transform iRoot, string iMaterialName, List<Material> matList)
    {
        // iterate only on materials as we want to find materials by name
        iMaterialName = iMaterialName.ToLower();

        // This manual recursion also visits inactive children, unlike the GetComponentsInChildren
        // lookups elsewhere.
        Renderer iRenderer = iRoot.GetComponent<Renderer>();
        if (iRenderer != null)
        {
            foreach (Material mat in iRenderer.sharedMaterials)
            {
                if (mat != null && mat.name.ToLower().StartsWith(iMaterialName))
                {
                    matList.Add(mat);
                }
            }
        }

        for (int i = 0; i < iRoot.childCount; i++)
        {
            GetMaterialsByName(iRoot.GetChild(i), iMaterialName, matList);
        }
    }

    private void PrefixNameByShapeType()
    {
        // The enum value prints as its name, so a Laid variant named "Chair" becomes "Laid_Chair";
        // the name walk that follows reads only the children's names.
        this.Transform.name = this._shape + "_" + this.Transform.name;
    }

    private void HideInHierarchy()
    {
        // Set on the root only.
        this.Transform.gameObject.hideFlags = HideFlags.HideInHierarchy;
    }

    private void DisableShadows()
    {
        // Covers only renderers on active objects, as in the other GetComponentsInChildren calls.
        Renderer[] renderers = this.Transform.GetComponentsInChildren<Renderer>();

        if (renderers != null && renderers.Length > 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];

                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.receiveShadows = false;
            }
        }
    }

    private void SetDefaultLayer()
    {
        // Applies the default layer to the whole hierarchy through LayerVisibility.
        LayerVisibility.SetLayerRecursively(this.Transform, LayerDefines.defaultLayer, null);
    }
}
