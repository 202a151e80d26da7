/*
 * Moves materials from the built-in Standard shaders onto the project's StandardLORREDOR shaders,
 * then configures their render state and keywords. SetStandardShader infers a blend mode from the
 * shader name and calls SetStandardLORREDORShader, which swaps the shader and writes the mode into
 * the _Mode property. SetUpStandardLORREDORMaterial later reads _Mode back and sets blend factors,
 * depth writes, render queue and feature keywords from the material's textures and emission flags.
 * The two steps must run in that order, because setup ignores any other shader.
 */
using UnityEngine;

public class StandardMaterialUtils : MonoBehaviour
{
    /// <summary>
    /// Written by StandardShaderSwitch.Awake.
    /// </summary>
    public static bool useStandardShaders = false;

    /// <summary>
    /// Names of the built-in shaders, followed by the two replacement shaders they map onto.
    /// </summary>
    public const string STD = "Standard";
    public const string STD_SPEC = "Standard (Specular setup)";
    public const string STD_DEPTH = "Standard (Depth)";
    public const string STDIWD = "StandardLORREDOR";
    public const string STDIWD_SPEC = "StandardLORREDOR (Specular setup)";

    /// <summary>
    /// Infers a blend mode from the shader name, case-insensitively, then converts. Example: a name
    /// containing both "Transparent" and "Cutout" becomes Cutout, because cutout is tested first. A
    /// null material does nothing, and specular setup is always false here.
    /// </summary>
    public static void SetStandardShader(Material material, bool forceCutout = false, string shaderName = null)
    {
        if(material != null)
        {
            if(shaderName == null)
                shaderName = material.shader.name;

            var mode = BlendMode.Opaque;

            // The single | evaluates both sides; forceCutout wins over any name.
            if(shaderName.ToLower().Contains("cutout") | forceCutout)
                mode = BlendMode.Cutout;
            else if(shaderName.ToLower().Contains("transparent"))
                mode = BlendMode.Transparent;

            SetStandardLORREDORShader(material, shaderName, mode, false);
        }
    }


    public static void SetStandardLORREDORShader(Material material, string shaderName, BlendMode blendMode = BlendMode.Opaque, bool specularSetup = false)
    {
        // Materials already on a replacement shader are left alone, whatever shaderName says.
        if(material.shader.name == STDIWD || material.shader.name == STDIWD_SPEC)
            return;
        
        // Standard and its specular variant keep the material's existing _Mode value.
        if(shaderName == STD)
        {
            material.shader = Shader.Find(STDIWD);
            return;
        }

        if(shaderName == STD_SPEC)
        {
            material.shader = Shader.Find(STDIWD_SPEC);
            return;
        }

        if(shaderName == STD_DEPTH)
        {
            material.shader = Shader.Find(STDIWD);
            // 4 is BlendMode.TransparentDepth in the enum below.
            material.SetFloat("_Mode", (float)4);
            return;
        }

        // Shader.Find returns null when the named shader is not available in the build.
        material.shader = Shader.Find(specularSetup ? STDIWD_SPEC : STDIWD);
        material.SetFloat("_Mode", (float)blendMode);
    }

    /// <summary>
    /// Does nothing unless the shader is one of the two replacements, so SetStandardLORREDORShader
    /// has to run first.
    /// </summary>
    public static void SetUpStandardLORREDORMaterial(Material material, float overrideGlossiness = -1.0f)
    {
        if(material.shader.name != STDIWD && material.shader.name != STDIWD_SPEC)
            return;
        
        WorkflowMode workflowMode = WorkflowMode.Specular;
        // The Specular initializer is always overwritten. Specular properties win, then metallic;
        // otherwise Dielectric, which sets neither gloss-map keyword.
        if(material.HasProperty("_SpecGlossMap") || material.HasProperty("_SpecColor"))
            workflowMode = WorkflowMode.Specular;
        else if(material.HasProperty("_MetallicGlossMap") || material.HasProperty("_Metallic"))
            workflowMode = WorkflowMode.Metallic;
        else
            workflowMode = WorkflowMode.Dielectric;

        {
            SetMaterialKeywords(material, workflowMode);
            // _Mode is stored as a float, so 3.0 becomes Transparent. Values outside 0 to 4 match
            // no case and change no render state.
            SetupMaterialWithBlendMode(material, (BlendMode)(int)material.GetFloat("_Mode"));

            // The default of -1 leaves _Glossiness untouched.
            if(overrideGlossiness >= 0f)
                material.SetFloat("_Glossiness", overrideGlossiness);
        }
    }

    //-------------------------------
    //-------------------------------
    //-------------------------------


    private enum WorkflowMode
    {
        Specular,
        Metallic,
        Dielectric
    }

    /// <summary>
    /// Values are stored in _Mode as floats, so their order must not change.
    /// </summary>
    public enum BlendMode
    {
        Opaque,
        Cutout,
        Fade,       // Old school alpha-blending mode, fresnel does not affect amount of transparency
        Transparent, // Physically plausible transparency mode, implemented as alpha pre-multiply
        TransparentDepth
    }

    public enum SmoothnessMapChannel
    {
        SpecularMetallicAlpha,
        AlbedoAlpha,
    }

