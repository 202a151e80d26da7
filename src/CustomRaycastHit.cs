/// <summary>
/// Holds the details of one cast hit; Reset sets only distance to positive infinity, so any real
/// hit compares as nearer, and leaves the other fields untouched.
/// </summary>
public struct CustomRaycastHit
{
	public UnityEngine.Vector3   barycentricCoords;
	public CustomCollider        collider;
	public float                 distance;
	public UnityEngine.Vector2   lightmapCoord;
	public UnityEngine.Vector3   normal;
	public UnityEngine.Vector3   point;
	public UnityEngine.Vector2   textureCoord;
	public UnityEngine.Vector2   textureCoord2;
	public UnityEngine.Transform transform;
	public int                   triangleIndex;

	/// <summary>
	/// Resets raycast hit to initial value.
	/// </summary>
	public void Reset()
	{
		distance = float.PositiveInfinity;
	}
}
