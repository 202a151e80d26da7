using System.Collections.Generic;
using LORREDOR.Displayer.Layers;
using UnityEngine;

/// <summary>
/// Puts registered objects on cull layers by their projected size, so small objects are culled
/// nearer to the camera.
/// </summary>
public class ContributionCullingManager : MonoBehaviour
{
	// constants
	public LayerMask m_defaultLayer;		// default layer where objects will be drawn
	public LayerMask m_firstCullLayer;		// first cull layer checked

	// attributes
	public float m_cullRatio = 0.01f;						// min ratio between contribution and render resolution (0.01f == 1% of my render distance should be useful)
	public float m_maxCullingDistance = 50.0f;				// max distance we'll cull objects at
	public int m_cullLayersCount = 3;
	private List<Transform> m_registeredObjects;			// objects managed by culling script
	float m_lastKnownFov;									// last cached fov value
	float m_lastKnownCullRatio;								// last known ratio
	float m_lastKnownMaxCullingDistance;					// last cached max culling distance
	float m_invTanFovCullRatio = 1.0f;						// inv tangent of fov/2 multiplied by cullRatio
	float[] m_cullingDistances;								// default distances between layers
	float[] m_defaultCullingDistances;						// distances defined in unity
	int m_firstCullLayerIndex;
	int m_defaultLayerIndex;
	Camera m_camera;										// camera that will cull our objects
	private bool m_cullingEnabled = true;

	// singleton
	private static ContributionCullingManager m_instance;
	public static ContributionCullingManager GetInstance() { return m_instance; }

	public void Awake()
	{
		// first we init our singleton
		if (m_instance != null)
		{
			Logger.LogError("Contribution culling manager must be a singleton!\n");
			Destroy(this);
			return;
		}

		m_instance = this;
		Logger.Log("Contribution culling manager initialized\n");

		// init our container
		m_registeredObjects = new List<Transform>();

		// prepare our cull requests
		m_cullingDistances = new float[32];
		m_defaultCullingDistances = new float[32];

		// compute our first layer
		m_firstCullLayerIndex = Mathf.RoundToInt(Mathf.Log((int)m_firstCullLayer) / Mathf.Log(2.0f));
		m_defaultLayerIndex = Mathf.RoundToInt(Mathf.Log(m_defaultLayer) / Mathf.Log(2.0f));

		// get camera and enable spherical computation mode
		m_camera = Camera.main;
		// Spherical mode measures cull distances from the camera position instead of along its
		// view axis.
		m_camera.layerCullSpherical = true;

		// enable culling
		EnableCulling(true);
	}

	public void LateUpdate()
	{
		// we've changed our fov, cull ratio or max distance, we need to do a full refresh
		if (m_lastKnownFov != m_camera.fieldOfView ||
			m_lastKnownCullRatio != m_cullRatio ||
			m_lastKnownMaxCullingDistance != m_maxCullingDistance)
		{
			RefreshCulling();
		}
	}

	public void Register(Transform obj)
	{
		if (m_registeredObjects.Contains(obj) == false)
		{
			m_registeredObjects.Add(obj);
			RefreshCullingOnObject(obj);
		}
	}

	public void Unregister(Transform obj)
	{
		if (m_registeredObjects.Contains(obj))
		{
			obj.gameObject.layer = m_defaultLayerIndex;
			m_registeredObjects.Remove(obj);
		}
	}

	public void RefreshCulling()
	{
		// cache our last known values
		m_lastKnownMaxCullingDistance = m_maxCullingDistance;
		m_lastKnownCullRatio = m_cullRatio;
		m_lastKnownFov = m_camera.fieldOfView;

		// compute constant part of our equation
		m_invTanFovCullRatio = 1.0f / Mathf.Tan(m_camera.fieldOfView / 2.0f * Mathf.PI / 180.0f) / m_lastKnownCullRatio;

		// set furthest distance for our layers
		m_cullingDistances[m_firstCullLayerIndex + m_cullLayersCount - 1] = m_lastKnownMaxCullingDistance;

		for (int i = m_firstCullLayerIndex + m_cullLayersCount - 2; i >= m_firstCullLayerIndex; --i)
			m_cullingDistances[i] = m_cullingDistances[i + 1] / 2f;

		// push our distances to the camera
		if (m_cullingEnabled)
			m_camera.layerCullDistances = m_cullingDistances;

		// refresh all our objects
		for (int i = m_registeredObjects.Count - 1; i >= 0; --i)
			RefreshCullingOnObject(m_registeredObjects[i]);
	}

	public void EnableCulling(bool state)
	{
		m_cullingEnabled = state;

		if (m_cullingEnabled)
		{
			RefreshCulling();
			m_camera.layerCullDistances = m_cullingDistances;
		}
		else
			m_camera.layerCullDistances = m_defaultCullingDistances;
	}

	void RefreshCullingOnObject(Transform obj)
	{
		if (obj == null)
			return;

		int layerIndex = m_defaultLayerIndex;
		
		float dist = ComputeCullingDistance (obj);

		// Objects with no mesh keep the default layer.
		if (dist > 0)
		{
			for (int i = m_firstCullLayerIndex; i < m_firstCullLayerIndex + m_cullLayersCount; ++i)
			{
				// Picks the nearest layer whose limit exceeds the distance. Example: an extent of
				// 0.1 × 173.2 ≈ 17.3 lands on the 25 layer. Beyond every limit, the object stays
				// on the default layer and is never culled.
				if (dist < m_cullingDistances[i])
				{
					layerIndex = i;
					break;
				}
			}
		}

		// Objects on an invisible layer go to camRaycastInvisible instead of a cull layer.
		if (LayerVisibility.IsInvisibleLayer(obj.gameObject.layer))
			obj.gameObject.layer = LayerDefines.camRaycastInvisible;
		else
			obj.gameObject.layer = layerIndex;
	}

	float ComputeCullingDistance(Transform obj)
	{
		var meshFilter = obj.GetComponent<MeshFilter>();
		if (meshFilter != null)
		{
			Mesh mesh = meshFilter.sharedMesh;
			return Mathf.Max( mesh.bounds.extents.x * obj.localScale.x, mesh.bounds.extents.y * obj.localScale.y, mesh.bounds.extents.z * obj.localScale.z) * m_invTanFovCullRatio;
		}
		// Objects without a MeshFilter leave the managed list and are put back on the default
		// layer.
		Unregister(obj);
		return -1f;
	}
}
