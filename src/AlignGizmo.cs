/*
 * Previews and commits an alignment of the selected nodes on top of the shared box state kept by
 * AlignSpacingGizmoBase. When the pointer enters a face of the box, Align picks centers or sides
 * mode from that face's orientation and translates the nodes in world space as a live preview.
 * When the pointer leaves, the nodes go back to the positions saved when the boxes were computed.
 * A click, handled by the base Update, deactivates the gizmo and then calls SendCommand, which
 * issues an AlignCommand carrying the mode and face name stored by the last preview. The public
 * Align overload applies a mode and face to a given node list directly, without hover.
 */
using UnityEngine;
using System.Collections.Generic;
using LORREDOR.Displayer.Commands;

[AddComponentMenu("LORREDOR/Displayer/Scene/ManipGizmos/AlignGizmo")]
public class AlignGizmo : AlignSpacingGizmoBase
{
    /// <summary>
    /// Set by the first instance to run Awake and returned by GetInstance; it stays null until
    /// then.
    /// </summary>
    private static AlignGizmo m_instance;
    public static AlignGizmo GetInstance()
    {
        return m_instance;
    }

    public override void Awake()
    {
        base.Awake();

        // Only the first awakened instance is registered; any later one logs an error and stays
        // active but unreachable through GetInstance.
        if(m_instance == null)
        {
            m_instance = this;
        }
        else
        {
            Logger.LogError("Align gizmo must be a singleton!\n");
        }
    }

    protected override void SendCommand()
    {
        ActivityLogger.Instance.Log("align_gizmo_clicked", true);
        // By this point the base Update has already called Deactivate, which undid the preview
        // translation, so only m_alignMode and m_currentSideName carry the chosen alignment into
        // the command.
        CommandManager.GetInstance().SetCommand<AlignCommand>(m_alignMode, m_currentSideName);
    }

    protected override void OnSideEnter()
    {
        // Raised by the base hover check when the pointer moves onto a face quad; the translation
        // done here is a preview only.
        Align();
    }

    protected override void OnSideExit()
    {
        // Restores the positions saved in ComputeNodesBBoxes, so the next face preview starts from
        // the original layout instead of stacking on the previous one.
        ResetNodesToAlignPositions();
    }

