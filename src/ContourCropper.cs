using System;
using System.Collections.Generic;
using UnityEngine;

// Clips a contour (in texture pixels) to a crop area given in the item's units (the crop centre measured from
// the texture's bottom left corner, size being the dimensions of the whole texture), as AssetManager places it
public class ContourCropper : IContourCropper
{
    public List<Vector2> Crop(List<Vector2> contour, Vector2 textureSize, Vector3 size, Vector2 cropCenter, Vector2 cropSize)
    {
        if (contour == null || contour.Count < 3)
        {
            throw new ArgumentException("The contour needs at least 3 points", nameof(contour));
        }
        if (size.x <= 0f || size.y <= 0f)
        {
            throw new ArgumentException("Invalid size : " + size, nameof(size));
        }
        if (cropSize.x <= 0f || cropSize.y <= 0f)
        {
            throw new ArgumentException("Invalid crop size : " + cropSize, nameof(cropSize));
        }

        // Example: a 512 px wide texture whose size.x is 2 has 256 px per unit. A crop centre of 1
        // with a crop width of 1 then gives minX 128 and maxX 384.
        float pixelsPerUnitX = textureSize.x / size.x;
        float pixelsPerUnitY = textureSize.y / size.y;
        float minX = (cropCenter.x - cropSize.x / 2f) * pixelsPerUnitX;
        float maxX = (cropCenter.x + cropSize.x / 2f) * pixelsPerUnitX;
        float minY = (cropCenter.y - cropSize.y / 2f) * pixelsPerUnitY;
        float maxY = (cropCenter.y + cropSize.y / 2f) * pixelsPerUnitY;

        // Sutherland-Hodgman, one side of the crop rectangle at a time
        List<Vector2> cropped = ClipSide(contour, false, minX, true);
        cropped = ClipSide(cropped, false, maxX, false);
        cropped = ClipSide(cropped, true, minY, true);
        cropped = ClipSide(cropped, true, maxY, false);

        // Fewer than 3 points left means the rectangle and the contour share no area.
        if (cropped.Count < 3)
        {
            throw new ArgumentException("The crop area does not overlap the contour");
        }
        return cropped;
    }

    // Keeps the part of the polygon where the coordinate (y if onY, else x) is above (keepAbove) or below the limit
    private static List<Vector2> ClipSide(List<Vector2> polygon, bool onY, float limit, bool keepAbove)
    {
        var clipped = new List<Vector2>(polygon.Count + 4);
        if (polygon.Count == 0)
        {
            return clipped;
        }

        // Starting from the last point makes the closing edge get clipped too.
        Vector2 previous = polygon[polygon.Count - 1];
        bool previousInside = IsInside(previous, onY, limit, keepAbove);
        foreach (Vector2 current in polygon)
        {
            bool currentInside = IsInside(current, onY, limit, keepAbove);
            // Only an edge that crosses the limit adds an intersection. Here the two values
            // differ, so t never divides by zero. Example: x going from 0 to 10 with a limit of 4
            // gives t = 0.4.
            if (currentInside != previousInside)
            {
                float previousValue = onY ? previous.y : previous.x;
                float currentValue = onY ? current.y : current.x;
                float t = (limit - previousValue) / (currentValue - previousValue);
                clipped.Add(new Vector2(previous.x + t * (current.x - previous.x), previous.y + t * (current.y - previous.y)));
            }
            if (currentInside)
            {
                clipped.Add(current);
            }

            previous = current;
            previousInside = currentInside;
        }
        return clipped;
    }

    private static bool IsInside(Vector2 point, bool onY, float limit, bool keepAbove)
    {
        float value = onY ? point.y : point.x;
        // Points exactly on the limit count as inside on both sides.
        return keepAbove ? value >= limit : value <= limit;
    }
}
