/*
 * Writes the manipulators element, which carries the highest manipulator internal id only when
 * saving a guideline. Other modes write the document as it is freshly constructed. A serialization
 * failure is logged and returns false.
 */
using System.Xml.Serialization;
using System.Xml;
using LORREDOR.Displayer.Scene.Document;
using LORREDOR.Manipulation;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class ManipulatorsWriter : ISceneWriterComponent
    {
        /// <summary>
        /// The mode only decides whether the maximum internal id is filled in.
        /// </summary>
        SceneWriter.Mode m_mode;

		public ManipulatorsWriter(SceneWriter.Mode mode)
		{
			m_mode = mode;
		}

        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
			DocumentManipulators document = new DocumentManipulators();

			if(m_mode == SceneWriter.Mode.SaveGuideline)
			{
				document.MaxInternalId = BaseManipulator.MaxInternalId;
			}

            try
            {
                var serializer = new XmlSerializer(typeof(DocumentManipulators));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                serializer.Serialize(writer, document, ns);
            }
            catch (System.Exception e)
            {
                Logger.LogError("Error in ManipulatorsWriter :\n" + e);
                return false;
            }
            return true;
        }
    }
}
