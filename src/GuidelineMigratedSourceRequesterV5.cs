/// <summary>
/// Fetches a migrated guideline's source by building a migration URL from the API base and id, then
/// passing it to the inherited RequestSource.
/// </summary>
public class GuidelineMigratedSourceRequesterV5 : GuidelineSourceRequesterV5
{
    private GuidelineMigratedSourceRequesterV5(INetwork network, API api) : base(network, api)
    {
    }
    
    private void RequestAlternativeSource(string guidelineId, System.Action<string> onSourceAvailable)
    {
        RequestSource(_api.Url + "/privates/migration/guidelines3d/" + guidelineId + "/sourcev5ready", onSourceAvailable);
    }
}
