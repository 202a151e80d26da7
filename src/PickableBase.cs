/*
 * Tracks whether this node object's collider is shared with a snap collider, and keeps a list of
 * snap colliders whose layer visibility follows this object's raycast state. IgnoreRayCast runs
 * the base behaviour first, then applies the inverse of the ignore flag to every registered snap
 * collider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PickableBase : NodeObject
{	
	#region Properties
	public bool IsSharingColliderWithSnapCollider{
		get{
			return m_isSharingColliderWithSnapCollider;
		}
	}

	public SnapCollider SnapCollider{
		get{
			return m_snapColliderSharingCollider;
		}
	}

	#endregion

	#region Public Methods


	/// <summary>
	/// Sets the flag and the reference together; nothing here ever clears them.
	/// </summary>
	public void ShareColliderWithSnapCollider(SnapCollider snapCollider){

		m_isSharingColliderWithSnapCollider = true;
		m_snapColliderSharingCollider = snapCollider;
	}

	// keep track so we can hide/show them when hidding/showing this pickable
	public void RegisterSnapColliderWithCollider(SnapCollider snapCollider){
		// The list is created on first registration and duplicates are not checked, so registering
		// a collider twice adds it twice.
		if (m_snapCollidersWithColliders == null) {
			m_snapCollidersWithColliders = new List<SnapCollider>();
		}
		m_snapCollidersWithColliders.Add (snapCollider);
	}

	public void UnRegisterSnapColliderWithCollider(SnapCollider snapCollider){
		if (m_snapCollidersWithColliders!=null && m_snapCollidersWithColliders.Contains (snapCollider)) {
			// List.Remove drops only the first match, so a collider registered twice stays listed
			// once.
			m_snapCollidersWithColliders.Remove (snapCollider);
		}
	}

	public override void IgnoreRayCast(bool ignore){
		base.IgnoreRayCast (ignore);

		if (m_snapCollidersWithColliders != null) {
			// For example, ignore = true passes false for both arguments to every registered snap
			// collider.
			bool active = !ignore;
			for (int i = 0; i < m_snapCollidersWithColliders.Count; ++i) {
				m_snapCollidersWithColliders[i].SetLayerVisibility(active, active);
			}
		}
	}
	#endregion
	public bool m_isSharingColliderWithSnapCollider=false;
	public SnapCollider m_snapColliderSharingCollider=null;

	public List<SnapCollider> m_snapCollidersWithColliders = null;
}
