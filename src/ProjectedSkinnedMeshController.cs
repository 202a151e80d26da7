/*
 * Turns this object's static mesh into a skinned mesh at startup by borrowing skinning from a
 * reference SkinnedMeshRenderer, then plays an animation on it. Start caches the transform and
 * calls ProjectSkinningParameters. For each vertex, that method finds the nearest reference
 * triangle, gathers its corners' bone influences into a shared scratch Bone array through
 * AddVertexBonesToList and AddBoneToList, averages repeated bones, keeps the four heaviest via
 * SortBones and normalizes them. It then copies the reference bindposes, swaps the MeshRenderer
 * for a SkinnedMeshRenderer that uses the reference bones and bounds, and removes the MeshFilter.
 */
using System.Collections.Generic;
using UnityEngine;

using LORREDOR.Utils;

public class ProjectedSkinnedMeshController : MonoBehaviour
{
    public Animation m_animation;
    /// <summary>
    /// Supplies the mesh whose triangles, bone weights and bindposes are projected, plus the bones
    /// and bounds given to the new renderer.
    /// </summary>
    public SkinnedMeshRenderer m_referenceSkinnedMeshRenderer;
    public GameObject m_skeletonRoot;

    private Transform m_transform;
    private SkinnedMeshRenderer m_skinnedMeshRenderer;
    private Vector3[] m_vertices;

    private void Start()
    {
        // Must be cached before projection, which uses it to move each vertex into world space.
        m_transform = transform;

        ProjectSkinningParameters();

        // Runs only after the SkinnedMeshRenderer exists, so the clip drives the reference bones
        // now shared by this mesh.
        m_animation.Play("macarena", PlayMode.StopAll);
    }

    private void ProjectSkinningParameters()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        // The shared mesh is edited in place, so the bone weights and bindposes written below
        // reach every user of that mesh asset.
        Mesh curMesh = meshFilter.sharedMesh;
        Vector3[] curVertices = curMesh.vertices;

        // Estimate Bindposes and Boneweights
        BoneWeight[] boneWeights = new BoneWeight[curMesh.vertexCount];
        Transform referenceRoot = m_referenceSkinnedMeshRenderer.transform;
        Mesh referenceMesh = m_referenceSkinnedMeshRenderer.sharedMesh;
        BoneWeight[] referenceBoneWeights = referenceMesh.boneWeights;
        Vector3[] referenceVertices = referenceMesh.vertices;
        int[] referenceTriangles = referenceMesh.triangles;

        // Projection temporary variables
        MathUtils.Triangle3 triangle3 = new MathUtils.Triangle3();
        Vector3 closestPointOnCurTriangle = Vector3.zero;
        float sqrDist = 0f;
        int nearestTriangleStartIndex = 0;
        Vector3 nearestTrianglePoint = Vector3.zero;
        float nearestTriangleDist = Mathf.Infinity;

        // Temporary bone weights list
        Bone[] bones = new Bone[12]; // 3 times the 4 influences per vertex should be enough to store all bones influencing a vertex
        for (int i = 0; i < bones.Length; i++)
        {
            bones[i] = new Bone();
        }

