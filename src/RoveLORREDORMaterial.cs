/*
 * Converts the Unity material in one renderer slot into a RoveMaterial, keeping one RoveMaterial
 * per Unity material in the static RoveObject.materials dictionary. A new entry starts from a copy
 * of an optional template or from a blank instance. It takes its name, colour and colour map from
 * the Unity material. For shaders whose name starts with standard, it also takes roughness and
 * coating values from either the specular or the metallic workflow. When a gloss map is present,
 * its average values are measured on the GPU through RoveImageFx by drawing the renderer's submesh
 * with Camera.main's settings.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Converting Unity Standard shader materials into Rove materials.
/// </summary>
public class RoveLORREDORMaterial {
    private const float DEFAULT_GLOSSINESS = 0.5f;
    private const float MINIMAL_METALLIC_REFLECTANCE = 0.04f;

    public static RoveMaterial CreateMaterialMatchingPbrUnityMaterial(Renderer renderer, int matIndex, RoveMaterial template = null) {
        // matIndex must lie within renderer.sharedMaterials. An empty slot gets a fresh Standard
        // material, which is a new object on each call and so never matches an existing dictionary
        // key.
        Material mat = renderer.sharedMaterials[matIndex];
        if (mat == null) {
            mat = new Material(Shader.Find("Standard"));
        }

        // The dictionary is created lazily and shared by all renderers, so two renderers with the
        // same Unity material end up with the same RoveMaterial.
        if (RoveObject.materials == null) {
            RoveObject.materials = new Dictionary<Material, RoveMaterial>();
        }

        if (!RoveObject.materials.ContainsKey(mat)) {
            // Instantiate copies the template, so the template asset itself is not modified on
            // this path.
            RoveMaterial roveMaterial = template != null ? UnityEngine.Object.Instantiate(template) : ScriptableObject.CreateInstance<RoveMaterial>();

            SetPropertiesFromStandardShader(mat, roveMaterial, renderer, matIndex);
            roveMaterial.Register();

            RoveObject.materials[mat] = roveMaterial;
        } else if (template != null) {
            // Replicate template data
            RoveMaterial roveMaterial = RoveObject.materials[mat];
            // For a cached entry the template overwrites the shared RoveMaterial in place, which
            // changes every object using this Unity material; the Standard properties are then
            // applied again on top.
            template.CopyTo(roveMaterial);

            // Keep some useful texture maps
            SetPropertiesFromStandardShader(mat, roveMaterial, renderer, matIndex);

            roveMaterial.UpdateRoveMaterial();
        }

        // Without a template, a cached entry is returned untouched.
        return RoveObject.materials[mat];
    }

    private static void SetPropertiesFromStandardShader(Material mat, RoveMaterial roveMaterial, Renderer renderer, int submeshIndex) {
        roveMaterial.name = mat.name;
        SetColor(mat, roveMaterial);
        SetColorMap(mat, roveMaterial);

        // The match ignores case; other shaders keep only the name, colour and colour map set
        // above.
        if (mat.shader.name.ToLower().StartsWith("standard")) {
            roveMaterial.type = RoveMaterialType.CONDUCTOR;
            roveMaterial.extra_0 = 0.0f;
            roveMaterial.extra_1 = 1.0f;
            roveMaterial.coating_ior = 3.0f; // Not relevant in practice, IOR is at close to 1.0f, no TIR

            // Any standard shader whose name lacks (specular setup) goes through the metallic
            // workflow.
            if (mat.shader.name.ToLower().Contains("(specular setup)")) {
                SetSpecular(mat, roveMaterial, renderer, submeshIndex);
            } else {
                SetMetallic(mat, roveMaterial, renderer, submeshIndex);
            }
        }
    }

    private static void SetColor(Material mat, RoveMaterial roveMaterial) {
        if (mat.HasProperty("_Color")) {
            // With _DecalMask above 0.9 the colour becomes white and color_alpha keeps its
            // previous value; for example, 0.95 gives white, while 0.5 copies _Color and its
            // alpha.
            if (mat.HasProperty("_DecalMask")) {
                float alpha = mat.GetFloat("_DecalMask");
                if (alpha > 0.9f) {
                    roveMaterial.color = Color.white;
                } else {
                    roveMaterial.color = mat.color;
                    roveMaterial.color_alpha = mat.color.a;
                }
            } else {
                roveMaterial.color = mat.color;
                roveMaterial.color_alpha = mat.color.a;
            }
        } else {
            // Without _Color the colour falls back to grey and color_alpha is not touched.
            roveMaterial.color = Color.grey;
        }
    }

    private static void SetColorMap(Material mat, RoveMaterial roveMaterial) {
        // A missing _MainTex leaves color_map as it was, including any texture copied from a
        // template.
        if (!mat.HasProperty("_MainTex")) {
            Debug.LogWarning(mat.name + " does not have a main texture");
            return;
        }

        // The cast yields null when the main texture is not a Texture2D, such as a RenderTexture,
        // which clears the colour map.
        roveMaterial.color_map.texture = mat.mainTexture as Texture2D;
        
        // The cutout threshold is copied when the shader is the GraphicsManager cutout shader or
        // the material is tagged TransparentCutout.
        if (mat.shader == GraphicsManager.GetInstance().m_transparentCutoutShader || mat.GetTag("RenderType", false) == "TransparentCutout") {
            roveMaterial.color_map.MetaData.CutoutThreshold = mat.GetFloat("_Cutoff");
        }
    }

    private static void SetNormalMap(Material mat, RoveMaterial roveMaterial) {
        if (mat.HasProperty("_BumpMap")) {
            // Same cast rule as the colour map: a bump map that is not a Texture2D is stored as
            // null.
            roveMaterial.normal_map.texture = mat.GetTexture("_BumpMap") as Texture2D;
        }
    }

    private static void SetSpecular(Material mat, RoveMaterial roveMaterial, Renderer renderer, int submeshIndex) {
        Texture2D specGlossMap = mat.HasProperty("_SpecGlossMap") ? mat.GetTexture("_SpecGlossMap") as Texture2D : null;
        // The measured path accepts only ARGB32 or DXT5 maps; a map in any other format matches
        // neither branch, so roughness and coating keep their previous values.
        if (specGlossMap != null && (specGlossMap.format == TextureFormat.ARGB32 || specGlossMap.format == TextureFormat.DXT5)) {
            RenderTexture reflectanceAndGlossinessMap = RoveImageFx.RenderWithGlossMap(specGlossMap, renderer, Camera.main, submeshIndex);
            RoveImageFx.ComputeReflectanceAndGlossiness(reflectanceAndGlossinessMap, out float glossiness, out float reflectance, out float metalReflectance);
            // The measurement texture is needed only for the three averages and is destroyed right
            // after.
            Object.Destroy(reflectanceAndGlossinessMap);

            float glossMapScale = 1.0f;
            if (mat.HasProperty("_GlossMapScale")) {
                glossMapScale = mat.GetFloat("_GlossMapScale");
            }
            // The 1.0 roughness argument is ignored because a gloss map is passed; roughness
            // becomes glossMapScale in both components.
            SetRoughnessParameters(roveMaterial, 1.0f, specGlossMap, glossMapScale);
            SetCoatingParameters(roveMaterial, 1.0f - glossiness, reflectance, Color.white, specGlossMap);
        } else if (specGlossMap == null && mat.HasProperty("_SpecColor")) {
            Color specColor = mat.GetColor("_SpecColor");
            // Reflectance is the brightest channel of _SpecColor; for example, (0.2, 0.5, 0.3)
            // gives 0.5.
            float metalReflectance = Mathf.Max(specColor.r, specColor.g);
            metalReflectance = Mathf.Max(metalReflectance, specColor.b);
            float glossiness = DEFAULT_GLOSSINESS;
            if (mat.HasProperty("_Glossiness")) {
                glossiness = mat.GetFloat("_Glossiness");
            }
            // Roughness is 1 - glossiness, so the default 0.5 gives 0.5 and a _Glossiness of 0.8
            // gives 0.2.
            SetRoughnessParameters(roveMaterial, 1.0f - glossiness, null, 1.0f);
            SetCoatingParameters(roveMaterial, 1.0f - glossiness, metalReflectance, specColor);
        }
    }

    private static void SetMetallic(Material mat, RoveMaterial roveMaterial, Renderer renderer, int submeshIndex) {
        Texture2D metallicGlossMap = mat.HasProperty("_MetallicGlossMap") ? mat.GetTexture("_MetallicGlossMap") as Texture2D : null;
        Texture2D colorMap = roveMaterial.color_map.texture;
        // With a colour map the coating colour is white and the map supplies the colour; without
        // one, the material colour is used.
        Color color = Color.white;
        if (colorMap == null) {
            color = roveMaterial.color;
        }
        if (metallicGlossMap != null && (metallicGlossMap.format == TextureFormat.ARGB32 || metallicGlossMap.format == TextureFormat.DXT5)) {
            // The colour map is passed in as albedo for the measurement render.
            RenderTexture reflectanceAndGlossinessMap = RoveImageFx.RenderWithGlossMap(metallicGlossMap, renderer, Camera.main, submeshIndex, colorMap);
            RoveImageFx.ComputeReflectanceAndGlossiness(reflectanceAndGlossinessMap, out float glossiness, out float reflectance, out float metalReflectance);
            Object.Destroy(reflectanceAndGlossinessMap);

            // Measured metal reflectance is raised to at least 0.04, so 0.01 becomes 0.04; the
            // _Metallic value in the branch below gets no such floor.
            if (metalReflectance < MINIMAL_METALLIC_REFLECTANCE) {
                metalReflectance = MINIMAL_METALLIC_REFLECTANCE;
            }

            float glossMapScale = 1.0f;
            if (mat.HasProperty("_GlossMapScale")) {
                glossMapScale = mat.GetFloat("_GlossMapScale");
            }

            SetRoughnessParameters(roveMaterial, 1.0f, metallicGlossMap, glossMapScale);
            SetCoatingParameters(roveMaterial, 1.0f - glossiness, metalReflectance, color, colorMap);
        } else if (metallicGlossMap == null && mat.HasProperty("_Metallic")) {
            float metallic = mat.GetFloat("_Metallic");
            float glossiness = DEFAULT_GLOSSINESS;
            if (mat.HasProperty("_Glossiness")) {
                glossiness = mat.GetFloat("_Glossiness");
            }
            SetRoughnessParameters(roveMaterial, 1.0f - glossiness, null, 1.0f);
            // _Metallic is used directly as the coating thickness.
            SetCoatingParameters(roveMaterial, 1.0f - glossiness, metallic, color, colorMap);
        }
    }

    private static void SetRoughnessParameters(RoveMaterial roveMaterial, float roughness, Texture2D glossMap = null, float glossMapScale = 1.0f) {
        // With a map, roughness holds the map scale and the roughness argument goes unused;
        // without one, roughness_map is left as it was.
        if (glossMap != null) {
            roveMaterial.roughness_map.texture = glossMap;
            roveMaterial.roughness = new Vector2(glossMapScale, glossMapScale);
        } else {
            roveMaterial.roughness = new Vector2(roughness, roughness);
        }
    }

    private static void SetCoatingParameters(RoveMaterial roveMaterial, float coatingRoughness, float coatingThickness, Color coatingColor, Texture2D coatingColorMap = null) {
        roveMaterial.coating_roughness = new Vector2(coatingRoughness, coatingRoughness);
        roveMaterial.coating_thickness = coatingThickness;
        roveMaterial.coating_color = coatingColor;
        // A null colour map leaves the existing coating colour map in place rather than clearing
        // it.
        if (coatingColorMap != null) {
            roveMaterial.coating_color_map.texture = coatingColorMap;
        }
    }
}
