using UnityEngine;
using UnityEngine.UI;

public class NoteArrow : Graphic
{
    public bool                 isOccluded;
    public float                footSize = 8;
    public float                noteBorder = 16;

    private bool               _horizontal;

    /// <summary>
    ///     Configures the UI element for the given orientation.
    /// </summary>
    /// <param name="horizontal">-The orieintation to setup the element at.</param>
    public void SetOrientation(bool horizontal)
    {
        _horizontal = horizontal;
        GetComponent<RectTransform>().sizeDelta = footSize * Vector2.one;
        // Without this, OnPopulateMesh would keep the old orientation.
        SetVerticesDirty();
    }

    /// <summary>
    ///     Updates the note-arrow's mesh.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        Rect                 pr = GetPixelAdjustedRect();
        Vector4               v = new Vector4(pr.x, pr.y, pr.x + pr.width, pr.y + pr.height);
        // Apex sits at the parent's pivot in local space; a null parent would throw here.
        Vector3 localParentPos = transform.InverseTransformPoint(transform.parent.position);
        Color32                 defaultColor = color;
        Color32          transparentColor = color;

        // If the object is occluded, calculate occluded color
        if (isOccluded)
        {
            // Only the apex goes transparent, so an occluded arrow fades toward the parent.
            transparentColor.a = 0;
        }

        // Clear the current verticies
        vh.Clear();

        // Calculate overall vectors for the Note Arrow - One base point and two extending (border) points
        Vector3 v1 = new Vector3(localParentPos.x, localParentPos.y);
        // Base runs along y = 0 between the rect's left and right edges when horizontal, else
        // along x = 0 from bottom to top.
        Vector3 v2 = (_horizontal)
                ? new Vector3(v.x, 0f)
                : new Vector3(0f, v.y);
        Vector3 v3 = (_horizontal)
            ? new Vector3(v.z, 0f)
            : new Vector3(0f, v.w);

        // Add new verticies with the given data
        vh.AddVert(v1, transparentColor, new Vector2(0f, 0f));
        vh.AddVert(v2, defaultColor, new Vector2(0f, 1f));
        vh.AddVert(v3, defaultColor, new Vector2(1f, 1f));

        // Link the new vertice together in a triangle
        vh.AddTriangle(0, 1, 2);
    }
}