        // Estimate boneweights and for every vertex in mesh
        for (int curVertexIndex = 0; curVertexIndex < curMesh.vertexCount; curVertexIndex++)
        {
            // Convert current mesh vertex point from local to world space and then from world to reference space as a point
            Vector3 referenceVertexPoint = referenceRoot.InverseTransformPoint(m_transform.TransformPoint(curVertices[curVertexIndex]));

            // Find the nearest point on reference mesh
            nearestTriangleDist = Mathf.Infinity;
            // Brute-force search over every reference triangle, so the cost grows with vertex
            // count times triangle count.
            for (int i = 0; i < referenceTriangles.Length; i += 3)
            {
                triangle3.a = referenceVertices[referenceTriangles[i]];
                triangle3.b = referenceVertices[referenceTriangles[i + 1]];
                triangle3.c = referenceVertices[referenceTriangles[i + 2]];

                sqrDist = MathUtils.GetPoint3Triangle3SqrDistance(referenceVertexPoint, triangle3, out closestPointOnCurTriangle);

                // The strict comparison keeps the first triangle found when two are equally close.
                if (sqrDist < nearestTriangleDist)
                {
                    nearestTriangleDist = sqrDist;
                    nearestTriangleStartIndex = i;
                    nearestTrianglePoint = closestPointOnCurTriangle;
                }
            }

            // Here we have closest point. Create a vertex influences list, from 1, 2 or 3 triangle verices
            int boneCount = 0;
            // The x, y and z components of the point found are used as the weights of the
            // triangle's first, second and third corner. A corner whose component is at or below
            // epsilon contributes no bones.
            if (nearestTrianglePoint.x > Mathf.Epsilon)
            {
                AddVertexBonesToList(nearestTrianglePoint.x, referenceBoneWeights[referenceTriangles[nearestTriangleStartIndex]], bones, ref boneCount);
            }
            if (nearestTrianglePoint.y > Mathf.Epsilon)
            {
                AddVertexBonesToList(nearestTrianglePoint.y, referenceBoneWeights[referenceTriangles[nearestTriangleStartIndex + 1]], bones, ref boneCount);
            }
            if (nearestTrianglePoint.z > Mathf.Epsilon)
            {
                AddVertexBonesToList(nearestTrianglePoint.z, referenceBoneWeights[referenceTriangles[nearestTriangleStartIndex + 2]], bones, ref boneCount);
            }

            // Check if some bone affects vertex from different vertices and divide it by number of unions
            for (int i = 0; i < boneCount; i++)
            {
                Bone bone = bones[i];
                // A bone reached through several corners is averaged, e.g. 0.3 from one corner
                // plus 0.2 from another gives 0.5, divided by 2 to 0.25.
                if (bone.accumulatedWeightCount > 1)
                {
                    bone.boneWeight /= bone.accumulatedWeightCount;
                }
            }

            // If we have more than 4 bones influences for vertex, we should sort and leave only 4 influences
            if (boneCount > 4)
            {
                // Only the first four slots need to be the heaviest, since the count is cut to
                // four next.
                SortBones(bones, boneCount);
            }

            // Finally clamp to maximum of 4 bones, since there is such restriction in UNITY engine
            if (boneCount > 4)
            {
                // Dropping the lightest influences leaves weights that no longer sum to one, hence
                // the normalization below.
                boneCount = 4;
            }

            // We should compute sum of influencies to normalize them after
            float weightSum = 0;
            // Summed over the kept bones only, e.g. kept weights 0.5 and 0.3 give 0.8 and final
            // weights 0.625 and 0.375.
            for (int i = 0; i < boneCount; i++)
            {
                weightSum += bones[i].boneWeight;
            }

            // Write result bone weight structure
            BoneWeight boneWeight = new BoneWeight();
            for (int i = 0; i < 4; i++)
            {
                int boneIndex = 0;
                float boneWeightFinal = 0f;
                // Slots past boneCount get bone 0 with weight 0. With no influences at all,
                // weightSum is never divided by.
                if (i < boneCount)
                {
                    Bone bone = bones[i];
                    boneIndex = bone.boneIndex;
                    boneWeightFinal = bone.boneWeight / weightSum;
                }

                switch (i)
                {
                    case 0:
                        boneWeight.boneIndex0 = boneIndex;
                        boneWeight.weight0 = boneWeightFinal;
                        break;
                    case 1:
                        boneWeight.boneIndex1 = boneIndex;
                        boneWeight.weight1 = boneWeightFinal;
                        break;
                    case 2:
                        boneWeight.boneIndex2 = boneIndex;
                        boneWeight.weight2 = boneWeightFinal;
                        break;
                    case 3:
                        boneWeight.boneIndex3 = boneIndex;
                        boneWeight.weight3 = boneWeightFinal;
                        break;
                }
            }

            boneWeights[curVertexIndex] = boneWeight;
        }

        // The array has one entry per vertex, as the mesh requires.
        curMesh.boneWeights = boneWeights;


        // BINDPOSES
        List<Matrix4x4> bindPoses = new List<Matrix4x4>();
        // Bindposes are copied in their original order, so each one still matches the bone at the
        // same index in the bones array assigned below.
        for (int i = 0; i < referenceMesh.bindposes.Length; i++)
        {
            Matrix4x4 matrix = new Matrix4x4();

            Matrix4x4 bindpose = referenceMesh.bindposes[i];
            matrix.m00 = bindpose.m00;
            matrix.m01 = bindpose.m01;
            matrix.m02 = bindpose.m02;
            matrix.m03 = bindpose.m03;
            matrix.m10 = bindpose.m10;
            matrix.m11 = bindpose.m11;
            matrix.m12 = bindpose.m12;
            matrix.m13 = bindpose.m13;
            matrix.m20 = bindpose.m20;
            matrix.m21 = bindpose.m21;
            matrix.m22 = bindpose.m22;
            matrix.m23 = bindpose.m23;
            matrix.m30 = bindpose.m30;
            matrix.m31 = bindpose.m31;
            matrix.m32 = bindpose.m32;
            matrix.m33 = bindpose.m33;

            bindPoses.Add(matrix);
        }



