using System.Xml;

namespace LORREDOR.Displayer.Scene.Writer
{
    /// <summary>
    /// Describe a scene writer component behaviour
    /// </summary>
    public interface ISceneWriterComponent
    {
        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <returns></returns>
        bool Write(XmlWriter writer, DataSerializer dataSerializer = null);
    }
}
