/*
 * Holds PNG screenshot settings and turns them into text through an injected ISerializer, with the
 * JsonProperty names marking the private fields that form the payload. Callers use the setters to
 * pick camera sources, UI settings and the raycaster, then call Serialize, which refuses to run
 * unless at least one camera source is enabled. The main camera is written only when it is set and
 * the main camera is in use.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

public class PNGExportModel : IPNGExportModel
{
    [JsonProperty("screenshotSettings")]
    private ScreenshotSettings _screenshotSettings = new ScreenshotSettings();
    
    [JsonProperty("useHDRaycaster")]
    private bool _useHDRaycaster;
    
    [JsonProperty("uiSettings")]
    private ExportUISettings _exportUISettings;

    /// <summary>
    /// Without JsonProperty this private field stays out of the Json.NET output and is only used to
    /// produce it.
    /// </summary>
    private readonly ISerializer _serializer;

    public PNGExportModel(ISerializer serializer)
    {
        _serializer = serializer;
    }

    public string Serialize()
    {
        // If neither SetUseMainAuthoringCamera(true) nor SetUseUserAuthoringCameras(true) was
        // called, both flags are false and an exception is thrown before anything is serialized.
        if (!_screenshotSettings.UseClientCameras && !_screenshotSettings.UseMainCamera)
            throw new System.Exception("No camera selected to take a screenshot from.");
        
        return _serializer.Serialize(this, false, false);
    }
    
    public void SetUISettings(ExportUISettings exportUISettings)
    {
        _exportUISettings = exportUISettings;
    }
    
    public void SetUseHdRaycaster(bool useHdRaycaster)
    {
        _useHDRaycaster = useHdRaycaster;
    }

    public void SetExportCamera(IExportCamera exportCamera)
    {
        // The camera is stored even while the main camera flag is off, but
        // ShouldSerializeMainCamera keeps it out of the output in that case.
        _screenshotSettings.MainCamera = exportCamera;
    }

    public void SetCameraIdsBatches(List<List<string>> cameraIdBatches)
    {
        //Do nothing.
    }

    public void SetUseMainAuthoringCamera(bool useMainCamera)
    {
        _screenshotSettings.UseMainCamera = useMainCamera;
    }

    public void SetUseUserAuthoringCameras(bool useUserCameras)
    {
        _screenshotSettings.UseClientCameras = useUserCameras;
    }
    
    private class ScreenshotSettings
    {
        [JsonProperty("useClientCameras")]
        public bool UseClientCameras { get; set; }
    
        [JsonProperty("useMainCamera")]
        public bool UseMainCamera { get; set; }
        
        [JsonProperty("mainCamera")]
        public IExportCamera MainCamera { [UsedImplicitly] get; set; }
        
        /// <summary>
        /// Json.NET calls ShouldSerialize plus the property name to decide whether to write
        /// MainCamera: with UseMainCamera true and a camera set it is written, and with
        /// UseMainCamera false it is left out even if set.
        /// </summary>
        [UsedImplicitly]
        public bool ShouldSerializeMainCamera()
        {
            return MainCamera != null && UseMainCamera;
        }
    }
}
