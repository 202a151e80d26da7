/*
 * Undoable command that places a measuring ruler between two surface points, each given with a
 * normal and the node it hangs from. The first Do builds the ruler and keeps a reference to it.
 * Later Do and Undo calls only flip its deleted flag, so a redo brings back the same ruler object.
 * The ruler is destroyed only when the command drops out of the redo history, after its add has
 * been undone and can no longer be redone.
 */
using LORREDOR.Command;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class AddRulerCommand : ICommand
    {
        private const string m_name = "AddRuler";

        private int m_id;
        private Vector3 m_start;
        private Vector3 m_startNormal;
        /// <summary>
        /// Parents are held as node references, and Do reads them back through .Node when it builds
        /// the ruler.
        /// </summary>
        private NodeReference m_startParentNodeRef;
        private Vector3 m_end;
        private Vector3 m_endNormal;
        private NodeReference m_endParentNodeRef;

        /// <summary>
        /// Stays null until the first Do; once it is set, Do restores the ruler instead of creating
        /// a new one.
        /// </summary>
        private HUDRulerReference m_createdRulerRef;

        public AddRulerCommand() { }
        public AddRulerCommand(int id, Vector3 start, Vector3 startNormal, Node startParentNode, Vector3 end, Vector3 endNormal, Node endParentNode)
        {
            m_id = id;

            m_start = start;
            m_startNormal = startNormal;
            m_startParentNodeRef = startParentNode != null ? startParentNode.Reference : null;

            m_end = end;
            m_endNormal = endNormal;
            m_endParentNodeRef = endParentNode != null ? endParentNode.Reference : null;

            m_createdRulerRef = null;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_createdRulerRef == null)
            {
                // When the manipulations manager has a current ruler, its end points supply the
                // mesh collider and both vertex ids for the new ruler; otherwise these are passed
                // as null and -1.
                HUDRuler sample = ManipulationsManager.GetInstance().CurrentRuler;
                if (sample != null)
                {
                    m_createdRulerRef = HUDRuler.Create(
                        m_id,
                        m_start, m_startNormal, m_startParentNodeRef.Node, sample.StartPoint.parentMeshCollider, sample.StartPoint.vertexId1, sample.StartPoint.vertexId2,
                        m_end, m_endNormal, m_endParentNodeRef.Node, sample.EndPoint.parentMeshCollider, sample.EndPoint.vertexId1, sample.EndPoint.vertexId2).Reference;
                }
                else
                {
                    m_createdRulerRef = HUDRuler.Create(
                        m_id,
                        m_start, m_startNormal, m_startParentNodeRef.Node, null, -1, -1,
                        m_end, m_endNormal, m_endParentNodeRef.Node, null, -1, -1).Reference;
                }
            }
            else
            {
                // Redo path: un-delete the ruler built on the first Do.
                m_createdRulerRef.Ruler.IsDeleted = false;
            }
            return true;
        }

        public void Undo()
        {
            if (m_createdRulerRef != null && m_createdRulerRef.Ruler != null)
            {
                m_createdRulerRef.Ruler.IsDeleted = true;
            }
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory()
        {
            if (m_createdRulerRef != null && m_createdRulerRef.Ruler != null)
            {
                m_createdRulerRef.Ruler.Destroy();
            }
        }
    }
}