        curMesh.bindposes = bindPoses.ToArray();

        MeshRenderer renderer = GetComponent<MeshRenderer>();
        // Materials are read before the renderer is destroyed so the new renderer looks the same.
        Material[] materials = renderer.sharedMaterials;

        // A GameObject cannot hold two renderers, so the MeshRenderer must be gone at once; a
        // deferred Destroy would make the AddComponent below fail.
        DestroyImmediate(renderer);

        m_skinnedMeshRenderer = gameObject.AddComponent<SkinnedMeshRenderer>();
        m_skinnedMeshRenderer.sharedMaterials = materials;
        m_skinnedMeshRenderer.sharedMesh = curMesh;
        m_skinnedMeshRenderer.bones = m_referenceSkinnedMeshRenderer.bones;
        // The reference bounds are reused rather than computed for this mesh.
        m_skinnedMeshRenderer.localBounds = m_referenceSkinnedMeshRenderer.localBounds;

        // A deferred Destroy is enough here, since the SkinnedMeshRenderer already holds the mesh.
        Destroy(meshFilter);
    }

    /// <summary>
    /// Adds one corner's influences, each scaled by that corner's weight; slots with weight at or
    /// below epsilon are skipped.
    /// </summary>
    private void AddVertexBonesToList(float vertexWeight, BoneWeight boneWeight, Bone[] bones, ref int boneCount)
    {
        if (boneWeight.weight0 > Mathf.Epsilon)
        {
            AddBoneToList(boneWeight.boneIndex0, vertexWeight * boneWeight.weight0, bones, ref boneCount);
        }
        if (boneWeight.weight1 > Mathf.Epsilon)
        {
            AddBoneToList(boneWeight.boneIndex1, vertexWeight * boneWeight.weight1, bones, ref boneCount);
        }
        if (boneWeight.weight2 > Mathf.Epsilon)
        {
            AddBoneToList(boneWeight.boneIndex2, vertexWeight * boneWeight.weight2, bones, ref boneCount);
        }
        if (boneWeight.weight3 > Mathf.Epsilon)
        {
            AddBoneToList(boneWeight.boneIndex3, vertexWeight * boneWeight.weight3, bones, ref boneCount);
        }
    }

    /// <summary>
    /// Linear search by bone index: a new index claims the next scratch slot, while a repeat adds
    /// to its weight and counts the extra contribution for later averaging.
    /// </summary>
    private void AddBoneToList(int boneIndex, float boneWeight, Bone[] bones, ref int boneCount)
    {
        int i = 0;
        for (; i < boneCount; i++)
        {
            if (bones[i].boneIndex == boneIndex)
            {
                break;
            }
        }

        if (i == boneCount)
        {
            // Reuses the preallocated Bone object, resetting all three fields so values from
            // earlier vertices do not leak in.
            Bone bone = bones[boneCount++];
            bone.boneIndex = boneIndex;
            bone.boneWeight = boneWeight;
            bone.accumulatedWeightCount = 1;
        }
        else
        {
            bones[i].boneWeight += boneWeight;
            bones[i].accumulatedWeightCount = bones[i].accumulatedWeightCount + 1;
        }
    }

    // Use bubble sort, descending by weight
    private void SortBones(Bone[] bones, int boneCount)
    {
        bool swap = false;
        do
        {
            swap = false;
            for (int i = 0; i < boneCount - 1; i++)
            {
                Bone bone0 = bones[i];
                Bone bone1 = bones[i + 1];
                if (bone0.boneWeight < bone1.boneWeight)
                {
                    bones[i] = bone1;
                    bones[i + 1] = bone0;
                    swap = true;
                }
            }
            // After each pass the lightest remaining bone has sunk to the end, so the next pass
            // stops one slot earlier.
            boneCount--;
        } while (swap);
    }

    // Helper classes
    private class Bone
    {
        public int boneIndex;
        public float boneWeight;
        /// <summary>
        /// Number of corners that contributed this bone, used as the divisor when averaging.
        /// </summary>
        public int accumulatedWeightCount;
        public Bone()
        {
            boneIndex = -1;
            boneWeight = 0;
            accumulatedWeightCount = 0;
        }
    }


}
