/*
 * Keeps a three-arrow move gizmo sized and placed on a node while that node is dragged. Activate
 * follows the manipulation manager's drag reference node, and Deactivate turns the arrows off and
 * clears that node. Update runs only while the component is enabled and keeps the gizmo at the
 * node's anchor and rotation. It also sets the scale so the gizmo keeps the same size on screen.
 */
using UnityEngine;

using LORREDOR.Displayer.Layers;

//	Used for slate movement
[AddComponentMenu("LORREDOR/Displayer/Scene/ManipGizmos/MoveGizmo")]
public class MoveGizmo : ManipGizmo 
{
	//==============================================================

	public float		m_pixelSize = 200f;

	/// <summary>
	/// Found in Start, not Awake, so the Deactivate call that base.Awake makes does nothing here;
	/// Start calls Deactivate again once the arrows exist.
	/// </summary>
	HUDArrowRenderer[]	m_arrowRenderers;
	Camera				m_camera;
	Node				m_nodeToFollow;

	private static MoveGizmo m_instance;

	//==============================================================

	public static MoveGizmo GetInstance()
	{
		return m_instance;
	}

	public override void Awake()
	{
		base.Awake();
		if (m_instance == null)
		{
			m_instance = this;
		}
		else
		{
			Logger.LogError("Move gizmo must be a singleton!\n");
		}
	}

	public void Start()
	{
		m_arrowRenderers = GetComponentsInChildren<HUDArrowRenderer>();
		if (m_arrowRenderers != null)
		{
			if (m_arrowRenderers.Length != 3)
			{
				Logger.LogError("Move gizmo should have 3 arrow renderers\n");
			}
		}
		else
		{
			Logger.LogError("Unable to find any arrow \n");
		}

		Deactivate();
		m_camera = CameraController.Main.Camera;
	}

	//==============================================================

	public void Update()
	{
		if (m_arrowRenderers == null)
		{
			enabled = false;
		}

		float z = m_camera.nearClipPlane;

		// World length that m_pixelSize pixels cover on the near clip plane. It is stored in every
		// component, and only x is read below.
		Vector3 xAxis = (m_camera.ScreenToWorldPoint(new Vector3(m_pixelSize, 0, z)) - m_camera.ScreenToWorldPoint(new Vector3(0, 0, z))).magnitude * Vector3.one;

		// Scales that near-plane length out to the gizmo's distance so it keeps a fixed size on
		// screen. For example, with near 0.3, 200 px spanning 0.06 units and the gizmo 10 units
		// away, the result is 0.06 × 10 / 0.3 = 2.
		float currentRadius = xAxis.x * (m_transform.position - m_camera.transform.position).magnitude / z;

		m_transform.localScale = currentRadius*Vector3.one;
        m_transform.position = m_nodeToFollow.GetAnchor();
		m_transform.rotation = m_nodeToFollow.Transform.rotation;
    }

	//==============================================================

	public override bool Activate()
	{
		if (ManipulationsManager.GetInstance().DragReferenceNode == null)
		{
			return false;
		}

		m_nodeToFollow = ManipulationsManager.GetInstance().DragReferenceNode;
		if (m_arrowRenderers != null)
		{
			// Runs one Update first so the scale and position are right before the arrows are
			// shown.
			Update();
			for (int i = 0; i < m_arrowRenderers.Length; ++i)
			{
				m_arrowRenderers[i].IsEnabled = true;
			}
			gameObject.layer = LayerDefines.manipGizmo;
			enabled = true;
			return true;
		}
		return false;
	}

	public override void Deactivate()
	{
		if (m_arrowRenderers != null)
		{
			for (int i = 0; i < m_arrowRenderers.Length; ++i)
			{
				m_arrowRenderers[i].IsEnabled = false;
			}
			m_nodeToFollow = null;
			gameObject.layer = LayerDefines.invisible;
			enabled = false;
		}
	}
}
