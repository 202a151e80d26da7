using UnityEngine;

/// <summary>
/// Base abstract class of all Camera navigation modes
/// </summary>
public abstract class CameraMode : MonoBehaviour
{
    protected CameraController m_cameraController;
    protected Transform m_transform;

    protected abstract void Update();

    public virtual void Enable()
    {
        // Toggling enabled starts or stops Unity's Update calls.
        enabled = true;
    }

    public virtual void Disable()
    {
        enabled = false;
    }

    /// <summary>
    /// Component's awake
    /// </summary>
    protected virtual void Awake()
    {
        // CameraController must be on this GameObject; if missing, an error is logged and the
        // field stays null.
        m_cameraController = GetComponent<CameraController>();
        if (m_cameraController == null)
        {
            Logger.LogError("Unable to find camera controller!\n");
        }

        m_transform = transform;
    }
}
