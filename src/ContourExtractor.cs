using System;
using System.Collections.Generic;
using UnityEngine;

// Extracts the outer contour of an image's opaque pixels (alpha above the threshold) for ImageToMeshExtruder:
// a closed counter-clockwise polygon in pixel coordinates (pixel (x, y) centred on (x, y), y up), traced by
// marching squares around the largest opaque region, holes left out, then simplified.
public class ContourExtractor : IContourExtractor
{
    // Maximum distance, in pixels, between the simplified contour and the traced one
    private const float SIMPLIFICATION_TOLERANCE = 0.25f;

    /// <summary>
    /// Working state of one GetContour call; _alpha is released when the call ends.
    /// </summary>
    private int _width;
    private int _height;
    private float[] _alpha;
    private float _alphaThreshold;

    public List<Vector2> GetContour(Texture2D texture, float alphaThreshold)
    {
        if (texture == null)
        {
            throw new ArgumentNullException(nameof(texture));
        }

        _width = texture.width;
        _height = texture.height;
        _alphaThreshold = alphaThreshold;

        // GetPixels returns rows bottom to top, matching the index y * _width + x used below.
        Color[] pixels = texture.GetPixels();
        _alpha = new float[pixels.Length];
        for (int i = 0; i < pixels.Length; ++i)
        {
            _alpha[i] = pixels[i].a;
        }

        // Outer contours run counter-clockwise (positive area), holes clockwise
        List<Vector2> outerContour = null;
        float outerArea = 0f;
        foreach (List<Vector2> contour in TraceContours())
        {
            float area = SignedArea(contour);
            // Starting at 0 means clockwise holes, which have negative area, are never picked.
            // With no positive contour the result is empty.
            if (area > outerArea)
            {
                outerArea = area;
                outerContour = contour;
            }
        }

        _alpha = null;
        return outerContour == null ? new List<Vector2>() : Simplify(outerContour, SIMPLIFICATION_TOLERANCE);
    }

    private float Alpha(int x, int y)
    {
        return IsInImage(x, y) ? _alpha[y * _width + x] : 0f;
    }

    private bool IsOpaque(int x, int y)
    {
        return IsInImage(x, y) && _alpha[y * _width + x] > _alphaThreshold;
    }

    private bool IsInImage(int x, int y)
    {
        return x >= 0 && y >= 0 && x < _width && y < _height;
    }

    // Marching squares over the pixel centres, the image surrounded by a transparent border.
    // A contour vertex is the middle of a cell side, keyed by its doubled coordinates.
    private IEnumerable<List<Vector2>> TraceContours()
    {
        // Doubled x runs from -2 to 2 * _width, shifted by 2 to start at 0, which gives 2 * _width
        // + 3 values. For example, width 4 gives a stride of 11.
        int stride = 2 * _width + 3;
        var next = new Dictionary<long, long>();
        var corners = new bool[4];
        var sides = new long[4];

        // Starting at -1 visits the cells that straddle the transparent border, so contours close
        // around edge pixels.
        for (int y = -1; y < _height; ++y)
        {
            for (int x = -1; x < _width; ++x)
            {
                // Corners and sides counter-clockwise from the bottom left; side k goes from corner k to corner k+1
                corners[0] = IsOpaque(x, y);
                corners[1] = IsOpaque(x + 1, y);
                corners[2] = IsOpaque(x + 1, y + 1);
                corners[3] = IsOpaque(x, y + 1);
                if (corners[0] == corners[1] && corners[1] == corners[2] && corners[2] == corners[3])
                {
                    continue;
                }

                sides[0] = Key(2 * x + 1, 2 * y, stride);
                sides[1] = Key(2 * x + 2, 2 * y + 1, stride);
                sides[2] = Key(2 * x + 1, 2 * y + 2, stride);
                sides[3] = Key(2 * x, 2 * y + 1, stride);

                // In a saddle the two opaque corners are diagonal. The average alpha at the cell
                // centre decides whether they are joined.
                bool saddle = corners[0] == corners[2] && corners[1] == corners[3];
                bool opaqueCentre = saddle &&
                    (Alpha(x, y) + Alpha(x + 1, y) + Alpha(x + 1, y + 1) + Alpha(x, y + 1)) / 4f > _alphaThreshold;

                // The contour keeps the opaque side on its left: it enters the cell through a side going
                // from opaque to transparent and leaves through a side going from transparent to opaque
                for (int k = 0; k < 4; ++k)
                {
                    if (!corners[k] || corners[(k + 1) % 4])
                    {
                        continue;
                    }

                    int exit;
                    if (saddle)
                    {
                        // With an opaque centre the contour turns to the next side and joins the
                        // opaque corners. Otherwise it turns back and separates them.
                        exit = opaqueCentre ? (k + 1) % 4 : (k + 3) % 4;
                    }
                    else
                    {
                        // A non-saddle mixed cell has exactly one exit side, so this loop always
                        // stops.
                        exit = 0;
                        while (corners[exit] || !corners[(exit + 1) % 4])
                        {
                            ++exit;
                        }
                    }
                    // The two cells sharing a side walk it in opposite directions, so only one of
                    // them enters through it and no key is written twice.
                    next[sides[k]] = sides[exit];
                }
            }
        }

        var visited = new HashSet<long>();
        foreach (long start in next.Keys)
        {
            if (visited.Contains(start))
            {
                continue;
            }

            var contour = new List<Vector2>();
            long key = start;
            bool closed = false;
            while (visited.Add(key))
            {
                // Decodes a key. Key(3, 0) with stride 11 is 27: 27 % 11 - 2 = 3 and 27 / 11 - 2 =
                // 0, giving point (1.5, 0).
                contour.Add(new Vector2((key % stride - 2) / 2f, (key / stride - 2) / 2f));
                if (!next.TryGetValue(key, out key))
                {
                    break;
                }
                if (key == start)
                {
                    closed = true;
                    break;
                }
            }

            // Chains that stop before returning to their start are dropped.
            if (closed)
            {
                yield return contour;
            }
        }
    }

