/*
 * Turns an image asset, or a 3D model asset bundle with an optional texture, into variants grouped
 * by shape and hands them to a callback, which gets null on any failure. Each public entry checks
 * its input, then asks for its resources through RequestAssetBundle and RequestTexture, which look
 * in the asset manager's cache before starting a request. A per-call counter of pending resources
 * makes the build step run only from whichever resource callback completes last. The bundle build
 * then takes one of three routes: a multi-shape model is split by mesh name, an animated model
 * gets one variant per clip, and anything else becomes a single variant.
 */
using System.Collections.Generic;
using System.Linq;
using LORREDOR.Displayer.Resources;
using UnityEngine;

/// <summary>
/// Holds no per-request state; everything a creation needs is captured in the lambdas of each
/// public call, so one instance can serve several creations.
/// </summary>
public class VariantCreator
{
    /// <summary>
    /// Both managers are fetched once at construction, so an instance keeps using the singletons
    /// that existed when it was built.
    /// </summary>
    private readonly AssetManager _assetManager;
    private readonly GraphicsManager _graphicsManager;

    public VariantCreator()
    {
        _assetManager = AssetManager.GetInstance();
        _graphicsManager = GraphicsManager.GetInstance();
    }

    /// <summary>
    /// Creates a Variant from an Image asset.
    /// </summary>
    /// <param name="variantInfo">Contains all information about a variant, such as size, shape and gets an image.</param>
    /// <param name="itemType">The item type of the variant</param>
    /// <param name="onvariantsReady">The callback when Variant is ready. Called back with null if the variant couldn't be created</param>
    public void CreateFromImageVariant(IVariantInfo variantInfo, string itemType, System.Action<Dictionary<ShapeType, List<IVariant>>> onvariantsReady)
    {
        // A null callback throws instead of logging, because without it there is no way to report
        // the failure.
        if (onvariantsReady == null)
        {
            throw new System.ArgumentNullException("onvariantsReady");
        }
        // Validation failures still invoke the callback, with null, so callers always get an
        // answer through the same path.
        if (variantInfo == null)
        {
            Logger.LogError("Can't create a variant for a null variant info");
            onvariantsReady(null);
            return;
        }
        if (variantInfo.Type != VariantType.IMAGE)
        {
            Logger.LogError("Can't create a variant for a non image type variant info");
            onvariantsReady(null);
            return;
        }
        //Request texture
        Texture2DResource texture2DResource = null;

        // Only the texture is needed for an image variant, so the pending count starts at 1 and
        // the build runs as soon as the texture callback fires.
        int resourcesToRequestCount = 1;
        // The texture is requested uncompressed and with contour extraction; the contour is later
        // passed into the Variant built by CreateFromImage.
        RequestTexture(variantInfo.Texture, (textureResource, url) =>
        {
            texture2DResource = textureResource;
            // The lambda captures resourcesToRequestCount, and passing it by ref lets
            // OnResourceHandled decrement the captured variable itself rather than a copy.
            OnResourceHandled(ref resourcesToRequestCount);

            if (resourcesToRequestCount == 0)
            {
                CreateFromImage(variantInfo, itemType, texture2DResource, onvariantsReady);
            }
        }, false, true);
    }

    /// <summary>
    /// Creates a Variant from an a 3D model and it's texture
    /// </summary>
    /// <param name="id">the variant's id which will be used to identify it</param>
    /// <param name="itemType">the item type for the variant to be created from</param>
    /// <param name="model3D">The 3D model</param>
    /// <param name="texture">The texture files - null texture if the model already has one</param>
    /// <param name="color">The color of the newly created variant.</param>
    /// <param name="onvariantsReady">The callback when Variant is ready. Called back with null if the variant couldn't be created</param>
    public void CreateFromAssetBundle(string id, string itemType, ShapeType shape, IModel3D model3D, IImageAsset texture, Color color, Vector3 size, bool forceCutoutShader, bool isDefault,
        System.Action<Dictionary<ShapeType, List<IVariant>>> onvariantsReady)
    {
        if (onvariantsReady == null)
        {
            throw new System.ArgumentNullException("onvariantsReady");
        }

        if (string.IsNullOrEmpty(id))
        {
            Logger.LogError("Can't create a variant with a null or empty Id");
            onvariantsReady(null);
            return;
        }

        if (model3D == null)
        {
            Logger.LogError("Can't create a variant for a null 3D model");
            onvariantsReady(null);
            return;
        }

        //Request assetbundle
        AssetBundle assetbundle = null;
        //Request texture
        Texture2DResource texture2DResource = null;

        // Two resources are awaited. Each callback decrements the shared counter and stores its
        // result in a captured local, and only the one that brings the counter to 0 calls
        // CreateFromAssets. The requests can therefore finish in either order, synchronously from
        // the cache or later, and the build still sees both results. For example, a cached bundle
        // takes the count from 2 to 1 without building, and the texture callback then takes it to
        // 0 and builds.
        int resourcesToRequestCount = 2;
        RequestAssetBundle(model3D, (ab, url) =>
        {
            assetbundle = ab;
            OnResourceHandled(ref resourcesToRequestCount);

            if (resourcesToRequestCount == 0)
            {
                CreateFromAssets(id, itemType, shape, assetbundle, texture2DResource, color, size, forceCutoutShader, isDefault, onvariantsReady);
            }
        });
        // A model texture is requested compressed and without a contour, which is the reverse of
        // the image path. A null texture still calls back immediately, so the counter is
        // decremented either way.
        RequestTexture(texture, (textureResource, url) =>
        {
            texture2DResource = textureResource;
            OnResourceHandled(ref resourcesToRequestCount);

            if (resourcesToRequestCount == 0)
            {
                CreateFromAssets(id, itemType, shape, assetbundle, texture2DResource, color, size, forceCutoutShader, isDefault, onvariantsReady);
            }
        }, true, false);
    }

