/*
 * Gets a 2D point contour from a texture at an alpha threshold.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IContourExtractor
{
    List<Vector2> GetContour(Texture2D texture, float alphaThreshold);
}
