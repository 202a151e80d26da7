/// <summary>
/// Holds one shot's output file name; the nested Orientation enum is reused by the guideline and
/// thumbnail shoot settings.
/// </summary>
public class CameraSettingBase : ICamSettings
{
    public string FileName { get; set; }

    public enum Orientation
    {
        Perspective,
        Oblique,
        Front,
        Back,
        Left,
        Right,
        Up,
        Down
    }

    public CameraSettingBase(string filename)
    {
        FileName = filename;
    }
}
