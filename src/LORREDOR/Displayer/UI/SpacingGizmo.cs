using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.UI
{
    /// <summary>
    /// Distributes the selected nodes along one axis of the reference node's frame so that the gaps
    /// between neighbouring bounds are equal, within the plane that holds the reference node.
    /// </summary>
    [AddComponentMenu("LORREDOR/Displayer/Scene/ManipGizmos/SpacingGizmo")]
    public class SpacingGizmo : AlignSpacingGizmoBase
    {
        /// <summary>
        /// Set when the nodes' summed sizes reach or exceed the global box along the spacing axis,
        /// so they are packed edge to edge and the box no longer matches; cleared on side exit or
        /// on a distribution that fits.
        /// </summary>
        private bool m_resizedGlobalBBox = false;

        /// <summary>
        /// Holds the first SpacingGizmo to run Awake; later instances log an error and are not
        /// registered. GetInstance returns null until an instance has awoken.
        /// </summary>
        private static SpacingGizmo m_instance;
        public static SpacingGizmo GetInstance()
        {
            return m_instance;
        }

        public override void Awake()
        {
            base.Awake();

            if (m_instance == null)
            {
                m_instance = this;
            }
            else
            {
                Logger.LogError("Spacing gizmo must be a singleton!\n");
            }
        }

        protected override void SendCommand()
        {
            ActivityLogger.Instance.Log("distribute_gizmo_clicked", true);
            CommandManager.GetInstance().SetCommand<Commands.DistributeSpaceCommand>(m_currentSideName, false);
        }

        protected override void OnSideEnter()
        {
            // Uses the node and bounds lists left by the last ComputeNodesBBoxes call. Nodes are
            // re-sorted by position.
            Distribute(overrideSorting: false);

            // The box is refreshed only in Spacing mode; in other modes the flag stays set until
            // side exit.
            if (m_resizedGlobalBBox && m_manipulationManager.ManipMode == ManipMode.Spacing)
            {
                UpdateBBox();
            }
        }

        protected override void OnSideExit()
        {
            // Positions are restored before the flag is cleared, so the box refresh below sees the
            // nodes back in place.
            ResetNodesToAlignPositions();

            if (m_resizedGlobalBBox)
            {
                m_resizedGlobalBBox = false;

                if (m_manipulationManager.ManipMode == ManipMode.Spacing)
                {
                    UpdateBBox();
                }
            }
        }

        public void Distribute(List<Node> selectedNodes, string distributeSideName, bool overrideSorting = false)
        {
            // Bounds are computed before the private Distribute runs, because it reads the
            // per-node bounds and the global box.
            IgnoreRayCast(false);
            ComputeNodesBBoxes(selectedNodes);
            m_currentSideName = distributeSideName;

            Distribute(overrideSorting);
        }

        private enum SpacingDirection
        {
            X = 0,
            Y = 1,
            Z = 2
        }

        private void Distribute(bool overrideSorting = false)
        {
            // With fewer than two nodes there is no gap to size, and the division by (N - 1) below
            // would be by zero.
            if (m_nodesToProcess.Count < 2 || m_selectionHasUniqueRoot)
            {
                return;
            }

            // Each value names an axis of the reference node's local frame; the switch below maps
            // X, Y and Z to right, up and forward.
            SpacingDirection spacingDir = SpacingDirection.X;
            Vector3 spacingLocalExtentAxis = GetSideNormal(m_currentSideName);

            // NOTE: We're distributing on the plane that contains the reference
            // node. We hence need to evaluate the normal to the plane
            // (m_alignPlaneNormal), as well as the normal to the spacing side
            // in local space (spacingLocalExtentAxis). We need the cross product
            // of the two vectors (ey).
            //
            // |------------|
            // |     |      |
            // |     |      |
            // |----ey------|
            // |   ^ |      |
            // |  /  |      |
            // |-e2------e1-|

            if (Mathf.Abs(Vector3.Dot(spacingLocalExtentAxis, m_alignPlaneNormal)) > 0.99f)
            {
                // In this case, we're distributing along the direction normal
                // to the plane. In this case the support extent will be
                // the larger of the two other directions.

                spacingLocalExtentAxis = m_referenceNodeTransform.InverseTransformDirection(spacingLocalExtentAxis);

                // 0.99 accepts a side normal within about 8 degrees of a local axis. On equal
                // extents the later axis wins. Example: side along local x with extents y = 3 and
                // z = 1 gives Y.
                if (Mathf.Abs(spacingLocalExtentAxis.x) > 0.99f)
                {
                    if (m_globalBboxExtents.y > m_globalBboxExtents.z)
                    {
                        spacingDir = SpacingDirection.Y;
                    }
                    else
                    {
                        spacingDir = SpacingDirection.Z;
                    }
                }
                else if (Mathf.Abs(spacingLocalExtentAxis.y) > 0.99f)
                {
                    if (m_globalBboxExtents.x > m_globalBboxExtents.z)
                    {
                        spacingDir = SpacingDirection.X;
                    }
                    else
                    {
                        spacingDir = SpacingDirection.Z;
                    }
                }
                else if (Mathf.Abs(spacingLocalExtentAxis.z) > 0.99f)
                {
                    if (m_globalBboxExtents.x > m_globalBboxExtents.y)
                    {
                        spacingDir = SpacingDirection.X;
                    }
                    else
                    {
                        spacingDir = SpacingDirection.Y;
                    }
                }
                else
                {
                    // No local axis matches, so nothing is moved.
                    Debug.LogError("Invalid spacing extent!\n");
                    return;
                }
            }
            else
            {
                // In this case we're not distributing along the normal direction
                // of the plane. This direction will hence be the cross product
                // of this direction and the normal axis of the plane

                Vector3 supportExtentAxis = m_referenceNodeTransform.InverseTransformDirection(Vector3.Cross(spacingLocalExtentAxis, m_alignPlaneNormal));

                // The support axis must match a local axis within the same 0.99 tolerance;
                // otherwise nothing moves.
                if (Mathf.Abs(supportExtentAxis.x) > 0.99f)
                {
                    spacingDir = SpacingDirection.X;
                }
                else if (Mathf.Abs(supportExtentAxis.y) > 0.99f)
                {
                    spacingDir = SpacingDirection.Y;
                }
                else if (Mathf.Abs(supportExtentAxis.z) > 0.99f)
                {
                    spacingDir = SpacingDirection.Z;
                }
                else
                {
                    Debug.LogError("Invalid spacing extent!\n");
                    return;
                }
            }

            // Extents considered for the spacing
            float spacingReferenceExtent = 0.0f;
            Vector3 spacingGlobalExtentAxis = Vector3.zero;

            switch (spacingDir)
            {
                case SpacingDirection.X:
                    // Extents are half sizes, so doubling gives the full span of the global box
                    // along the axis.
                    spacingReferenceExtent = 2.0f * m_globalBboxExtents.x;
                    spacingGlobalExtentAxis = m_referenceNodeTransform.right;
                    break;
                case SpacingDirection.Y:
                    spacingReferenceExtent = 2.0f * m_globalBboxExtents.y;
                    spacingGlobalExtentAxis = m_referenceNodeTransform.up;
                    break;
                case SpacingDirection.Z:
                    spacingReferenceExtent = 2.0f * m_globalBboxExtents.z;
                    spacingGlobalExtentAxis = m_referenceNodeTransform.forward;
                    break;
            }

            // Sum objects along the extent axis
            float sumExtentAxisObjects = 0.0f;

            // Bounds are read by index, so m_nodesToProcessBBoxes must stay parallel to
            // m_nodesToProcess; this loop and the one filling sortedBounds both rely on it.
            for (int i = 0; i < m_nodesToProcessBBoxes.Count; i++)
            {
                Bounds iBounds = m_nodesToProcessBBoxes[i];
                Vector3 iExtents = iBounds.size;

                switch (spacingDir)
                {
                    case SpacingDirection.X:
                        sumExtentAxisObjects += iExtents.x;
                        break;
                    case SpacingDirection.Y:
                        sumExtentAxisObjects += iExtents.y;
                        break;
                    case SpacingDirection.Z:
                        sumExtentAxisObjects += iExtents.z;
                        break;
                    default:
                        break;
                }
            }

            // Get the full spacing extent
            List<Node> sortedNodes = new List<Node>(m_nodesToProcess);
            // Keyed by node so each node keeps its bounds after the list is reordered. Add throws
            // if the same node appears twice in the selection.
            Dictionary<Node, Bounds> sortedBounds = new Dictionary<Node, Bounds>();

            // Get the global extent lower end
            Vector3 globalExtentStart = m_globalBboxCenter -
                0.5f * spacingReferenceExtent * spacingGlobalExtentAxis;

            // Get a dictionary of selected nodes with associated bounds
            for (int i = 0; i < m_nodesToProcess.Count; i++)
            {
                sortedBounds.Add(m_nodesToProcess[i], m_nodesToProcessBBoxes[i]);
            }

            // With overrideSorting the nodes keep their selection order instead of their order
            // along the axis.
            if (!overrideSorting)
            {
                // Sort the nodes based on increasing distance to the extent lower end
                sortedNodes.Sort((node1, node2) =>
                {
                    Vector3 node1extentVector = globalExtentStart - node1.Transform.position;
                    Vector3 node2extentVector = globalExtentStart - node2.Transform.position;

                    // Equals the projection of (position - globalExtentStart) on the axis, i.e.
                    // how far along the axis the node's pivot sits. Pivots are compared, not
                    // bounds centres. List.Sort is unstable, so nodes at equal distance may swap.
                    float dotNode1 = node1extentVector.x * -spacingGlobalExtentAxis.x +
                        node1extentVector.y * -spacingGlobalExtentAxis.y +
                        node1extentVector.z * -spacingGlobalExtentAxis.z;
                    float dotNode2 = node2extentVector.x * -spacingGlobalExtentAxis.x +
                        node2extentVector.y * -spacingGlobalExtentAxis.y +
                        node2extentVector.z * -spacingGlobalExtentAxis.z;

                    if (dotNode1 < dotNode2)
                    {
                        return -1;
                    }
                    else if (dotNode1 > dotNode2)
                    {
                        return 1;
                    }

                    return 0;
                });
            }

            float spacing = 0.0f;

            // Example: S = 10 and sizes 2, 3 and 1 give a sum of 6 and N = 3, so s = (10 - 6) / 2
            // = 2. When the sizes reach S, spacing stays 0 and the nodes touch.
            if (sumExtentAxisObjects < spacingReferenceExtent)
            {
                // We have enough spacing reference extent to keep the global bounding box

                // We have \sigma e_k + (N - 1) s = S and hence
                // s = (S - \sigma e_k) / (N - 1)

                spacing = (spacingReferenceExtent - sumExtentAxisObjects) / (m_nodesToProcessBBoxes.Count - 1);
                m_resizedGlobalBBox = false;
            }
            else
            {
                // The objects don't fit: they are placed side by side and
                // the global bounding box gets resized
                m_resizedGlobalBBox = true;
            }

            // The first sorted node never moves. Each later node is placed against the previous
            // node's already updated position, so the loop must run in sorted order.
            for (int i = 1; i < sortedNodes.Count; i++)
            {
                Node currentNode = sortedNodes[i];
                Node previousNode = sortedNodes[i - 1];
                Bounds currentNodeBounds = sortedBounds[currentNode];
                Bounds previousNodeBounds = sortedBounds[previousNode];

                // The distance from the current node midpoint such that this
                // node is behind the previous node as per spacingGlobalExtentAxis
                float currentToPrevNodeOffset = 0.0f;

                switch (spacingDir)
                {
                    case SpacingDirection.X:
                        // Centre-to-centre target distance. Example: half sizes 1 and 1.5 with s =
                        // 2 give 4.5; if the centres are 3 apart, the node moves 1.5 along the
                        // axis.
                        currentToPrevNodeOffset = previousNodeBounds.extents.x + currentNodeBounds.extents.x + spacing;
                        break;
                    case SpacingDirection.Y:
                        currentToPrevNodeOffset = previousNodeBounds.extents.y + currentNodeBounds.extents.y + spacing;
                        break;
                    case SpacingDirection.Z:
                        currentToPrevNodeOffset = previousNodeBounds.extents.z + currentNodeBounds.extents.z + spacing;
                        break;
                    default:
                        break;
                }

                // The current distance between the objects centers along the extent axis
                float currentDistance = Vector3.Dot(currentNode.GetCenter() -
                    previousNode.GetCenter(), spacingGlobalExtentAxis);

                // Move the current node in the spacingGlobalExtentAxis direction
                // by a `diff` magnitude (positive or negative)
                currentNode.Transform.position +=
                    (currentToPrevNodeOffset - currentDistance) * spacingGlobalExtentAxis;
            }
        }

        protected override void OnSelectionChanged(List<Node> nodes)
        {
            // The distribution is rebuilt only while Spacing mode is active.
            if (m_manipulationManager.ManipMode == ManipMode.Spacing)
            {
                Activate();
            }
        }
    }
}
