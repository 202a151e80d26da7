/*
 * Toggles image effects with Shift+Ctrl+G, switching the PostProcessVolume and the main camera's
 * rendering path together.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[RequireComponent(typeof(PostProcessVolume))]
public class PostProcessingSwitch : MonoBehaviour
{
    [Header("Shift+Ctrl+G To toggle ImageFX")]
    public bool imageFxActivated = false;

    private Camera mainCamera;

    private void Awake()
    {
        mainCamera = Camera.main;
    }

    void Update ()
    {
        // Fires when G is released while either Shift and either Control key are held.
        if (Input.GetKeyUp(KeyCode.G))
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    imageFxActivated = !imageFxActivated;
                }
            }
        }

        // Read as (renderingPath == Forward) == imageFxActivated, which is true only when the
        // camera disagrees with the flag, for example when the flag is on while the path is still
        // Forward. An inspector change to the flag is applied here as well.
        if (mainCamera.renderingPath == RenderingPath.Forward == imageFxActivated)
        {
            GetComponent<PostProcessVolume>().enabled = imageFxActivated;
            mainCamera.renderingPath = (imageFxActivated ? RenderingPath.DeferredShading : RenderingPath.Forward);
        }
    }
}
