/*
 * Maps camera records to and from XML: a cameras root wraps a list of Camera elements whose ids,
 * field of view, near clip and vectors are stored as attributes. The vectors live in Vector3
 * properties, and string wrapper properties convert them through VectorUtils when the XML is read
 * or written.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("cameras")]
public class SourceCameras
{
    [XmlArray(ElementName = "list")]
    public List<SourceCamera> List = new List<SourceCamera>();

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create the root before it fills
    /// List.
    /// </summary>
    public SourceCameras()
    {
        
    }
}

[XmlType(TypeName = "Camera")]
public class SourceCamera : ICameraBase
{
    [XmlAttribute("uid")]
    public string Uid;
    [XmlAttribute("name")]
    public string Name;
    [XmlAttribute("fov")]
    public float HFov { get; set; }
    [XmlAttribute("nearClipPlane")]
    public float NearClipPlane { get; set; }

    [XmlIgnore]
    public Vector3 Translate { get; private set; }
    /// <summary>
    /// Serialized form of Translate; setting it during deserialization parses the attribute text
    /// into the vector.
    /// </summary>
    [XmlAttribute("translate")]
    public string TranslateString
    {
        get { return VectorUtils.VectorToString(Translate); }
        set { Translate = VectorUtils.ParseVector3(value); }
    }

    [XmlIgnore]
    public Vector3 Rotate { get; private set; }
    [XmlAttribute("rotate")]
    public string RotateString
    {
        get { return VectorUtils.VectorToString(Rotate); }
        set { Rotate = VectorUtils.ParseVector3(value); }
    }

    public SourceCamera(string id, string name, float hFov, float nearClip, Vector3 translate, Vector3 rotate)
    {
        Uid = id;
        Name = name;
        HFov = hFov;
        NearClipPlane = nearClip;
        Translate = translate;
        Rotate = rotate;
    }

    /// <summary>
    /// These defaults stay in place when attributes are missing from the XML, so a missing fov
    /// leaves 45.
    /// </summary>
    public SourceCamera()
    {
        Uid = string.Empty;
        Name = string.Empty;
        HFov = 45;
        NearClipPlane = 0.1f;
        Translate = Vector3.zero;
        Rotate = Vector3.zero;
    }
}
