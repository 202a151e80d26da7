/*
 * Binds a Unity component to the native RoveD3D11 renderer through P/Invoke declarations and wraps
 * a subset of them in instance methods. Start requires a 64-bit process, exactly one camera,
 * capture and environment component, and at least one RoveObject. It then creates the atlas packer
 * and launches the SetupRove coroutine. That coroutine allocates the output texture and hands its
 * native pointer to the plugin through render-thread events. Only after both setup and resize
 * report success does it push camera, image and environment settings and enable the camera. The
 * packer is refreshed every LateUpdate, and OnDestroy shuts the plugin down only if setup had
 * completed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// 
/// Interface for Unity to interact with Rove via exported C functions.
/// 
/// </summary>
public class RoveAPI : MonoBehaviour {
    /// <summary>
    /// Sentinel id the plugin returns when an import fails; ImportMesh compares against it and
    /// passes it on to its caller.
    /// </summary>
    public static uint ERROR = uint.MaxValue;

    /// <summary>
    /// Values for the optimization_level argument of the setup event; the component defaults to the
    /// balanced level.
    /// </summary>
    public static uint OPTIMIZATION_SPEED = 0;
    public static uint OPTIMIZATION_BALANCED = 1;
    public static uint OPTIMIZATION_MEMORY = 2;

    [DllImport("RoveD3D11")] public static extern bool RoveIsUpdateLocked();
    /// <summary>
    /// Checked right after each setup or resize event has run; a locked render state at that point
    /// is treated as a failed step.
    /// </summary>
    [DllImport("RoveD3D11")] public static extern bool RoveIsRenderLocked();

    /// <summary>
    /// Returns a native callback rather than doing the work directly; the callback is passed to
    /// GL.IssuePluginEvent, so the setup runs on Unity's render thread.
    /// </summary>
    [DllImport("RoveD3D11")] public static extern System.IntPtr RoveUnitySetupEvent
    (
        System.IntPtr target, float field_of_view, bool multi_device, uint max_camera_bounces, uint samples_per_frame, uint optimization_level, uint use_image_buffer, uint use_filter, string data_path
    );

    [DllImport("RoveD3D11")] public static extern void RoveShutdown();

    /// <summary>
    /// Same callback pattern as setup: the pointer must be the current native texture pointer,
    /// which changes whenever the managed texture is resized.
    /// </summary>
    [DllImport("RoveD3D11")] public static extern System.IntPtr RoveUnityResizeEvent(System.IntPtr target);
    
    [DllImport("RoveD3D11")] public static extern System.IntPtr RoveStartUpdate();
    [DllImport("RoveD3D11")] public static extern System.IntPtr RoveUnityFinishUpdateEvent();

    [DllImport("RoveD3D11")] public static extern void RoveResetRender();
    
    [DllImport("RoveD3D11")]
    public static extern void RoveSetFieldOfView(float field_of_view);

    [DllImport("RoveD3D11")]
    public static extern void RoveSetMaxCameraBounces(uint bounces);

    [DllImport("RoveD3D11")]
    public static extern void RoveSetSamplesPerFrame(uint sample_count);

    [DllImport("RoveD3D11")]
    public static extern void RoveUseFilter(uint use_filter);

    [DllImport("RoveD3D11")]
    public static extern void RoveSetImageProperties
    (
        uint tonemap, float gamma, float exposure, float contrast, float saturation, float brightness
    );

    /// <summary>
    /// triangle_count is the number of triangles, not indices, so callers divide the index array
    /// length by three; sub-mesh ranges are defined afterwards with RoveDefineSubMesh.
    /// </summary>
    [DllImport("RoveD3D11")] public static extern uint RoveImportMesh(uint vertex_count, uint triangle_count, Vector3[] vertices, int[] triangles, Vector3[] normals, Vector2[] uvs, uint sub_mesh_count);

    [DllImport("RoveD3D11")] public static extern void RoveFreeMesh(uint mesh_id);

    /// <summary>
    /// triangle_offset and triangle_count are in triangles and index into the triangle list passed
    /// to RoveImportMesh, with sub-meshes laid out one after another.
    /// </summary>
    [DllImport("RoveD3D11")] public static extern void RoveDefineSubMesh(uint mesh_id, uint sub_mesh_index, uint triangle_offset, uint triangle_count, uint material);
    
    [DllImport("RoveD3D11")] public static extern void RoveChangeSubMeshMaterial(uint mesh_id, uint sub_mesh_index, uint material_id);

    [DllImport("RoveD3D11")] public static extern void RoveSetMeshTransform(uint mesh_id, float[] transform);

    [DllImport("RoveD3D11")]
    public static extern uint RoveAddMaterial
    (
        // General
        uint type, bool double_sided, 
        // Coating 
        float[] coating_color, float[] coating_roughness, float coating_ior, float coating_thickness,
        // Surface
        float[] color, float[] roughness, float[] extra, 
        // Maps
        uint map_flags,
        // Coating bounds, scale, brightness
        float[] coating_color_bounds, float[] coating_color_scale, float coating_color_brightness,
        float[] coating_roughness_bounds, float[] coating_roughness_scale,
        // Surface bounds, scale, brightness
        float[] color_bounds, float[] color_scale, float color_brightness, float color_alpha,
        float[] normal_bounds, float[] normal_scale, float normal_strength,
        float[] roughness_bounds, float[] roughness_scale
    );

    // Update functions for material properties; can be called between frames to change material properties

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialType(uint material_id, uint type);

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialDoubleSided(uint material_id, bool double_sided);

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialCoatingColor(uint material_id, float[] color);    

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialCoatingRoughness(uint material_id, float[] roughness);

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialCoatingIOR(uint material_id, float ior);

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialCoatingThickness(uint material_id, float thickness);

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialColor(uint material_id, float[] color);

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialRoughness(uint material_id, float[] roughness);

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialExtra(uint material_id, uint index, float extra);

    [DllImport("RoveD3D11")] public static extern void RoveAddMaterialMapFlag(uint material_id, uint map_flag);

    [DllImport("RoveD3D11")] public static extern void RoveRemoveMaterialMapFlag(uint material_id, uint map_flag);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialCoatingColorBounds(uint material_id, float[] bounds);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialCoatingColorScale(uint material_id, float[] scale);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialCoatingColorBrightness(uint material_id, float brightness);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialCoatingRoughnessBounds(uint material_id, float[] bounds);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialCoatingRoughnessScale(uint material_id, float[] scale);

    [DllImport("RoveD3D11")] public static extern bool RoveSetCoatingColorAtlas(byte[] atlas_data, uint width, uint height);

    [DllImport("RoveD3D11")] public static extern bool RoveSetCoatingRoughnessAtlas(byte[] atlas_data, uint width, uint height);

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialColorBounds(uint material_id, float[] bounds);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialColorScale(uint material_id, float[] scale);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialColorBrightness(uint material_id, float brightness);
    
    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialColorAlpha(uint material_id, float alpha);

    [DllImport("RoveD3D11")] public static extern void RoveSetMaterialNormalBounds(uint material_id, float[] bounds);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialNormalScale(uint material_id, float[] scale);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialNormalStrength(uint material_id, float strength);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialRoughnessBounds(uint material_id, float[] bounds);

    [DllImport("RoveD3D11")] public static extern bool RoveSetMaterialRoughnessScale(uint material_id, float[] scale);

    [DllImport("RoveD3D11")] public static extern bool RoveSetColorAtlas(byte[] atlas_data, uint width, uint height);

    [DllImport("RoveD3D11")] public static extern bool RoveSetNormalAtlas(byte[] atlas_data, uint width, uint height);

    [DllImport("RoveD3D11")] public static extern bool RoveSetRoughnessAtlas(byte[] atlas_data, uint width, uint height);

    [DllImport("RoveD3D11")] public static extern void RoveSetCameraApertureSize(float aperture_size);

    [DllImport("RoveD3D11")] public static extern void RoveSetCameraFocalDepth(float focal_depth);

    [DllImport("RoveD3D11")] public static extern void RoveSetCameraTransform(float[] transform);

    [DllImport("RoveD3D11")] public static extern void RoveSetEnvironmentType(uint type);

    [DllImport("RoveD3D11")] public static extern void RoveSetSunDirection(float[] direction);

    [DllImport("RoveD3D11")] public static extern void RoveSetSkyIntensity(float intensity);

    [DllImport("RoveD3D11")] public static extern void RoveSetSunIntensity(float intensity);

    [DllImport("RoveD3D11")] public static extern void RoveSetSunColor(float[] color);

    [DllImport("RoveD3D11")] public static extern void RoveSetEnvironmentMap(byte[] environment_map, uint width, uint height);

    [DllImport("RoveD3D11")] public static extern void RoveSetEnvironmentProperties(float intensity, float rotation);

    // Unity output
    public Vector2 last_screen_size = new Vector2();

    /// <summary>
    /// Right-shift applied to the real screen size to get the render target size: 0 keeps full
    /// size, 1 halves it (1920x1080 becomes 960x540), 2 quarters it.
    /// </summary>
    public int downsize_factor = 1;

    /// <summary>
    /// Becomes true only after both the setup and the first resize event succeed; OnDestroy uses it
    /// to decide whether RoveShutdown must be called.
    /// </summary>
    public bool setup_success = false;
    /// <summary>
    /// Cleared in Start and set by ResizeTarget as soon as a resize event has been queued, before
    /// the plugin has actually run it.
    /// </summary>
    public bool pending_resize_success = false;

    // Multi-device (Direct3D 12 + Direct3D 11 Compatibility) and optimizations
    public uint optimization_level  = OPTIMIZATION_BALANCED;
    public bool multi_device        = false;

    public uint max_camera_bounces = 3;

    public uint samples_per_frame = 1;
    /// <summary>
    /// Sent to the plugin as its use_image_buffer argument during setup.
    /// </summary>
    public uint use_image_kernel  = 0;
    public uint use_filter        = 0;

    public Material output_material;
    public event System.Action<string> OnRoveError;
    /// <summary>
    /// Current render target size in pixels, that is, the screen size shifted by downsize_factor;
    /// recomputed in setup and in ResizeTarget.
    /// </summary>
    private int target_width;
    private int target_height;

    // Instance variables
    public Texture2D rove_texture;

    private RoveCamera      rove_camera;
    private RoveCapture     rove_capture;
    private RoveEnvironment rove_environment;

    private string rove_data_path;
    private string image_settings_path;

    // Log error that can be used by writer button in editor
    private void LogError(string data) {
        // Subscribers are notified first so they receive the message even though it is also
        // written to the console afterwards.
        if (OnRoveError != null) {
            OnRoveError(data);
        }
        Debug.LogError(data);
    }

    /// 
    /// Private reset state to default
    /// 
    private RoveAPI() {
        // Puts the tunable fields back to the same defaults their initializers use.
        downsize_factor = 1;
        optimization_level = OPTIMIZATION_BALANCED;
        multi_device = false;
        max_camera_bounces = 3;
        samples_per_frame = 1;
        use_filter = 0;
        use_image_kernel = 0;
    }

    /// <summary>
    /// Runs as a coroutine so the plugin events can be issued and their results checked one frame
    /// apart.
    /// </summary>
    IEnumerator SetupRove() {
        // Waits for the frame to finish so the graphics device and screen size are settled before
        // the texture is created.
        yield return new WaitForEndOfFrame();

        // Taille reelle de l'affichage Unity
        last_screen_size.x = LORREDOR.UI.Interface.UIMainController.RealScreenWidth;
        last_screen_size.y = LORREDOR.UI.Interface.UIMainController.RealScreenHeight;

        // set size on RoveAPI.downsize_factor
        target_width = LORREDOR.UI.Interface.UIMainController.RealScreenWidth >> downsize_factor;
        target_height = LORREDOR.UI.Interface.UIMainController.RealScreenHeight >> downsize_factor;

        // Setup RoveOutputMaterial
        rove_texture = new Texture2D(target_width, target_height, TextureFormat.RGBAHalf, false, true);
        // Point filtering keeps each rendered texel unblended when the output material samples it.
        rove_texture.filterMode = FilterMode.Point;
        System.IntPtr rove_texture_pointer = rove_texture.GetNativeTexturePtr();

        // Loaded from a Resources folder; the material receives the texture and its size so it can
        // display the plugin output.
        output_material = (Material)Resources.Load("RoveOutputMaterial");
        output_material.SetTexture("rove_texture", rove_texture);
        output_material.SetInt("width", target_width);
        output_material.SetInt("height", target_height);

        // Setup RoveD3D11.dll
        {
            try {
                // The editor stores data under persistentDataPath, while a build keeps it beside
                // the game's data folder.
                if (Application.isEditor) {
                    rove_data_path = Application.persistentDataPath + "/Rove/Data";
                }
                else {
                    rove_data_path = Application.dataPath + "/Rove/Data";
                }
                
                if (!Directory.Exists(rove_data_path)) {
                    Directory.CreateDirectory(rove_data_path);
                }
                
                image_settings_path = rove_data_path + "/imageSettings.json";

                // Writing a test line proves the log location is writable before the plugin is
                // told to log there.
                using (FileStream rove_test_log = new FileStream(rove_data_path + "/rove.log", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite)) {
                    
                    string data = "Test writing in rove log file";
                    rove_test_log.Write(System.Text.Encoding.UTF8.GetBytes(data), 0, data.Length);
                    rove_test_log.Close();
                    Debug.Log("Rove log will be written in : " + rove_data_path + "/rove.log");
                }
            }
            catch (System.Exception e) {
                Debug.LogError("Rove: Unable to write to Rove log file at: " + rove_data_path + "/rove.log");
                Debug.LogError(e.Message + "\nstack : " + e.StackTrace);
                // If the log cannot be written, the component removes itself and rethrows, which
                // ends the coroutine before any plugin call is made.
                Destroy(this);
                throw;
            }
            
            // Only these three graphics APIs go on to the plugin; any other device type is logged
            // and setup stops.
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGL2 ||
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore ||
                SystemInfo.graphicsDeviceType == GraphicsDeviceType.Direct3D11) 
            {
                try {
                    // The returned callback is queued and runs later on the render thread, so only
                    // marshaling or lookup failures of the call itself land in this catch.
                    GL.IssuePluginEvent(RoveUnitySetupEvent(rove_texture_pointer, rove_camera.field_of_view, multi_device, max_camera_bounces, samples_per_frame, optimization_level, use_image_kernel, use_filter, rove_data_path), 0);
                }
                catch (System.Exception e) {
                    LogError("Rove Init failed: " + e.Message);
                    yield break;
                }

                // Waits a frame so the queued setup callback has executed before its result is
                // checked.
                yield return new WaitForEndOfFrame();

                if (RoveIsRenderLocked()) {
                    LogError("Rove: Failed setup; check 'rove.log' for details.");
                    yield break;
                }

                // Resize reallocates the texture, so the native pointer is read again before it is
                // handed to the resize event.
                rove_texture.Resize(target_width, target_height);
                rove_texture.Apply();

                rove_texture_pointer = rove_texture.GetNativeTexturePtr();

                GL.IssuePluginEvent(RoveUnityResizeEvent(rove_texture_pointer), 0);

                yield return new WaitForEndOfFrame();

                if (RoveIsRenderLocked()) {
                    LogError("Rove: Failed to resize; check 'rove.log' for details.");
                    yield break;
                }
                
                setup_success = true;
            }

            else {
                LogError("Rove: Unsupported graphics API: " + SystemInfo.graphicsDeviceType + ".");
                yield break;
            }

            // Reset rove texture
            Color[] null_pixel_pack = new Color[target_width * target_height];
            // Fills every texel with black so stale memory is not shown before the first rendered
            // frame, for example 960x540 = 518400 entries.
            for (uint i = 0; i < target_width * target_height; ++i) {
                null_pixel_pack[i] = Color.black;
            }
            rove_texture.SetPixels(null_pixel_pack);
            rove_texture.Apply();
        }

        // Camera init
        rove_camera.SetCameraApertureSize(rove_camera.aperture_size);
        rove_camera.SetCameraFocalDepth(rove_camera.focal_depth);
        // Settings saved as JSON take priority; if the file is missing or unreadable, defaults
        // built from the camera component are used instead.
        RoveCamera.RoveImageSettings image_settings = ParseImageSettingsFromFile();
        Logger.Log("PATH IMAGE SETTINGS : " + image_settings_path);
        if (image_settings == null) {
            Logger.LogWarning("!! IMAGE SETTINGS FILE NOT FOUND !!");
            image_settings = new RoveCamera.RoveImageSettings(rove_camera);
        } 
        rove_camera.SetImageProperties(image_settings);

        // Env init
        rove_environment.SetEnvironmentType(rove_environment.environment_type);
        // The map and its intensity and rotation are only sent when the environment type selects
        // an environment map.
        if(rove_environment.environment_type == RoveEnvironment.ENVIRONMENT_MAP) {
            rove_environment.SetEnvironmentMap(rove_environment.environment_map);
            rove_environment.SetEnvironmentProperties(rove_environment.environment_intensity, rove_environment.environment_rotation);
        }

        // Trigger updates
        gameObject.transform.hasChanged = true;

        // Kick in rendering
        rove_camera.enabled = true;
    }

    /// <summary>
    /// Cached on first access; when no single instance is found, null is stored and the scene is
    /// searched again on the next access.
    /// </summary>
    private static RoveAPI _instance;
    public static RoveAPI Instance {
        get {
            if (_instance == null) {
                _instance = GetRoveInstance<RoveAPI>();
            }
            return _instance;
        }
    }

    private RoveCamera.RoveImageSettings ParseImageSettingsFromFile()
    {
        // Returns null before setup has set the data path, or when no settings file exists, so the
        // caller falls back to defaults.
        if (rove_data_path == null || !File.Exists(image_settings_path))
            return null;
        try 
        {
            using(FileStream json_file = new FileStream(image_settings_path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                using (StreamReader sr = new StreamReader(json_file)) {
                    RoveCamera.RoveImageSettings image_settings = new RoveCamera.RoveImageSettings();
                    // Overwrites a freshly constructed object, so fields missing from the JSON
                    // keep their constructor defaults.
                    JsonUtility.FromJsonOverwrite(sr.ReadToEnd(), image_settings);
                    return image_settings;
                }
            }
        }
        catch (System.Exception)
        {
            // Read or parse errors are logged and turned into a null result instead of being
            // thrown.
            Logger.LogError("Fail to load image settings from " + image_settings_path);
        }
        return null;
        
    }

    /// <summary>
    /// Returns the component only when exactly one instance is in the scene; zero or several
    /// instances log an error and return null.
    /// </summary>
    public static T GetRoveInstance<T>() where T : class {
        T[] instances = (UnityEngine.Object.FindObjectsOfType (typeof(T)) as T[]);

        if (instances.Length == 0 || instances.Length > 1) {
            Debug.LogError("Rove: There must be one " + typeof(T).ToString() + " component in scene.");
            return null;
        }

        return instances[0];
    }

    /// <summary>
    /// Created in Start; stays null when Start exits early, which is why LateUpdate checks it
    /// before use.
    /// </summary>
    private RovePacker _packer = null;
    public RovePacker Packer
    {
        get
        {
            return _packer;
        }
    }

    // Cache list of materials declared in the scene so can re-declare after restart
    private List<RoveMaterial> _declaredMaterials = new List<RoveMaterial>();

    public List<RoveMaterial> DeclaredMaterials
    {
        get
        {
            return _declaredMaterials;
        }
    }

    /// <summary>
    /// Marks one atlas type as dirty; the packer's Refresh is called every LateUpdate.
    /// </summary>
    public void RefreshAtlas(RoveTextureType mapType)
    {
        _packer.SetDirty(mapType);
    }

    void Start() {
        setup_success = false;

        // IntPtr.Size is 8 only in a 64-bit process; in any other case the whole object is
        // destroyed.
        if (System.IntPtr.Size != 8) {
            Debug.LogError("Rove: Rove3D currently requires 64-bit Editor/Build\n");
            Destroy(gameObject);
            return;
        }

        rove_camera      = GetRoveInstance<RoveCamera>();
        rove_capture     = GetRoveInstance<RoveCapture>();
        rove_environment = GetRoveInstance<RoveEnvironment>();

        // Each lookup returns null unless exactly one component of its type exists, so this also
        // rejects duplicate components.
        if(!rove_camera || !rove_capture || !rove_environment) {
            Debug.LogError("Rove: Something wrong happened; check 'rove.log' for details.\n");
            Destroy(gameObject);
            return;
        }

        _packer = new RovePacker();
        // Packer errors go through LogError, so they reach OnRoveError subscribers as well as the
        // console.
        _packer.OnPackerError += LogError;

        // The plugin is only set up when at least one RoveObject is in the scene.
        if( (FindObjectsOfType<RoveObject>() as RoveObject[]).Length < 1 ) {
            Debug.LogError("Rove: Scene is empty; please add a mesh with RoveObject.cs.\n");
            Destroy(gameObject);
            return;
        }

        // Forces the filter off at startup, overriding whatever value the inspector held.
        use_filter = 0;
        pending_resize_success = false;

        StartCoroutine(SetupRove());
    }

    void LateUpdate()
    {
        if (_packer != null)
        {
            // Called after all Update calls each frame, so atlas changes made during Update are
            // picked up in the same frame.
            _packer.Refresh();
        }
    }

    void ResetRender() {
        RoveResetRender();
    }

    // Render List
    public IEnumerator SaveFrame(string path, bool animation) {
        // Waiting until the end of the frame makes ReadPixels capture the fully drawn screen
        // instead of a partial one.
        yield return new WaitForEndOfFrame();

        int screenWidth = LORREDOR.UI.Interface.UIMainController.RealScreenWidth;
        int screenHeight = LORREDOR.UI.Interface.UIMainController.RealScreenHeight;

        // Captures the composited screen at real screen size, not the smaller Rove texture.
        Texture2D screenFrame = new Texture2D(screenWidth, screenHeight, TextureFormat.RGB24, false);
        screenFrame.ReadPixels(new Rect(0, 0, screenWidth, screenHeight), 0, 0);
        screenFrame.Apply();

        byte[] b = screenFrame.EncodeToPNG();
        Destroy(screenFrame);

        // Finds the first unused index: if Frame0.png and Frame1.png exist, the image is written
        // to Frame2.png.
        uint i = 0;
        string image_path;
        while (true) {
            image_path = path + "/Frame" + i.ToString() + ".png";
            if (!File.Exists(image_path)) {
                break;
            }
            ++i;
        }

        try {
            File.WriteAllBytes(image_path, b);
        }
        catch {
            Debug.LogError("Rove: Failed to write rendered image to: " + image_path + ".");
            // The error is logged and rethrown, ending the coroutine, so the success message below
            // is skipped.
            throw;
        }

        Debug.Log("Rove: Saved rendered image out to: " + image_path + ".");
    }

    public void RenderImageToFile(bool animation) {
        
        // CreateDirectory does nothing if the folder already exists, so repeated renders reuse the
        // same capture directory.
        string path = Application.persistentDataPath + "/RoveRenders/" + rove_capture.rendering_directory;
        Directory.CreateDirectory(path);

        StartCoroutine(SaveFrame(path, animation));
    }

    /// <summary>
    /// Follows the same steps as the resize in setup: recompute size, reallocate, clear to black,
    /// update the material, then send the new native pointer to the plugin.
    /// </summary>
    public IEnumerator ResizeTarget(int width, int height) {
        target_width = width >> downsize_factor;
        target_height = height >> downsize_factor;

        rove_texture.Resize(target_width, target_height);
        rove_texture.Apply();

        Color[] null_pixel_pack = new Color[target_width * target_height];
        for (uint i = 0; i < target_width * target_height; ++i) {
            null_pixel_pack[i] = Color.black;
        }
        rove_texture.SetPixels(null_pixel_pack);
        rove_texture.Apply();

        output_material.SetInt("width", target_width);
        output_material.SetInt("height", target_height);

        // GetNativeTexturePtr is called after Resize and Apply so the plugin receives the
        // reallocated texture.
        GL.IssuePluginEvent(RoveUnityResizeEvent(rove_texture.GetNativeTexturePtr()), 0);
        pending_resize_success = true;

        yield return null;
    }

    public void SetMaxCameraBounces(uint bounces) {
        RoveSetMaxCameraBounces(bounces);
    }

    public void SetSamplesPerFrame(uint sample_count) {
        RoveSetSamplesPerFrame(sample_count);
    }

    public void UseFilter(uint use_filter) {
        RoveUseFilter(use_filter);
    }

    /// <summary>
    /// Sub-mesh materials are indexed by sub-mesh number, so the array must hold at least
    /// subMeshCount entries.
    /// </summary>
    public uint ImportMesh(Mesh mesh, uint[] sub_mesh_materials) {
        // Triangle count is index count divided by three, for example 36 indices give 12
        // triangles.
        uint mesh_id = RoveImportMesh((uint)mesh.vertices.Length, (uint)mesh.triangles.Length / 3, mesh.vertices, mesh.triangles, mesh.normals, mesh.uv, (uint)mesh.subMeshCount);

        if (mesh_id == RoveAPI.ERROR) {
            Debug.LogError("Rove: Failed to create mesh; check 'rove.log' for details");
            return RoveAPI.ERROR;
        }

        // Sub-meshes are defined back to back: with 10 and 4 triangles, sub-mesh 0 starts at 0 and
        // sub-mesh 1 starts at 10.
        uint triangle_offset = 0;
        for (uint i = 0; i < mesh.subMeshCount; ++i) {
            uint sub_mesh_triangle_count = (uint)mesh.GetTriangles((int)i).Length / 3;
            
            RoveDefineSubMesh(mesh_id, i, triangle_offset, sub_mesh_triangle_count, sub_mesh_materials[i]);

            triangle_offset += sub_mesh_triangle_count;
        }

        return mesh_id;
    }

    public void FreeMesh(uint mesh_id) {
        RoveFreeMesh(mesh_id);
    }

    public void SetMeshTransform(uint mesh_id, float[] transform) {
        RoveSetMeshTransform(mesh_id, transform);
    }

    public void ChangeSubMeshMaterial(uint mesh_id, uint sub_mesh, uint material_id) {
        RoveChangeSubMeshMaterial(mesh_id, sub_mesh, material_id);
    }

    void OnDestroy() {
        // Shutdown runs only after a completed setup, and clearing the flag stops a second
        // shutdown call.
        if (setup_success) {
            RoveShutdown();
            setup_success = false;
        }
    }
}
