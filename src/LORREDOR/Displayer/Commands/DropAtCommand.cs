/*
 * Places the selected nodes on a surface. The reference item is moved to a point and rotated so
 * its up axis matches the surface normal and its right axis matches the tangent. Every other
 * selected node keeps its pose relative to the reference. Before anything moves, each node's world
 * position, rotation and, when a new parent is given, its parent are stored in arrays indexed like
 * the selection. Undo restores them and calls OnDrop again with the reference's earlier drop type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Displayer.Turnover;
using LORREDOR.Utils;

namespace LORREDOR.Displayer.Commands
{
    public class DropAtCommand : LORREDOR.Command.ICommand
    {
        static string m_name = "DropAt";

        /// <summary>
        /// Null means the dropped nodes keep their current parents.
        /// </summary>
        private NodeReference m_parentNodeRef;
        private Vector3 m_position;
        private Vector3 m_normal;
        private Vector3 m_tangent;
        /// <summary>
        /// Stored only as an Item; a reference that is not an Item becomes null, and Do then
        /// returns false.
        /// </summary>
        private Item m_reference;
        private DropSnapType m_dropType;
        private List<Node> m_droppedNodes;
        /// <summary>
        /// Allocated only when a live parent is given. Undo reads it under the same condition.
        /// </summary>
        private NodeReference[] m_previousParentNodeRefs;
        private Vector3[] m_previousPositions;
        private Quaternion[] m_previousRotations;

        /// <summary>
        /// Set only when a parent is given.
        /// </summary>
        private NodeReference m_referencePreviousParentNodeRef;
        private DropSnapType m_referencePreviousDropType;

        public DropAtCommand() { }

        public DropAtCommand(Node parent, Vector3 position, Vector3 normal, Vector3 tangent, Node reference, DropSnapType dropType)
        {
            m_parentNodeRef = parent != null ? parent.Reference : null;
            m_position = position;
            m_normal = normal;
            m_tangent = tangent;
            m_reference = reference as Item;
            m_dropType = dropType;
        }

        /// <summary>
        /// The selection is stored as m_droppedNodes, and Undo walks the same list by index.
        /// </summary>
        public bool Do()
        {
            m_droppedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            if (m_reference == null || m_droppedNodes.Count == 0)
            {
                return false;
            }

            int nodesCount = m_droppedNodes.Count;
            if (m_parentNodeRef != null && m_parentNodeRef.Node != null)
            {
                m_previousParentNodeRefs = new NodeReference[nodesCount];
            }

            m_previousPositions = new Vector3[nodesCount];
            m_previousRotations = new Quaternion[nodesCount];

            Vector3[] childOffsets = new Vector3[nodesCount];
            Vector3[] childUps = new Vector3[nodesCount];
            Vector3[] childRights = new Vector3[nodesCount];

            for (int i = 0; i < nodesCount; ++i)
            {
                Node droppedNode = m_droppedNodes[i];
                Transform t = droppedNode.Transform;

                if (droppedNode != m_reference)
                {
                    // Offsets and axes are taken in the reference's local space before the
                    // reference moves, so they can be re-applied after it does.
                    childOffsets[i] = m_reference.Transform.InverseTransformPoint(t.position);
                    childUps[i] = m_reference.Transform.InverseTransformDirection(t.up);
                    childRights[i] = m_reference.Transform.InverseTransformDirection(t.right);
                }

                if (m_parentNodeRef != null && m_parentNodeRef.Node != null)
                {
                    m_previousParentNodeRefs[i] = droppedNode.Parent.Reference;
                }

                m_previousPositions[i] = t.position;
                m_previousRotations[i] = t.rotation;
            }

            Transform tr = m_reference.Transform;

            tr.position = m_position;

            float dphi = 0f;
            Vector3 axis = Vector3.zero;

            Vector3 refUp = m_reference.Transform.up;
            // Aligns up with the normal by the angle between them. When the two are almost
            // opposite (dot near -1), the cross product gives no usable axis, so it turns 180
            // degrees about the tangent instead.
            if (Vector3.Dot(refUp, m_normal) > -1 + MathUtils.dotEpsilon)
            {
                dphi = Vector3.Angle(refUp, m_normal);
                axis = Vector3.Cross(refUp, m_normal).normalized;

                tr.Rotate(axis, dphi, Space.World);
            }
            else
            {
                tr.Rotate(m_tangent, 180, Space.World);
            }

            { // resolve the up-down axis ambiguity
                // If the reference's forward points against tangent × normal, it spins 180 degrees
                // about its own up axis, choosing one of the two orientations that share this up.
                Vector3 normalProj = Vector3.Cross(m_tangent, m_normal).normalized;

                if (Vector3.Dot(tr.forward, normalProj) < 0)
                {
                    tr.Rotate(m_reference.Transform.up, 180, Space.World);
                }
            }

            // Aligns right with the tangent, with the same guard for opposite vectors as the up
            // alignment.
            Vector3 refRight = m_reference.Transform.right;
            if (Vector3.Dot(refRight, m_tangent) > -1 + MathUtils.dotEpsilon)
            {
                dphi = Vector3.Angle(refRight, m_tangent);
                axis = Vector3.Cross(refRight, m_tangent).normalized;

                tr.Rotate(axis, dphi, Space.World);
            }
            else
            {
                // No Space is passed here, so this rotation is applied in the reference's local
                // space.
                tr.Rotate(m_normal, 180);
            }


            // Rebuilds every other node from its stored local offset and axes, now read through
            // the moved reference.
            for (int i = 0; i < nodesCount; ++i)
            {
                Node droppedNode = m_droppedNodes[i];
                Transform t = droppedNode.Transform;

                if (droppedNode != m_reference)
                {
                    t.position = m_reference.Transform.TransformPoint(childOffsets[i]);
                    Vector3 up = m_reference.Transform.TransformDirection(childUps[i]);
                    Vector3 right = m_reference.Transform.TransformDirection(childRights[i]);

                    Vector3 nodeUp = t.up;
                    if (Vector3.Dot(nodeUp, up) > -1 + MathUtils.dotEpsilon)
                    {
                        dphi = Vector3.Angle(nodeUp, up);
                        axis = Vector3.Cross(nodeUp, up);
                        t.Rotate(axis, dphi, Space.World);
                    }
                    else
                    {
                        t.Rotate(right, 180, Space.World);
                    }

                    Vector3 nodeRight = droppedNode.Transform.right;
                    if (Vector3.Dot(nodeRight, right) > -1 + MathUtils.dotEpsilon)
                    {
                        dphi = Vector3.Angle(nodeRight, right);
                        axis = Vector3.Cross(nodeRight, right);
                        t.Rotate(axis, dphi, Space.World);
                    }
                    else
                    {
                        t.Rotate(up, 180, Space.World);
                    }

                    // Only non-reference nodes are re-parented here; the reference is re-parented
                    // below, after its previous parent has been stored.
                    if (m_parentNodeRef != null)
                    {
                        droppedNode.Parent = m_parentNodeRef.Node;
                    }
                }

                // recursive transform position recalculation to avoid errors caused by post scale
                droppedNode.UpdateBoundsFull();
            }

            // Saved before OnDrop so Undo can re-apply the earlier drop type.
            m_referencePreviousDropType = m_reference.Model.DropSnapType;
            if (m_parentNodeRef == null)
            {
                m_reference.OnDrop(m_dropType, m_reference.Parent);
            }
            else
            {
                m_referencePreviousParentNodeRef = m_reference.Parent.Reference;
                m_reference.Parent = m_parentNodeRef.Node;
                m_reference.OnDrop(m_dropType, m_parentNodeRef.Node);
            }

            TurnoverController.GetInstance()?.UpdateTurnover(false);
            return true;
        }

        /// <summary>
        /// Each node is restored inside its own try block, so one missing node is logged and the
        /// rest are still restored.
        /// </summary>
        public void Undo()
        {
            for (int i = 0; i < m_droppedNodes.Count; ++i)
            {
                try
                {
                    Node droppedNode = m_droppedNodes[i];

                    if (m_parentNodeRef != null && m_parentNodeRef.Node != null)
                    {
                        droppedNode.Parent = m_previousParentNodeRefs[i].Node;
                    }

                    droppedNode.Transform.position = m_previousPositions[i];
                    droppedNode.Transform.rotation = m_previousRotations[i];

                    // recursive transform position recalculation to avoid errors caused by post scale
                    droppedNode.UpdateBoundsFull();
                }
                catch (Exception e)
                {
                    Logger.LogError("DropAt.Undo(): dropped node " + i + " does not exist any more!\n" + e);
                }
            }

            // The reference's drop is replayed with its earlier type, against the parent it had
            // before Do when a new parent was used.
            if (m_parentNodeRef == null)
            {
                m_reference.OnDrop(m_referencePreviousDropType, m_reference.Parent);
            }
            else
            {
                m_reference.OnDrop(m_referencePreviousDropType, m_referencePreviousParentNodeRef.Node);
            }


            TurnoverController.GetInstance()?.UpdateTurnover(false);
        }

        public string GetName()
        {
            return m_name;
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {

        }
    }
}
