/// <summary>
/// One cached file with an id and a version, readable, writable and deletable.
/// </summary>
public interface IFileCacheEntry
{
	string Id { get; }

	string Version { get; }

	bool Exists { get; }

	byte[] Read();

	void Write(byte[] data);

	void Delete();
}
