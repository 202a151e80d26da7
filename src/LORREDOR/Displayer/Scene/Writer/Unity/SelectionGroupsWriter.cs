using LORREDOR.Displayer.Scene.Document;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    /// <summary>
    /// Contains logic to write all nodes grouped into a selection group
    /// </summary>
    public class SelectionGroupsWriter : ISceneWriterComponent
    {
        /// <summary>
        /// A null list means every node in the scene is considered.
        /// </summary>
        private List<Node> m_nodesToWrite;

        public SelectionGroupsWriter(List<Node> nodesToWrite)
        {
            m_nodesToWrite = nodesToWrite;
        }

        /// <summary>
        /// Writes all groups of selected nodes
        /// </summary>
        /// <param name="writer">The writer associated with the current open document</param>
        /// <param name="dataSerializer"></param>
        /// <returns></returns>
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            // Get all nodes
            List<Node> nodes = m_nodesToWrite ?? SceneManager.GetInstance().GetAllNodes();
            // With no nodes nothing is written, and the call still succeeds.
            if (nodes.Count <= 0) return true;
            
            // Create a wrapper for the collection of selection groups for the current document
            var selectionGroups = new DocumentSelectionGroups();
            
            // For tracking which nodes have been put into a group
            var groupedNodes = new List<int>(nodes.Count);
            
            // Iterate over all nodes
            for (var i = 0; i < nodes.Count; ++i)
            {
                // A group is emitted from the first eligible member found. Every member id written
                // is recorded, so its other members are skipped later.
                var node = nodes[i];
                
                // If a node is deleted or is not in a group, or has no group reference, or has a group with only 1 node or has already been included, move on
                if (node.IsDeleted || !node.IsInGroup || node.GroupNodeRefs == null || node.GroupNodeRefs.Count <= 1 || groupedNodes.Contains(node.m_id)) 
                    continue;
                
                // Create a wrapper for the nodes of a single group
                var selectionGroup = new DocumentSelectionGroups.SelectionGroup();
                // The group is added before its refs are checked, so a group whose refs are all
                // null or deleted is written with an empty node list.
                selectionGroups.list.Add(selectionGroup);
                
                // Iterate over all nodes in the group
                var refs = node.GroupNodeRefs;
                for (int nodeRefIndex = 0; nodeRefIndex < refs.Count; ++nodeRefIndex)
                {
                    var nodeRef = refs[nodeRefIndex];

                    // If a group has a null reference to a node or if the node has been deleted, log the error and move on
                    if (nodeRef == null || nodeRef.Node == null || nodeRef.Node.IsDeleted)
                    {
                        // The logged number is this group's index in the output list.
                        Logger.LogError("Error writing group : " + (selectionGroups.list.Count - 1) + ", node reference is undefined\n");
                        continue;
                    }
                    
                    // Get the node, add it to the node list of the wrapper for the group and track it
                    Node n = nodeRef.Node;
                    selectionGroup.nodesList.Add(n.m_id);
                    groupedNodes.Add(n.m_id);
                }
            }
            
            // If there are any groups, proceed with XML serialization
            if (selectionGroups.list.Count > 0)
            {
                // Serialization errors return false; the caller only logs them.
                try
                {
                    var xmlSerializer = new XmlSerializer(typeof(DocumentSelectionGroups));
                    var xmlns = new XmlSerializerNamespaces();
                    xmlns.Add(String.Empty, string.Empty);
                    xmlSerializer.Serialize(writer, selectionGroups, xmlns);
                }
                catch (Exception e)
                {
                    Logger.LogError("Error in SelectionGroupsWriter :\n" + e);
                    return false;
                }
            }

            return true;
        }
    }
}
