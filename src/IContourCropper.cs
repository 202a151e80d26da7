/*
 * Returns a 2D point contour cropped around a given center and size.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IContourCropper
{
    List<Vector2> Crop(List<Vector2> contour, Vector2 textureSize, Vector3 size, Vector2 cropCenter, Vector2 cropSize);
}
