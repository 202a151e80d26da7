using UnityEngine;
using UnityEngine.EventSystems;

using LORREDOR.Displayer.Layers;

public class ManipGizmo : MonoBehaviour
{
	protected Transform m_transform;

	//	Called when the script is instancied
	public virtual void Awake() 
	{
		// Awake sets the gizmo layer before calling Deactivate.
		gameObject.layer = LayerDefines.manipGizmo;
		m_transform = transform;
		// Every gizmo starts hidden until Activate is called.
		Deactivate();
	}

	//	Called at the beggining of the movement
	//	return true : slate manipulation using gizmo  begins
	public virtual bool Activate()
	{
		gameObject.layer = LayerDefines.manipGizmo;
		gameObject.SetActive(true);
		return true;
	}

	//	Called at the end of the movement
	public virtual void Deactivate() 
	{
		// The layer and the active state change together, mirroring Activate.
		gameObject.layer = LayerDefines.invisible;
		gameObject.SetActive(false);
	}	

    public virtual bool IsActive()
    {
        return gameObject.activeSelf;
    }
}