    /// <summary>
    /// Calls back with (bundle, url), or with a null bundle on failure. A model with no asset gives
    /// (null, null) without logging; CreateFromAssets then reports the null bundle.
    /// </summary>
    private void RequestAssetBundle(IModel3D model3D, System.Action<AssetBundle, string> onAssetBundleReceived)
    {
        if (model3D.Asset == null)
        {
            onAssetBundleReceived(null, null);
            return;
        }

        if (string.IsNullOrEmpty(model3D.UUID))
        {
            Logger.LogError("Model3D Id is null or empty and assetbundle can't be requested");
            onAssetBundleReceived(null, model3D.Asset.Url);
            return;
        }

        if (string.IsNullOrEmpty(model3D.Asset.Checksum))
        {
            Logger.LogError("Assetbundle checksum is null or empty and assetbundle can't be requested");
            onAssetBundleReceived(null, model3D.Asset.Url);
            return;
        }

        // The checksum is the cache key, so a bundle already loaded with the same checksum is
        // reused without a new request.
        AssetBundle assetbundle = _assetManager.TryGetAssetBundleByChecksum(model3D.Asset.Checksum);
        if (assetbundle != null)
        {
            onAssetBundleReceived(assetbundle, model3D.Asset.Url);
            return;
        }

        _assetManager.RequestAssetBundle(model3D.UUID, model3D.Asset.Url, model3D.Asset.Checksum, onAssetBundleReceived);
    }

    /// <summary>
    /// Calls back with the texture resource and, as the second argument, null, whether the texture
    /// comes from cache or is missing. Uncached textures are left to the asset manager, which
    /// receives the compress and contour flags.
    /// </summary>
    private void RequestTexture(IImageAsset texture, System.Action<Texture2DResource, string> onTexture2DReceived, bool compress, bool extractContour)
    {
        if (texture == null)
        {
            onTexture2DReceived(null, null);
            return;
        }

        if (string.IsNullOrEmpty(texture.Id))
        {
            Logger.LogError("Texture id is null or empty and texture can't be requested");
            onTexture2DReceived(null, null);
            return;
        }

        // The asset manager's texture cache is keyed by the asset id.
        Texture2DResource textureResource = _assetManager.GetTexture(texture.Id);
        if (textureResource != null)
        {
            // A cached texture may have been loaded earlier without its contour. The contour is
            // then computed on demand and stored on the cached resource so later requests reuse
            // it. If that fails, the error is logged and the texture is still delivered with a
            // null contour.
            if (extractContour && textureResource.contour == null)
            {
                try
                {
                    List<Vector2> contour = _assetManager.GetContour(textureResource.texture);
                    textureResource.contour = contour;
                }
                catch (System.Exception e)
                {
                    Logger.LogError("Couldn't get contour from texture " + texture.Id + "\n" + e);
                }
            }
            onTexture2DReceived(textureResource, null);
        }
        else
        {
            _assetManager.RequestTexture(texture, onTexture2DReceived, compress, extractContour);
        }
    }

