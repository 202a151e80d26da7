/*
 * Zenject factory that builds a filter of type T from a category-to-values dictionary and stores
 * the most recently constructed factory for each T, which GetInstance returns.
 */
using System.Collections.Generic;
using Zenject;

public class ElementFilterFactory<T> : PlaceholderFactory<Dictionary<ElementFilter.FilterCategory, List<string>>, T> where T : IElementFilter
{
    /// <summary>
    /// Shared by all instances for the same T and null until one is constructed.
    /// </summary>
    private static ElementFilterFactory<T> _instance;
    
    public static ElementFilterFactory<T> GetInstance()
    {
        return _instance;
    }
    
    public ElementFilterFactory() 
    {
        _instance = this;
    }
}
