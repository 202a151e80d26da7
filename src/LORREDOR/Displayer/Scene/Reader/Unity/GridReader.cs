using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    /// <summary>
    /// Reads the visibility of the grid from the document XML representation and applies it to the reconstructed scene
    /// </summary>
    public class GridReader : ISceneReaderComponent
    {
        /// <summary>
        /// Returns false only when deserializing or applying the flag throws. A null result leaves
        /// grid visibility unchanged and still returns true.
        /// </summary>
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                // Use C# XML support to convert the XML into a wrapper object
                var xmlSerializer = new XmlSerializer(typeof(DocumentGrid));
                var xmlData = xmlSerializer.Deserialize(sceneDocument.Reader) as DocumentGrid;

                if (xmlData != null)
                {
                    // Based on whether this is a Guideline or Composite set the visibility of the grid, while
                    // Guideline control is exposed via the UI manager, Composite Controls are exposed via the graphics manager
                    if (GuidelineUIManager.GetInstance() != null) // Normal guideline
                    {
                        GuidelineUIManager.GetInstance().ShowGrid = xmlData.showGrid;
                    }
                    else // Composite
                    {
                        // If neither manager instance exists, the null access throws here and is
                        // reported through the catch as false.
                        GraphicsManager.GetInstance().ShowGrid = xmlData.showGrid;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in GridReader :\n" + e);
                return false;
            }

            return true;
        }
    }
}
