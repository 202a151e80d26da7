/*
 * Builds the V4 XML request for a PNG export: a node document whose item list holds a guideline id
 * item under key "0" and the PNG export config item under key "1". The IPNGExportModel setters
 * write camera flags and camera id batches straight into the config item, while UI flags, the
 * raycaster choice and the authoring camera collect in a separate DocumentGlobalStates object.
 * That object is turned into text and stored, escaped, in the config item's globalStates only at
 * serialization, so the setters can be called in any order before Serialize.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LORREDOR.Common.Runtime.Serialization.Xml;

[XmlRoot("node")]
public class PNGExportModelV4 : ExportModelV4, IPNGExportModel
{
    private readonly guidelineIdItem _guidelineIdItem;
    private readonly exportPNGItem _exportPngItem;
    private readonly DocumentGlobalStates _documentGlobalStates = new DocumentGlobalStates();

    /// <summary>
    /// Adds the two items in a fixed order, guideline id first, and keeps references to them so the
    /// setters update the same objects that get serialized.
    /// </summary>
    private PNGExportModelV4()
    {
        _guidelineIdItem = new guidelineIdItem
        {
            key = "0", type = "int",
        };
        items.Add(_guidelineIdItem);

        _exportPngItem = new exportPNGItem
        {
            key = "1", type = "Guideline_Export_Config_PNG3D"
        };
        items.Add(_exportPngItem);
    }

    public void SetUseMainAuthoringCamera(bool useMainCamera)
    {
        // bool.ToString gives "True" or "False", so ToLower yields "true" or "false", which the
        // Val setter then passes through AddCData.
        _exportPngItem.shootMainAuthoringCamera.Val = useMainCamera.ToString().ToLower();
    }

    public void SetUseUserAuthoringCameras(bool useUserCameras)
    {
        _exportPngItem.shootUserAuthoringCamera.Val = useUserCameras.ToString().ToLower();
    }

    public void SetGuidelineId(string guidelineId)
    {
        // The id is stored as given, while the item's "int" type stays fixed from the constructor.
        _guidelineIdItem.val = guidelineId;
    }

    public void SetUISettings(ExportUISettings exportUISettings)
    {
        _documentGlobalStates.ShowGrid = exportUISettings.ShowGrid;
        _documentGlobalStates.ShowBackground = exportUISettings.ShowBackground;
        _documentGlobalStates.ShowNotes = exportUISettings.ShowNotes;
        _documentGlobalStates.ShowRulers = exportUISettings.ShowRulers;
    }

    public void SetUseHdRaycaster(bool useHdRaycaster)
    {
        _documentGlobalStates.UseHDRaycaster = useHdRaycaster;
    }

    public void SetExportCamera(IExportCamera exportCamera)
    {
        // The cast requires an ExportCameraV4, so any other IExportCamera implementation throws
        // InvalidCastException, and Uid and Name are then overwritten with a fixed view name.
        _documentGlobalStates.AuthoringCamera = (ExportCameraV4) exportCamera;
        _documentGlobalStates.AuthoringCamera.Uid = "Camera_Authoring_View";
        _documentGlobalStates.AuthoringCamera.Name = "Camera_Authoring_View";
    }

    public void SetCameraIdsBatches(List<List<string>> cameraIdsBatches)
    {
        // Batches are appended, so a second call keeps the earlier ones; for example
        // [["a","b"],["c"]] adds two batches holding two ids and one id.
        foreach (List<string> cameraIdBatch in cameraIdsBatches)
        {
            var cameraIdsBatch = new exportPNGItem.CameraIdsBatch(cameraIdBatch);
            _exportPngItem.cameraIdsBatches.Add(cameraIdsBatch);
        }
    }

    protected override string SerializeSubclass()
    {
        // Filling globalStates here, before the XML call, makes the nested document reflect the
        // latest setter values, and its angle brackets become &lt; and &gt; so it is carried as
        // text inside the config item.
        _exportPngItem.globalStates.Val = _documentGlobalStates.Serialize().Replace("<", "&lt;").Replace(">", "&gt;");
        return JXmlUtils.SerializeToString(this);        
    }

    public class ShootMainAuthoringCamera
    {
        [XmlText]
        public string Val 
        { 
            get => val; 
            set => val = AddCData(value); 
        }
        private string val { get; set; }
    }
    
    public class ShootUserAuthoringCamera
    {
        [XmlText]
        public string Val 
        { 
            get => val; 
            set => val = AddCData(value); 
        }
        private string val { get; set; }
    }
    
    [System.Serializable]
    public class exportPNGItem : item
    {   
        public ShootMainAuthoringCamera shootMainAuthoringCamera;
        public ShootUserAuthoringCamera shootUserAuthoringCamera;
        [XmlArray("cameraIdsBatches")]
        public List<CameraIdsBatch> cameraIdsBatches;

        public exportPNGItem()
        {
            shootMainAuthoringCamera = new ShootMainAuthoringCamera();
            shootUserAuthoringCamera = new ShootUserAuthoringCamera();
            cameraIdsBatches = new List<CameraIdsBatch>();
            globalStates = new GlobalStates();
        }
        
        /// <summary>
        /// Inside cameraIdsBatches each batch is written as a cameraIdsBatch element, with one
        /// cameraId element per id and no extra wrapper around the list.
        /// </summary>
        [XmlType(TypeName = "cameraIdsBatch")]
        public class CameraIdsBatch
        {
            [XmlElement("cameraId")]
            public List<string> cameraIds;
        
            /// <summary>
            /// XmlSerializer needs this parameterless constructor to create the type.
            /// </summary>
            public CameraIdsBatch()
            {
            }

            public CameraIdsBatch(List<string> cameraIds)
            {
                // Each id goes through AddCData into a new list, so later changes to the caller's
                // list do not reach the batch.
                this.cameraIds = cameraIds.Select(AddCData).ToList();
            }
        }
    }
}
