using Zenject;

// Creates a cache entry from its id, version, data file path and version file path
public class FileCacheEntryFactory : PlaceholderFactory<string, string, string, string, IFileCacheEntry>
{
}
