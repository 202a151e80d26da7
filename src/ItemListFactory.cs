/*
 * Zenject placeholder factory that creates catalog-item element lists.
 */
using Zenject;

public class ItemListFactory : PlaceholderFactory<IElementList<ICatalogItem>> { }
