/*
 * Extends the document view states with blueprint export settings, and can be built by copying an
 * existing DocumentGlobalStates.
 */
using System.Xml.Serialization;

public class BlueprintGlobalStates : DocumentGlobalStates { 
    [XmlElement("blueprintExportConfig")]
    public ExportConfigInfo BlueprintExportConfig;

    public BlueprintGlobalStates() { }

    /// <summary>
    /// Copies each base field after the base constructor has set its defaults; SelectedItems ends
    /// up as the same list object, not a copy.
    /// </summary>
    public BlueprintGlobalStates(DocumentGlobalStates globalStates) {
        ShowGrid = globalStates.ShowGrid;
        ShowBackground = globalStates.ShowBackground;
        ShowNotes = globalStates.ShowNotes;
        ShowRulers = globalStates.ShowRulers;
        UseHDRaycaster = globalStates.UseHDRaycaster;
        AuthoringCamera = globalStates.AuthoringCamera;
        SelectedItems = globalStates.SelectedItems;
    }

    public class ExportConfigInfo {
        [XmlElement("exportedItems")]
        public BlueprintExportedItemTypes ExportedItemTypes;
        [XmlElement("exportModules")]
        public bool ExportModules;
        [XmlElement("useShadeIndexedCaption")]
        public bool UseShadeIndexedCaption;
    }
}
