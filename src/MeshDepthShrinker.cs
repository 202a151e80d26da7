/*
 * Flattens a mesh along Z into a copy, keeping X and Y. Vertices are bucketed into horizontal Y
 * slices, and a pivot depth is taken as a weighted mean of the slice centres. Any slice reaching
 * past pivot ± half the target is scaled toward the pivot on that side only.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MeshDepthShrinker
{
    /// <summary>
    /// A mesh 1.0 tall gets RoundToInt(1.0 / 0.05) = 20 slices.
    /// </summary>
    const float _targetBucketHeight = 0.05f;

    public static Mesh Shrink(Mesh originalMesh, float targetThickness)
    {
        if (originalMesh == null)
            return null;

        var bounds = originalMesh.bounds;

        if (originalMesh.bounds.size.z <= targetThickness)
            return originalMesh;

        // Create a new mesh to store changes
        var newMesh = Object.Instantiate(originalMesh);

        // Get the vertices of the target mesh
        var newVerts = newMesh.vertices;

        // Create "horizontal slices" of the target mesh
        int sliceCount = Mathf.Max(1, Mathf.RoundToInt(bounds.size.y / _targetBucketHeight));
        var verticesGroupedByY = new List<List<int>>();
        var cachedBounds = new List<Bounds>();

        for (int i = 0; i < sliceCount; i++)
            verticesGroupedByY.Add(new List<int>());

        for (int i = 0; i < newVerts.Length; i++)
        {
            // Slices count down from the top: with 20 slices, a vertex at max.y lands in slice 0,
            // and one at min.y gives 20, clamped to 19.
            int slice = Mathf.Clamp(Mathf.FloorToInt((sliceCount * (bounds.max.y - newVerts[i].y)) / bounds.size.y), 0, sliceCount - 1);
            verticesGroupedByY[slice].Add(i);
        }

        // Calculate the average center of all slices
        float totalDiv = 0;
        float pivotZ = 0;

        for (int i = 0; i < sliceCount; i++)
        {
            var slice = verticesGroupedByY[i];

            if (slice.Count > 0)
            {
                var min = newVerts[slice[0]];
                var max = min;

                for (int j = 1; j < slice.Count; j++)
                {
                    min = Vector3.Min(min, newVerts[slice[j]]);
                    max = Vector3.Max(max, newVerts[slice[j]]);
                }

                var bound = new Bounds((min + max) / 2, max - min);

                cachedBounds.Add(bound);

                // Thin slices weigh most: depth 0.05 against target 0.1 clamps to 1, while depth
                // 0.4 gives 0.25, squared to 0.0625.
                float div = Mathf.Clamp01(targetThickness / bound.size.z);
                div *= div;

                pivotZ += div * bound.center.z;
                totalDiv += div;
            }
            else
            {
                // Removing empty slices keeps this list index-aligned with cachedBounds, which
                // only gets filled slices; i-- revisits the shifted entry.
                verticesGroupedByY.RemoveAt(i);
                i--;
                sliceCount--;
            }
        }

        // Update the position of each vertex to reduce the thickness of the mesh
        pivotZ /= totalDiv;

        for (int i = 0; i < sliceCount; i++)
        {
            var slice = verticesGroupedByY[i];
            var bound = cachedBounds[i];
            var sliceMinZ = bound.min.z;
            var sliceMaxZ = bound.max.z;

            bool doesFitBack = sliceMinZ >= pivotZ - targetThickness / 2;
            bool doesFitFront = sliceMaxZ <= pivotZ + targetThickness / 2;

            // A ratio is only used on a side that does not fit, where its distance exceeds half
            // the target, so it is below 1: with target 0.1, pivot 0 and slice max 0.2, it is
            // 0.25, moving z 0.2 to 0.05.
            float ratioToBack = targetThickness / 2 / (pivotZ - sliceMinZ);
            float ratioToFront = targetThickness / 2 / (sliceMaxZ - pivotZ);

            if (doesFitBack && doesFitFront)
                continue;

            foreach (var iVert in slice)
            {
                var vert = newVerts[iVert];

                if (vert.z >= pivotZ)
                {
                    if (!doesFitFront)
                        vert.z = pivotZ + (vert.z - pivotZ) * ratioToFront;
                }
                else if (!doesFitBack)
                    vert.z = pivotZ + (vert.z - pivotZ) * ratioToBack;

                newVerts[iVert] = vert;
            }
        }

        // Normals and tangents are rebuilt because the vertex positions changed.
        newMesh.vertices = newVerts;
        newMesh.RecalculateBounds();
        newMesh.RecalculateNormals();
        newMesh.RecalculateTangents();

        return newMesh;
    }
}
