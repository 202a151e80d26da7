/*
 * XML-serializable settings for the scene background, read and written as a "background" element
 * whose single flag defaults to off.
 */
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("background")]
    public class DocumentBackground
    {
        public bool showBackground;

        public DocumentBackground()
        {
            showBackground = false;
        }

        public DocumentBackground(bool showBackground)
        {
            this.showBackground = showBackground;
        }
    }
}
