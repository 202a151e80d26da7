/* Stand-in for the Rove HD renderer's native plugin (RoveD3D11.dll, Rove3D GPU path tracer; it can't be had): a plain
 * shared library, libRoveD3D11.so, exporting the 59 functions RoveAPI.cs declares with [DllImport("RoveD3D11")], with
 * the C types .NET marshals them as (bool: 4-byte int, string: UTF-8 char*, arrays: pointers to their first element).
 * It renders nothing: it answers as an idle renderer (never locked), gives meshes and materials ids in the order they
 * are declared, reports each setter as done, and leaves the render texture as the code initialises it.
 * Built by stubs/Rove/Rove.csproj (cc -shared -fPIC -O2). */
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t rbool; /* .NET's default marshalling of bool: a 4-byte Win32 BOOL */

static uint32_t next_mesh_id = 0;
static uint32_t next_material_id = 0;

/* What GL.IssuePluginEvent would call on the render thread (Unity's UnityRenderingEvent): nothing to render. */
static void render_event(int event_id) { (void)event_id; }

EXPORT rbool RoveIsUpdateLocked(void) { return 0; }
EXPORT rbool RoveIsRenderLocked(void) { return 0; }

EXPORT void *RoveUnitySetupEvent(void *target, float field_of_view, rbool multi_device, uint32_t max_camera_bounces,
                                 uint32_t samples_per_frame, uint32_t optimization_level, uint32_t use_image_buffer,
                                 uint32_t use_filter, const char *data_path)
{
    next_mesh_id = 0;
    next_material_id = 0;
    return (void *)render_event;
}

EXPORT void RoveShutdown(void) {}
EXPORT void *RoveUnityResizeEvent(void *target) { return (void *)render_event; }
EXPORT void *RoveStartUpdate(void) { return (void *)render_event; }
EXPORT void *RoveUnityFinishUpdateEvent(void) { return (void *)render_event; }
EXPORT void RoveResetRender(void) {}

EXPORT void RoveSetFieldOfView(float field_of_view) {}
EXPORT void RoveSetMaxCameraBounces(uint32_t bounces) {}
EXPORT void RoveSetSamplesPerFrame(uint32_t sample_count) {}
EXPORT void RoveUseFilter(uint32_t use_filter) {}
EXPORT void RoveSetImageProperties(uint32_t tonemap, float gamma, float exposure, float contrast, float saturation,
                                   float brightness) {}

/* vertices, normals: Vector3[] (3 floats each); uvs: Vector2[] (2 floats each). */
EXPORT uint32_t RoveImportMesh(uint32_t vertex_count, uint32_t triangle_count, const float *vertices,
                               const int32_t *triangles, const float *normals, const float *uvs, uint32_t sub_mesh_count)
{
    return next_mesh_id++;
}

EXPORT void RoveFreeMesh(uint32_t mesh_id) {}
EXPORT void RoveDefineSubMesh(uint32_t mesh_id, uint32_t sub_mesh_index, uint32_t triangle_offset,
                              uint32_t triangle_count, uint32_t material) {}
EXPORT void RoveChangeSubMeshMaterial(uint32_t mesh_id, uint32_t sub_mesh_index, uint32_t material_id) {}
EXPORT void RoveSetMeshTransform(uint32_t mesh_id, const float *transform) {}

EXPORT uint32_t RoveAddMaterial(uint32_t type, rbool double_sided,
                                const float *coating_color, const float *coating_roughness, float coating_ior,
                                float coating_thickness,
                                const float *color, const float *roughness, const float *extra,
                                uint32_t map_flags,
                                const float *coating_color_bounds, const float *coating_color_scale,
                                float coating_color_brightness,
                                const float *coating_roughness_bounds, const float *coating_roughness_scale,
                                const float *color_bounds, const float *color_scale, float color_brightness,
                                float color_alpha,
                                const float *normal_bounds, const float *normal_scale, float normal_strength,
                                const float *roughness_bounds, const float *roughness_scale)
{
    return next_material_id++;
}

