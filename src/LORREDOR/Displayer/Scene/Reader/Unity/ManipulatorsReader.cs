using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;
using LORREDOR.Manipulation;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    /// <summary>
    /// Reads the manipulators information of a scene document (written by ManipulatorsWriter).
    /// The manipulators themselves are read with the models of their items.
    /// </summary>
    public class ManipulatorsReader : ISceneReaderComponent
    {
        /// <summary>
        /// Reads from the shared Reader. Only the id counter is restored here.
        /// </summary>
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentManipulators));
                DocumentManipulators readManipulators = serializer.Deserialize(sceneDocument.Reader) as DocumentManipulators;

                // An absent or empty maxInternalId leaves BaseManipulator.MaxInternalId unchanged.
                if (readManipulators != null && !string.IsNullOrEmpty(readManipulators.maxInternalId))
                {
                    BaseManipulator.MaxInternalId = readManipulators.MaxInternalId;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in ManipulatorsReader :\n" + e);
                return false;
            }

            return true;
        }
    }
}
