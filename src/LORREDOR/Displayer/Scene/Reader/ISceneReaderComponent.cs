using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader 
{
    /// <summary>
    /// Defines a scene reader component
    /// </summary>
    public interface ISceneReaderComponent
    {
        /// <summary>
        /// Reads the specified scene document.
        /// </summary>
        /// <param name="sceneDocument">The scene document.</param>
        /// <returns></returns>
        bool Read(DocumentHandler sceneDocument);
    }
}
