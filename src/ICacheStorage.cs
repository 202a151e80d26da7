/// <summary>
/// Byte cache keyed by id, each entry stored with a version string.
/// </summary>
public interface ICacheStorage
{
	bool Has(string id);

	bool MatchesVersion(string id, string version);

	byte[] Get(string id);

	void Set(byte[] data, string id, string version);

	void Delete(string id);

	void DeleteAll();
}
