/*
 * Wraps a MeshFilter together with its transform, mesh and CustomMeshCollider, and caches the
 * mesh's vertex array.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;


using LORREDOR.Displayer.Commands;
using LORREDOR.Utils;
using LORREDOR.Manipulation;
using System.CodeDom;

namespace LORREDOR.Displayer.Modifier.ModularObject {
public class MeshInfo {
	public Transform Transform {
		get { return m_transform; }
	}
	public MeshFilter MeshFilter {
		get { return m_meshFilter; }
	}
	public Mesh Mesh {
		get { return m_mesh; }
	}

	public CustomMeshCollider MeshCollider {
		get { return m_meshCollider; }
	}

	public Vector3[] Vertices {
		get {
			// In Unity, reading mesh.vertices returns a copy, so it is fetched once on first read
			// and reused from then on.
			if (m_vertices == null && m_mesh != null) {
				m_vertices = m_mesh.vertices;
			}
			return m_vertices;
		}
		set {
			m_vertices = value;
			if (m_mesh != null) {
				// Assigning the array writes it back to the mesh so that the change becomes
				// visible.
				m_mesh.vertices = m_vertices;
			}
		}
	}
	public int[] Indices {
		get {
			if (m_mesh != null) {
				// Each read returns a fresh copy of the triangle indices.
				return m_mesh.triangles;
			}
			return null;
		}
	}

	public MeshInfo(MeshFilter mf) {
		m_transform = mf.transform;
		m_meshFilter = mf;
		m_meshCollider = mf.GetComponent<CustomMeshCollider>();
		// In Unity, MeshFilter.mesh gives this object its own mesh instance rather than the shared
		// one.
		m_mesh = mf.mesh;
		m_vertices = null;
	}

	private Transform m_transform;
	private MeshFilter m_meshFilter;
	private CustomMeshCollider m_meshCollider;
	private Mesh m_mesh;
	private Vector3[] m_vertices;
}

}