EXPORT void RoveSetMaterialType(uint32_t material_id, uint32_t type) {}
EXPORT void RoveSetMaterialDoubleSided(uint32_t material_id, rbool double_sided) {}
EXPORT void RoveSetMaterialCoatingColor(uint32_t material_id, const float *color) {}
EXPORT void RoveSetMaterialCoatingRoughness(uint32_t material_id, const float *roughness) {}
EXPORT void RoveSetMaterialCoatingIOR(uint32_t material_id, float ior) {}
EXPORT void RoveSetMaterialCoatingThickness(uint32_t material_id, float thickness) {}
EXPORT void RoveSetMaterialColor(uint32_t material_id, const float *color) {}
EXPORT void RoveSetMaterialRoughness(uint32_t material_id, const float *roughness) {}
EXPORT void RoveSetMaterialExtra(uint32_t material_id, uint32_t index, float extra) {}
EXPORT void RoveAddMaterialMapFlag(uint32_t material_id, uint32_t map_flag) {}
EXPORT void RoveRemoveMaterialMapFlag(uint32_t material_id, uint32_t map_flag) {}

EXPORT rbool RoveSetMaterialCoatingColorBounds(uint32_t material_id, const float *bounds) { return 1; }
EXPORT rbool RoveSetMaterialCoatingColorScale(uint32_t material_id, const float *scale) { return 1; }
EXPORT rbool RoveSetMaterialCoatingColorBrightness(uint32_t material_id, float brightness) { return 1; }
EXPORT rbool RoveSetMaterialCoatingRoughnessBounds(uint32_t material_id, const float *bounds) { return 1; }
EXPORT rbool RoveSetMaterialCoatingRoughnessScale(uint32_t material_id, const float *scale) { return 1; }
EXPORT rbool RoveSetCoatingColorAtlas(const uint8_t *atlas_data, uint32_t width, uint32_t height) { return 1; }
EXPORT rbool RoveSetCoatingRoughnessAtlas(const uint8_t *atlas_data, uint32_t width, uint32_t height) { return 1; }
EXPORT void RoveSetMaterialColorBounds(uint32_t material_id, const float *bounds) {}
EXPORT rbool RoveSetMaterialColorScale(uint32_t material_id, const float *scale) { return 1; }
EXPORT rbool RoveSetMaterialColorBrightness(uint32_t material_id, float brightness) { return 1; }
EXPORT rbool RoveSetMaterialColorAlpha(uint32_t material_id, float alpha) { return 1; }
EXPORT void RoveSetMaterialNormalBounds(uint32_t material_id, const float *bounds) {}
EXPORT rbool RoveSetMaterialNormalScale(uint32_t material_id, const float *scale) { return 1; }
EXPORT rbool RoveSetMaterialNormalStrength(uint32_t material_id, float strength) { return 1; }
EXPORT rbool RoveSetMaterialRoughnessBounds(uint32_t material_id, const float *bounds) { return 1; }
EXPORT rbool RoveSetMaterialRoughnessScale(uint32_t material_id, const float *scale) { return 1; }
EXPORT rbool RoveSetColorAtlas(const uint8_t *atlas_data, uint32_t width, uint32_t height) { return 1; }
EXPORT rbool RoveSetNormalAtlas(const uint8_t *atlas_data, uint32_t width, uint32_t height) { return 1; }
EXPORT rbool RoveSetRoughnessAtlas(const uint8_t *atlas_data, uint32_t width, uint32_t height) { return 1; }

EXPORT void RoveSetCameraApertureSize(float aperture_size) {}
EXPORT void RoveSetCameraFocalDepth(float focal_depth) {}
EXPORT void RoveSetCameraTransform(const float *transform) {}
EXPORT void RoveSetEnvironmentType(uint32_t type) {}
EXPORT void RoveSetSunDirection(const float *direction) {}
EXPORT void RoveSetSkyIntensity(float intensity) {}
EXPORT void RoveSetSunIntensity(float intensity) {}
EXPORT void RoveSetSunColor(const float *color) {}
EXPORT void RoveSetEnvironmentMap(const uint8_t *environment_map, uint32_t width, uint32_t height) {}
EXPORT void RoveSetEnvironmentProperties(float intensity, float rotation) {}
