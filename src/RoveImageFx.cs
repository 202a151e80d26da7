/*
 * Builds GPU images for material matching. RemoveBackground composites a rendered image over a
 * colour, using a mask drawn from a copy of a camera. RenderWithGlossMap draws one submesh of a
 * renderer with a gloss map into a square texture. ComputeReflectanceAndGlossiness then reduces
 * such a texture to three averages with a compute shader, whose four-integer output buffer is read
 * back on the CPU. Each RenderTexture these methods return is new and belongs to the caller to
 * destroy.
 */
using LORREDOR.Utils;
using UnityEngine;
using UnityEngine.Rendering;

public static class RoveImageFx {
    // Render a texture from a camera with a transparent background where pixels from a mask gameobject are drawn opaque.
    // Pattern taken from http://forum.unity3d.com/threads/camera-cullingmask-to-render-certain-objects-to-texture.164879/#post-1927818
    public static RenderTexture RemoveBackground(RenderTexture src, Camera view, Color backgroundColor) {
        // The output is allocated first, so when either shader lookup fails the caller still gets
        // a texture of the source size that was never drawn into.
        var fx_target = new RenderTexture(src.width, src.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);

        // Image FX render
        string shader_name = "Displayer/FX/RemoveBackground";
        Shader fx_shader = Shader.Find(shader_name);
        if (fx_shader == null) {
            Debug.LogError("Missing shader: " + shader_name);
            return fx_target;
        }

        shader_name = "Displayer/FX/RemoveBackgroundMask";
        Shader mask_shader = Shader.Find(shader_name);
        if (mask_shader == null) {
            Debug.LogError("Missing shader: " + shader_name);
            return fx_target;
        }

        // The mask is Linear while the output is sRGB, so mask values are stored without gamma
        // conversion.
        var mask_target = new RenderTexture(src.width, src.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);

        // Retrieve from camera
        Camera tmp_cam = new GameObject("_tmpCamera").AddComponent<Camera>();

        // The temporary camera copies projection, culling mask and pose from view, so the mask
        // covers the same objects and framing as view.
        tmp_cam.fieldOfView = view.fieldOfView;
        tmp_cam.nearClipPlane = view.nearClipPlane;
        tmp_cam.farClipPlane = view.farClipPlane;
        tmp_cam.cullingMask = view.cullingMask;
        tmp_cam.orthographic = view.orthographic;
        tmp_cam.orthographicSize = view.orthographicSize;
        tmp_cam.transform.position = view.transform.position;
        tmp_cam.transform.rotation = view.transform.rotation;

        tmp_cam.targetTexture = mask_target;
        // Clearing to transparent black leaves every pixel that no object covers at zero in the
        // mask.
        tmp_cam.backgroundColor = new Color(0, 0, 0, 0);
        tmp_cam.clearFlags = CameraClearFlags.SolidColor;
        // With a null replacement tag Unity draws every object the camera renders with the mask
        // shader instead of its own material.
        tmp_cam.RenderWithShader(mask_shader, null);

        var fx_mat = new Material(fx_shader);
        fx_mat.mainTexture = src;
        fx_mat.SetTexture("_Mask", mask_target);
        fx_mat.SetColor("_BgColor", backgroundColor);
        // The blit binds src as the main texture and the mask as _Mask, and writes through pass 0
        // of the effect shader into fx_target.
        Graphics.Blit(src, fx_target, fx_mat, 0);

        // Destroy is deferred to the end of the frame, and the blit has already consumed the mask
        // by this point.
        Object.Destroy(fx_mat);
        Object.Destroy(mask_target);
        Object.Destroy(tmp_cam.gameObject);

        return fx_target;
    }

