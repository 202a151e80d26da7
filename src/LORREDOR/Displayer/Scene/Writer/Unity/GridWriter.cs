/*
 * Writes the grid element with the graphics manager's current grid visibility, in every case,
 * unlike the background. A serialization failure is logged and returns false.
 */
using System.Xml.Serialization;
using System.Xml;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class GridWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            DocumentGrid myDocument = new DocumentGrid(GraphicsManager.GetInstance().ShowGrid);
            try
            {
                var serializer = new XmlSerializer(typeof(DocumentGrid));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix and namespace keep the serializer from adding xmlns declarations
                // to the element.
                ns.Add("", "");

                serializer.Serialize(writer, myDocument, ns);
            }
            catch (System.Exception e)
            {
                Logger.LogError("Error in GridWriter :\n" + e);
                return false;
            }
            return true;
        }
    }
}
