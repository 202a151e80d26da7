/*
 * Multiplies one node's asset local scale by a factor as an undoable command, and divides that
 * factor back out on undo. Do checks the node reference and the factor, applies the scale, has the
 * first visible pickable object in the pickable layers refresh its bounds, and then has the node
 * recompute its full bounds. Undo repeats that refresh order with the inverse factor. The node is
 * reached through its reference, so Do fails once the node no longer exists.
 */
using System;
using LORREDOR.Displayer.Layers;

namespace LORREDOR.Displayer.Commands
{
    public class PutToScaleCommand : Command.ICommand
    {
        public PutToScaleCommand()
        {
        }
        /// <summary>
        /// A null node stores a null reference, so Do logs the node as undefined instead of
        /// throwing here.
        /// </summary>
        public PutToScaleCommand(Node node, float scaleFactor)
        {
            m_nodeRef = (node != null) ? node.Reference : null;
            m_scaleFactor = scaleFactor;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_nodeRef == null || m_nodeRef.Node == null)
            {
                Logger.LogError("Node is undefined\n");
                return false;
            }

            // NaN is rejected because multiplying by it would turn every scale component into NaN,
            // and Undo could not bring the scale back.
            if (Single.IsNaN(m_scaleFactor))
            {
                Logger.LogError("Scale factor is not a number\n");
                return false;
            }

            // The scaling is relative: a local scale of (2,2,2) with a factor of 1.5 becomes
            // (3,3,3).
            m_nodeRef.Node.AssetLocalScale *= m_scaleFactor;

            if (m_nodeRef.Node.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) is Pickable pickable)
            {
                pickable.RefreshBounds();
            }

            m_nodeRef.Node.UpdateBoundsFull();

            return true;
        }

        public void Undo()
        {
            // Multiplying by the reciprocal restores the scale: (3,3,3) times 1/1.5 goes back to
            // (2,2,2), within floating point rounding.
            float inverseScaleFactor = 1.0f / m_scaleFactor;
            m_nodeRef.Node.AssetLocalScale *= inverseScaleFactor;

            if (m_nodeRef.Node.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) is Pickable pickable)
            {
                pickable.RefreshBounds();
            }

            m_nodeRef.Node.UpdateBoundsFull();
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        static string m_name = "PutToScale";

        private NodeReference m_nodeRef;
        private float m_scaleFactor;
        private UnityEngine.Vector3 m_previousScale;
    }
}
