// Stand-in for the Rove HD renderer: a grid of area lights above the scene, at the given height.
using UnityEngine;

public class LightGrid : MonoBehaviour
{
    public float height = 2f;
}
