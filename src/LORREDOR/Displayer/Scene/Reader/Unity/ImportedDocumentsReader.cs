/*
 * Registers each Guideline 2D entry of the document's imported documents section with the scene
 * manager as a 2D document. Entries in any other format are skipped. Any exception during
 * deserialization or registration is logged and gives false.
 */
using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    /// <summary>
    /// Handles all references of parsing Guideline 2D assets from the XML document
    /// </summary>
    public class ImportedDocumentsReader : ISceneReaderComponent
    {
        public bool Read(LORREDOR.Displayer.Scene.Document.DocumentHandler sceneDocument)
        {
            try
            {
                var sceneManager = SceneManager.GetInstance();
                var xmlSerializer = new XmlSerializer(typeof(ImportedDocuments));
                var xmlData = xmlSerializer.Deserialize(sceneDocument.Reader) as ImportedDocuments;
                // Check whether there were Guideline 2D Items
                if (xmlData != null && xmlData.list != null)
                {
                    // Entries are registered in list order, with one call for each Guideline 2D
                    // entry.
                    for (var i = 0; i < xmlData.list.Count; ++i)
                    {
                        var d = xmlData.list[i];
                        // Currently only parse Guideline 2D Assets, not 3D 
                        if (d.documentFormat == ImportedDocument.DocumentFormat.Guideline2D)
                        {
                            // Create a 2D element in the scene
                            if (!string.IsNullOrEmpty(d.index))
                            {
                                sceneManager.RegisterGuideline2dDocument(d.externalId, d.index, d.documentNode, true);
                                Debug.Log("LOADING IMPORTED DOCUMENT : " + d.externalId + ", " + d.index );
                            }
                            else
                            {
                                // A null or empty index is registered as index "0", so every
                                // registered document carries some index.
                                sceneManager.RegisterGuideline2dDocument(d.externalId, "0", d.documentNode, true);
                                Debug.Log("LOADING IMPORTED DOCUMENT");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while deserializing imported documents :\n" + e);
                // An exception ends the loop early, and documents registered before it are not
                // undone here.
                return false;
            }
            return true;
        }
    }
}
