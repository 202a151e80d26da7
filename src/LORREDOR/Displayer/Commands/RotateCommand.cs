/*
 * Rotates a list of nodes by a fixed angle around the center and up axis of a reference node, and
 * restores their saved poses on undo. Do records each node's local rotation and world position
 * before calling RotateAround, then updates the node's bounds. Undo writes those saved values back
 * rather than rotating by the negative angle. Around both passes, the rotate gizmo is hidden and
 * then updated by the signed angle if it was active, or activated if it was not. The turnover
 * controller is refreshed when one exists.
 */
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Displayer.Turnover;

namespace LORREDOR.Displayer.Commands
{
    public class RotateCommand : Command.ICommand
    {
        public RotateCommand() { }

        public RotateCommand(float rotationAngle, Node referenceNode, List<Node> nodesToRotate)
        {
            m_rotationAngle = rotationAngle;
            m_referenceNodeRef = referenceNode.Reference;
            // The list object passed in is stored as is, so Undo walks the same list Do used, and
            // any later change the caller makes to that list affects both.
            m_nodesToRotate = nodesToRotate;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_nodesToRotate.Count == 0)
            {
                return false;
            }

            // New arrays are made on each Do, holding one saved pose per node at the same index as
            // in m_nodesToRotate.
            m_previousPositions = new Vector3[m_nodesToRotate.Count];
            m_previousRotations = new Quaternion[m_nodesToRotate.Count];
            // Axis and pivot are read once, before the loop, so every node turns about the same
            // line even if the reference node is itself in the list.
            Vector3 rotationAxis = m_referenceNodeRef.Node.Transform.up;
            Vector3 pivot = m_referenceNodeRef.Node.GetCenter();
            bool isGizmoActive = RotateGizmo.GetInstance().IsActive();

            if (isGizmoActive)
            {
                RotateGizmo.GetInstance().HideGizmo();
            }

            for (int iNode = 0; iNode < m_nodesToRotate.Count; ++iNode)
            {
                Node node = m_nodesToRotate[iNode];
                m_previousRotations[iNode] = node.Transform.localRotation;
                m_previousPositions[iNode] = node.Transform.position;
                // RotateAround moves the position and turns the orientation together: a node 1
                // unit from the pivot stays on a circle of radius 1 about the axis and turns by
                // the same angle.
                node.Transform.RotateAround(pivot, rotationAxis, m_rotationAngle);
                node.UpdateBoundsFull();
            }

            if (isGizmoActive)
            {
                RotateGizmo.GetInstance().UpdateGizmo(m_rotationAngle);
            }
            else
            {
                RotateGizmo.GetInstance().Activate();
            }

            // The null-conditional call lets the command run when no turnover controller exists.
            TurnoverController.GetInstance()?.UpdateTurnover(false);

            return true;
        }

        public void Undo()
        {
            bool isGizmoActive = RotateGizmo.GetInstance().IsActive();

            if (isGizmoActive)
            {
                RotateGizmo.GetInstance().HideGizmo();
            }

            for (int iNode = 0; iNode < m_nodesToRotate.Count; ++iNode)
            {
                Node node = m_nodesToRotate[iNode];
                // Both values are written back because RotateAround changed both. The rotation is
                // restored locally and the position in world space, matching how they were saved.
                node.Transform.localRotation = m_previousRotations[iNode];
                node.Transform.position = m_previousPositions[iNode];
                node.UpdateBoundsFull();
            }

            if (isGizmoActive)
            {
                // The negative angle turns the gizmo display back by the same amount it moved in
                // Do.
                RotateGizmo.GetInstance().UpdateGizmo(-m_rotationAngle);
            }
            else
            {
                RotateGizmo.GetInstance().Activate();
            }

            TurnoverController.GetInstance()?.UpdateTurnover(false);
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "Rotate";

        private float m_rotationAngle;
        private NodeReference m_referenceNodeRef;
        private List<Node> m_nodesToRotate;
        private Vector3[] m_previousPositions;
        private Quaternion[] m_previousRotations;
    }
}
