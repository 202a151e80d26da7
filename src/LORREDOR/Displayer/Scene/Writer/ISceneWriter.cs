using System.Collections.Generic;


namespace LORREDOR.Displayer.Scene.Writer
{
    /// <summary>
    /// Describe a scene writer behaviour
    /// </summary>
    public interface ISceneWriter
    {
        /// <summary>
        /// Writes the scene.
        /// </summary>
        /// <returns></returns>
        bool Write();

        /// <summary>
        /// Gets all documents,
        /// key is the format of the data.
        /// </summary>
        /// <returns></returns>
        IReadOnlyDictionary<DataFormat, string> GetAllDocuments();
    }
}
