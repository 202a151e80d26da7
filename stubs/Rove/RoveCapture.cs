// Stand-in for the Rove HD renderer: where RoveAPI.RenderImageToFile puts its frames (under persistentDataPath/RoveRenders/).
using UnityEngine;

public class RoveCapture : MonoBehaviour
{
    public string rendering_directory = "Renders";
}
