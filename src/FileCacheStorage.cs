/*
 * Keeps byte data as pairs of files under the persistent data folder, one data file and one
 * version file per id, and tracks them in an in-memory index. The index is built from the version
 * files on first access, so entries written in earlier sessions come back. Every lookup goes
 * through TryGetEntry, which forgets index items whose files are gone. Set replaces any earlier
 * entry before writing a new one through the injected factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Cache of versioned binary data (asset bundles), stored as files under {persistentDataPath}/cache:
// "{id}.data" holds the data and "{id}.version" the version (checksum) it was stored with
public class FileCacheStorage : ICacheStorage
{
	private const string DATA_EXTENSION = ".data";
	private const string VERSION_EXTENSION = ".version";

	private readonly FileCacheEntryFactory _entryFactory;
	private readonly string _cachePath;

	/// <summary>
	/// Null until Entries is first read; DeleteAll sets it to an empty index without rescanning the
	/// folder.
	/// </summary>
	private Dictionary<string, IFileCacheEntry> _entries;

	public FileCacheStorage(FileCacheEntryFactory entryFactory)
	{
		_entryFactory = entryFactory;
		_cachePath = Path.Combine(Application.persistentDataPath, "cache");
	}

	public bool Has(string id)
	{
		return TryGetEntry(id, out _);
	}

	public bool MatchesVersion(string id, string version)
	{
		return TryGetEntry(id, out IFileCacheEntry entry) && entry.Version == version;
	}

	public byte[] Get(string id)
	{
		if (!TryGetEntry(id, out IFileCacheEntry entry))
			throw new KeyNotFoundException("No cached data for id " + id);

		return entry.Read();
	}

	public void Set(byte[] data, string id, string version)
	{
		if (data == null)
			throw new ArgumentNullException(nameof(data));
		if (string.IsNullOrEmpty(id))
			throw new ArgumentNullException(nameof(id));

		// Clears any earlier entry for this id, both its index item and its files, before the new
		// write.
		Delete(id);

		// A null version is stored as an empty string, so MatchesVersion then matches only an
		// empty version.
		IFileCacheEntry entry = _entryFactory.Create(id, version ?? string.Empty, GetDataPath(id), GetVersionPath(id));
		entry.Write(data);
		Entries[id] = entry;
	}

	public void Delete(string id)
	{
		if (string.IsNullOrEmpty(id) || !Entries.TryGetValue(id, out IFileCacheEntry entry))
			return;

		Entries.Remove(id);
		entry.Delete();
	}

	public void DeleteAll()
	{
		_entries = new Dictionary<string, IFileCacheEntry>();

		if (Directory.Exists(_cachePath))
			Directory.Delete(_cachePath, true);
	}

	private Dictionary<string, IFileCacheEntry> Entries
	{
		get
		{
			if (_entries == null)
				_entries = LoadEntries();
			return _entries;
		}
	}

	// Reads back the entries stored by previous sessions
	private Dictionary<string, IFileCacheEntry> LoadEntries()
	{
		var entries = new Dictionary<string, IFileCacheEntry>();
		if (!Directory.Exists(_cachePath))
			return entries;

		// Entries are found by their version files only; a data file with no version file is not
		// loaded.
		foreach (string versionPath in Directory.GetFiles(_cachePath, "*" + VERSION_EXTENSION))
		{
			string id = Path.GetFileNameWithoutExtension(versionPath);
			try
			{
				string version = File.ReadAllText(versionPath);
				entries[id] = _entryFactory.Create(id, version, GetDataPath(id), versionPath);
			}
			catch (Exception e)
			{
				Logger.LogError("Could not read cache entry " + versionPath + "\n" + e);
			}
		}
		return entries;
	}

	private bool TryGetEntry(string id, out IFileCacheEntry entry)
	{
		entry = null;
		if (string.IsNullOrEmpty(id) || !Entries.TryGetValue(id, out entry))
			return false;

		if (entry.Exists)
			return true;

		// Files removed from outside
		Entries.Remove(id);
		entry = null;
		return false;
	}

	private string GetDataPath(string id)
	{
		return Path.Combine(_cachePath, id + DATA_EXTENSION);
	}

	private string GetVersionPath(string id)
	{
		return Path.Combine(_cachePath, id + VERSION_EXTENSION);
	}
}