    private static void SetupMaterialWithBlendMode(Material material, BlendMode blendMode)
    {
        // Opaque, Cutout and TransparentDepth write depth, while Fade and the transparent modes
        // blend. Only Cutout enables the offset and uses the AlphaTest queue.
        switch(blendMode)
        {
            case BlendMode.Opaque:
                material.SetOverrideTag("RenderType", "");
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                SetOffset(material, false);
                material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Geometry;
                break;
            case BlendMode.Cutout:
                material.SetOverrideTag("RenderType", "TransparentCutout");
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.EnableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                SetOffset(material, true);
                material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.AlphaTest;
                break;
            case BlendMode.Fade:
                material.SetOverrideTag("RenderType", "Transparent");
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                SetOffset(material, false);
                material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                break;
            case BlendMode.Transparent:
                material.SetOverrideTag("RenderType", "Transparent");
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                SetOffset(material, false);
                material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                break;
            case BlendMode.TransparentDepth:
                material.SetOverrideTag("RenderType", "Transparent");
                // Uses the same blending as Transparent, but with depth writes on.
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 1);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                SetOffset(material, false);
                material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                break;
        }
    }

    private static void SetOffset(Material material, bool state)
    {
        // Cutout gets -1 and 0.1; every other mode gets zeros.
        material.SetFloat("_Offset1", state ? -1 : 0);
        material.SetFloat("_Offset2", state ? 0.1f : 0);
    }

    private static void SetMaterialKeywords(Material material, WorkflowMode workflowMode)
    {
        // Note: keywords must be based on Material value not on MaterialProperty due to multi-edit & material animation
        // (MaterialProperty value might come from renderer material property block)
        SetKeyword(material, "_NORMALMAP", material.GetTexture("_BumpMap") || material.GetTexture("_DetailNormalMap"));
        // Texture references convert to bool and are false when unassigned. The other workflow's
        // gloss-map keyword is left as it was.
        if(workflowMode == WorkflowMode.Specular)
            SetKeyword(material, "_SPECGLOSSMAP", material.GetTexture("_SpecGlossMap"));
        else if(workflowMode == WorkflowMode.Metallic)
            SetKeyword(material, "_METALLICGLOSSMAP", material.GetTexture("_MetallicGlossMap"));
        SetKeyword(material, "_PARALLAXMAP", material.GetTexture("_ParallaxMap"));
        SetKeyword(material, "_DETAIL_MULX2", material.GetTexture("_DetailAlbedoMap") || material.GetTexture("_DetailNormalMap"));

        // A material's GI flag internally keeps track of whether emission is enabled at all, it's enabled but has no effect
        // or is enabled and may be modified at runtime. This state depends on the values of the current flag and emissive color.
        // The fixup routine makes sure that the material is in the correct state if/when changes are made to the mode or color.
        FixupEmissiveFlag(material);
        // Emission is on unless the fixup left EmissiveIsBlack set.
        bool shouldEmissionBeEnabled = (material.globalIlluminationFlags & MaterialGlobalIlluminationFlags.EmissiveIsBlack) == 0;
        SetKeyword(material, "_EMISSION", shouldEmissionBeEnabled);

        // Only shaders that expose _SmoothnessTextureChannel get this keyword set or cleared.
        if(material.HasProperty("_SmoothnessTextureChannel"))
        {
            SetKeyword(material, "_SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A", GetSmoothnessMapChannel(material) == SmoothnessMapChannel.AlbedoAlpha);
        }
    }

    private static void SetKeyword(Material m, string keyword, bool state)
    {
        if(state)
            m.EnableKeyword(keyword);
        else
            m.DisableKeyword(keyword);
    }

    private static SmoothnessMapChannel GetSmoothnessMapChannel(Material material)
    {
        // Any stored value other than 1 counts as SpecularMetallicAlpha.
        int ch = (int)material.GetFloat("_SmoothnessTextureChannel");
        if(ch == (int)SmoothnessMapChannel.AlbedoAlpha)
            return SmoothnessMapChannel.AlbedoAlpha;
        else
            return SmoothnessMapChannel.SpecularMetallicAlpha;
    }

    private static void FixupEmissiveFlag(Material mat)
    {
        mat.globalIlluminationFlags = FixupEmissiveFlag(mat.GetColor("_EmissionColor"), mat.globalIlluminationFlags);
    }

    private static MaterialGlobalIlluminationFlags FixupEmissiveFlag(Color col, MaterialGlobalIlluminationFlags flags)
    {
        // Examples: BakedEmissive with a black color gains EmissiveIsBlack, which turns emission
        // off. RealtimeEmissive plus EmissiveIsBlack keeps only RealtimeEmissive with any color,
        // which turns emission on. EmissiveIsBlack alone is kept unchanged.
        if((flags & MaterialGlobalIlluminationFlags.BakedEmissive) != 0 && Mathf.Approximately(col.maxColorComponent, 0.0f))
            flags |= MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        else if(flags != MaterialGlobalIlluminationFlags.EmissiveIsBlack)
            flags &= (MaterialGlobalIlluminationFlags.RealtimeEmissive | MaterialGlobalIlluminationFlags.BakedEmissive);

        return flags;
    }
}
