/*
 * Base for modes that UIModeManager switches; Enable and Disable toggle enabled, so Update runs
 * only while active.
 */
using UnityEngine;

public abstract class UIMode : MonoBehaviour
{
    protected abstract void Update();
    public abstract void SetManipMode(ManipMode manipMode);

    protected virtual void Awake()
    {

    }

    public virtual void Enable()
    {
        enabled = true;
    }

    public virtual void Disable()
    {
        enabled = false;
    }
}
