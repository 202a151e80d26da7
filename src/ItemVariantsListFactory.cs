/*
 * Zenject factory whose Create resolves IItemVariantsList instances from the container bindings.
 */
using Zenject;

public class ItemVariantsListFactory : PlaceholderFactory<IItemVariantsList>
{
}
