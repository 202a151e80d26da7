/*
 * Camera stored as XML attributes; the vector properties are ignored by the serializer and
 * round-trip through string forms that VectorUtils formats and parses.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlType(TypeName = "Camera")]
public class ExportCameraV4 : IExportCamera{
    [XmlAttribute("fov")]
    public float HFov { get; set; }
    [XmlAttribute("nearClipPlane")]
    public float NearClipPlane { get; set; }
    [XmlIgnore]
    public Vector3 Translate { get; private set; }

    [XmlAttribute("translate")]
    public string TranslateString {
        get { return VectorUtils.VectorToString(Translate);}
        // Setting the string replaces Translate with the parsed vector.
        set { Translate = VectorUtils.ParseVector3(value);}
    }
    
    [XmlIgnore]
    public Vector3 Rotate { get; private set; }
    
    [XmlAttribute("rotate")]
    public string RotateString {
        get { return VectorUtils.VectorToString(Rotate); }
        set { Rotate = VectorUtils.ParseVector3(value); }
    }

    [XmlAttribute("uid")]
    public string Uid { get; set; }
    [XmlAttribute("name")]
    public string Name { get; set; }

    /// <summary>
    /// Leaves Uid and Name null, so those attributes are omitted when serialized.
    /// </summary>
    public ExportCameraV4(float hFov, float nearClip, Vector3 translate, Vector3 rotate) {
        HFov = hFov;   
        NearClipPlane = nearClip;
        Translate = translate;
        Rotate = rotate;
        
    }

    /// <summary>
    /// Parameterless defaults: fov 45, near clip 0.1, zero vectors, and empty uid and name.
    /// </summary>
    ExportCameraV4() {
        Uid = string.Empty;
        Name = string.Empty;
        HFov = 45f;
        NearClipPlane = 0.1f;
        Translate = Vector3.zero;
        Rotate = Vector3.zero;
    }
}
