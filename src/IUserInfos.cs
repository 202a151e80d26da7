/// <summary>
/// User identity contract filled from a serialized string by Populate: id, email, first and last
/// name, and measure unit.
/// </summary>
public interface IUserInfos
{
    #region Json and xml serialization

    void Populate(string serializedSource);

    #endregion

    string Id
    {
        get;
    }

    string Email
    {
        get;
    }

    string Firstname
    {
        get;
    }

    string Lastname
    {
        get;
    }

    string MeasureUnit
    {
        get;
    }
}
