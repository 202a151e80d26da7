/*
 * Element filter that can also narrow assets to a list of 3D model ids.
 */
using System.Collections.Generic;

public interface IAssetFilter : IElementFilter
{
    IList<string> Model3dIds { get; }
}
