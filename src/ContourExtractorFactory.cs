/*
 * Zenject factory that creates IContourExtractor instances through its container bindings.
 */
using Zenject;

public class ContourExtractorFactory : PlaceholderFactory<IContourExtractor>
{
}