    private void AlignSides()
    {
        m_alignMode = AlignMode.ALIGN_SIDES;
        // Each face name selects a signed reference axis as the outward normal of the target
        // plane.
        Vector3 globalnormalOfSidePlane = Vector3.zero;

        // The half-size of the combined box along that axis, so the target plane sits at the
        // global center plus overlap along the normal, which is the box face itself.
        float overlap = 0.0f;
        if(m_currentSideName.Equals("front"))
        {
            globalnormalOfSidePlane = m_referenceNodeTransform.forward;
            overlap = m_globalBboxExtents.z;
        }
        else if(m_currentSideName.Equals("back"))
        {
            globalnormalOfSidePlane = -m_referenceNodeTransform.forward;
            overlap = m_globalBboxExtents.z;
        }
        else if(m_currentSideName.Equals("left"))
        {
            globalnormalOfSidePlane = -m_referenceNodeTransform.right;
            overlap = m_globalBboxExtents.x;
        }
        else if(m_currentSideName.Equals("right"))
        {
            globalnormalOfSidePlane = m_referenceNodeTransform.right;
            overlap = m_globalBboxExtents.x;
        }
        else if(m_currentSideName.Equals("top"))
        {
            globalnormalOfSidePlane = m_referenceNodeTransform.up;
            overlap = m_globalBboxExtents.y;
        }
        else if(m_currentSideName.Equals("bottom"))
        {
            globalnormalOfSidePlane = -m_referenceNodeTransform.up;
            overlap = m_globalBboxExtents.y;
        }

        // Use to keep relative position of nodes inside families
        Node previouslyProcessedNode = null;
        Vector3 cumulatedTranslation = Vector3.zero;

        // Move each node parents so that the smallest side of their boundig box is tangent to given plane
        int count = m_nodesToProcess.Count;
        for(int i = 0; i < count; ++i)
        {
            Node node = m_nodesToProcess[i];
            Bounds localNodeBounds = m_nodesToProcessBBoxes[i];

            // The node's own half-size along the same axis, used to locate the node's face on the
            // chosen side.
            float localNodeExtent = 0.0f;

            if(m_currentSideName.Equals("front"))
            {
                localNodeExtent = localNodeBounds.extents.z;
            }
            else if(m_currentSideName.Equals("back"))
            {
                localNodeExtent = localNodeBounds.extents.z;
            }
            else if(m_currentSideName.Equals("left"))
            {
                localNodeExtent = localNodeBounds.extents.x;
            }
            else if(m_currentSideName.Equals("right"))
            {
                localNodeExtent = localNodeBounds.extents.x;
            }
            else if(m_currentSideName.Equals("top"))
            {
                localNodeExtent = localNodeBounds.extents.y;
            }
            else if(m_currentSideName.EndsWith("bottom"))
            {
                localNodeExtent = localNodeBounds.extents.y;
            }

            // Signed distance from the node's face to the box face along the normal, negated, so
            // the node's face lands on the box face. Example: center distance 1, node extent 2 and
            // overlap 5 put the node face at 3, the distance at 3 - 5 = -2, and the translation at
            // +2 along the normal, which moves the face to 5.
            Vector3 translation = -(Vector3.Dot((localNodeBounds.center + localNodeExtent * globalnormalOfSidePlane) - m_globalBboxCenter, globalnormalOfSidePlane) - overlap) * globalnormalOfSidePlane;

            // A node whose parent was processed just before it has already been carried by that
            // parent's move, so that move is subtracted. Example: parent wants +3 and child wants
            // +5, so the child gets +2. Only the immediately preceding node is compared, which
            // matches the depth-first order built by AddChildrenToNodesToProcess.
            if(previouslyProcessedNode != null && node.Parent == previouslyProcessedNode)
            {
                translation -= cumulatedTranslation;
            }
            else
            {
                cumulatedTranslation = Vector3.zero;
            }
            previouslyProcessedNode = node; // Keep relative position of nodes inside families;
            // Holds the net world move of the node just processed, so that a following child
            // subtracts exactly what it has already received.
            cumulatedTranslation += translation;

            node.Transform.Translate(translation, Space.World);
        }
    }

