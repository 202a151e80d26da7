/*
 * Moves each node in a set to its next variant and steps them back on undo, tracking completion
 * asynchronously. Do and Undo reset a counter and ask every node to switch, passing a callback
 * that counts each finished switch. IsDone reports completion once that count equals the number of
 * nodes, which gives callers a condition to poll before going on.
 */
using LORREDOR.Command;
using System.Collections.Generic;
using System;

namespace LORREDOR.Displayer.Commands
{
    public class SetNextVariantCommand : ISynchronizedCommand
    {
        readonly List<NodeReference> _multiVariantItemRefs;
        int _numberOfVariantSet;

        public SetNextVariantCommand()
        {
        }

        public SetNextVariantCommand(List<Node> multiVariantItems)
        {
            // References are stored instead of nodes, so each call reaches the node through its
            // reference at that time.
            _multiVariantItemRefs = multiVariantItems.ConvertAll((Node item) => item.Reference);
            _numberOfVariantSet = 0;
        }

        public string GetName()
        {
            return _name;
        }

        public bool Do()
        {
            if(_multiVariantItemRefs == null || _multiVariantItemRefs.Count == 0)
            {
                Logger.LogError("The list of multi variant items is empty");
                return false;
            }
            // The counter is reset before any switch starts; with three nodes, IsDone becomes true
            // after the third callback.
            _numberOfVariantSet = 0;
            foreach (NodeReference item in _multiVariantItemRefs)
            {
                item.Node.SetNextVariant(OnSetVariantDone);
            }
            return true;
        }

        public void Undo()
        {
            _numberOfVariantSet = 0;
            foreach (NodeReference item in _multiVariantItemRefs)
            {
                item.Node.SetPreviousVariant(OnSetVariantDone);
            }
        }

        /// <summary>
        /// Called when a variant is set, increments counter of variant set
        /// </summary>
        void OnSetVariantDone()
        {
            _numberOfVariantSet++;
        }
        
        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }

        public bool IsDone() => (_numberOfVariantSet == _multiVariantItemRefs.Count);

        static string _name = "SetNextVariant";
    }
}
