using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Reader
{
    /// <summary>
    /// Reader of a scene
    /// </summary>
    public interface ISceneReader
    {
        /// <summary>
        /// Reads the specified scene document.
        /// </summary>
        /// <param name="sceneDocument">The scene document.</param>
        /// <returns></returns>
        bool Read(DocumentHandler sceneDocument);
    }
}
