/*
 * Builds and queries a bounding volume hierarchy over a triangle mesh for ray, swept-sphere and
 * capsule tests. RequestBuild snapshots the world matrix, counts a pending request and hands the
 * object to BVHBuilder. Build runs on a builder worker: it makes world-space boxes for every
 * triangle, and BuildRecursively splits nodes with a binned surface-area cost while reordering the
 * private index copy so each node owns one contiguous run of triangles. Queries descend from
 * m_nodes[0], collect passing leaves into the shared m_hitNodes list, then run exact triangle
 * tests on those leaves' ranges only.
 */
using LORREDOR.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Collision
{
    public class BVH
    {
        /// <summary>
        /// Tree node stored in m_nodes, with children referred to by array index and -1 meaning
        /// none. A node with both indices negative is a leaf, and internal nodes always get both
        /// children together. indicesStart is an offset into m_indices, a multiple of 3, and
        /// trianglesCount counts the triangles from there.
        /// </summary>
        private class Node
        {
            public int leftIndex;
            public int rightIndex;
            public AABB aabb;

            public int indicesStart;
            public int trianglesCount;

            public Node()
            {
                leftIndex = -1;
                rightIndex = -1;
                aabb = new AABB();

                indicesStart = -1;
                trianglesCount = 0;
            }
        }

        /// <summary>
        /// One slot of the split search: the union box and the count of the triangles whose
        /// centroids fall into it along the split axis.
        /// </summary>
        private class Bin
        {
            public AABB aabb;
            public int trianglesCount;

            public Bin()
            {
                aabb = new AABB();
                trianglesCount = 0;
            }

            public void Reset()
            {
                aabb.Reset();
                trianglesCount = 0;
            }
        }

        /// <summary>
        /// Per-triangle build data, kept in m_primitives in the same order as the triangles in
        /// m_indices. index is the triangle's first position in m_indices, so the primitive at slot
        /// k has index 3*k, and partitioning keeps the two in step.
        /// </summary>
        private class Primitive
        {
            public int index;
            public int binIndex;
            public AABB aabb;
            public Vector3 centroid;

            public Primitive()
            {
                index = 0;
                binIndex = 0;
                aabb = new AABB();
                centroid = Vector3.zero;
            }

            public void Swap(Primitive p)
            {
                int temp = index;
                index = p.index;
                p.index = temp;

                temp = binIndex;
                binIndex = p.binIndex;
                p.binIndex = temp;

                aabb.Swap(p.aabb);

                Vector3 temp2 = centroid;
                centroid = p.centroid;
                p.centroid = temp2;
            }
        }

        /// <summary>
        /// Private copy of the caller's indices. BuildRecursively reorders whole triangles within
        /// it, so node ranges refer to this order, not the caller's.
        /// </summary>
        private int[] m_indices;
        /// <summary>
        /// Held by reference, not copied; these are local-space positions that Build transforms
        /// with m_worldMatrix.
        /// </summary>
        private Vector3[] m_vertices;
        private int m_indicesCount;
        private int m_trianglesCount;

        /// <summary>
        /// Sized 2*T-1 for T triangles, the most nodes a binary tree with at most one triangle per
        /// leaf needs; for example, 10 triangles give 19 slots. With zero triangles the size is -1
        /// and the allocation throws.
        /// </summary>
        private Node[] m_nodes;
        private int m_nodesCount;

        /// <summary>
        /// Number of bins. It is also the upper clamp for bin indices and the length of the two
        /// prefix arrays.
        /// </summary>
        private int m_binsCount;
        private Bin[] m_bins;
        /// <summary>
        /// Results of the left-to-right sweep: for bin i, the surface area and triangle count of
        /// bins 0..i taken together.
        /// </summary>
        private float[] m_leftBinsAreas;
        private int[] m_leftBinsTrianglesCount;
        private Primitive[] m_primitives;

        private Transform m_transform;
        /// <summary>
        /// Snapshot taken at construction and at each RequestBuild; Build uses only this snapshot
        /// and never reads m_transform.
        /// </summary>
        private Matrix4x4 m_worldMatrix;
        private string m_name;

        /// <summary>
        /// Read and written from both the requesting thread and builder workers.
        /// m_buildRequestCount counts requests that Build has not yet finished.
        /// </summary>
        private volatile bool m_isInitialized;
        private volatile int m_buildRequestCount;
        private volatile bool m_isBuilding;

        /// <summary>
        /// Scratch lists reused by every query and cleared at the start of each one, so two queries
        /// on the same instance cannot run at once without mixing results.
        /// </summary>
        private List<Node> m_hitNodes;
        private List<MathUtils.Triangle3InterInfo> m_hitTriangles;

        /// <summary>
        /// True only once a Build has finished and no further request is pending; a new
        /// RequestBuild makes it false until that build ends.
        /// </summary>
        public bool IsAvailable { get { return m_isInitialized && (m_buildRequestCount == 0); } }
        public bool IsBuilding { get { return m_isBuilding; } }
        public int[] Indices { get { return m_indices; } }
        public int TrianglesCount { get { return m_trianglesCount; } }
        public Transform Transform { get { return m_transform; } }
        public string Name { get { return m_name; } }
        public AABB RootAABB
        {
            get
            {
                // Falls back to an empty AABB while a build is pending or before the first one.
                if ((IsAvailable) && (m_nodesCount > 0))
                {
                    return m_nodes[0].aabb;
                }

                return new AABB();
            }
        }

        /// <summary>
        /// Copies the indices and sizes every buffer up front, but no tree exists until Build runs.
        /// The triangle count is indices.Length / 3, dropping any leftover indices; for example, 10
        /// indices give 3 triangles.
        /// </summary>
        public BVH(string name, int binsCount, Transform transform, int[] indices, Vector3[] vertices)
        {
            m_name = name;
            m_binsCount = binsCount;

            m_transform = transform;
            m_worldMatrix = transform.localToWorldMatrix;

            m_indicesCount = indices.Length;
            m_trianglesCount = m_indicesCount / 3;

            m_indices = new int[m_indicesCount];
            indices.CopyTo(m_indices, 0);

            m_vertices = vertices;

            m_nodes = new Node[2 * m_trianglesCount - 1];

            m_bins = new Bin[m_binsCount];
            for (int i = 0; i < m_binsCount; i++)
            {
                m_bins[i] = new Bin();
            }

            m_leftBinsAreas = new float[m_binsCount];
            m_leftBinsTrianglesCount = new int[m_binsCount];

            m_isInitialized = false;
            m_buildRequestCount = 0;
            m_isBuilding = false;

            m_hitNodes = new List<Node>();
            m_hitTriangles = new List<MathUtils.Triangle3InterInfo>();
        }

        public void RequestBuild()
        {
            // Incremented before queuing so IsAvailable turns false at once; each Build decrements
            // it once.
            m_buildRequestCount++;

            // Refreshes the snapshot so the queued build uses the transform's current pose.
            m_worldMatrix = m_transform.localToWorldMatrix;
            BVHBuilder.Instance.RequestBuild(this);
        }

        /// <summary>
        /// Runs on a BVHBuilder worker thread. The root gets every triangle, each primitive gets
        /// the world-space box and centroid of its triangle, and the root box becomes the union of
        /// those boxes.
        /// </summary>
        public void Build()
        {
            m_isBuilding = true;

            Node n = new Node();
            n.indicesStart = 0;
            n.trianglesCount = m_trianglesCount;
            m_nodes[0] = n;
            m_nodesCount = 1;

            m_primitives = new Primitive[m_trianglesCount];

            for (int i = 0; i < m_trianglesCount; i++)
            {
                Primitive p = new Primitive();
                // Offset of this triangle's first index in m_indices.
                p.index = 3 * i;

                Vector3 v0 = m_worldMatrix.MultiplyPoint3x4(m_vertices[m_indices[3 * i]]);
                Vector3 v1 = m_worldMatrix.MultiplyPoint3x4(m_vertices[m_indices[3 * i + 1]]);
                Vector3 v2 = m_worldMatrix.MultiplyPoint3x4(m_vertices[m_indices[3 * i + 2]]);

                p.aabb.Encapsulate(v0);
                p.aabb.Encapsulate(v1);
                p.aabb.Encapsulate(v2);

                p.centroid = (v0 + v1 + v2) / 3f;

                m_primitives[i] = p;
                n.aabb.Encapsulate(p.aabb);
            }

            // Reorders m_indices and fills m_nodes from index 1 onward.
            BuildRecursively(n);

            if (!m_isInitialized)
            {
                m_isInitialized = true;
            }

            // The guard keeps a Build that was never requested from pushing the count below zero.
            if (m_buildRequestCount > 0)
            {
                m_buildRequestCount--;
            }

            // The primitive array is released only once no request is still pending.
            if (m_buildRequestCount == 0)
            {
                m_primitives = null;
            }

            m_isBuilding = false;
        }

        /// <summary>
        /// Splits parentNode into two children along one axis of its box using a binned
        /// surface-area cost. It then partitions the node's triangle range so left-side triangles
        /// come first, and recurses into any child with more than 4 triangles. The node stays a
        /// leaf when its box has no width on that axis or when the best split puts all or none of
        /// its triangles on one side.
        /// </summary>
        private void BuildRecursively(Node parentNode)
        {
            // Primitive slots match triangle numbers, so the node's first primitive is at
            // indicesStart / 3.
            int start = parentNode.indicesStart / 3;
            int size = parentNode.trianglesCount;

            // MaxExtent is used as an axis index (0, 1 or 2) into the box corners below.
            int splitAxis = parentNode.aabb.MaxExtent;

            Vector3 bMin = parentNode.aabb.min;
            Vector3 bMax = parentNode.aabb.max;

            float extent = bMax[splitAxis] - bMin[splitAxis];
            // A box with no width along the chosen axis cannot be binned, so the node stays a leaf
            // however many triangles it holds.
            if (extent <= Mathf.Epsilon)
            {
                return;
            }

            // Scale that maps a centroid offset to a bin number. For example, 8 bins over an
            // extent of 4 give 2 per unit, so an offset of 3 lands in bin 6.
            float inv_extent = m_binsCount / extent;

            for (int i = 0; i < m_binsCount; i++)
            {
                m_bins[i].Reset();
            }

            for (int i = start; i < start + size; i++)
            {
                Primitive p = m_primitives[i];
                float diff = p.centroid[splitAxis] - bMin[splitAxis];

                // The clamp keeps a centroid on the box's max edge (offset equal to extent) in the
                // last bin instead of index binsCount.
                p.binIndex = (int)Mathf.Clamp(inv_extent * diff, 0, m_binsCount - 1);

                Bin b = m_bins[p.binIndex];
                b.aabb.Encapsulate(p.aabb);
                b.trianglesCount += 1;
            }

            // Left-to-right sweep storing prefix union boxes and counts, so each candidate split
            // below is priced in one pass.
            AABB leftBox = new AABB();
            int leftTrianglesCount = 0;
            for (int i = 0; i < m_binsCount; i++)
            {
                Bin b = m_bins[i];

                leftBox.Encapsulate(b.aabb);
                m_leftBinsAreas[i] = leftBox.Area;

                leftTrianglesCount += b.trianglesCount;
                m_leftBinsTrianglesCount[i] = leftTrianglesCount;
            }

            // Reused for the right-to-left sweep, now collecting only bins above the candidate.
            leftBox.Reset();

            float bestCost = Mathf.Infinity;
            int bestBinIndex = 0;
            float rightArea = 0f;
            int rightTrianglesCount = 0;
            // Candidate i puts bins 0..i on the left and i+1..end on the right. rightArea and
            // rightTrianglesCount are updated after the cost is computed, so they cover only bins
            // above i. At i = binsCount-1 the right side is empty, so that candidate keeps every
            // triangle on the left and is refused below if it wins. The strict < keeps the
            // highest-index bin among equal costs.
            for (int i = m_binsCount - 1; i >= 0; i--)
            {
                float cost = (m_leftBinsTrianglesCount[i] * m_leftBinsAreas[i]) + (rightTrianglesCount * rightArea);

                if (cost < bestCost)
                {
                    bestCost = cost;
                    bestBinIndex = i;
                }

                Bin b = m_bins[i];

                leftBox.Encapsulate(b.aabb);
                rightArea = leftBox.Area;
                rightTrianglesCount += b.trianglesCount;
            }

            // A split that leaves one side empty would not shrink the range, so the node stays a
            // leaf.
            int leftCount = m_leftBinsTrianglesCount[bestBinIndex];
            if ((leftCount == 0) || (leftCount == size))
            {
                return;
            }

            // Partition: scan the first leftCount slots and swap each primitive whose bin lies
            // right of the split with the first left-side primitive found scanning down from
            // lastIndex. lastIndex then moves below that slot so the slot is not chosen again.
            int lastIndex = start + size - 1;

            for (int i = start; i < start + leftCount; i++)
            {
                if (i == lastIndex)
                {
                    break;
                }

                Primitive ileft = m_primitives[i];

                if (ileft.binIndex > bestBinIndex)
                {
                    for (int j = lastIndex; j >= start; j--)
                    {
                        Primitive jright = m_primitives[j];

                        if (jright.binIndex <= bestBinIndex)
                        {
                            // All three indices of both triangles are swapped so that m_indices
                            // follows the new primitive order.
                            int indic = m_indices[ileft.index];
                            m_indices[ileft.index] = m_indices[jright.index];
                            m_indices[jright.index] = indic;

                            indic = m_indices[ileft.index + 1];
                            m_indices[ileft.index + 1] = m_indices[jright.index + 1];
                            m_indices[jright.index + 1] = indic;

                            indic = m_indices[ileft.index + 2];
                            m_indices[ileft.index + 2] = m_indices[jright.index + 2];
                            m_indices[jright.index + 2] = indic;

                            // Swapping the slots and then the index fields keeps each slot's
                            // primitive pointing at the triangle now stored at that slot.
                            m_primitives[i] = jright;
                            m_primitives[j] = ileft;
                            indic = ileft.index;
                            ileft.index = jright.index;
                            jright.index = indic;

                            lastIndex = j - 1;

                            break;
                        }
                    }
                }
            }

            // Children are appended as a pair at the end of m_nodes, so a node's two children are
            // always adjacent.
            Node leftNode = new Node();
            Node rightNode = new Node();

            m_nodes[m_nodesCount] = leftNode;
            m_nodes[m_nodesCount + 1] = rightNode;

            parentNode.leftIndex = m_nodesCount;
            parentNode.rightIndex = m_nodesCount + 1;
            m_nodesCount += 2;

            // Child boxes are unions of the bin boxes on each side, which enclose whole triangles
            // rather than just their centroids.
            for (int i = 0; i <= bestBinIndex; i++)
            {
                Bin bin = m_bins[i];
                leftNode.aabb.Encapsulate(bin.aabb);
            }

            leftNode.indicesStart = parentNode.indicesStart;
            leftNode.trianglesCount = leftCount;

            for (int i = m_binsCount - 1; i > bestBinIndex; i--)
            {
                Bin bin = m_bins[i];
                rightNode.aabb.Encapsulate(bin.aabb);
            }

            // The right range starts right after the left one. For example, a parent at 30 with 10
            // triangles and leftCount 4 gives a left range 30..41 and a right range starting at 42
            // with 6 triangles.
            rightNode.indicesStart = leftNode.indicesStart + 3 * leftNode.trianglesCount;
            rightNode.trianglesCount = size - leftNode.trianglesCount;

            // Nodes with 4 or fewer triangles stay leaves.
            if (leftNode.trianglesCount > 4)
            {
                BuildRecursively(leftNode);
            }

            if (rightNode.trianglesCount > 4)
            {
                BuildRecursively(rightNode);
            }
        }

        /// <summary>
        /// Draws the box of each leaf in blue through DrawUtils; internal nodes are walked but not
        /// drawn.
        /// </summary>
        public void Draw()
        {
            if (m_nodesCount > 0)
            {
                DrawNodeRecursively(m_nodes[0]);
            }
        }

        private void DrawNodeRecursively(Node node)
        {
            if ((node.leftIndex < 0) && (node.rightIndex < 0))
            {
                DrawUtils.DrawWorldBox(node.aabb.Extents, node.aabb.Center, Color.blue, true, false);
            }

            if (node.leftIndex >= 0)
            {
                DrawNodeRecursively(m_nodes[node.leftIndex]);
            }

            if (node.rightIndex >= 0)
            {
                DrawNodeRecursively(m_nodes[node.rightIndex]);
            }
        }

        /// <summary>
        /// Returns the nearest triangle hit no farther than distance, taken from the leaves whose
        /// boxes the ray enters. Each leaf's hits are sorted by distance, and the closest one
        /// competes with the best so far. hitInfo keeps the winner, or stays in its reset state
        /// when false is returned.
        /// </summary>
        public bool RayCast(Ray ray,
                            out MathUtils.Triangle3InterInfo hitInfo,
                            float distance,
                            int layerMask,
                            bool cullBackFaces)
        {
            hitInfo = new MathUtils.Triangle3InterInfo();
            hitInfo.Reset();

            if ((m_transform == null) || (m_nodesCount == 0))
            {
                return false;
            }

            // Layer filter: the bit for the object's layer must be set in layerMask; for example,
            // layer 8 tests bit 256.
            if ((distance <= Mathf.Epsilon)
                || (((1 << m_transform.gameObject.layer) & layerMask) == 0))
            {
                return false;
            }

            // Precomputed ray form, reused for every node box test.
            EisemannRay eisemannRay = new EisemannRay(ray);

            m_hitNodes.Clear();
            TestRayNodesIntersection(m_nodes[0], ref eisemannRay);

            bool hit = false;
            int trianglesCount = 0;

            for (int i = 0; i < m_hitNodes.Count; ++i)
            {
                Node node = m_hitNodes[i];

                trianglesCount += node.trianglesCount;
                MathUtils.Triangle3InterInfo[] trianglesInfo = null;
                // The exact test covers only this leaf's range, indicesStart plus 3 indices per
                // triangle.
                MathUtils.GetRay3MeshIntersection(ray,
                                                  m_transform,
                                                  m_indices,
                                                  m_vertices,
                                                  node.indicesStart,
                                                  3 * node.trianglesCount,
                                                  cullBackFaces,
                                                  out trianglesInfo);

                if ((trianglesInfo != null) && (trianglesInfo.Length > 0))
                {
                    if (trianglesInfo.Length > 1)
                    {
                        System.Array.Sort(trianglesInfo, delegate (MathUtils.Triangle3InterInfo hitInfo1, MathUtils.Triangle3InterInfo hitInfo2)
                        {
                            if (hitInfo1.distance < hitInfo2.distance) return -1;
                            if (hitInfo1.distance > hitInfo2.distance) return 1;
                            return 0;
                        });
                    }

                    MathUtils.Triangle3InterInfo info = trianglesInfo[0];

                    // Both bounds must hold: the hit must be closer than the current best and
                    // within the query distance. The first accepted hit has to beat whatever
                    // distance Reset left in hitInfo.
                    if ((info.distance < hitInfo.distance) && (info.distance <= distance))
                    {
                        hitInfo = info;

                        if (!hit)
                        {
                            hit = true;
                        }
                    }
                }
            }

            return hit;
        }

        /// <summary>
        /// Depth-first walk that adds every leaf whose box the ray touches and skips a subtree as
        /// soon as its box is missed. Internal nodes always have both children, so both indices are
        /// valid there.
        /// </summary>
        private void TestRayNodesIntersection(Node node,
                                              ref EisemannRay ray)
        {
            if (Ray3AABB3Intersection.Test(ray, node.aabb.min, node.aabb.max))
            {
                if ((node.leftIndex < 0) && (node.rightIndex < 0))
                {
                    m_hitNodes.Add(node);
                }
                else
                {
                    TestRayNodesIntersection(m_nodes[node.leftIndex], ref ray);
                    TestRayNodesIntersection(m_nodes[node.rightIndex], ref ray);
                }
            }
        }

        /// <summary>
        /// Nearest-hit sweep of a sphere of the given radius along the ray. It follows the same
        /// flow as RayCast, with the swept-sphere box test for the descent, and passes true where
        /// RayCast passes cullBackFaces.
        /// </summary>
        public bool SphereCast(Ray ray,
                               float radius,
                               out MathUtils.Triangle3InterInfo hitInfo,
                               float distance,
                               int layerMask)
        {
            hitInfo = new MathUtils.Triangle3InterInfo();
            hitInfo.Reset();

            if ((m_transform == null) || (m_nodesCount == 0))
            {
                return false;
            }

            if ((distance <= Mathf.Epsilon)
                || ((((1 << m_transform.gameObject.layer) & layerMask) == 0)))
            {
                return false;
            }

            m_hitNodes.Clear();
            TestMovingSphereNodesIntersection(m_nodes[0], ref ray, radius);

            bool hit = false;

            for (int i = 0; i < m_hitNodes.Count; ++i)
            {
                Node node = m_hitNodes[i];

                MathUtils.Triangle3InterInfo[] trianglesInfo = null;
                MathUtils.GetMovingSphereMeshIntersection(radius,
                                                          ray,
                                                          m_transform,
                                                          m_indices,
                                                          m_vertices,
                                                          node.indicesStart,
                                                          3 * node.trianglesCount,
                                                          true,
                                                          out trianglesInfo);

                if ((trianglesInfo != null) && (trianglesInfo.Length > 0))
                {
                    if (trianglesInfo.Length > 1)
                    {
                        System.Array.Sort(trianglesInfo, delegate (MathUtils.Triangle3InterInfo hitInfo1, MathUtils.Triangle3InterInfo hitInfo2)
                        {
                            if (hitInfo1.distance < hitInfo2.distance) return -1;
                            if (hitInfo1.distance > hitInfo2.distance) return 1;
                            return 0;
                        });
                    }

                    MathUtils.Triangle3InterInfo info = trianglesInfo[0];

                    if ((info.distance < hitInfo.distance) && (info.distance <= distance))
                    {
                        hitInfo = info;

                        if (!hit)
                        {
                            hit = true;
                        }
                    }
                }
            }

            return hit;
        }

        /// <summary>
        /// Returns every triangle hit from all candidate leaves, unsorted and in leaf order, rather
        /// than only the nearest. hitInfos is null after an early exit and an empty array when
        /// leaves were tested but nothing was hit. Hits are not filtered by distance.
        /// </summary>
        public bool SphereCast(Ray ray,
                               float radius,
                               out MathUtils.Triangle3InterInfo[] hitInfos,
                               float distance,
                               int layerMask)
        {
            hitInfos = null;

            if ((m_transform == null) || (m_nodesCount == 0))
            {
                return false;
            }

            if ((distance <= Mathf.Epsilon)
                || ((((1 << m_transform.gameObject.layer) & layerMask) == 0)))
            {
                return false;
            }

            m_hitNodes.Clear();
            TestMovingSphereNodesIntersection(m_nodes[0], ref ray, radius);

            List<MathUtils.Triangle3InterInfo> trianglesOverlapInfo = new List<MathUtils.Triangle3InterInfo>();

            bool hit = false;

            for (int i = 0; i < m_hitNodes.Count; ++i)
            {
                Node node = m_hitNodes[i];

                MathUtils.Triangle3InterInfo[] trianglesInfo = null;
                if (MathUtils.GetMovingSphereMeshIntersection(radius,
                                                              ray,
                                                              m_transform,
                                                              m_indices,
                                                              m_vertices,
                                                              node.indicesStart,
                                                              3 * node.trianglesCount,
                                                              true,
                                                              out trianglesInfo))
                {
                    trianglesOverlapInfo.AddRange(trianglesInfo);
                    hit = true;
                }
            }

            hitInfos = trianglesOverlapInfo.ToArray();

            return hit;
        }

        /// <summary>
        /// Same descent as TestRayNodesIntersection, but with the swept-sphere box test.
        /// </summary>
        private void TestMovingSphereNodesIntersection(Node node, ref Ray ray, float sphereRadius)
        {
            if (MathUtils.DoMovingSphereAABBIntersect(sphereRadius, ray, node.aabb))
            {
                if ((node.leftIndex < 0) && (node.rightIndex < 0))
                {
                    m_hitNodes.Add(node);
                }
                else
                {
                    TestMovingSphereNodesIntersection(m_nodes[node.leftIndex], ref ray, sphereRadius);
                    TestMovingSphereNodesIntersection(m_nodes[node.rightIndex], ref ray, sphereRadius);
                }
            }
        }

        /// <summary>
        /// Capsule overlap for a character controller that runs only when IsAvailable. It collects
        /// candidate leaves with the cheap test below, then gathers every intersecting triangle
        /// into m_hitTriangles. trianglesInterInfos stays null unless at least one triangle is hit,
        /// and the returned array is a copy, so later queries do not change it.
        /// </summary>
        public bool TestCharacterControllerIntersection(MathUtils.Capsule3 capsule, out MathUtils.Triangle3InterInfo[] trianglesInterInfos)
        {
            trianglesInterInfos = null;

            if (IsAvailable)
            {
                m_hitNodes.Clear();
                TestCharacterControllerIntersection(m_nodes[0], capsule);

                if (m_hitNodes.Count > 0)
                {
                    m_hitTriangles.Clear();
                    bool result = false;

                    for (int i = 0; i < m_hitNodes.Count; ++i)
                    {
                        Node node = m_hitNodes[i];

                        MathUtils.Triangle3InterInfo[] interInfos = null;
                        if (MathUtils.GetCapsuleMeshIntersection(capsule,
                                                                 m_transform,
                                                                 m_indices,
                                                                 m_vertices,
                                                                 node.indicesStart,
                                                                 3 * node.trianglesCount,
                                                                 out interInfos))
                        {
                            m_hitTriangles.AddRange(interInfos);
                            result = true;
                        }
                    }

                    if (m_hitTriangles.Count > 0)
                    {
                        trianglesInterInfos = m_hitTriangles.ToArray();
                    }

                    return result;
                }
            }

            return false;
        }

        /// <summary>
        /// Approximate test that treats the capsule as upright. It takes the box point nearest the
        /// capsule center and first checks that point's horizontal distance, with the world-up
        /// component removed, against the radius. It then accepts the node if the point lies within
        /// the segment's vertical half-length, or within the radius of the segment end on that
        /// side. Example: radius 0.5, extent 1, point 0.3 to the side and 1.2 above; 0.09 ≤ 0.25
        /// passes, 1.2 &gt; 1, and with an upward direction the offset from the top end is (0.3,
        /// 0.2), giving 0.13 &lt; 0.25, so the node is accepted.
        /// </summary>
        private void TestCharacterControllerIntersection(Node node, MathUtils.Capsule3 capsule)
        {
            Vector3 closestPoint = MathUtils.GetClosestPoint3OnAABB(capsule.segment.center, node.aabb);

            float k = (closestPoint - capsule.segment.center).y;
            Vector3 closestPlanePoint = closestPoint - (k * Vector3.up);
            float radiusSqr = capsule.radius * capsule.radius;

            if ((closestPlanePoint - capsule.segment.center).sqrMagnitude <= radiusSqr)
            {
                if ((Mathf.Abs(k) <= capsule.segment.extent)
                    || ((closestPoint - capsule.segment.center
                        - Mathf.Sign(k) * capsule.segment.extent * capsule.segment.direction).sqrMagnitude < radiusSqr))
                {

                    if ((node.leftIndex < 0) && (node.rightIndex < 0))
                    {
                        m_hitNodes.Add(node);
                    }
                    else
                    {
                        TestCharacterControllerIntersection(m_nodes[node.leftIndex], capsule);
                        TestCharacterControllerIntersection(m_nodes[node.rightIndex], capsule);
                    }
                }
            }
        }
    }
}
