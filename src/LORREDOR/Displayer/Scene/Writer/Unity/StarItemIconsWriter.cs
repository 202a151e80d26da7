using LORREDOR.Displayer.Scene.Document;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    /// <summary>
    /// Contains all logic to write the composite item icons
    /// </summary>
    public class StarItemIconsWriter : ISceneWriterComponent
    {
        SceneWriter.Mode         m_mode;
        List<Node> m_nodesToWrite;
        
        public StarItemIconsWriter(SceneWriter.Mode mode, List<Node> nodesToWrite)
        {
            m_mode = mode;
            m_nodesToWrite = nodesToWrite;
        }

        /// <summary>
        /// Writes a composite item icon to into the current open document
        /// </summary>
        /// <param name="writer">A representation of the currently open document</param>
        /// <param name="dataSerializer"></param>
        /// <returns></returns>
        public bool Write(XmlWriter writer, DataSerializer dataSerializer)
        {
            // Retrieve all "Star" item icons (Item icons at a Composite's top)
            var icons = HUDStarItemIconsController.Instance.GetAllStarIcons();
            
            // If the scene is a composite, filter out only those that are in the current selection
            if (m_nodesToWrite != null && m_nodesToWrite.Count > 0)
            {
                // A non-empty node list keeps only icons whose parent node is in it. A null or
                // empty list keeps every icon.
                var filteredIcons = new List<HUDStarItemIcon>();
                for (var i = 0; i < icons.Count; ++i)
                {
                    var icon = icons[i];
                    if (m_nodesToWrite.Contains(icon.ParentNode))
                    {
                        filteredIcons.Add(icon);
                    }
                }
                icons = filteredIcons;
            }
            
            // Return early if no icons exist to write
            if (icons == null || icons.Count == 0)
                return true;

            // Prepare a wrapper
            var docIcons = new DocumentStarItemIcons();
            
            // Only add the max Id to a guideline scene
            if (m_mode == SceneWriter.Mode.SaveGuideline)
            {
                // Only guideline saves record the highest icon id. Other modes leave MaxInternalId
                // at its default.
                docIcons.MaxInternalId = HUDStarItemIconsController.Instance.MaxStarItemInternalId;
            }

            // Iterate over all "Item Icons" of the scene 
            for (var i = 0; i < icons.Count; ++i)
            {
                var icon = icons[i];
                // Deleted icons are skipped, so the list can end up empty even when icons exist,
                // and then nothing is written. Each kept icon needs a ParentNode, whose current
                // m_id is stored.
                if (icon.IsDeleted)
                    continue;
                // Add an item's Icon Id to a list, track the node Id of its parent (which is used to reload this Item Icon from the backend when reloading a Guideline)
                docIcons.list.Add(new DocumentStarItemIcons.StarItemIcon(icon.Id, icon.ParentNode.m_id));
            }
            
            // Write a list of all icons, remember the icons for the data serializer
            if (docIcons.list.Count > 0)
            {
                try
                {
                    // XML 
                    var xmlSerializer = new XmlSerializer(typeof(DocumentStarItemIcons));
                    var xmlns = new XmlSerializerNamespaces();
                    xmlns.Add(String.Empty, string.Empty);
                    xmlSerializer.Serialize(writer, docIcons, xmlns);
                    
                    
                    if (dataSerializer != null)
                    {
                        // The serializer gets this same list only after the XML was written, so an
                        // XML failure leaves StarIcons unset.
                        dataSerializer.StarIcons = docIcons.list;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("Error in StarItemIconsWriter :\n" + e);
                    return false;
                }
            }
            return true;
        }
    }
}
