// Stand-in for the Rove HD renderer: the path-traced camera. It counts render loops (one a frame while enabled, restarting
// when the camera moves) as the renderer would, but renders nothing: the image stays blank.
using UnityEngine;
using UnityEngine.UI;

public class RoveCamera : MonoBehaviour
{
    public enum Size
    {
        ImageSize,
        ScreenSize,
        CustomSize
    }

    [System.Serializable]
    public class RoveImageSettings
    {
        public uint tonemap = 1;
        public float gamma = 2.2f;
        public float exposure = 1f;
        public float contrast = 1f;
        public float saturation = 1f;
        public float brightness = 1f;

        public RoveImageSettings()
        {
        }

        public RoveImageSettings(RoveCamera camera)
        {
            exposure = camera.image_exposure;
            contrast = camera.image_contrast;
            saturation = camera.image_saturation;
            brightness = camera.image_brightness;
        }
    }

    public float field_of_view = 60f;
    public float aperture_size = 0f;
    public float focal_depth = 1f;

    public float image_exposure = 1f;
    public float image_contrast = 1f;
    public float image_saturation = 1f;
    public float image_brightness = 1f;

    public bool doRoveUpdate = true;
    public bool blitToScreen = true;
    public RawImage rawImage;
    public Size sizeSelector = Size.ScreenSize;
    public int customWidth = 640;
    public int customHeight = 480;

    public int RenderLoopCount { get; private set; }
    public float RenderTime { get; private set; }

    public string RenderTimeString
    {
        get
        {
            int seconds = Mathf.FloorToInt(RenderTime);
            return (seconds / 60) + ((seconds % 60) < 10 ? ":0" : ":") + (seconds % 60);
        }
    }

    public void SetCameraApertureSize(float size)
    {
        aperture_size = size;
        ResetRender();
    }

    public void SetCameraFocalDepth(float depth)
    {
        focal_depth = depth;
        ResetRender();
    }

    public void SetImageProperties(RoveImageSettings settings)
    {
        image_exposure = settings.exposure;
        image_contrast = settings.contrast;
        image_saturation = settings.saturation;
        image_brightness = settings.brightness;
    }

    /// <summary>Applies the image_* settings (tone mapping is applied to the accumulated image, the render goes on).</summary>
    public void RefreshSettings()
    {
        SetImageProperties(new RoveImageSettings(this));
    }

    void ResetRender()
    {
        RenderLoopCount = 0;
        RenderTime = 0f;
    }

    void Update()
    {
        if (transform.hasChanged)
        {
            // the camera moved: the renderer takes the new view and starts accumulating again
            transform.hasChanged = false;
            ResetRender();
        }
        if (doRoveUpdate)
        {
            RenderLoopCount++;
            RenderTime += Time.deltaTime;
        }
    }
}
