using UnityEngine;

public class SceneIconDepthSorting : MonoBehaviour
{
    /// <summary>
    /// Runs in LateUpdate so it sees positions after this frame's Update moves.
    /// </summary>
    private void LateUpdate()
    {
        // Children of the main frame represent the 3D sheets' scene icons. They're placed in the scene taking built-in UI depht sorting.
        // However, perspective and depth aren't taken into account. Need to set children as per Z position here.
        if (transform.childCount > 1)
        {
            // First child is probably 'Top' and remains at same depth (no billboard effect)
            float maxZ = transform.GetChild(0).localPosition.z;

            for (int i = 1; i < transform.childCount; i++)
            {
                float curZ = transform.GetChild(i).localPosition.z;

                if (curZ < maxZ)
                {
                    break; // List is sorted from highest to lowest local z
                }

                maxZ = curZ;
            }

            // Sort children by Z (a child is lower in 3D hierarchy if it has a bigger local Z value)
            // For a child to be lower than the one on its right : right_child.localPosition.z < left_child.localPosition.z
            for (int i = 0; i < transform.childCount - 1; i++)
            {
                if (transform.GetChild(i).localPosition.z < transform.GetChild(i + 1).localPosition.z)
                {
                    transform.GetChild(i + 1).SetSiblingIndex(i); // Move right child to left of left child
                }
            }
        }
    }
}
