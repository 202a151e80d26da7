/*
 * XML-serializable grid setting mapped to a "grid" element; the parameterless constructor, used by
 * XmlSerializer, leaves the grid hidden.
 */
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("grid")]
    public class DocumentGrid
    {
        public bool showGrid;

        public DocumentGrid()
        {
            showGrid = false;
        }

        public DocumentGrid(bool showGrid)
        {
            this.showGrid = showGrid;
        }
    }
}