    /// <summary>
    /// Builds one flat, textured variant under the shape named by the variant info and wraps it in
    /// a single-entry dictionary.
    /// </summary>
    private void CreateFromImage(IVariantInfo variantInfo, string itemType, Texture2DResource textureResource, System.Action<Dictionary<ShapeType, List<IVariant>>> onvariantsReady)
    {
        if (textureResource?.texture == null)
        {
            Logger.LogError("Image type variant info " + variantInfo.Id + " texture is null : can't create a variant");
            onvariantsReady(null);
            return;
        }

        Texture2D texture = textureResource.texture;
        // The dilated texture replaces the original for everything below, including the size
        // recorded on the variant.
        texture = GraphicUtils.Dilate(texture, 5);

        // Texture2D.Compress(true) asks Unity for high-quality compression, and Apply then uploads
        // the result to the GPU.
        texture.Compress(true);
        texture.Apply();

        Material flatMaterial = new Material(_graphicsManager.m_diffuseShader);
        flatMaterial.mainTexture = texture;
        // The environment cube map is bound to the material's "_Cube" property alongside the main
        // texture.
        flatMaterial.SetTexture("_Cube", _graphicsManager.m_envDiffuseCubeMap);

        Vector2 textureSize = new Vector2(texture.width, texture.height);

        try
        {
            Variant variant = new Variant(variantInfo, itemType, textureResource.contour, flatMaterial, textureSize);
            onvariantsReady(new Dictionary<ShapeType, List<IVariant>> { { variantInfo.ShapeType, new List<IVariant> { variant } } });
        }
        catch (System.Exception e)
        {
            Logger.LogError("Can't create variant for the variant info " + variantInfo.Id + ".\n" + e);
            onvariantsReady(null);
        }
    }

    /// <summary>
    /// The three layouts are tested in a fixed order. A model that is both multi-shape and animated
    /// goes the multi-shape way and its clips are not split.
    /// </summary>
    private void CreateFromAssets(string id, string itemType, ShapeType shape, AssetBundle ab, Texture2DResource textureResource, Color color, Vector3 size, bool forceCutoutShader,
        bool isDefault, System.Action<Dictionary<ShapeType, List<IVariant>>> onvariantsReady)
    {
        if (ab == null)
        {
            Logger.LogError("Can't create a variant : assetbundle is null");
            onvariantsReady(null);
            return;
        }

        // All three branches below read the bundle through this content wrapper.
        Model3DAssetbundleContent content = new Model3DAssetbundleContent(ab);

        // If the 3D model is an AllInOne, it is broken in separate variants per shape.
        if (IsAllInOne3DModel(content))
        {
            onvariantsReady(BreakAllInOne3DModel(content, itemType, textureResource?.texture, color, isDefault));
            return;
        }

        // If the 3D model has animation(s), then it is broken in multiple variants
        if (content.AnimationClips != null && content.AnimationClips.Length > 0)
        {
            onvariantsReady(BreakAnimated3DModel(content, itemType, textureResource?.texture, color, isDefault));
            return;
        }

        // If the 3D model contains only one shape, then only one variant is created.
        Dictionary<ShapeType, List<IVariant>> variants = null;
        try
        {
            // The single-variant case clones the bundle's root, so the variant owns an instance
            // and not the loaded asset itself. A constructor exception leaves variants null, and
            // the callback then gets null.
            var variant = new Variant(id, itemType, shape, Object.Instantiate(content.Root), content, textureResource?.texture, color, size, forceCutoutShader, isDefault);
            variants = new Dictionary<ShapeType, List<IVariant>> { { shape, new List<IVariant> { variant } } };
        }
        catch (System.Exception e)
        {
            Logger.LogError("Can't create a variant from assetbundle.\n" + e);
        }
        onvariantsReady(variants);
    }

    /// <summary>
    /// Decrements the caller's counter through ref, so the change is visible in the variable
    /// captured by the calling lambda.
    /// </summary>
    private void OnResourceHandled(ref int remainingResourcesToRequestCount)
    {
        remainingResourcesToRequestCount--;
    }

    #region AllInOne

