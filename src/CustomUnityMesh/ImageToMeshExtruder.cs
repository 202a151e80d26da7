/*
 * Extrudes a pixel contour into a solid Unity Mesh. Extrude checks its inputs and thins the
 * contour with FilterAdjacentPointsForContour. It wraps the points in an Outline whose insertion
 * point is the pivot in pixels, and Garment3DRenderer then emits the geometry.
 * Garment3D.GetMeshData returns that geometry as arrays. Extrude shifts them along z for the
 * pivot, turns them so the chosen Axis is up, scales them back from the 1000x working units and
 * packs them into a new Mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CustomUnityMesh;

namespace CustomUnityMesh {
/// <summary>
/// Names the Unity direction that the renderer's +y axis is turned toward by Extrude; Up leaves the
/// geometry as produced.
/// </summary>
public enum Axis
{
    Up, Down, Left, Right, Forward, Backward
}
}

public interface IImageToMeshExtruder
{
    /// <summary>
    /// Returns a mesh outline from image
    /// </summary>
    /// <param name="contourPoints"></param>
    /// <param name="textureSize"></param>
    /// <param name="dimensions"></param>
    /// <param name="pivot"></param>
    /// <param name="upAxis"></param>
    /// <param name="edgeRoundingLevel"></param>
    /// <param name="uvNormalizingFactor"></param>
    /// <param name="uvOffset"></param>
    /// <param name="localUpOffsetFromPivot"></param>
    /// <returns></returns>
    Mesh Extrude(
        List<Vector2> contourPoints,
        Vector2 textureSize,
        Vector3 dimensions,
        Vector3 pivot,
        Axis upAxis,
        int edgeRoundingLevel,
        Vector2 uvNormalizingFactor,
        Vector2 uvOffset,
        float localUpOffsetFromPivot = 0f);
}

/// <summary>
/// Wrapper for Garment3D's mesh rendering calls
/// </summary>
public class ImageToMeshExtruder : IImageToMeshExtruder
{
    // Removes contour vertices which are very close to each other
    private List<Vector2> FilterAdjacentPointsForContour(List<Vector2> contourPoints)
    {
        // Keeps the first point, then keeps a later point only if it lies more than 3 units from
        // the last point kept, not the last point seen. For (0,0), (2,0), (4,0), (5,0): (0,0) is
        // kept, (2,0) is 2 away and dropped, (4,0) is 4 away and kept, and (5,0) is 1 from (4,0)
        // and dropped. The last point is never compared with the first. An empty input gives an
        // empty list.
        List<Vector2> filteredPoints = new List<Vector2>();
        Vector2 prevPoint = new Vector2();
        // Becomes true once the first point is stored; from then on prevPoint holds the last kept
        // point.
        bool firstPoint = false;

        foreach (Vector2 point in contourPoints)
        {
            if (firstPoint)
            {
                if ((point - prevPoint).magnitude > 3f)
                {
                    prevPoint = point;
                    filteredPoints.Add(point);
                }
            }
            else
            {
                firstPoint = true;
                prevPoint = point;
                filteredPoints.Add(point);
            }
        }

        return filteredPoints;
    }

    /// <summary>
    /// This method generates a mesh from the image contour. It is essentially a wrapper for
    /// the GenerateGarment method in Garment3DRenderer so that the returned mesh is a Unity
    /// mesh that can be configured.
    /// 
    /// Contour points represents the texture outline (in pixels)
    /// </summary>
    /// <param name="contourPoints"></param>
    /// <param name="textureSize"></param>
    /// <param name="dimensions"></param>
    /// <param name="pivot"></param>
    /// <param name="upAxis"></param>
    /// <param name="edgeRoundingLevel"></param>
    /// <param name="uvNormalizingFactor"></param>
    /// <param name="uvOffset"></param>
    /// <param name="localUpOffsetFromPivot"></param>
    /// <returns></returns>
    public Mesh Extrude(
        List<Vector2> contourPoints,
        Vector2 textureSize,
        Vector3 dimensions,
        Vector3 pivot,
        Axis upAxis,
        int edgeRoundingLevel,
        Vector2 uvNormalizingFactor,
        Vector2 uvOffset,
        float localUpOffsetFromPivot = 0f)
    {
        // Each check logs before it throws, and the ArgumentException carries only the parameter
        // name as its message. A contour that ends up with fewer than three points passes this
        // check, and the renderer then draws nothing for it.
        if ((contourPoints == null) || (contourPoints.Count == 0))
        {
            Logger.LogError("No valid contour specified.");
            throw new ArgumentException(nameof(contourPoints));
        }

        if ((dimensions.x <= 0f) || (dimensions.y <= 0f) || (dimensions.z <= 0f))
        {
            Logger.LogError("Invalid dimensions specified : " + dimensions);
            throw new ArgumentException(nameof(dimensions));
        }

        // x and y choose the pixel the outline is measured from, and z chooses the depth plane
        // moved to the origin. With pivot.z 0.5 the slab is centred on z 0.
        if ((pivot.x < 0f) || (pivot.x > 1f) || (pivot.y < 0f) || (pivot.y > 1f) || (pivot.z < 0f) || (pivot.z > 1f))
        {
            Logger.LogError("Invalid pivot specified : " + pivot);
            throw new ArgumentException(nameof(pivot));
        }

        List<Vector2> filteredPoints = FilterAdjacentPointsForContour(contourPoints);

        if (filteredPoints == null)
        {
            Logger.LogError("Couldn't filter the contour");
            throw new Exception("Couldn't filter the contour");
        }

        // The work is done in units 1000 times larger than the input, and the final loop undoes
        // this. For example, dimensions (0.4, 0.6, 0.02) become width 400, height 600 and
        // thickness 20.
        float width = dimensions.x * 1000f, height = dimensions.y * 1000f, thickness = dimensions.z * 1000f;
        // The int cast truncates: a 512 by 300 texture with pivot (0.5, 0.25) gives an insertion
        // point of (256, 75).
        Outline frontOutline = new Outline(
            filteredPoints,
            (int)(textureSize.x * pivot.x), (int)(textureSize.y * pivot.y),
            width, height, thickness);

        // The y offset and the texture scale are read while GenerateGarment emits vertices, so
        // both must be set before it. The offset is scaled to the working units.
        Garment3DRenderer garment3DRenderer = new Garment3DRenderer();
        garment3DRenderer.SetYOffsetFromPivot(localUpOffsetFromPivot * 1000f);
        garment3DRenderer.SetTextureScale(uvNormalizingFactor.x, uvNormalizingFactor.y);
        garment3DRenderer.GenerateGarment(frontOutline, edgeRoundingLevel, uvOffset);

        Vector3[] vertices = null;
        int[] triangles = null;
        Vector2[] uv = null;
        Vector3[] normals = null;

        Garment3D.GetMeshData(garment3DRenderer, ref vertices, ref triangles, ref uv, ref normals);

        // if vertices are not at center
        if (upAxis != Axis.Down)
        {
            // Shifts every z so the plane chosen by pivot.z lands at 0: with thickness 20 and
            // pivot.z 1, each z loses 10. The Down case skips this loop and adds the same amount
            // inside the switch instead.
            for (int i = 0; i < vertices.Length; ++i)
            {
                Vector3 v = vertices[i];
                // move z to center
                v.z -= ((pivot.z-0.5f)*thickness);
                vertices[i] = v;
            }
        }

        switch (upAxis)
        {
            // Negating y reverses the winding of every triangle. Swapping each triangle's second
            // and third index restores it, so (0, 1, 2) becomes (0, 2, 1).
            case Axis.Down:
                for (int i = 0; i < vertices.Length; ++i)
                {
                    Vector3 v = vertices[i];
                    v.y = -v.y;

                    v.z += ((pivot.z - 0.5f) * thickness);

                    vertices[i] = v;

                    Vector3 n = normals[i];
                    n.y = -n.y;
                    normals[i] = n;
                }

                for (int i = 0; i < triangles.Length / 3; ++i)
                {
                    int tmp = triangles[i * 3 + 1];
                    triangles[i * 3 + 1] = triangles[i * 3 + 2];
                    triangles[i * 3 + 2] = tmp;
                }
                break;

            // A quarter turn about z, (x, y) to (y, -x), sends +y to +x. Vertices and normals turn
            // alike, and because this is a rotation the winding stays as it was.
            case Axis.Right:
                for (int i = 0; i < vertices.Length; ++i)
                {
                    Vector3 v = vertices[i];
                    float x = v.x;
                    v.x = v.y;
                    v.y = -x;

                    vertices[i] = v;

                    Vector3 n = normals[i];
                    x = n.x;
                    n.x = n.y;
                    n.y = -x;

                    normals[i] = n;
                }
                break;

            // The opposite quarter turn, (x, y) to (-y, x), sends +y to -x.
            case Axis.Left:
                for (int i = 0; i < vertices.Length; ++i)
                {
                    Vector3 v = vertices[i];
                    float x = v.x;
                    v.x = -v.y;
                    v.y = x;

                    vertices[i] = v;

                    Vector3 n = normals[i];
                    x = n.x;
                    n.x = -n.y;
                    n.y = x;

                    normals[i] = n;
                }
                break;

            // A quarter turn about x, (y, z) to (-z, y), sends +y to +z.
            case Axis.Forward:
                for (int i = 0; i < vertices.Length; ++i)
                {
                    Vector3 v = vertices[i];
                    float y = v.y;
                    v.y = -v.z;
                    v.z = y;

                    vertices[i] = v;

                    Vector3 n = normals[i];
                    y = n.y;
                    n.y = -n.z;
                    n.z = y;

                    normals[i] = n;
                }
                break;

            // (y, z) to (z, -y) sends +y to -z.
            case Axis.Backward:
                for (int i = 0; i < vertices.Length; ++i)
                {
                    Vector3 v = vertices[i];
                    float y = v.y;
                    v.y = v.z;
                    v.z = -y;

                    vertices[i] = v;

                    Vector3 n = normals[i];
                    y = n.y;
                    n.y = n.z;
                    n.z = -y;

                    normals[i] = n;
                }
                break;

            case Axis.Up:
                break;
        }

        // This runs after every reorientation, so a working x of 250 becomes 0.25.
        for (int i = 0; i < vertices.Length; ++i)
        {
            Vector3 v = vertices[i];
            v.x = (v.x / 1000f);
            v.y = (v.y / 1000f);
            v.z = (v.z / 1000f);
            vertices[i] = v;
        }

        Mesh mesh = new Mesh()
        {
            vertices = vertices,
            triangles = triangles,
            uv = uv,
            normals = normals,
        };

        mesh.RecalculateBounds();
        return mesh;
    }
}
