/*
 * Writes the Guideline 2D documents that the scene actually uses. It gathers the identifier
 * (external id plus index) of every non-deleted G2dItem in the scene. It then keeps only the
 * registered documents that are flagged for saving and whose identifier appears among those
 * gathered. Nothing is written when no document is registered, no item exists or no document
 * qualifies; each of these cases still returns true.
 */
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Resources;
using LORREDOR.Displayer.Scene.Document;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class ImportedDocumentsWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            try
            {
                Dictionary<SceneManager.G2dExternalIdInfo, G2dDocumentResource> allGuideline2dDocuments = SceneManager.GetInstance().GetAllGuideline2dDocuments();
                if (allGuideline2dDocuments.Count <= 0)
                    return true;

                // Items are found across the loaded Unity scene by component type, not by walking
                // the node hierarchy.
                UnityEngine.Object[] items = UnityEngine.Object.FindObjectsOfType(typeof(G2dItem));
                if (items == null || items.Length == 0)
                    return true;

                List<SceneManager.G2dExternalIdInfo> externalIdInstanced = new List<SceneManager.G2dExternalIdInfo>();
                for (int i = 0; i < items.Length; ++i)
                {
                    G2dItem item = items[i] as G2dItem;
                    if (item != null && !item.IsDeleted)
                    {
                        // Any exception in this loop is caught below, so one item that fails here
                        // aborts the whole write with false.
                        string externalId = (item.Model as G2dItemModel).ExternalId;
                        string index = (item.Model as G2dItemModel).Index;
                        SceneManager.G2dExternalIdInfo docInfo = new SceneManager.G2dExternalIdInfo(externalId, index);
                        // Each id/index pair is kept once under the type's own equality; for
                        // example, three items from the same document add a single entry.
                        if (!externalIdInstanced.Contains(docInfo))
                        {
                            externalIdInstanced.Add(docInfo);
                        }
                    }
                }

                var allImportedDocuments = new ImportedDocuments();
                foreach (KeyValuePair<SceneManager.G2dExternalIdInfo, G2dDocumentResource> kvp in allGuideline2dDocuments)
                {
                    SceneManager.G2dExternalIdInfo docInfo = kvp.Key;
                    G2dDocumentResource docResource = kvp.Value;
                    // A registered document is written only if it is flagged to be saved and at
                    // least one live item uses it.
                    if (docResource.saveInSceneDocument && externalIdInstanced.Contains(docInfo))
                    {
                        allImportedDocuments.list.Add(new ImportedDocument(docInfo.externalId, ImportedDocument.DocumentFormat.Guideline2D, docResource.documentNode, docInfo.index));
                    }
                }

                // Write all imported documents used in scene
                if (allImportedDocuments.list != null && allImportedDocuments.list.Count > 0)
                {
                    var serializer = new XmlSerializer(typeof(ImportedDocuments));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");
                    serializer.Serialize(writer, allImportedDocuments, ns);
                }
            }
            catch (System.Exception e)
            {
                Logger.LogError("Error in ImportedDocumentsWriter :\n" + e);
                return false;
            }
            return true;
        }
    }
}
