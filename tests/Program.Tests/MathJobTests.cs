using System.Collections.Generic;
using LORREDOR.Collision;
using LORREDOR.Utils;
using LORREDOR.Utils.MER;
using UnityEngine;
using Xunit;
using static LORREDOR.Utils.MathUtils;

// E08: the shared math helpers (MathUtils, AABB, MiscUtils, MERFinder) against hand-worked cases.
[Collection("api")]
public class MathJobTests
{
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");

    static readonly Triangle3 Unit = new Triangle3(Vector3.zero, Vector3.right, Vector3.up);

    [Fact]
    public void E08_TriangleRayAndDistance()
    {
        // Hit from either side: barycentric (a, b, c) and distance along the ray.
        Assert.True(GetRay3Triangle3Intersection(new Ray(new Vector3(0.2f, 0.3f, -1), Vector3.forward), Unit, out var bary, out var dist));
        Near(new Vector3(0.5f, 0.2f, 0.3f), bary);
        Assert.Equal(1f, dist, 4);
        Assert.True(GetRay3Triangle3Intersection(new Ray(new Vector3(0.2f, 0.3f, 2), Vector3.back), Unit, out bary, out dist));
        Assert.Equal(2f, dist, 4);
        // Outside the triangle, pointing away, parallel.
        Assert.False(GetRay3Triangle3Intersection(new Ray(new Vector3(0.6f, 0.6f, -1), Vector3.forward), Unit, out _, out _));
        Assert.False(GetRay3Triangle3Intersection(new Ray(new Vector3(0.2f, 0.3f, -1), Vector3.back), Unit, out _, out _));
        Assert.False(GetRay3Triangle3Intersection(new Ray(new Vector3(0.2f, 0.3f, 0), Vector3.right), Unit, out _, out _));

        // Closest point: inside (above the face), beyond a vertex, beyond an edge.
        Assert.Equal(1f, GetPoint3Triangle3SqrDistance(new Vector3(0.25f, 0.25f, 1), Unit, out bary), 4);
        Near(new Vector3(0.5f, 0.25f, 0.25f), bary);
        Assert.Equal(1f, GetPoint3Triangle3SqrDistance(new Vector3(2, 0, 0), Unit, out bary), 4);
        Near(new Vector3(0, 1, 0), bary);
        Assert.Equal(2f, GetPoint3Triangle3SqrDistance(new Vector3(-1, -1, 0), Unit, out bary), 4);
        Near(new Vector3(1, 0, 0), bary);
        Assert.Equal(0.5f, GetPoint3Triangle3SqrDistance(new Vector3(1, 1, 0), Unit, out bary), 4);
        Near(new Vector3(0, 0.5f, 0.5f), bary);
        Near(new Vector3(0.5f, 0.2f, 0.3f), GetPointBarycentricCoordinates(new Vector3(0.2f, 0.3f, 0), Unit));
    }