    public static RenderTexture RenderWithGlossMap(Texture2D gloss, Renderer obj, Camera view, int submeshIndex, Texture2D albedo = null, int resolution = 256) {
        const string SHADER_PATH = "Rove/RenderGlossMap";

        // The target is square, resolution pixels per side, with no depth buffer, and Linear so
        // gloss values are stored unconverted.
        var target = new RenderTexture(resolution, resolution, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
        target.name = gloss.name; // For WriteToFile()
        var cmd = new CommandBuffer();
        cmd.SetRenderTarget(target);
        // Clearing to transparent black makes every pixel outside the drawn submesh zero.
        cmd.ClearRenderTarget(true, true, new Color(0, 0, 0, 0));

        // Retrieve from camera
        Camera tmp_cam = new GameObject("_tmpCamera").AddComponent<Camera>();

        tmp_cam.fieldOfView = view.fieldOfView;
        tmp_cam.farClipPlane = view.farClipPlane;
        tmp_cam.orthographic = view.orthographic;
        tmp_cam.orthographicSize = view.orthographicSize;
        tmp_cam.transform.position = view.transform.position;
        tmp_cam.transform.rotation = view.transform.rotation;

        // The near plane is set before MiscUtils.FocusOnBoundingBox runs on obj.bounds, and the
        // view-projection matrices are read only after that call, so whatever placement it leaves
        // on tmp_cam decides the framing.
        tmp_cam.nearClipPlane = 0.01f;
        MiscUtils.FocusOnBoundingBox(obj.bounds, tmp_cam, 1f, 1f);
        cmd.SetViewProjectionMatrices(tmp_cam.worldToCameraMatrix, tmp_cam.projectionMatrix);

        var mat = new Material(Shader.Find(SHADER_PATH));
        mat.SetTexture("_GlossMapTex", gloss);
        if (albedo) {
            mat.SetTexture("_MainTex", albedo);
        }
        // Only the chosen submesh of obj is drawn, with the gloss material replacing the
        // renderer's own; when albedo is null, _MainTex keeps the shader's default.
        cmd.DrawRenderer(obj, mat, submeshIndex);

        // Execution is immediate, so target holds the image when it is returned; the temporary
        // camera serves only as a source of matrices.
        Graphics.ExecuteCommandBuffer(cmd);
        Object.Destroy(tmp_cam.gameObject);

        return target;
    }

    // Glossiness is between [0, glossinessMax].
    public static void ComputeReflectanceAndGlossiness(
        Texture tex, out float glossiness, out float reflectance, out float metalReflectance) {
        if (tex == null) {
            // A null texture yields -1 in all three outputs so callers can tell it apart from a
            // measured result.
            glossiness = reflectance = metalReflectance = -1;
            return;
        }

        ComputeShader computeShader = Resources.Load<ComputeShader>("ReflectanceAndGlossinessComputer");
        int[] result = new int[4];
        // The buffer holds four integers and is zeroed before the dispatch so the kernel starts
        // from zero; GetData blocks until the GPU results are available.
        ComputeBuffer outputBuffer = new ComputeBuffer(4, sizeof(int));
        outputBuffer.SetData(new int[] { 0, 0, 0, 0 });
        computeShader.SetBuffer(0, "OutputBuffer", outputBuffer);
        computeShader.SetTexture(0, "Input", tex);
        // Dispatches one thread group per 8x8 tile, rounded up so the edge pixels are covered.
        computeShader.Dispatch(0, DispatchCount(tex.width, 8), DispatchCount(tex.height, 8), 1);
        outputBuffer.GetData(result);
        outputBuffer.Dispose();

        if (result[0] == 0) {
            // Avoid dividing by 0.
            glossiness = 0;
            reflectance = 0;
            metalReflectance = 0;
        } else {
            // Each sum is divided by result[0] times 255; with result[0] = 100 and result[3] =
            // 12750, glossiness is 12750 / 25500 = 0.5.
            reflectance = result[1] / (result[0] * 255.0f);
            metalReflectance = result[2] / (result[0] * 255.0f);
            glossiness = result[3] / (result[0] * 255.0f);
        }
    }

    private static int DispatchCount(int pixelCount, int group) {
        // Ceiling division: 1000 pixels in groups of 8 give 125 groups, 1001 give 126; group must
        // be positive.
        return ((pixelCount / group) + (pixelCount % group > 0 ? 1 : 0));
    }
}
