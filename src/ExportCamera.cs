/*
 * Immutable camera description serialized to JSON through its four string-valued members only, so
 * vectors go through VectorUtils and floats use invariant culture (0.1 is written "0.1" whatever
 * the machine's locale).
 */
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class ExportCamera : IExportCamera{
    /// <summary>
    /// Set only by the constructor; left out of JSON by the opt-in mode, which writes the private
    /// string forms below instead.
    /// </summary>
    public Vector3 Translate { get; }
    public Vector3 Rotate { get; }
    public float HFov { get; }
    public float NearClipPlane { get; }

    [JsonProperty(PropertyName = "translate")]
    string TranslateString{
        get { return VectorUtils.VectorToString(Translate); }
    }

    [JsonProperty(PropertyName = "rotate")]
    string RotateString {
        get { return VectorUtils.VectorToString(Rotate); }
    }
    [JsonProperty(PropertyName = "hFov")]
    string HFovString {
        get { return HFov.ToString(CultureInfo.InvariantCulture); }
    }
    [JsonProperty(PropertyName = "nearClipPlane")]
    private string NearClipPlaneString {
        get { return NearClipPlane.ToString(CultureInfo.InvariantCulture); }
    }

    public ExportCamera(float hFov, float nearClip, Vector3 translate, Vector3 rotate) {
        HFov = hFov;   
        NearClipPlane = nearClip;
        Translate = translate;
        Rotate = rotate;
    }
}
