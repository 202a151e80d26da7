/*
 * Puts a G2d XML document node under ReferencedResource counting, together with a flag that tells
 * whether it is saved in the scene document.
 */
using System.Xml;

namespace LORREDOR.Displayer.Resources
{
    public class G2dDocumentResource : ReferencedResource
    {
        public XmlNode documentNode;
        public bool saveInSceneDocument;

        /// <summary>
        /// The single-argument constructor defaults saveInSceneDocument to true.
        /// </summary>
        public G2dDocumentResource(XmlNode documentNode)
        {
            this.documentNode = documentNode;
            saveInSceneDocument = true;
        }

        public G2dDocumentResource(XmlNode documentNode,bool saveInSceneDocument)
        {
            this.documentNode = documentNode;
            this.saveInSceneDocument = saveInSceneDocument;
        }
        /// <summary>
        /// Destroying only logs and drops the node reference; the XML itself is left to garbage
        /// collection.
        /// </summary>
        protected override void Destroy()
        {
            Logger.Log("Destroy G2d document node\n");
            documentNode = null;
        }
    }
}