    private static long Key(int doubledX, int doubledY, int stride)
    {
        return (long)(doubledY + 2) * stride + doubledX + 2;
    }

    private static float SignedArea(List<Vector2> polygon)
    {
        double area = 0.0;
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            // Shoelace formula, summed in double to limit rounding on long contours.
            area += (double)polygon[j].x * polygon[i].y - (double)polygon[i].x * polygon[j].y;
        }
        return (float)(area / 2.0);
    }

    // Douglas-Peucker on the closed contour, cut at its first point and at the point farthest from it
    private static List<Vector2> Simplify(List<Vector2> contour, float tolerance)
    {
        int count = contour.Count;
        // Fewer than 4 points are returned unchanged.
        if (count < 4)
        {
            return contour;
        }

        int farthest = 0;
        float maxDistance = 0f;
        for (int i = 1; i < count; ++i)
        {
            float distance = Distance(contour[i], contour[0]);
            if (distance > maxDistance)
            {
                maxDistance = distance;
                farthest = i;
            }
        }

        var keep = new bool[count];
        keep[0] = true;
        keep[farthest] = true;

        // Sections of the contour, by index; index count stands for the first point
        var sections = new Stack<(int first, int last)>();
        sections.Push((0, farthest));
        // The upper bound count stands for point 0, so this section closes the loop.
        sections.Push((farthest, count));
        while (sections.Count > 0)
        {
            (int first, int last) = sections.Pop();
            Vector2 a = contour[first];
            Vector2 b = contour[last % count];

            int split = -1;
            // A point must lie strictly farther than the tolerance to split a section.
            float splitDistance = tolerance;
            for (int i = first + 1; i < last; ++i)
            {
                float distance = DistanceToSegment(contour[i], a, b);
                if (distance > splitDistance)
                {
                    splitDistance = distance;
                    split = i;
                }
            }

            // Every inner point is within tolerance, so only the two ends are kept.
            if (split < 0)
            {
                continue;
            }

            keep[split] = true;
            sections.Push((first, split));
            sections.Push((split, last));
        }

        var simplified = new List<Vector2>();
        for (int i = 0; i < count; ++i)
        {
            if (keep[i])
            {
                simplified.Add(contour[i]);
            }
        }
        return simplified;
    }

    private static float Distance(Vector2 a, Vector2 b)
    {
        float dx = b.x - a.x;
        float dy = b.y - a.y;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    private static float DistanceToSegment(Vector2 point, Vector2 a, Vector2 b)
    {
        float abX = b.x - a.x;
        float abY = b.y - a.y;
        float lengthSquared = abX * abX + abY * abY;
        // A zero-length segment measures the distance to a.
        float t = lengthSquared > 0f ? Mathf.Clamp01(((point.x - a.x) * abX + (point.y - a.y) * abY) / lengthSquared) : 0f;
        return Distance(point, new Vector2(a.x + t * abX, a.y + t * abY));
    }
}
