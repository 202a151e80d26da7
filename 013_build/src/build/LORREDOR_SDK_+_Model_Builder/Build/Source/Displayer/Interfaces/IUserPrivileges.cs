public interface IUserPrivileges
{
    #region Json and xml serialization

    void Populate(string serializedSouce);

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
