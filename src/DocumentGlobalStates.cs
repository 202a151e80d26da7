/*
 * Holds document view flags, the authoring camera and the selected item ids, and writes them as an
 * XML fragment rooted at sceneGlobalStatesOverrides.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[XmlInclude(typeof(BlueprintGlobalStates))]
public class DocumentGlobalStates {
    [XmlElement("showGrid")]
    public bool ShowGrid;
    [XmlElement("showBackground")]
    public bool ShowBackground;
    [XmlElement("showNotes")]
    public bool ShowNotes;
    [XmlElement("showRulers")]
    public bool ShowRulers;
    [XmlElement("useHDRaycaster")]
    public bool UseHDRaycaster;
    [XmlElement("authoringCamera")]
    public ExportCameraV4 AuthoringCamera;
    [XmlElement("selectedItems")]
    public string SelectedItemsString {
        // Yields "3;7" for ids 3 and 7; a null or empty list gives null, so the element is left
        // out.
        get {
            return (SelectedItems != null && SelectedItems.Count > 0) ? string.Join(";", SelectedItems) : null;
        }
        set {
            // Null or empty text leaves SelectedItems unchanged; any piece that is not an integer,
            // including the empty piece after a trailing ";", sets the whole list to null.
            if (!string.IsNullOrEmpty(value)) {
                try {
                    SelectedItems = value.Split(';').Select(int.Parse).ToList();
                }
                catch (System.Exception) {
                    Logger.LogError("Unable to parse integers from string : " + value);
                    SelectedItems = null;
                }
            }
        }
    }
    [XmlIgnore]
    public List<int> SelectedItems = new List<int>();

    /// <summary>
    /// Defaults: no grid; background, notes and rulers shown; no camera and no selection, replacing
    /// the list from the field initializer.
    /// </summary>
    public DocumentGlobalStates() {
        ShowGrid = false;
        ShowBackground = true;
        ShowNotes = true;
        ShowRulers = true;
        AuthoringCamera = null;
        SelectedItems = null;
    }

    public string Serialize() {
        var strWriter = new StringBuilder();
        var xmlW = XmlWriter.Create(strWriter, new XmlWriterSettings() {
            OmitXmlDeclaration = true
        });
       XmlSerializerNamespaces ns=new XmlSerializerNamespaces();
        // Mapping the empty prefix to the empty namespace keeps the xsi and xsd namespace
        // declarations off the root element.
        ns.Add("","");
        var xmlSerializer=new XmlSerializer(typeof(DocumentGlobalStates),new XmlRootAttribute("sceneGlobalStatesOverrides"));
        xmlSerializer.Serialize(xmlW,this, ns);
        return strWriter.ToString();
    }
}
