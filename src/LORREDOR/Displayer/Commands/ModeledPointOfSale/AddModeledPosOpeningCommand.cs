/*
 * Undoable command that adds an opening, tied to an attached Node, to one control wall of the
 * outline that a modeled point-of-sale item's modifier keeps for a Manipulator. Do finds the
 * item's ModeledPointOfSaleModifier and looks up the outline for the manipulator. It then adds the
 * opening with the modifier's change callback and rebuilds the mesh. Undo removes the opening and
 * calls the same callback with it. The attached node is destroyed only once the command drops out
 * of the redo history.
 */
using LORREDOR.Command;
using System;
using UnityEngine;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Manipulation;

namespace LORREDOR.Displayer.Commands.ModeledPointOfSale
{
    class AddModeledPosOpeningCommand : ICommand
    {
        private static String m_name = "AddModeledPosOpening";

        private ModeledPointOfSaleItem m_modeledPosItem;
        private Manipulator m_manipulator;
        private int m_controllerIndex;
        /// <summary>
        /// Node that carries the opening. It is the key for AddOpening, GetOpening and
        /// RemoveOpening.
        /// </summary>
        private Node m_attachedNode;

        /// <summary>
        /// Resolved on the first successful Do and reused by Undo and by later redos.
        /// </summary>
        private ModeledPointOfSaleModifier m_modifier;

        public AddModeledPosOpeningCommand()
        {

        }

        public AddModeledPosOpeningCommand(ModeledPointOfSaleItem modeledPosItem, Manipulator manipulator, int controllerIndex, Node attachedNode)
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
            if( m_modeledPosItem == null )
            {
                Logger.LogError("Modeled POS item is undefined\n");
                return false;
            }

            if( m_modifier == null )
            {
                // Only the first modifier of the item's model is considered. If it is not a
                // ModeledPointOfSaleModifier, the command fails.
                m_modifier = (m_modeledPosItem.Model as ModifiableItemModel).Modifiers[0] as ModeledPointOfSaleModifier;
                if( m_modifier == null )
                {
                    Logger.LogError("ModeledPointOfSaleModifier is undefined\n");
                    return false;
                }
            }

            ControlOutline controlOutline = m_modifier.GetManipulatorOutline(m_manipulator);
            if( controlOutline == null )
            {
                Logger.LogError("Control outline is undefined\n");
                return false;
            }

            // m_controllerIndex selects the wall directly from ControlWalls. OnWallOpeningChange
            // is handed over as the callback for the new opening.
            controlOutline.ControlWalls[m_controllerIndex].AddOpening(m_attachedNode, m_modifier.OnWallOpeningChange);
            controlOutline.UpdateMesh();

            return true;
        }

        public void Undo()
        {
            ControlOutline controlOutline = m_modifier.GetManipulatorOutline(m_manipulator);
            if (controlOutline != null)
            {
                ControlWall controlWall = controlOutline.ControlWalls[m_controllerIndex];
                // The opening is fetched before removal so that the change callback can still be
                // given it afterwards.
                ControlOpening opening = controlWall.GetOpening(m_attachedNode);
                controlWall.RemoveOpening(m_attachedNode);
                m_modifier.OnWallOpeningChange(opening);
            }
            else
            {
                Logger.LogError("Control outline is undefined\n");
            }
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
            // Once this command can no longer be redone, nothing in it will re-add the node's
            // opening, so the node is destroyed.
            m_attachedNode.DestroySelf(true);
        }
    }
}
