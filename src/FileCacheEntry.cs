using System.IO;

// One cached file: the data file, plus a file holding the version the data was stored with
public class FileCacheEntry : IFileCacheEntry
{
	private readonly string _dataPath;
	private readonly string _versionPath;

	public string Id { get; }

	public string Version { get; }

	/// <summary>
	/// Both files must exist; a data file without its version file counts as absent.
	/// </summary>
	public bool Exists => File.Exists(_dataPath) && File.Exists(_versionPath);

	public FileCacheEntry(string id, string version, string dataPath, string versionPath)
	{
		Id = id;
		Version = version;
		_dataPath = dataPath;
		_versionPath = versionPath;
	}

	public byte[] Read()
	{
		return File.ReadAllBytes(_dataPath);
	}

	/// <summary>
	/// File.WriteAllBytes and File.WriteAllText do not create missing directories, so both parents
	/// are created first.
	/// </summary>
	public void Write(byte[] data)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(_dataPath));
		Directory.CreateDirectory(Path.GetDirectoryName(_versionPath));

		// The version is written last: an entry without version file is not valid
		File.WriteAllBytes(_dataPath, data);
		File.WriteAllText(_versionPath, Version);
	}

	public void Delete()
	{
		// The version file goes first, as in Write, so the entry stops counting as valid before
		// its data is removed.
		if (File.Exists(_versionPath))
			File.Delete(_versionPath);
		if (File.Exists(_dataPath))
			File.Delete(_dataPath);
	}
}
