/*
 * Undoable command that removes an opening, identified by its attached Node, from one control wall
 * of the outline that a modeled point-of-sale item's modifier keeps for a Manipulator. Do resolves
 * the modifier, looks up the outline, removes the opening and reports it through
 * OnWallOpeningChange. Undo re-adds the opening with that callback and rebuilds the mesh. The node
 * is destroyed only when the command leaves the undo history, so it survives for as long as Undo
 * could still restore it.
 */
using LORREDOR.Command;
using UnityEngine;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Manipulation;

namespace LORREDOR.Displayer.Commands.ModeledPointOfSale
{
    class RemoveModeledPosOpeningCommand : ICommand
    {
        private static string m_name = "RemoveModeledPosOpening";

        private ModeledPointOfSaleItem m_modeledPosItem;
        private Manipulator m_manipulator;
        private int m_controllerIndex;
        private Node m_attachedNode;

        /// <summary>
        /// Cached on the first successful Do. Undo relies on it being set.
        /// </summary>
        private ModeledPointOfSaleModifier m_modifier;

        public RemoveModeledPosOpeningCommand()
        {

        }

        public RemoveModeledPosOpeningCommand(ModeledPointOfSaleItem modeledPosItem, Manipulator manipulator, int controllerIndex, Node attachedNode)
        {
            m_modeledPosItem = modeledPosItem;
            m_manipulator = manipulator;
            m_controllerIndex = controllerIndex;
            m_attachedNode = attachedNode;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_modeledPosItem == null)
            {
                Logger.LogError("Modeled POS item is undefined\n");
                return false;
            }

            if (m_modifier == null)
            {
                // Only Modifiers[0] of the item's model is checked.
                m_modifier = (m_modeledPosItem.Model as ModifiableItemModel).Modifiers[0] as ModeledPointOfSaleModifier;
                if (m_modifier == null)
                {
                    Logger.LogError("ModeledPointOfSaleModifier is undefined\n");
                    return false;
                }
            }

            ControlOutline controlOutline = m_modifier.GetManipulatorOutline(m_manipulator);
            if (controlOutline == null)
            {
                Logger.LogError("Control outline is undefined\n");
                return false;
            }

            ControlWall wall = controlOutline.ControlWalls[m_controllerIndex];
            // Read before RemoveOpening so that the callback receives the opening that was just
            // removed.
            ControlOpening opening = wall.GetOpening(m_attachedNode);
            wall.RemoveOpening(m_attachedNode);
            m_modifier.OnWallOpeningChange(opening);

            return true;
        }

        public void Undo()
        {
            ControlOutline controlOutline = m_modifier.GetManipulatorOutline(m_manipulator);
            if (controlOutline != null)
            {
                // Re-adding passes the same change callback that the add path uses, and the mesh
                // is rebuilt afterwards.
                controlOutline.ControlWalls[m_controllerIndex].AddOpening(m_attachedNode, m_modifier.OnWallOpeningChange);
                controlOutline.UpdateMesh();
            }
            else
            {
                Logger.LogError("Control outline is undefined\n");
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            m_attachedNode.DestroySelf(true);
        }

        public void OnDiscardFromRedoHistory()
        {
        }
    }
}
