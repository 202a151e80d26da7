/*
 * Writes a background element into the scene XML only while the graphics manager has the
 * background hidden, so the written flag is always false. When the background is shown, nothing is
 * written and the call still returns true.
 */
using System.Xml.Serialization;
using System.Xml;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class BackgroundWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            if (!GraphicsManager.GetInstance().ShowBackground)
            {
                DocumentBackground myDocument = new DocumentBackground(GraphicsManager.GetInstance().ShowBackground);
                try
                {
                    var serializer = new XmlSerializer(typeof(DocumentBackground));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");

                    serializer.Serialize(writer, myDocument, ns);
                }
                catch (System.Exception e)
                {
                    Logger.LogError("Error in BackgroundWriter :\n" + e);
                    // A serialization failure is logged and returned as false, unlike the shown
                    // case, which counts as success.
                    return false;
                }
            }

            return true;
        }
    }
}
