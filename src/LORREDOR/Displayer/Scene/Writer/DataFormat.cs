namespace LORREDOR.Displayer.Scene.Writer 
{
    /// <summary>
    /// Defines the way the data will be serialized
    /// </summary>
    public enum DataFormat
    {
        /// <summary>
        /// Used as the key of ISceneWriter.GetAllDocuments, one document per format.
        /// </summary>
        Xml,
        JSon,
    }
}
