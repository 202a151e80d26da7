/// <summary>
/// Request kinds and the contract for posting a scene's source, reporting success asynchronously.
/// </summary>
public enum SourceSaverRequestType
{
    GUIDELINE,
    COMPOSITE
}

public interface ISceneSourceSaver
{
    void Save(string sceneId, string sceneSource, System.Action<bool> onSceneSourceSaved, SourceSaverRequestType requestType, string sceneData = null);
}