    [Fact]
    public void E08_SegmentsLinesPlanesPolygons()
    {
        Assert.True(DoSegment2Segment2Intersect(new Segment2(new Vector2(0, 0), new Vector2(2, 2)), new Segment2(new Vector2(0, 2), new Vector2(2, 0))));
        Assert.False(DoSegment2Segment2Intersect(new Segment2(new Vector2(0, 0), new Vector2(1, 1)), new Segment2(new Vector2(3, 0), new Vector2(2, 1))));
        Assert.True(DoSegment2Segment2Intersect(new Segment2(new Vector2(0, 0), new Vector2(2, 0)), new Segment2(new Vector2(1, 0), new Vector2(3, 0))));
        Assert.False(DoSegment2Segment2Intersect(new Segment2(new Vector2(0, 0), new Vector2(1, 0)), new Segment2(new Vector2(2, 0), new Vector2(3, 0))));
        Assert.False(DoSegment2Segment2Intersect(new Segment2(new Vector2(0, 0), new Vector2(1, 0)), new Segment2(new Vector2(0, 1), new Vector2(1, 1))));
        Assert.Equal(0, GetSegment2Segment2Intersection(new Segment2(new Vector2(0, 0), new Vector2(4, 0)), new Segment2(new Vector2(3, -1), new Vector2(3, 1)), out var s0, out var s1));
        Assert.Equal((1f, 0f), (s0, s1));

        var segment = new Segment3(new Vector3(0, 0, 0), new Vector3(4, 0, 0));
        Near(new Vector3(1, 0, 0), GetPoint3ClosestPointOnSegment3(new Vector3(1, 5, 0), segment));
        Near(new Vector3(4, 0, 0), GetPoint3ClosestPointOnSegment3(new Vector3(9, 1, 0), segment));
        Near(Vector3.zero, GetPoint3ClosestPointOnSegment3(new Vector3(-3, 0, 0), segment));
        Assert.Equal(26f, GetPoint3Segment3SqrDistance(new Vector3(9, 1, 0), segment), 4);

        var floor = new Plane3(Vector3.up, new Vector3(0, 2, 0));
        Assert.True(GetLine3Plane3Intersection(new Line3(new Vector3(1, 5, 1), new Vector3(2, 4, 1)), floor, out var hit, out var t));
        Near(new Vector3(4, 2, 1), hit);
        Assert.Equal(3f * Mathf.Sqrt(2), t, 4);
        Assert.False(GetLine3Plane3Intersection(new Line3(new Vector3(0, 5, 0), new Vector3(1, 5, 0)), floor, out _));
        Assert.False(GetRay3Plane3Intersection(new Ray(new Vector3(0, 5, 0), Vector3.up), floor, out _));
        Assert.True(GetRay3Plane3Intersection(new Ray(new Vector3(0, 5, 0), Vector3.down), floor, out hit));
        Near(new Vector3(0, 2, 0), hit);

        // A concave L: the notch is outside.
        var l = new[] { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 1), new Vector2(1, 1), new Vector2(1, 4), new Vector2(0, 4) };
        Assert.True(IsPoint2InsidePolygon2(l, new Vector2(0.5f, 3)));
        Assert.True(IsPoint2InsidePolygon2(l, new Vector2(3, 0.5f)));
        Assert.False(IsPoint2InsidePolygon2(l, new Vector2(3, 3)));
        Assert.True(IsPoint3InsidePolygon3ProjXZ(new List<Vector3> { Vector3.zero, new Vector3(2, 9, 0), new Vector3(2, 0, 2), new Vector3(0, 0, 2) }, new Vector3(1, -5, 1)));
    }

    [Fact]
    public void E08_SpheresAndBoxes()
    {
        Assert.True(DoRay3SphereIntersect(new Ray(new Vector3(0, 0, -5), Vector3.forward), Vector3.zero, 1));
        Assert.False(DoRay3SphereIntersect(new Ray(new Vector3(0, 0, -5), Vector3.back), Vector3.zero, 1));
        Assert.False(DoRay3SphereIntersect(new Ray(new Vector3(0, 2, -5), Vector3.forward), Vector3.zero, 1));
        Assert.True(DoRay3SphereIntersect(new Ray(new Vector3(0, 0.5f, 0), Vector3.back), Vector3.zero, 1));
        Assert.True(GetRay3SphereIntersection(new Ray(new Vector3(0, 0, -5), Vector3.forward), Vector3.zero, 1, out var inter));
        Near(new Vector3(0, 0, -1), inter);
        Assert.True(GetRay3SphereIntersection(new Ray(Vector3.zero, Vector3.forward), Vector3.zero, 1, out inter));
        Near(new Vector3(0, 0, 1), inter);

        var box = new AABB();
        Assert.False(box.IsValid());
        box.Encapsulate(new Vector3(1, 0, 0));
        box.Encapsulate(new Vector3(3, 2, 6));
        Assert.True(box.IsValid());
        Assert.Equal((2, 2f * (4 + 12 + 12), 24f), (box.MaxExtent, box.Area, box.Volume));
        Near(new Vector3(2, 1, 3), box.Center);
        Assert.True(box.Contains(new AABB(new Vector3(1, 0, 0), new Vector3(2, 2, 2))));
        Assert.False(box.Contains(new Vector3(0, 1, 1)));
        Near(new Vector3(1, 2, 3), GetClosestPoint3OnAABB(new Vector3(-4, 9, 3), box));
        Assert.Equal(25f + 49f, GetPoint3AABBSqrDistance(new Vector3(-4, 9, 3), box), 3);
        Assert.True(DoSphereAABBIntersect(new Vector3(0, 1, 3), 1, box));
        Assert.False(DoSphereAABBIntersect(new Vector3(-1, 1, 3), 1.9f, box));

        // A sphere swept past a box corner: it touches only within its radius of the corner's edges.
        var unit = new AABB(Vector3.zero, Vector3.one);
        Assert.True(DoMovingSphereAABBIntersect(0.5f, new Ray(new Vector3(-5, 0.5f, 0.5f), Vector3.right), unit));
        Assert.False(DoMovingSphereAABBIntersect(0.5f, new Ray(new Vector3(-5, 1.45f, 1.45f), Vector3.right), unit));
        Assert.True(DoMovingSphereAABBIntersect(0.5f, new Ray(new Vector3(-5, 1.3f, 1.3f), Vector3.right), unit));
        Assert.False(DoMovingSphereAABBIntersect(0.5f, new Ray(new Vector3(-5, 0.5f, 0.5f), Vector3.left), unit));
    }

    [Fact]
    public void E08_LengthsColorsAndBounds()
    {
        Assert.Equal("2 500 mm", FormatLengthMetric(2.5f, MetricLengthFormat.Millimeters, true, true));
        Assert.Equal("12 345 678", FormatLengthMetric(12345.678f, MetricLengthFormat.Millimeters, false, true));
        Assert.Equal("3'3\"", FormatLengthImperial(1f, true));
        Assert.Equal("2'", FormatLengthImperial(0.6095f, true));
        Assert.Equal("39,4\"", FormatLengthImperial(1f, false, ImperialLengthFormat.Inches).Replace('.', ','));
        Assert.Equal(1.25f, ParseLengthToMeters("1m 250", UnitSystem.Metric), 4);
        Assert.Equal(2.5f, ParseLengthToMeters("2 500 mm", UnitSystem.Metric), 4);
        Assert.Equal(3 * 0.3048f + 3 * 0.0254f, ParseLengthToMeters("3'3\"", UnitSystem.Imperial), 4);
        Assert.True(float.IsNaN(ParseLengthToMeters("", UnitSystem.Metric)));

        var c = MiscUtils.ParseARGBColorInteger(0x80FF4000);
        Assert.Equal((128f / 255, 1f, 64f / 255, 0f), (c.a, c.r, c.g, c.b));
        Assert.Equal(0x80FF4000u, MiscUtils.ARGBColorToInteger(c));
        Assert.Equal(1f, MiscUtils.ParseRGBColorInteger(0x00FF4000).a);
        Assert.Equal(new List<int> { 3, 5 }, MiscUtils.ParseIntegerList("3;x;5"));
        Assert.True(MiscUtils.StartsWithWord("Box_shelf 2", "box"));
        Assert.False(MiscUtils.StartsWithWord("boxes", "box"));

        // A 2x4x6 box turned 90 degrees about Y, under a root at (10, 0, 0): bounds in the root's axes.
        var root = new GameObject("root").transform;
        root.position = new Vector3(10, 0, 0);
        var child = new GameObject("child");
        child.transform.SetParent(root, false);
        child.transform.localPosition = new Vector3(1, 0, 0);
        child.transform.localRotation = Quaternion.Euler(0, 90, 0);
        child.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-1, -2, -3), new Vector3(1, 2, 3), Vector3.zero }, triangles = new[] { 0, 1, 2 } };
        child.AddComponent<MeshRenderer>();
        var bounds = MiscUtils.GetHierarchicalBounds(root);
        Near(new Vector3(11, 0, 0), bounds.center);
        Near(new Vector3(3, 2, 1), bounds.extents);
        Object.DestroyImmediate(root.gameObject);
    }

    [Fact]
    public void E08_MaximalEmptyRectangle()
    {
        Assert.True(new MERFinder(new Rect(0, 0, 10, 10), new List<Rect> { new Rect(0, 0, 3, 10) }).Find(out var mer));
        Assert.Equal(new Rect(3, 0, 7, 10), mer);
        Assert.True(new MERFinder(new Rect(0, 0, 10, 10), new List<Rect> { new Rect(3, 4, 2, 2) }).Find(out mer));
        Assert.Equal(new Rect(5, 0, 5, 10), mer);
        Assert.True(new MERFinder(new Rect(0, 0, 10, 10), new List<Rect> { new Rect(0, 0, 10, 3), new Rect(0, 8, 10, 2) }).Find(out mer));
        Assert.Equal(new Rect(0, 3, 10, 5), mer);
    }
}
