using System;
using UnityEngine;
using UnityEngine.UI;

public static class UIExtensions
{
    /// <summary>
    /// Normalise <paramref name="distance"/> in pixels to the range of [0,1] relative to the ScrollRect space. If the operation results in NaN it will instead return 0.
    /// </summary>
    /// <param name="scrollRect"></param>
    /// <param name="axis">Specify 0 for horizontal and 1 for vertical</param>
    /// <param name="distance"></param>
    /// <returns></returns>
    public static float NormalizeScrollDistance(this ScrollRect scrollRect, int axis, float distance)
    {
        // Falls back to the ScrollRect's own RectTransform when no viewport is assigned.
        var viewport = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.GetComponent<RectTransform>();
        // Scrollable range on the axis. For example, content 1000 and viewport 400 give 600, so a
        // distance of 150 becomes 0.25.
        var viewHeight = scrollRect.content.rect.size[axis] - viewport.rect.size[axis];

        // When content and viewport are the same size, the range is zero; returning 0 avoids
        // dividing by it.
        if (Math.Abs(viewHeight) < float.Epsilon)
            return 0;
        return distance / viewHeight;
    }

    public static void VerticalScrollTo(this ScrollRect scrollRect, RectTransform target, ScrollAnchor anchor)
    {
        var viewport = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.GetComponent<RectTransform>();

        Vector3[] corners = new Vector3[4];                 // 0-bottom left, 1-top left, 2-top right, 3-bottom right
        target.GetWorldCorners(corners);

        // An anchor outside the three cases leaves both values at 0.
        float thisHeight = 0;
        float centerBufferHeight = 0;
        switch (anchor)
        {
            case ScrollAnchor.TOP:
                thisHeight = viewport.rect.yMax;
                centerBufferHeight = corners[1].y;
                break;
            case ScrollAnchor.CENTER:
                thisHeight = viewport.rect.center.y;
                centerBufferHeight = target.position.y;
                break;
            case ScrollAnchor.BOTTOM:
                thisHeight = viewport.rect.yMin;
                centerBufferHeight = corners[0].y;
                break;
        }

        float buffer = thisHeight - (centerBufferHeight - scrollRect.transform.position.y);
        // The target may lie beyond the scrollable range, so the result is clamped to [0,1] below.
        float newPosition = scrollRect.verticalNormalizedPosition - scrollRect.NormalizeScrollDistance(1, buffer);

        // focus on child
        scrollRect.verticalNormalizedPosition = Mathf.Clamp(newPosition, 0, 1);
    }

    public enum ScrollAnchor
    {
        TOP = 0b0,
        CENTER = 0b1,
        BOTTOM = 0b10
    }
}
