/*
 * Answers ray and sphere casts against the scene's custom colliders in two phases. A broad phase
 * walks the node tree from the scene manager's root, keeping nodes whose hierarchy box the ray or
 * swept sphere touches, then keeps only those of their colliders whose own box is also touched;
 * registered misc colliders skip this filtering. The narrow phase sends mesh colliders to
 * CustomMeshCollider's batched cast and tests the other colliders one by one, keeping the nearest
 * hit. One instance is exposed through GetInstance, and all casts reuse its working lists,
 * clearing them before use.
 */
using System.Collections.Generic;

using UnityEngine;

using LORREDOR;
using LORREDOR.Utils;
using LORREDOR.Collision;

// Debug Log


[AddComponentMenu("LORREDOR/Displayer/Managers/Collision manager")]
public class CollisionManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Start, not Awake, so a cast made before Start has run would find it null.
	/// </summary>
	private SceneManager m_sceneManager;

	/// <summary>
	/// Colliders added to every cast regardless of the node tree, without any bounding-box
	/// prefilter.
	/// </summary>
	private List<CustomCollider> m_miscColliders;
	/// <summary>
	/// Scratch buffers shared by the cast methods; each cast clears the ones it uses before filling
	/// them, so their contents reflect only the latest call.
	/// </summary>
	private List<Node>           m_hitNodes;
	private List<CustomCollider> m_collidersToTest;
	private List<CustomMeshCollider> m_meshCollidersToTest;
	private List<CustomCollider>     m_otherCollidersToTest;

	// Singleton
	private static CollisionManager m_instance;
	/// <summary>
	/// Returns the instance registered in Awake, or null if none has awoken yet.
	/// </summary>
	public static  CollisionManager GetInstance()
	{
		return m_instance;
	}

	// ================ PUBLIC FIELDS ============== //
	public List<CustomCollider> MiscColliders
	{
		get
		{
			return m_miscColliders;
		}
	}


	#region Unity Methods
	void Awake()
	{
		// Singleton
		if(m_instance != null)
		{
			// A second component is destroyed before it can overwrite m_instance, so the first one
			// keeps serving GetInstance.
			Logger.LogError("Collision manager must be a singleton!\n");
			Destroy(this);
			return;
		}

		m_instance = this;

		Logger.Log("Collision manager initialized\n", Logger.DebugMask.Initialization);

		// The lists are created here, so AddMiscCollider and the casts must not run before this
		// Awake.
		m_miscColliders = new List<CustomCollider>();
		m_hitNodes      = new List<Node>();
		m_collidersToTest = new List<CustomCollider>();

		m_meshCollidersToTest  = new List<CustomMeshCollider>();
		m_otherCollidersToTest = new List<CustomCollider>();
	}

	void Start()
	{
		m_sceneManager = SceneManager.GetInstance();
	}
	#endregion


	/// <summary>
	/// Draws the node's hierarchy box only when its id is non-negative and it is an Item whose
	/// IsLoaded is true; other nodes are skipped silently.
	/// </summary>
	public void DrawNodeAABB(Node node, ref Color color, bool debug)
	{
		if(node.m_id >= 0)
		{
			Item item = node as Item;
			if(item != null && item.IsLoaded)
			{
				var aabb = node.HierarchyAABB;
				LORREDOR.Utils.DrawUtils.DrawWorldBox(aabb.Extents, aabb.Center, color, true, debug);
			}
		}
	}
	/// <summary>
	/// Depth-first: draws the node, then each child from Children in order, all with the same
	/// color.
	/// </summary>
	private void DrawNodeAABBRecursively(Node node, ref Color color, bool debug)
	{
		this.DrawNodeAABB(node, ref color, debug);

		List<Node> children = node.Children;
		for(int i = 0; i < children.Count; i++)
		{
			this.DrawNodeAABBRecursively(children[i], ref color, debug);
		}
	}

	/// <summary>
	/// Duplicates are kept, so adding the same collider twice makes RayCast test it twice.
	/// </summary>
	public void AddMiscCollider(CustomCollider collider)
	{
		m_miscColliders.Add(collider);
	}
	/// <summary>
	/// List.Remove drops only the first matching entry, so a collider added twice stays registered
	/// once.
	/// </summary>
	public void RemoveMiscCollider(CustomCollider collider)
	{
		m_miscColliders.Remove(collider);
	}

	
	/// <summary>
	/// Adds the node when the ray meets its hierarchy box, then recurses into AllChildren; a missed
	/// box prunes the whole subtree, so descendants of a missed node are never collected.
	/// </summary>
	private void TestRayAABBIntersection(Node node, ref EisemannRay ray, List<Node> hitNodes)
	{
		var aabb = node.HierarchyAABB;
		if(Ray3AABB3Intersection.Test(ray, aabb.min, aabb.max))
		{
			hitNodes.Add(node);

			List<Node> children = node.AllChildren;
			for(int i = 0; i < children.Count; i++)
			{
				this.TestRayAABBIntersection(children[i], ref ray, hitNodes);
			}
		}
	}

	/// <summary>
	/// Same pruning walk as the ray version but with a swept sphere, and it descends through
	/// Children rather than AllChildren.
	/// </summary>
	private void TestMovingSphereAABBIntersection(Node node, ref Ray ray, float sphereRadius, List<Node> hitNodes)
	{
		var aabb = node.HierarchyAABB;
		if(MathUtils.DoMovingSphereAABBIntersect(sphereRadius, ray, aabb))
		{
			hitNodes.Add(node);

			List<Node> children = node.Children;
			for(int i = 0; i < children.Count; i++)
			{
				this.TestMovingSphereAABBIntersection(children[i], ref ray, sphereRadius, hitNodes);
			}
		}
	}

	/// <summary>
	/// Adds every listed node and all descendants reached through Children, with no box test;
	/// Contains skips nodes already collected, at a linear cost per check.
	/// </summary>
	private void TestNodes(List<Node> testNodes, List<Node> hitNodes)
	{
		foreach(Node node in testNodes)
		{
			if(!hitNodes.Contains(node))
			{
				hitNodes.Add(node);
			}
			TestNodes(node.Children, hitNodes);
		}
	}
	
	/// <summary>
	/// Returns the nearest hit across scene and misc colliders; hitInfo starts from Reset's
	/// infinite distance and is meaningful only when true is returned.
	/// </summary>
	public bool RayCast(Ray ray, out CustomRaycastHit hitInfo, float distance, int layerMask, bool testMovingObjects = false)
	{
		EisemannRay eisemannRay = new EisemannRay(ray);
			hitInfo = new CustomRaycastHit();
			hitInfo.Reset();
			m_hitNodes.Clear();
			m_meshCollidersToTest.Clear();
			m_otherCollidersToTest.Clear();

		bool hasHit = false;

		// Parcours des noeuds de la scène qui ont pu être touchés
		List<Node> rootNodeChildren = m_sceneManager.GetRootNode().AllChildren;
		for(int i = 0; i < rootNodeChildren.Count; i++)
		{
			this.TestRayAABBIntersection(rootNodeChildren[i], ref eisemannRay, m_hitNodes);
		}
		// Selected nodes and their descendants join the candidates only when the caller asks for
		// moving objects and the manipulation manager reports dragging enabled.
		if(testMovingObjects && ManipulationsManager.GetInstance().IsDragEnabled)
		{
			this.TestNodes(ManipulationsManager.GetInstance().SelectedNodes, m_hitNodes);
		}

		if(m_hitNodes.Count > 0)
		{
			m_collidersToTest.Clear();

			// Récupération des colliders des noeuds pouvant être touchés
			for(int i = 0; i < m_hitNodes.Count; i++)
			{
				Node node = m_hitNodes[i];

				// On ignore les noeuds qui n'ont plus d'asset associé
				if(node.AssetTransform == null)
				{
					continue;
				}

				// GetComponentsInChildren also collects colliders on the asset's descendants, so
				// nested colliders are tested too.
				CustomCollider[] colliders = node.AssetTransform.GetComponentsInChildren<CustomCollider>();
				// On ignore les noeuds qui n'ont pas de collider associé
				if(colliders == null || colliders.Length == 0)
				{
					continue;
				}

				// Test des AABB de chaque collider.
				for(int j = 0; j < colliders.Length; j++)
				{
					CustomCollider collider = colliders[j];
					// A hit on the node's hierarchy box does not mean each of its colliders is
					// hit, so each collider's own box is checked as a second filter.
					if(Ray3AABB3Intersection.Test(eisemannRay, collider.AABB.min, collider.AABB.max))
					{
						m_collidersToTest.Add(collider);
					}
				}
			}

			// Parcours des colliders et tests d'intersection
			if(m_collidersToTest.Count > 0)
			{
				// On sépare les meshCollider des autres pour pouvoir effectuer de l'optimisation par job en parallèle
				for(int i = 0; i < m_collidersToTest.Count; i++)
				{
					CustomCollider collider = m_collidersToTest[i];
					if(collider is CustomMeshCollider)
					{
						m_meshCollidersToTest.Add(collider as CustomMeshCollider);
					}
					else
					{
						m_otherCollidersToTest.Add(collider);
					}
				}
			}
		}

		if(m_miscColliders.Count > 0)
		{
			// On sépare les meshCollider des autres pour pouvoir effectuer de l'optimisation par job en parallèle
			for(int i = 0; i < m_miscColliders.Count; i++)
			{
				CustomCollider collider = m_miscColliders[i];
				if(collider is CustomMeshCollider)
				{
					m_meshCollidersToTest.Add(collider as CustomMeshCollider);
				}
				else
				{
					m_otherCollidersToTest.Add(collider);
				}
			}
		}

		// The batched mesh cast writes hitInfo directly; its hit distance becomes the baseline
		// that the other colliders must beat.
		if(m_meshCollidersToTest.Count > 0 && CustomMeshCollider.RayCast(m_meshCollidersToTest.ToArray(), ray, out hitInfo, distance, layerMask))
		{
			hasHit = true;
		}

		if(m_otherCollidersToTest.Count > 0)
		{
			for(int i = 0; i < m_otherCollidersToTest.Count; i++)
			{
				CustomCollider collider = m_otherCollidersToTest[i];
				CustomRaycastHit currentHitInfo;
				if(collider != null && collider.RayCast(ray, out currentHitInfo, distance, layerMask))
				{
					// Keeps the nearest hit: a mesh hit at 4 and a collider hit at 2.5 leave 2.5;
					// on a tie the earlier hit stays because the comparison is strict.
					if(!hasHit || currentHitInfo.distance < hitInfo.distance)
					{
						hasHit = true;
						hitInfo = currentHitInfo;
					}
				}
			}
		}

		return hasHit;
	}

	/// <summary>
	/// Casts against one node's colliders only, with no tree walk and no misc colliders; a null
	/// node or one without an asset returns false straight away.
	/// </summary>
	public bool RayCast(Node node, Ray ray, out CustomRaycastHit hitInfo, float distance, int layerMask)
	{
		hitInfo = new CustomRaycastHit();
		hitInfo.Reset();

		if(node == null || node.AssetTransform == null)
		{
			return false;
		}

		m_collidersToTest.Clear();
		bool hasHit = false;

		CustomCollider[] colliders = node.AssetTransform.GetComponentsInChildren<CustomCollider>();
		if(colliders != null && colliders.Length != 0)
		{
			EisemannRay eisemannRay = new EisemannRay(ray);
			for(int j = 0; j < colliders.Length; j++)
			{
				CustomCollider collider = colliders[j];
				if(Ray3AABB3Intersection.Test(eisemannRay, collider.AABB.min, collider.AABB.max))
				{
					m_collidersToTest.Add(collider);
				}
			}
		}

		if(m_collidersToTest.Count > 0)
		{
			// Cleared only inside this branch, so the split lists are touched only when some
			// collider's box was hit.
			m_meshCollidersToTest.Clear();
			m_otherCollidersToTest.Clear();

			// On sépare les meshCollider des autres pour pouvoir effectuer de l'optimisation par job en parallèle
			for(int i = 0; i < m_collidersToTest.Count; i++)
			{
				CustomCollider collider = m_collidersToTest[i];
				if(collider is CustomMeshCollider)
				{
					m_meshCollidersToTest.Add(collider as CustomMeshCollider);
				}
				else
				{
					m_otherCollidersToTest.Add(collider);
				}
			}

			if(m_meshCollidersToTest.Count > 0 && CustomMeshCollider.RayCast(m_meshCollidersToTest.ToArray(), ray, out hitInfo, distance, layerMask))
			{
				hasHit = true;
			}

			if(m_otherCollidersToTest.Count > 0)
			{
				for(int i = 0; i < m_otherCollidersToTest.Count; i++)
				{
					CustomCollider collider = m_otherCollidersToTest[i];

					CustomRaycastHit currentHitInfo;
					if(collider != null && collider.RayCast(ray, out currentHitInfo, distance, layerMask))
					{
						if(!hasHit || currentHitInfo.distance < hitInfo.distance)
						{
							hasHit = true;
							hitInfo = currentHitInfo;
						}
					}
				}
			}
		}

		return hasHit;
	}

	/// <summary>
	/// Static helper needing no instance: gathers the ray's triangle hits on the mesh placed by
	/// transform, sorts them by distance and returns the nearest, failing if it lies beyond
	/// distance.
	/// </summary>
	public static bool RayCast(Mesh mesh, Transform transform, Ray ray, out MathUtils.Triangle3InterInfo hitInfo, float distance)
	{
		hitInfo = default(MathUtils.Triangle3InterInfo);

		int     [] triangles   = mesh.triangles;
		Vector3 [] vertices    = mesh.vertices;


		// Job pour résolution en parallèle
			MathUtils.Triangle3InterInfo [] results;
			MathUtils.GetRay3MeshIntersection(ray, transform, triangles, vertices, 0, triangles.Length, true, out results);

		if(results != null && results.Length > 0)
		{
			if(results.Length > 1)
			{
				// Sorts by ascending distance; hits at 5, 2 and 9 become 2, 5, 9.
				System.Array.Sort(results, (hitInfo1, hitInfo2) => { return (hitInfo1.distance < hitInfo2.distance) ? -1 : (hitInfo1.distance > hitInfo2.distance) ? 1 : 0; });
			}

			hitInfo = results[0];
			// Only the nearest hit is checked against the limit: with the example above, a limit
			// of 3 returns true at 2, while a limit of 1 returns false with hitInfo still holding
			// the hit at 2.
			if(hitInfo.distance > distance)
			{
				return false;
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Works like RayCast but sweeps a sphere along the ray and tests only mesh colliders; non-mesh
	/// colliders found by the broad phase are dropped, and the root walk uses Children rather than
	/// AllChildren.
	/// </summary>
	public bool SphereCast(Ray ray, float radius, out CustomRaycastHit hitInfo, float distance, int layerMask)
	{
		hitInfo = new CustomRaycastHit();
		m_hitNodes.Clear();
		m_meshCollidersToTest.Clear();

		// Parcours des noeuds de la scène qui ont pu être touchés
		List<Node> children = m_sceneManager.GetRootNode().Children;
		for(int i = 0; i < children.Count; i++)
		{
			this.TestMovingSphereAABBIntersection(children[i], ref ray, radius, m_hitNodes);
		}

		if(m_hitNodes.Count > 0)
		{
			m_collidersToTest.Clear();

			// Récupération des colliders des noeuds pouvant être touchés
			for(int i = 0; i < m_hitNodes.Count; i++)
			{
				Node node = m_hitNodes[i];

				// On ignore les noeuds qui n'ont plus d'asset associé
				if(node.AssetTransform == null)
				{
					continue;
				}

				CustomCollider[] colliders = node.AssetTransform.GetComponentsInChildren<CustomCollider>();
				// On ignore les noeuds qui n'ont pas de collider associé
				if(colliders == null || colliders.Length == 0)
				{
					continue;
				}

				// Test des AABB de chaque collider.
				for(int j = 0; j < colliders.Length; j++)
				{
					CustomCollider collider = colliders[j];
					// Each collider box is checked against the swept sphere as well, not just the
					// node's hierarchy box.
					if(MathUtils.DoMovingSphereAABBIntersect(radius, ray, collider.AABB))
					{
						m_collidersToTest.Add(collider);
					}
				}
			}

			// Parcours des colliders et tests d'intersection
			if(m_collidersToTest.Count > 0)
			{
				for(int i = 0; i < m_collidersToTest.Count; i++)
				{
					CustomCollider collider = m_collidersToTest[i];
					if(collider is CustomMeshCollider)
					{
						m_meshCollidersToTest.Add(collider as CustomMeshCollider);
					}
				}
			}
		}

		// MiscColliders handling
		if(m_miscColliders.Count > 0)
		{
			// On sépare les meshCollider des autres pour pouvoir effectuer de l'optimisation par job en parallèle
			for(int i = 0; i < m_miscColliders.Count; i++)
			{
				CustomCollider collider = m_miscColliders[i];
				if(collider is CustomMeshCollider)
				{
					m_meshCollidersToTest.Add(collider as CustomMeshCollider);
				}
			}
		}

		// The result comes entirely from the batched mesh cast, which also writes hitInfo.
		if(m_meshCollidersToTest.Count > 0 && CustomMeshCollider.SphereCast(m_meshCollidersToTest.ToArray(), ray, radius, out hitInfo, distance, layerMask))
		{
			return true;
		}

		return false;
	}
}
