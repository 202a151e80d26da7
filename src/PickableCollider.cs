using UnityEngine;

/// <summary>
/// This component is used to allow "invisible" collider for precise snapping.
/// We want to be able to snap to buildings but we cannot use their mesh because :
/// - there is too much vertex
/// - some buildings are hollow (church) meaning that the user cannot snap on the roof
/// So instead of using the buildingTile mesh as the snapCollider we would use this component to create a more adapted object
/// Some components of the displayer needs to treat it as a normal node (creating the object,updating it in local mode etc..)
/// This component will help us catch and treat them as normal while making sure they dont do anything else
/// </summary>
public class PickableCollider : PickableBase
{
	#region Public Methods
	public override void Awake ()
	{
		base.Awake ();
		// Runs after base.Awake, so this layer replaces any layer set earlier in Awake.
		gameObject.layer = LORREDOR.Displayer.Layers.LayerDefines.pickableCollider;
	}
	#endregion	
}
