using LORREDOR.Command;
using LORREDOR.Displayer.Items;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    /// <summary>
    /// Moves a node to a new world position and sets its asset's local scale and position. Children
    /// keep their world positions. Undo restores the values captured by the latest Do.
    /// </summary>
    public class PushPullCommand : ICommand
    {
        private static readonly string m_name = "PushPull";

        private Vector3 m_nodePosition;
        private Vector3 m_assetLocalPosition;
        private Vector3 m_assetLocalScale;
        private NodeReference m_selectedNodeRef;

        private Pickable m_pickable;
        private Vector3 m_assetPreviousLocalPosition;
        private Vector3 m_assetPreviousLocalScale;
        private Vector3 m_nodePreviousWorldPosition;
        private Vector3[] m_pickableNodeChildNodesLocalPos;

        // To implement ICommand
        public PushPullCommand() {}

        public PushPullCommand(NodeReference nodeRef, Vector3 nodePosition, Vector3 assetLocalPosition, Vector3 assetLocalScale)
        {
            m_selectedNodeRef = nodeRef;
            m_nodePosition = nodePosition;
            m_assetLocalPosition = assetLocalPosition;
            m_assetLocalScale = assetLocalScale;
        }

        #region ICommand

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            // Composite items are rejected and Do reports failure.
            if (m_selectedNodeRef.Node is Composite3dItem)
            {
                return false;
            }
            
            m_pickable = m_selectedNodeRef.Node.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;
            // The previous state is captured on every Do, so redo followed by undo returns to the
            // state at that Do.
            m_assetPreviousLocalScale = m_selectedNodeRef.Node.AssetLocalScale;
            m_assetPreviousLocalPosition = m_selectedNodeRef.Node.AssetTransform.localPosition;
            m_nodePreviousWorldPosition = m_selectedNodeRef.Node.Transform.position;

            var childNodes = m_selectedNodeRef.Node.Children;
            // Saved by child index, so Undo expects the same children in the same order.
            m_pickableNodeChildNodesLocalPos = new Vector3[childNodes.Count];
            
            // Store local delta positions for the attachments (from world to local positions of the parent)
            for (int i = 0; i < childNodes.Count; ++i)
            {
                var childNode = childNodes[i];
                m_pickableNodeChildNodesLocalPos[i] = childNode.Transform.localPosition;

                // This must run before the node moves, while the child's world position is still
                // the old one. With an unrotated, unit-scale node, a child at (5,0,0) and a new
                // node position of (2,0,0) gets a local position of (3,0,0), so it stays at
                // (5,0,0).
                childNode.Transform.localPosition =
                    m_selectedNodeRef.Node.Transform.InverseTransformDirection(childNode.Transform.position - m_nodePosition);
            }

            m_selectedNodeRef.Node.Transform.position = m_nodePosition;
            m_selectedNodeRef.Node.AssetLocalScale = m_assetLocalScale;
            m_selectedNodeRef.Node.AssetTransform.localPosition = m_assetLocalPosition;

            // The gizmo is only hidden and updated when it already shows this node. Otherwise it
            // is retargeted to the node and activated.
            bool delayHide = PushPullGizmo.GetInstance().IsActive() &&
                             PushPullGizmo.GetInstance().AffectedNode == m_selectedNodeRef.Node;
            if( delayHide )
            {
                PushPullGizmo.GetInstance().HideGizmo();
            }

            // Refreshes pickable node's bounds , which are its AABB in its spatial component in CullingManager
            // and applies the new local transform stored into the pickable's spatial component
            m_pickable.RefreshBounds();
            // Recalc the entire hierarchy AABB based on its updated root node
            m_pickable.Node.UpdateBoundsFull();
            
            if( delayHide )
            {
                PushPullGizmo.GetInstance().UpdateGizmo();
            }
            else
            {
                PushPullGizmo.GetInstance().AffectedNode = m_selectedNodeRef.Node as Item;
                PushPullGizmo.GetInstance().Activate();
            }
            
            // Culling is refreshed only when a culling manager exists.
            if (ContributionCullingManager.GetInstance() != null)
            {
                // Refresh culling after changing the item's mesh resolution, so that shader casts are computed again
                ContributionCullingManager.GetInstance().RefreshCulling();
            }

            return true;
        }

        public void Undo()
        {
            m_selectedNodeRef.Node.AssetLocalScale = m_assetPreviousLocalScale;
            m_selectedNodeRef.Node.AssetTransform.localPosition = m_assetPreviousLocalPosition;
            m_selectedNodeRef.Node.Transform.position = m_nodePreviousWorldPosition;
            
            var childNodes = m_selectedNodeRef.Node.Children;
            for (int i = 0; i < childNodes.Count; ++i)
            {
                var childNode = childNodes[i];
                // The original local positions are written back directly because the node is
                // already back at its old world position.
                childNode.Transform.localPosition = m_pickableNodeChildNodesLocalPos[i];
            }
            
            bool delayHide = PushPullGizmo.GetInstance().IsActive() &&
                             PushPullGizmo.GetInstance().AffectedNode == m_selectedNodeRef.Node;
            if( delayHide )
            {
                PushPullGizmo.GetInstance().HideGizmo();
            }

            // Refreshes pickable node's bounds , which are its AABB in its spatial component in CullingManager
            // and applies the new local transform stored into the pickable's spatial component
            m_pickable.RefreshBounds();
            // Recalc the entire hierarchy AABB based on its updated root node
            m_pickable.Node.UpdateBoundsFull();

            if( delayHide )
            {
                PushPullGizmo.GetInstance().UpdateGizmo();
            }
            else
            {
                PushPullGizmo.GetInstance().AffectedNode = m_selectedNodeRef.Node as Item;
                PushPullGizmo.GetInstance().Activate();
            }
            
            if (ContributionCullingManager.GetInstance() != null)
            {
                ContributionCullingManager.GetInstance().RefreshCulling();
            }
        }
        
        #endregion
        
        #region RedoUndoAction
        public void OnDiscardFromUndoHistory()
        {}

        public void OnDiscardFromRedoHistory()
        {}
        #endregion
    }
}
