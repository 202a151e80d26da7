using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    /// <summary>
    /// Parses document background from the XML doc and restores the state of the background with the new scene
    /// The background is the grey colored plane partially underneath all Guideline items  
    /// </summary>
    public class BackgroundReader : ISceneReaderComponent
    {
        /// <summary>
        /// Returns false only if deserializing or applying the flag throws. A null result leaves
        /// the background unchanged and still returns true.
        /// </summary>
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(DocumentBackground));
                var xmlData = xmlSerializer.Deserialize(sceneDocument.Reader) as DocumentBackground;
                if (xmlData != null)
                {
                    // Based on the scene type set the visual
                    if (GuidelineUIManager.GetInstance() != null) // Normal guideline
                    {
                        GuidelineUIManager.GetInstance().ShowBackground = xmlData.showBackground;
                    }
                    else // Composite
                    {
                        // With no GuidelineUIManager instance the scene is treated as a composite,
                        // so the graphics manager receives the flag instead.
                        GraphicsManager.GetInstance().ShowBackground = xmlData.showBackground;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in BackgroundReader :\n" + e);
                return false;
            }
            return true;
        }
    }
}
