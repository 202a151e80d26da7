/*
 * While enabled, pulls the assigned camera's far clip plane in to just beyond this object's local
 * depth, and puts the saved distance back on disable.
 */
using UnityEngine;

public class CameraFarClipper : MonoBehaviour
{
    [SerializeField]
    private Camera mainCamera;
    private float initCameraFar = 1000f;

    void OnEnable()
    {
        if(mainCamera == null)
        {
            Debug.LogError("No camera assigned for splash screen");
            return;
        }

        initCameraFar = mainCamera.farClipPlane;
        // Example: a local z of 5 gives a far plane of 5.1.
        mainCamera.farClipPlane = this.transform.localPosition.z + 0.1f;
    }

    void Update()
    {

    }

    void OnDisable()
    {
        if (mainCamera == null)
        {
            return;
        }
        mainCamera.farClipPlane = initCameraFar;
    }
}
