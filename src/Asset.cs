/*
 * Describes a file by its URL, checksum and linked 3D model id. Populate copies JSON values into
 * this existing instance instead of creating a new one.
 */
using Newtonsoft.Json;

public class Asset : IAsset
{
    [JsonProperty(PropertyName = "model3d")]
    private IdUrlPair _model3DInfos = null;

    [JsonProperty(PropertyName = "fileURL")]
    public string Url { get; private set; }

    [JsonProperty(PropertyName = "checksum")]
    public string Checksum { get; private set; }

    public string Model3dId
    {
        get
        {
            // The "model3d" section was absent or failed to deserialize, so the getter logs and
            // returns null instead of throwing.
            if (_model3DInfos == null) 
            {
                Logger.LogError("Asset model3DInfos could not be deserialized! Model3D Id is not available");
                return null;
            }
            return _model3DInfos.Id;
        }
    }

    public void Populate(string serializedSource)
    {
        JsonConvert.PopulateObject(serializedSource, this);
    }
}
