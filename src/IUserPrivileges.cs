/// <summary>
/// Flags for writing others' guidelines and for creating or updating item composites, filled by
/// Populate.
/// </summary>
public interface IUserPrivileges
{
    #region Json and xml serialization

    void Populate(string serializedSource);

    #endregion

    bool OthersGuidelinesWriteEnabled
    {
        get;
    }

    bool ItemCompositeCreationEnabled
    {
        get;
    }

    bool ItemCompositeUpdateEnabled
    {
        get;
    }
}