    private void AlignCenters()
    {
        m_alignMode = AlignMode.ALIGN_CENTERS;

        // Expresses the face normal in the reference node's axes; for a face of the box, one
        // component is close to ±1, and that selects the branch below.
        Vector3 localSideNormal = m_referenceNodeTransform.InverseTransformDirection(GetSideNormal(m_currentSideName));

        // Several independent nodes: each node moves along a single in-face axis only, so each
        // keeps its offset along the other in-face axis.
        if (!m_selectionHasUniqueRoot)
        {
            Vector3 localAlignDirection = Vector3.zero;

            // Compute best axis so that the selected objects don't overlap
            if (Mathf.Abs(localSideNormal.x) > 0.99f)
            {
                // The in-face axis with the larger box extent is left untouched and the nodes are
                // centered along the other one. Example: for a left or right face with extents y =
                // 4 and z = 1, the nodes are centered along forward and keep their spread along
                // up.
                if (m_globalBboxExtents.y > m_globalBboxExtents.z)
                {
                    localAlignDirection = m_referenceNodeTransform.forward;
                }
                else
                {
                    localAlignDirection = m_referenceNodeTransform.up;
                }
            }
            else if (Mathf.Abs(localSideNormal.y) > 0.99f)
            {
                if (m_globalBboxExtents.x > m_globalBboxExtents.z)
                {
                    localAlignDirection = m_referenceNodeTransform.forward;
                }
                else
                {
                    localAlignDirection = m_referenceNodeTransform.right;
                }
            }
            else if (Mathf.Abs(localSideNormal.z) > 0.99f)
            {
                if (m_globalBboxExtents.x > m_globalBboxExtents.y)
                {
                    localAlignDirection = m_referenceNodeTransform.up;
                }
                else
                {
                    localAlignDirection = m_referenceNodeTransform.right;
                }
            }

            int count = m_nodesToProcess.Count;
            for (int i = 0; i < count; ++i)
            {
                Node node = m_nodesToProcess[i];
                Bounds localNodeBounds = m_nodesToProcessBBoxes[i];

                // Projects the offset from the node center to the box center onto the chosen
                // direction, so only that component is removed.
                Vector3 translation = Vector3.Dot(m_globalBboxCenter - localNodeBounds.center, localAlignDirection) * localAlignDirection;;
                node.Transform.Translate(translation, Space.World);
            }
        }
        // If all selected objects are within the same families, we just align the family root node
        else
        {
            // A single selected root with its descendants: both in-face axes are centered, which
            // puts each node's center on the line through the box center along the face normal.
            Vector3 horizontalDir = Vector3.zero;
            Vector3 verticalDir = Vector3.zero;

            // Compute best axis so that the selected objects doesn't overlap
            if (Mathf.Abs(localSideNormal.x) > 0.99f)
            {
                horizontalDir = m_referenceNodeTransform.forward;
                verticalDir = m_referenceNodeTransform.up;
            }
            else if (Mathf.Abs(localSideNormal.y) > 0.99f)
            {
                horizontalDir = m_referenceNodeTransform.forward;
                verticalDir = m_referenceNodeTransform.right;
            }
            else if (Mathf.Abs(localSideNormal.z) > 0.99f)
            {
                horizontalDir = m_referenceNodeTransform.up;
                verticalDir = m_referenceNodeTransform.right;
            }

            Node previouslyProcessedNode = null;
            Vector3 cumulatedTranslation = Vector3.zero;
            int count = m_nodesToProcess.Count;
            for (int i = 0; i < count; ++i)
            {
                Node node = m_nodesToProcess[i];
                Bounds localNodeBounds = m_nodesToProcessBBoxes[i];

                Vector3 translation = Vector3.Dot(m_globalBboxCenter - localNodeBounds.center, horizontalDir) * horizontalDir;;
                // The two axes are perpendicular axes of the reference transform, so removing the
                // first part before projecting leaves this second projection unchanged.
                translation += Vector3.Dot(m_globalBboxCenter - localNodeBounds.center - translation, verticalDir) * verticalDir;;

                // Same family compensation as in AlignSides: a child right after its parent
                // subtracts the parent's already applied net move.
                if(previouslyProcessedNode != null && node.Parent == previouslyProcessedNode)
                {
                    translation -= cumulatedTranslation;
                }
                else
                {
                    cumulatedTranslation = Vector3.zero;
                }
                previouslyProcessedNode = node; // Keep relative position of nodes inside families;
                cumulatedTranslation += translation;
                node.Transform.Translate(translation, Space.World);
            }
        }
    }

    private void Align()
    {
        // Without a hovered face there is nothing to preview.
        if(m_currentSideQuadRenderer != null)
        {
            // m_alignPlaneNormal is the reference up axis. A quad whose negative forward lies
            // within about 8 degrees of it (cosine 0.99) triggers center alignment, and any other
            // face triggers side alignment.
            if(Vector3.Dot(m_alignPlaneNormal, -m_currentSideQuadRenderer.transform.forward) >= 0.99f)
            {
                AlignCenters();
            }
            else
            {
                AlignSides();
            }
        }
    }

    /// <summary>
    /// Entry point that needs no hover. Raycast blocking is released on the previous node list
    /// before ComputeNodesBBoxes replaces it, and the face name is stored before aligning because
    /// both align methods read m_currentSideName.
    /// </summary>
    public void Align(List<Node> selectedNodes, AlignMode alignMode, string alignSideName)
    {
        IgnoreRayCast(false);
        ComputeNodesBBoxes(selectedNodes);
        m_currentSideName = alignSideName;

        if(alignMode == AlignMode.ALIGN_CENTERS)
            AlignCenters();
        else
            AlignSides();
    }

    protected override void OnSelectionChanged(List<Node> nodes)
    {
        // Registered as the selection callback in the base Awake; it rebuilds the gizmo for the
        // new selection only while the manipulation mode is Align.
        if(m_manipulationManager.ManipMode == ManipMode.Align)
        {
            Activate();
        }
    }
}