    /// <summary>
    /// A model counts as multi-shape only when its root has no MeshFilter, at least one descendant
    /// has a mesh, and every non-null mesh is named shape_f, shape_h or shape_m, ignoring case. For
    /// example, children meshes "Shape_F", "shape_h" and one null mesh pass, while adding a mesh
    /// named "body" fails.
    /// </summary>
    private bool IsAllInOne3DModel(Model3DAssetbundleContent assetbundleContent)
    {
        // If the GameObject containing the 3D model doesn't have a MeshFilter,
        // then we have to check further to know if this is an AllInOne 3D model.
        if (assetbundleContent.Root.gameObject.GetComponent<MeshFilter>() != null)
            return false;

        // The AllInOne 3D model must have all its children MeshFilter.sharedMesh.name equal to :
        // "shape_f" for variants of shape Laid
        // "shape_h" for variants of shape Hanging
        // "shape_m" for variants of shape Mannequin
        var childrenMeshFilter = assetbundleContent.Root.GetComponentsInChildren<MeshFilter>();

        if (childrenMeshFilter == null || childrenMeshFilter.Length == 0)
            return false;

        // A model whose MeshFilters all lack a mesh would otherwise pass the loop below with
        // nothing checked, so it is rejected here.
        if (childrenMeshFilter.All(mf => mf.sharedMesh == null))
            return false;

        bool IsValidMultishapePart(MeshFilter mf)
        {
            string meshName = mf.sharedMesh.name.ToLower();
            return meshName.Equals("shape_f") || meshName.Equals("shape_m") || meshName.Equals("shape_h");
        }

        foreach (var mf in childrenMeshFilter)
        {
            if (mf.sharedMesh != null)
            {
                if (!IsValidMultishapePart(mf))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Instantiates each matching child as its own Variant with a zero size and the cutout shader
    /// not forced. Ids are counted separately per shape, and isDefault is passed on only to the
    /// first variant of each shape. For example, children in the order f, h, f give Laid ids "0"
    /// (default when isDefault) and "1", and Hanging id "0" (default when isDefault).
    /// </summary>
    private Dictionary<ShapeType, List<IVariant>> BreakAllInOne3DModel(Model3DAssetbundleContent assetbundleContent, string itemType, Texture2D texture, Color color, bool isDefault)
    {
        var variants = new Dictionary<ShapeType, List<IVariant>>();
        var childrenMeshFilter = assetbundleContent.Root.GetComponentsInChildren<MeshFilter>();

        int laidIndex = 0, hangingIndex = 0, mannequinIndex = 0;
        foreach (var mf in childrenMeshFilter)
        {
            if (mf.sharedMesh != null)
            {
                string meshName = mf.sharedMesh.name.ToLower();
                if (meshName.Equals("shape_f"))
                {
                    var variant = new Variant(laidIndex.ToString(), itemType, ShapeType.Laid, Object.Instantiate(mf.transform), assetbundleContent, texture, color, Vector3.zero, false, laidIndex == 0 && isDefault);
                    if (variants.TryGetValue(ShapeType.Laid, out var l))
                    {
                        l.Add(variant);
                    }
                    else
                    {
                        variants.Add(ShapeType.Laid, new List<IVariant> { variant });
                    }
                    laidIndex++;
                }
                else if (meshName.Equals("shape_h"))
                {
                    var variant = new Variant(hangingIndex.ToString(), itemType, ShapeType.Hanging, Object.Instantiate(mf.transform), assetbundleContent, texture, color, Vector3.zero, false, hangingIndex == 0 && isDefault);
                    if (variants.TryGetValue(ShapeType.Hanging, out var h))
                    {
                        h.Add(variant);
                    }
                    else
                    {
                        variants.Add(ShapeType.Hanging, new List<IVariant> { variant });
                    }
                    hangingIndex++;
                }
                else if (meshName.Equals("shape_m"))
                {
                    var variant = new Variant(mannequinIndex.ToString(), itemType, ShapeType.Mannequin, Object.Instantiate(mf.transform), assetbundleContent, texture, color, Vector3.zero, false, mannequinIndex == 0 && isDefault);
                    if (variants.TryGetValue(ShapeType.Mannequin, out var m))
                    {
                        m.Add(variant);
                    }
                    else
                    {
                        variants.Add(ShapeType.Mannequin, new List<IVariant> { variant });
                    }
                    mannequinIndex++;
                }
            }
        }
        // An empty result is returned as null so the caller's callback sees the usual failure
        // value.
        return variants.Count > 0 ? variants : null;
    }

    /// <summary>
    /// Instantiates the root once and wraps it in a non-default Laid variant that every
    /// AnimatedVariant shares, with one AnimatedVariant per clip. All of them go under Laid, with
    /// ids "0", "1", … in clip order. For example, three clips give ids "0", "1" and "2", and only
    /// "0" may be default.
    /// </summary>
    private Dictionary<ShapeType, List<IVariant>> BreakAnimated3DModel(Model3DAssetbundleContent assetbundleContent, string itemType, Texture2D texture, Color color, bool isDefault)
    {
        var variants = new Dictionary<ShapeType, List<IVariant>>();

        var templateRoot = Object.Instantiate(assetbundleContent.Root);
        var rootVariant = new Variant("0", itemType, ShapeType.Laid, templateRoot, assetbundleContent, texture, color, Vector3.zero, false, false);

        int animationIndex = 0;
        foreach (var animationClip in assetbundleContent.AnimationClips)
        {

            var variant = new AnimatedVariant(animationIndex.ToString(), rootVariant, animationClip, animationIndex == 0 && isDefault);
            if (variants.TryGetValue(ShapeType.Laid, out var l))
            {
                l.Add(variant);
            }
            else
            {
                variants.Add(ShapeType.Laid, new List<IVariant> { variant });
            }
            animationIndex++;
        }
        return variants;
    }

    #endregion //AllInOne
}
