using System.Collections.Generic;
using UnityEngine;

using LORREDOR.Collision;
using LORREDOR.Utils;

namespace LORREDOR.Utils
{
    /// <summary>
    /// Wherever a formula takes a direction's squared length as 1, that ray, line, segment or
    /// frustum direction must be unit length.
    /// </summary>
    public class MathUtils
    {
        /// <summary>
        /// The dot-product of a vector with the orthogonal of the other(vector) 
        /// is the same as cross product between the vectors projected in the XZ plane.
        /// </summary>
        public static float DotPerp(Vector2 v1, Vector2 v2)
        {
            // This is the 2D cross product: positive when v2 turns counter-clockwise from v1, and
            // zero when they are parallel. For example, (1,0) with (0,1) gives 1, and the reverse
            // order gives -1.
            return v1.x * v2.y - v1.y * v2.x;
        }

        /// <summary>
        /// From book: 3dEngine by Dave Eberly 
        /// </summary>
        public static bool DoFrustumBoxIntersect(Transform boxTransform, Vector3 boxLocalCenter, Vector3 boxExtents, Frustum3 frustum)
        {
            // Separating-axis test of an oriented box against the frustum. It returns false as
            // soon as one axis separates them and true when none does. The box axes come from the
            // Transform and are unit length, so boxExtents must be world-unit half-sizes, while
            // boxLocalCenter is transformed with the full scale.
            Vector3[] boxAxes = new Vector3[]
            {
                boxTransform.right,
                boxTransform.up,
                boxTransform.forward,
            };

            // This ratio stretches a bound taken at the near plane out to the far plane. near must
            // be positive.
            float frustumRatio = frustum.far / frustum.near;
            // For a point inside the frustum, near*x - e*z lies in [-2*e*far, 0] against the right
            // plane, where x and z are frustum coordinates and e is the near half-width. These two
            // values are the far ends of that range for the side planes.
            float frustumUpperExtent = -2f * frustum.nearPlaneExtents.y * frustum.far;
            float frustumRightExtent = -2f * frustum.nearPlaneExtents.x * frustum.far;

            Vector3 boxToFrustumOrig = boxTransform.TransformPoint(boxLocalCenter) - frustum.origin;

            Vector3 rightAxisDotBoxAxes = Vector3.zero;
            Vector3 upAxisDotBoxAxes = Vector3.zero;
            Vector3 forwardAxisDotBoxAxes = Vector3.zero;

            Vector3 projectionZ = Vector3.zero;

            Vector3 projectionX = Vector3.zero;
            Vector3 ePcDp = Vector3.zero;
            Vector3 ePcDpdDz = Vector3.zero;
            Vector3 reDz = Vector3.zero;
            Vector3 reDzpep = Vector3.zero;
            Vector3 reDzmep = Vector3.zero;

            Vector3 projectionY = Vector3.zero;
            Vector3 epPcDp = Vector3.zero;
            Vector3 epPcDpdDz = Vector3.zero;
            Vector3 epM = Vector3.zero;
            Vector3 udDz = Vector3.zero;
            Vector3 udDzpep = Vector3.zero;
            Vector3 udDzmep = Vector3.zero;

            Vector3 dpdDz = Vector3.zero;

            float sum = 0f;
            Vector3 table = Vector3.zero;

            Vector3 epPm = Vector3.zero;
            Vector3 epMm = Vector3.zero;

            // Preliminaries
            projectionZ[2] = Vector3.Dot(boxToFrustumOrig, frustum.forwardDir);

            for (int i = 0; i < 3; i++)
            {
                forwardAxisDotBoxAxes[i] = Vector3.Dot(boxAxes[i], frustum.forwardDir);
            }

            // This is the box's projected radius on the axis currently tested. The variable is
            // reused for every later axis despite its name.
            float sumOfBoxProjectionsOntoForwardDir =
                boxExtents[0] * Mathf.Abs(forwardAxisDotBoxAxes[0]) + boxExtents[1] * Mathf.Abs(forwardAxisDotBoxAxes[1]) + boxExtents[2] * Mathf.Abs(forwardAxisDotBoxAxes[2]);

            // On the forward axis, the box's depth interval (center depth plus or minus the
            // radius) must overlap [near, far].
            if (projectionZ[2] + sumOfBoxProjectionsOntoForwardDir < frustum.near || projectionZ[2] - sumOfBoxProjectionsOntoForwardDir > frustum.far)
            {
                return false;
            }


            // Projection and testing of the right axis
            for (int i = 0; i < 3; i++)
            {
                rightAxisDotBoxAxes[i] = Vector3.Dot(boxAxes[i], frustum.rightDir);
                ePcDp[i] = frustum.nearPlaneExtents.x * forwardAxisDotBoxAxes[i];
                reDz[i] = frustum.near * rightAxisDotBoxAxes[i];
                reDzmep[i] = reDz[i] - ePcDp[i];
            }

            projectionZ[0] = Vector3.Dot(boxToFrustumOrig, frustum.rightDir);
            sumOfBoxProjectionsOntoForwardDir =
                boxExtents[0] * Mathf.Abs(reDzmep[0]) + boxExtents[1] * Mathf.Abs(reDzmep[1]) + boxExtents[2] * Mathf.Abs(reDzmep[2]);

            // For the box center, sum = near*x - e*z. The right plane separates when the whole box
            // interval lies above 0 or below -2*e*far.
            projectionX[0] = frustum.near * projectionZ[0];
            ePcDpdDz[2] = frustum.nearPlaneExtents.x * projectionZ[2];

            sum = projectionX[0] - ePcDpdDz[2];
            if (sum + sumOfBoxProjectionsOntoForwardDir < frustumRightExtent || sum > sumOfBoxProjectionsOntoForwardDir)
            {
                return false;
            }

            for (int i = 0; i < 3; i++)
            {
                reDzpep[i] = reDz[i] + ePcDp[i];
            }

            sumOfBoxProjectionsOntoForwardDir =
                boxExtents[0] * Mathf.Abs(reDzpep[0]) + boxExtents[1] * Mathf.Abs(reDzpep[1]) + boxExtents[2] * Mathf.Abs(reDzpep[2]);

            // The left plane uses the same test with the mirrored sign.
            sum = -(projectionX[0] + ePcDpdDz[2]);
            if (sum + sumOfBoxProjectionsOntoForwardDir < frustumRightExtent || sum > sumOfBoxProjectionsOntoForwardDir)
            {
                return false;
            }


            // Projection and testing of the up axis
            for (int i = 0; i < 3; i++)
            {
                upAxisDotBoxAxes[i] = Vector3.Dot(boxAxes[i], frustum.upDir);
                epPcDp[i] = frustum.nearPlaneExtents.y * forwardAxisDotBoxAxes[i];
                udDz[i] = frustum.near * upAxisDotBoxAxes[i];
                udDzmep[i] = udDz[i] - epPcDp[i];
            }

            projectionZ[1] = Vector3.Dot(boxToFrustumOrig, frustum.upDir);
            sumOfBoxProjectionsOntoForwardDir =
                boxExtents[0] * Mathf.Abs(udDzmep[0]) + boxExtents[1] * Mathf.Abs(udDzmep[1]) + boxExtents[2] * Mathf.Abs(udDzmep[2]);

            // The up and down planes follow the same scheme as right and left, using the near
            // half-height.
            projectionY[0] = frustum.near * projectionZ[1];

            epPcDpdDz[2] = frustum.nearPlaneExtents.y * projectionZ[2];
            sum = projectionY[0] - epPcDpdDz[2];
            if (sum + sumOfBoxProjectionsOntoForwardDir < frustumUpperExtent || sum > sumOfBoxProjectionsOntoForwardDir)
            {
                return false;
            }

            for (int i = 0; i < 3; i++)
            {
                udDzpep[i] = udDz[i] + epPcDp[i];
            }
            sumOfBoxProjectionsOntoForwardDir =
                boxExtents[0] * Mathf.Abs(udDzpep[0]) + boxExtents[1] * Mathf.Abs(udDzpep[1]) + boxExtents[2] * Mathf.Abs(udDzpep[2]);

            sum = -(projectionY[0] + epPcDpdDz[2]);
            if (sum + sumOfBoxProjectionsOntoForwardDir < frustumUpperExtent || sum > sumOfBoxProjectionsOntoForwardDir)
            {
                return false;
            }

            // Tests the box face normals. The frustum's projection starts at its near-plane
            // corners, dpdDz plus or minus epM. A bound that grows outward is scaled by far/near
            // to reach the far-plane corners.
            for (int i = 0; i < 3; i++)
            {
                epM[i] = frustum.nearPlaneExtents.x * Mathf.Abs(rightAxisDotBoxAxes[i]) + frustum.nearPlaneExtents.y * Mathf.Abs(upAxisDotBoxAxes[i]);
                dpdDz[i] = frustum.near * forwardAxisDotBoxAxes[i];
                epPm[i] = dpdDz[i] + epM[i];
                if (epPm[i] > 0f)
                {
                    epPm[i] *= frustumRatio;
                }

                epMm[i] = dpdDz[i] - epM[i];
                if (epMm[i] < 0f)
                {
                    epMm[i] *= frustumRatio;
                }

                sum = rightAxisDotBoxAxes[i] * projectionZ[0] + upAxisDotBoxAxes[i] * projectionZ[1] + forwardAxisDotBoxAxes[i] * projectionZ[2];
                if (sum + boxExtents[i] < epMm[i] || sum - boxExtents[i] > epPm[i])
                {
                    return false;
                }
            }

            // Tests cross products of each box axis with the frustum right axis. In frustum
            // coordinates, box axis (r, u, f) x right = (0, f, -u), which gives the sum below.
            for (int i = 0; i < 3; i++)
            {
                table[i] = frustum.nearPlaneExtents.y * Mathf.Abs(forwardAxisDotBoxAxes[i]);

                epPm[i] = -udDz[i] - table[i];
                if (epPm[i] < 0f)
                {
                    epPm[i] *= frustumRatio;
                }

                epMm[i] = -udDz[i] + table[i];
                if (epMm[i] > 0f)
                {
                    epMm[i] *= frustumRatio;
                }

                sum = forwardAxisDotBoxAxes[i] * projectionZ[1] - upAxisDotBoxAxes[i] * projectionZ[2];
                sumOfBoxProjectionsOntoForwardDir =
                    boxExtents[0] * Mathf.Abs(upAxisDotBoxAxes[i] * forwardAxisDotBoxAxes[0] - upAxisDotBoxAxes[0] * forwardAxisDotBoxAxes[i]) +
                    boxExtents[1] * Mathf.Abs(upAxisDotBoxAxes[i] * forwardAxisDotBoxAxes[1] - upAxisDotBoxAxes[1] * forwardAxisDotBoxAxes[i]) +
                    boxExtents[2] * Mathf.Abs(upAxisDotBoxAxes[i] * forwardAxisDotBoxAxes[2] - upAxisDotBoxAxes[2] * forwardAxisDotBoxAxes[i]);

                if (sum + sumOfBoxProjectionsOntoForwardDir < epPm[i] || sum - sumOfBoxProjectionsOntoForwardDir > epMm[i])
                {
                    return false;
                }
            }

            // Tests cross products of each box axis with the frustum up axis: (r, u, f) x up =
            // (-f, 0, r).
            for (int i = 0; i < 3; i++)
            {
                table[i] = frustum.nearPlaneExtents.x * Mathf.Abs(forwardAxisDotBoxAxes[i]);

                epPm[i] = reDz[i] - table[i];
                if (epPm[i] < 0f)
                {
                    epPm[i] *= frustumRatio;
                }

                epMm[i] = reDz[i] + table[i];
                if (epMm[i] > 0f)
                {
                    epMm[i] *= frustumRatio;
                }

                sum = -forwardAxisDotBoxAxes[i] * projectionZ[0] + rightAxisDotBoxAxes[i] * projectionZ[2];
                sumOfBoxProjectionsOntoForwardDir =
                    boxExtents[0] * Mathf.Abs(rightAxisDotBoxAxes[i] * forwardAxisDotBoxAxes[0] - rightAxisDotBoxAxes[0] * forwardAxisDotBoxAxes[i]) +
                    boxExtents[1] * Mathf.Abs(rightAxisDotBoxAxes[i] * forwardAxisDotBoxAxes[1] - rightAxisDotBoxAxes[1] * forwardAxisDotBoxAxes[i]) +
                    boxExtents[2] * Mathf.Abs(rightAxisDotBoxAxes[i] * forwardAxisDotBoxAxes[2] - rightAxisDotBoxAxes[2] * forwardAxisDotBoxAxes[i]);

                if (sum + sumOfBoxProjectionsOntoForwardDir < epPm[i] || sum - sumOfBoxProjectionsOntoForwardDir > epMm[i])
                {
                    return false;
                }
            }

            Vector3[] A =
            {
                Vector3.zero,
                Vector3.zero,
            };

            // A[0] and A[1] mix the right and up components so that the last four loops can test
            // cross products of the box axes with the frustum's four side edges.
            for (int i = 0; i < 3; i++)
            {
                A[0][i] = frustum.nearPlaneExtents.x * upAxisDotBoxAxes[i] + frustum.nearPlaneExtents.y * rightAxisDotBoxAxes[i];
                A[1][i] = frustum.nearPlaneExtents.x * upAxisDotBoxAxes[i] - frustum.nearPlaneExtents.y * rightAxisDotBoxAxes[i];
            }

            float tableTemp;
            for (int i = 0; i < 3; i++)
            {
                table[i] = frustum.nearPlaneExtents.x * Mathf.Abs(udDzmep[i]) + frustum.nearPlaneExtents.y * Mathf.Abs(reDzmep[i]);

                tableTemp = -frustum.near * A[1][i];
                epPm[i] = tableTemp - table[i];
                if (epPm[i] < 0f)
                {
                    epPm[i] *= frustumRatio;
                }

                epMm[i] = tableTemp + table[i];
                if (epMm[i] > 0f)
                {
                    epMm[i] *= frustumRatio;
                }

                sum = projectionZ[0] * udDzmep[i] - projectionZ[1] * reDzmep[i] - projectionZ[2] * A[1][i];
                sumOfBoxProjectionsOntoForwardDir = 0f;
                for (int d = 0; d < 3; d++)
                {
                    sumOfBoxProjectionsOntoForwardDir +=
                        boxExtents[d] * Mathf.Abs(rightAxisDotBoxAxes[d] * udDzmep[i] - upAxisDotBoxAxes[d] * reDzmep[i] - forwardAxisDotBoxAxes[d] * A[1][i]);
                }

                if (sum + sumOfBoxProjectionsOntoForwardDir < epPm[i] || sum - sumOfBoxProjectionsOntoForwardDir > epMm[i])
                {
                    return false;
                }
            }

            for (int i = 0; i < 3; i++)
            {
                table[i] = frustum.nearPlaneExtents.x * Mathf.Abs(udDzpep[i]) + frustum.nearPlaneExtents.y * Mathf.Abs(reDzmep[i]);

                tableTemp = -frustum.near * A[0][i];
                epPm[i] = tableTemp - table[i];
                if (epPm[i] < 0f)
                {
                    epPm[i] *= frustumRatio;
                }

                epMm[i] = tableTemp + table[i];
                if (epMm[i] > 0f)
                {
                    epMm[i] *= frustumRatio;
                }

                sum = projectionZ[0] * udDzpep[i] - projectionZ[1] * reDzmep[i] - projectionZ[2] * A[0][i];
                sumOfBoxProjectionsOntoForwardDir = 0f;
                for (int d = 0; d < 3; d++)
                {
                    sumOfBoxProjectionsOntoForwardDir +=
                        boxExtents[d] * Mathf.Abs(rightAxisDotBoxAxes[d] * udDzpep[i] - upAxisDotBoxAxes[d] * reDzmep[i] - forwardAxisDotBoxAxes[d] * A[0][i]);
                }

                if (sum + sumOfBoxProjectionsOntoForwardDir < epPm[i] || sum - sumOfBoxProjectionsOntoForwardDir > epMm[i])
                {
                    return false;
                }
            }

            for (int i = 0; i < 3; i++)
            {
                table[i] = frustum.nearPlaneExtents.x * Mathf.Abs(udDzmep[i]) + frustum.nearPlaneExtents.y * Mathf.Abs(reDzpep[i]);
                tableTemp = frustum.near * A[0][i];
                epPm[i] = tableTemp - table[i];
                if (epPm[i] < 0f)
                {
                    epPm[i] *= frustumRatio;
                }

                epMm[i] = tableTemp + table[i];
                if (epMm[i] > 0f)
                {
                    epMm[i] *= frustumRatio;
                }

                sum = projectionZ[0] * udDzmep[i] - projectionZ[1] * reDzpep[i] + projectionZ[2] * A[0][i];
                sumOfBoxProjectionsOntoForwardDir = 0f;
                for (int d = 0; d < 3; d++)
                {
                    sumOfBoxProjectionsOntoForwardDir +=
                        boxExtents[d] * Mathf.Abs(rightAxisDotBoxAxes[d] * udDzmep[i] - upAxisDotBoxAxes[d] * reDzpep[i] + forwardAxisDotBoxAxes[d] * A[0][i]);
                }

                if (sum + sumOfBoxProjectionsOntoForwardDir < epPm[i] || sum - sumOfBoxProjectionsOntoForwardDir > epMm[i])
                {
                    return false;
                }
            }

            for (int i = 0; i < 3; i++)
            {
                table[i] = frustum.nearPlaneExtents.x * Mathf.Abs(udDzpep[i]) + frustum.nearPlaneExtents.y * Mathf.Abs(reDzpep[i]);
                tableTemp = frustum.near * A[1][i];
                epPm[i] = tableTemp - table[i];
                if (epPm[i] < 0f)
                {
                    epPm[i] *= frustumRatio;
                }

                epMm[i] = tableTemp + table[i];
                if (epMm[i] > 0f)
                {
                    epMm[i] *= frustumRatio;
                }

                sum = projectionZ[0] * udDzpep[i] - projectionZ[1] * reDzpep[i] + projectionZ[2] * A[1][i];
                sumOfBoxProjectionsOntoForwardDir = 0f;
                for (int d = 0; d < 3; d++)
                {
                    sumOfBoxProjectionsOntoForwardDir +=
                        boxExtents[d] * Mathf.Abs(rightAxisDotBoxAxes[d] * udDzpep[i] - upAxisDotBoxAxes[d] * reDzpep[i] + forwardAxisDotBoxAxes[d] * A[1][i]);
                }

                if (sum + sumOfBoxProjectionsOntoForwardDir < epPm[i] || sum - sumOfBoxProjectionsOntoForwardDir > epMm[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsBoxInsideScreenSquare(Vector3 extents, Vector3 center, Transform transform, Vector3 screenSquareStart, Vector3 screenSquareEnd,
            Camera camera)
        {
            // Returns true only when all eight projected corners lie inside the rectangle, borders
            // included. center is used as a world position, and extents are scaled by the unit
            // Transform axes, so both are in world units. The two corner points may be passed in
            // either order.
            float screenSquareLeft;
            float screenSquareRight;
            if (screenSquareStart.x < screenSquareEnd.x)
            {
                screenSquareLeft = screenSquareStart.x;
                screenSquareRight = screenSquareEnd.x;
            }
            else
            {
                screenSquareLeft = screenSquareEnd.x;
                screenSquareRight = screenSquareStart.x;
            }

            float screenSquareUpper;
            float screenSquareLower;
            if (screenSquareStart.y < screenSquareEnd.y)
            {
                // "Upper" holds the smaller screen y.
                screenSquareUpper = screenSquareStart.y;
                screenSquareLower = screenSquareEnd.y;
            }
            else
            {
                screenSquareUpper = screenSquareEnd.y;
                screenSquareLower = screenSquareStart.y;
            }

            Vector3 rightExtents = extents.x * transform.right;
            Vector3 upperExtents = extents.y * transform.up;
            Vector3 forwardExtents = extents.z * transform.forward;

            var corners = new Vector3[8]
            {
                camera.WorldToScreenPoint(center + rightExtents + upperExtents + forwardExtents),
                camera.WorldToScreenPoint(center + rightExtents + upperExtents - forwardExtents),
                camera.WorldToScreenPoint(center + rightExtents - upperExtents + forwardExtents),
                camera.WorldToScreenPoint(center + rightExtents - upperExtents - forwardExtents),
                camera.WorldToScreenPoint(center - rightExtents + upperExtents + forwardExtents),
                camera.WorldToScreenPoint(center - rightExtents + upperExtents - forwardExtents),
                camera.WorldToScreenPoint(center - rightExtents - upperExtents + forwardExtents),
                camera.WorldToScreenPoint(center - rightExtents - upperExtents - forwardExtents),
            };

            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = corners[i];
                if (corner.x < screenSquareLeft || corner.x > screenSquareRight || corner.y < screenSquareUpper || corner.y > screenSquareLower)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// http://www.geometrictools.com/GTEngine/Include/Mathematics/GteDistPointSegment.h
        /// </summary>
        public static void GetPoint3ClosestPointOnSegment3(Vector3 point, Segment3 segment, out Vector3 closestPoint)
        {
            // The segment is represented by Y(t) = c + t * d for |t| <= e.

            // The closest point X on the segment is
            //   Y(t) = c + t * d, where t is the root of the equation
            //   (X-c) * d = 0.
            // If t <= -e, then X = Y(-e) is the closest point.
            // If t >= e, then X = Y(e) is the closest point.
            // If |t| < e, then X = Y(t) is the closest point.
            // If the segment is degenerate, t = 0 and X = Y(t) is the
            // closest point.

            // The difference X - c.
            Vector3 diff = point - segment.center;
            // t is the signed distance from the center along the unit direction. For example,
            // center 0, direction (1,0,0), extent 2 and point (5,1,0) give t = 5, which is clamped
            // to P1 = (2,0,0).
            float t = Vector3.Dot(segment.direction, diff);

            if (-segment.extent < t)
            {
                if (t < segment.extent)
                {
                    closestPoint = segment.center + t * segment.direction;
                }
                else
                {
                    closestPoint = segment.P1;
                }
            }
            else
            {
                closestPoint = segment.P0;
            }
        }

        /// <summary>
        /// http://www.geometrictools.com/GTEngine/Include/Mathematics/GteDistPointBox.h
        /// </summary>
        public static void GetPoint3ClosestPointOnBox3(Vector3 point, Transform boxTransform, Vector3 boxWorldCenter, Vector3 boxWorldExtents, out Vector3 closestPoint)
        {
            // Clamps the point's coordinates in the box frame to plus or minus the extent on each
            // axis, so a point inside is returned unchanged. The axes are unit length, so
            // boxWorldExtents are world-unit half-sizes. For example, a unit-extent box at the
            // origin maps (3,0.5,0) to (1,0.5,0).
            Vector3 closestPointLocal = point - boxWorldCenter;

            Vector3[] boxAxes = new Vector3[]
            {
                boxTransform.right,
                boxTransform.up,
                boxTransform.forward,
            };

            Vector3 boxLocalSpacePoint = Vector3.zero;

            for (int dim = 0; dim < 3; dim++)
            {
                boxLocalSpacePoint[dim] = Vector3.Dot(closestPointLocal, boxAxes[dim]);

                if (boxLocalSpacePoint[dim] < -boxWorldExtents[dim]) // clamp x,y,z to negative corner on box dim
                {
                    boxLocalSpacePoint[dim] = -boxWorldExtents[dim];
                }
                else if (boxLocalSpacePoint[dim] > boxWorldExtents[dim]) // clamp x,y,z to positive corner on box dim
                {
                    boxLocalSpacePoint[dim] = boxWorldExtents[dim];
                }
            }

            closestPoint = boxWorldCenter; // Is used as origin to calculate final closest point
            for (int dim = 0; dim < 3; dim++)
            {
                closestPoint = closestPoint + boxLocalSpacePoint[dim] * boxAxes[dim];
            }
        }

        public static bool GetLine3Plane3Intersection(Line3 line, Plane3 plane, out Vector3 intersection)
        {
            // Mathf.Epsilon is the smallest positive float, so only an exactly zero (or subnormal)
            // dot product counts as parallel. Nearly parallel lines give very large parameters.
            float lineNormalProjected = Vector3.Dot(line.direction, plane.normal);
            float linePlaneDist = plane.DistanceTo(line.origin);

            if (Mathf.Abs(lineNormalProjected) > Mathf.Epsilon)
            {
                // Solves dot(origin + t*direction, normal) = constant; the ratio holds for a
                // normal of any length. For example, normal (0,1,0), constant 0, origin (0,2,0)
                // and direction (0,-1,0) give t = 2 and the point (0,0,0).
                float lineParameter = -linePlaneDist / lineNormalProjected;
                intersection = lineParameter * line.direction + line.origin;
                return true;
            }
            else if (Mathf.Abs(linePlaneDist) <= Mathf.Epsilon)
            {
                // A line lying in the plane returns false, like a miss, but reports its origin as
                // the point.
                intersection = line.origin;
                return false;
            }

            intersection = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Computes intersection between a line and a plane.
        /// Line: lineParameter * line.direction + line.origin
        /// </summary>
        public static bool GetLine3Plane3Intersection(Line3 line, Plane3 plane, out Vector3 intersection, out float lineParameter)
        {
            // lineParameter is 0 whenever false is returned.
            float lineNormalProjected = Vector3.Dot(line.direction, plane.normal);
            float linePlaneDist = plane.DistanceTo(line.origin);

            if (Mathf.Abs(lineNormalProjected) > Mathf.Epsilon)
            {
                lineParameter = -linePlaneDist / lineNormalProjected;
                intersection = lineParameter * line.direction + line.origin;
                return true;
            }
            else if (Mathf.Abs(linePlaneDist) <= Mathf.Epsilon)
            {
                lineParameter = 0f;
                intersection = line.origin;
                return false;
            }

            lineParameter = 0f;
            intersection = Vector3.zero;
            return false;
        }

        public static bool GetRay3Plane3Intersection(Ray ray, Plane3 plane, out Vector3 intersection)
        {
            intersection = Vector3.zero;
            float rayParameter;

            bool hasInter = GetLine3Plane3Intersection(new Line3(ray), plane, out intersection, out rayParameter);

            // A hit behind the origin (negative parameter) and a ray lying in the plane both count
            // as no hit.
            return hasInter && rayParameter >= 0f;
        }

        /// <summary>
        /// http://www.geometrictools.com/GTEngine/Include/Mathematics/GteIntrSegment2Segment2.h
        /// 
        /// Returns true if the segments intersect.
        /// </summary>
        public static bool DoSegment2Segment2Intersect(Segment2 segment0, Segment2 segment1)
        {
            // Segments are stored as center, unit direction and extent, so a point lies on a
            // segment when its parameter s has |s| <= extent. For unit directions, the 2D cross
            // product is the sine of the angle between them.
            float[] s = new float[2];
            int type = -1;

            Vector2 diff = segment1.origin - segment0.origin;
            float cross = DotPerp(segment0.direction, segment1.direction);
            if (Mathf.Abs(cross) > Mathf.Epsilon)
            {
                float invCross = 1f / cross;
                float crossDiff0 = DotPerp(diff, segment0.direction);
                float crossDiff1 = DotPerp(diff, segment1.direction);
                // s[0] and s[1] are the parameters, from each center, of the crossing point of the
                // two carrier lines.
                s[0] = crossDiff1 * invCross;
                s[1] = crossDiff0 * invCross;

                if (Mathf.Abs(s[0]) <= segment0.extent && Mathf.Abs(s[1]) <= segment1.extent)
                {
                    type = 0;
                }
            }
            else
            {
                // Normalizing the center offset lets the next check compare a sine. Coincident
                // centers give a zero vector and count as collinear.
                diff.Normalize();
                if (Mathf.Abs(DotPerp(diff, segment1.direction)) <= Mathf.Epsilon)
                {
                    // Collinear segments overlap when their centers are no farther apart along the
                    // line than the sum of the extents. For example, extents 1 and 2 overlap up to
                    // a center distance of 3.
                    float dot = Vector3.Dot(segment1.origin - segment0.origin, segment1.direction);
                    if (Mathf.Abs(dot) <= segment0.extent + segment1.extent)
                    {
                        type = 1;
                    }
                    else
                    {
                        type = -1;
                    }
                }
                else
                {
                    type = -1;
                }
            }
            return type != -1;
        }

        /// <summary>
        /// http://www.geometrictools.com/GTEngine/Include/Mathematics/GteIntrSegment2Segment2.h
        /// 
        /// out
        ///  s0, parameter on segment0.  The intersection point is
        ///     intr = segment0.origin + s0*segment0.direction.
        ///  s1, parameter on segment1.  The intersection point
        ///     is intr = segment1.origin + s1*segment1.direction.
        /// </summary>
        public static int GetSegment2Segment2Intersection(Segment2 segment0, Segment2 segment1, out float s0, out float s1)
        {
            // Returns 0 for a single crossing point, 1 for overlapping collinear segments and -1
            // for none. s0 and s1 are set only in the non-parallel case, even when that case
            // returns -1; otherwise they stay 0.
            s0 = s1 = 0f;
            int type = -1;

            Vector2 diff = segment1.origin - segment0.origin;
            float cross = DotPerp(segment0.direction, segment1.direction);
            if (Mathf.Abs(cross) > Mathf.Epsilon)
            {
                float invCross = 1f / cross;
                float crossDiff0 = DotPerp(diff, segment0.direction);
                float crossDiff1 = DotPerp(diff, segment1.direction);
                s0 = crossDiff1 * invCross;
                s1 = crossDiff0 * invCross;

                if (Mathf.Abs(s0) <= segment0.extent && Mathf.Abs(s1) <= segment1.extent)
                {
                    type = 0;
                }
            }
            else
            {
                diff.Normalize();
                if (Mathf.Abs(DotPerp(diff, segment1.direction)) <= Mathf.Epsilon)
                {
                    float dot = Vector3.Dot(segment1.origin - segment0.origin, segment1.direction);
                    if (Mathf.Abs(dot) <= segment0.extent + segment1.extent)
                    {
                        type = 1;
                    }
                    else
                    {
                        type = -1;
                    }
                }
                else
                {
                    type = -1;
                }
            }
            return type;
        }

        public static bool IsPoint2InsidePolygon2(Vector2[] polygonPoints, Vector2 point)
        {
            // Crossing-number test with a ray toward +x: every edge the ray crosses flips the
            // result. The loop wraps from the last vertex to the first, so the start point need
            // not be repeated. An empty array gives false.
            bool isInside = false;
            int size = polygonPoints.Length;
            for (int index = 0, previousPointIndex = size - 1; index < size; previousPointIndex = index++)
            {
                Vector2 p0 = polygonPoints[index];
                Vector2 p1 = polygonPoints[previousPointIndex];
                // Half-open y ranges count a vertex at exactly the point's y for only one of its
                // two edges. The inequality flips with the direction of the edge so that no
                // division is needed.
                if (point.y < p1.y)
                {
                    if (p0.y <= point.y)
                    {
                        float det = (point.y - p0.y) * (p1.x - p0.x);
                        float comp = (point.x - p0.x) * (p1.y - p0.y);
                        if (det > comp)
                        {
                            isInside = !isInside;
                        }
                    }
                }
                else if (point.y < p0.y)
                {
                    float det = (point.y - p0.y) * (p1.x - p0.x);
                    float comp = (point.x - p0.x) * (p1.y - p0.y);
                    if (det < comp)
                    {
                        isInside = !isInside;
                    }
                }
            }
            return isInside;
        }

        /// <summary>
        /// Runs the same crossing test on x and z, ignoring y. Only edges from point i to i+1 are
        /// walked, with none from the last point back to the first. A closed polygon must therefore
        /// repeat its first point at the end; a square needs five points.
        /// </summary>
        public static bool IsPoint3InsidePolygon3ProjXZ(List<Vector3> polygonPoints, Vector3 point)
        {
            if (polygonPoints == null)
            {
                return false;
            }

            //http://stackoverflow.com/questions/218060/random-gis-points-in-a-polygon

            bool isInside = false;
            int size = polygonPoints.Count;
            for (int index = 0; index < size - 1; index++)
            {
                Vector3 p0 = polygonPoints[index];
                Vector3 p1 = polygonPoints[index + 1];
                if (point.z < p1.z)
                {
                    if (p0.z <= point.z)
                    {
                        float det = (point.z - p0.z) * (p1.x - p0.x);
                        float comp = (point.x - p0.x) * (p1.z - p0.z);
                        if (det > comp)
                        {
                            isInside = !isInside;
                        }
                    }
                }
                else if (point.z < p0.z)
                {
                    float det = (point.z - p0.z) * (p1.x - p0.x);
                    float comp = (point.x - p0.x) * (p1.z - p0.z);
                    if (det < comp)
                    {
                        isInside = !isInside;
                    }
                }
            }
            return isInside;
        }

        /// <summary>
        /// Test is by means of shooting a ray and checking the # of intersections.
        /// Triangle points in world space
        /// </summary>
        public static bool GetRay3MeshIntersection(Ray ray, Transform transform, int[] indices, Vector3[] vertices, int indicesStartIndex, int indicesCount, 
            bool testFrontFacesOnly, out Triangle3InterInfo[] hitInfos)
        {
            //https://www.graphics.cornell.edu/pubs/1997/MT97.pdf

            hitInfos = null;
            // Runs the Möller–Trumbore test over indices[indicesStartIndex] up to
            // indicesStartIndex + indicesCount. indicesCount must be a multiple of 3, because each
            // step reads three indices. Vertices are in the Transform's local space. Every hit is
            // reported, in index order, not only the nearest, and hitInfos stays null when nothing
            // is hit.
            List<Triangle3InterInfo> intersectionInfos = new List<Triangle3InterInfo>();

            Vector3 scale = transform.lossyScale;
            bool scales = false;
            // A lossyScale within 0.001 of 1 on every axis counts as unscaled. In that case the
            // ray is moved into local space once instead of transforming every vertex. Rotation
            // and translation keep lengths, so distances remain comparable to world units either
            // way.
            if (scale.x < 0.999f || scale.x > 1.001f || scale.y < 0.999f || scale.y > 1.001f || scale.z < 0.999f || scale.z > 1.001f)
            {
                scales = true;
            }

            if (!scales)
            {
                //http://www.realtimerendering.com/intersections.html
                ray.origin = transform.InverseTransformPoint(ray.origin);
                ray.direction = transform.InverseTransformDirection(ray.direction);
            }

            bool doesIntersect = false;

            Triangle3 tempTriangle = new Triangle3();
            for (int i = indicesStartIndex; i < indicesStartIndex + indicesCount; i += 3)
            {
                int v0 = indices[i + 0];
                int v1 = indices[i + 1];
                int v2 = indices[i + 2];

                tempTriangle.a = vertices[v0];
                tempTriangle.b = vertices[v1];
                tempTriangle.c = vertices[v2];

                if (scales)
                {
                    tempTriangle.a = transform.TransformPoint(tempTriangle.a);
                    tempTriangle.b = transform.TransformPoint(tempTriangle.b);
                    tempTriangle.c = transform.TransformPoint(tempTriangle.c);
                }
  
                Vector3 vecOrigToVert = ray.origin - tempTriangle.a;
                Vector3 vecSideAB = tempTriangle.b - tempTriangle.a;
                Vector3 vecSideCA = tempTriangle.c - tempTriangle.a;

                Vector3 det = Vector3.Cross(vecSideAB, vecSideCA);
                // The sign of direction · (AB x AC) decides facing; negative means the ray travels
                // against that normal. Such triangles are always tested, and positive ones only
                // when testFrontFacesOnly is false. A value within Mathf.Epsilon of zero leaves
                // backfaceCullCommon at 0, so a parallel triangle is skipped.
                float tempFloat = Vector3.Dot(ray.direction, det);
                float backfaceCullCommon = 0f;
                if (tempFloat > Mathf.Epsilon)
                {
                    backfaceCullCommon = 1f;
                }
                else if (tempFloat < -Mathf.Epsilon)
                {
                    backfaceCullCommon = -1f;
                    tempFloat = -tempFloat;
                }

                if (backfaceCullCommon < 0f || (!testFrontFacesOnly && backfaceCullCommon > 0f))
                {
                    // The barycentric terms stay scaled by tempFloat, the positive determinant.
                    // The inside test therefore compares against tempFloat, and the division
                    // happens only for a hit.
                    float baryCoordC = backfaceCullCommon * Vector3.Dot(ray.direction, Vector3.Cross(vecOrigToVert, vecSideCA));
                    if (baryCoordC >= 0f)
                    {
                        float baryCoordB = backfaceCullCommon * Vector3.Dot(ray.direction, Vector3.Cross(vecSideAB, vecOrigToVert));
                        if (baryCoordB >= 0f && baryCoordC + baryCoordB <= tempFloat)
                        {
                            float t = -backfaceCullCommon * Vector3.Dot(vecOrigToVert, det);
                            if (t >= 0f)
                            {
                                if (!doesIntersect)
                                {
                                    doesIntersect = true;
                                }

                                Triangle3InterInfo intersectionInfo = new Triangle3InterInfo();

                                float tempInvFloat = 1f / tempFloat;

                                // distance is the ray parameter in units of ray.direction. It is a
                                // length only when the direction is unit.
                                intersectionInfo.distance = t * tempInvFloat;
                                intersectionInfo.barycentricCoords.y = baryCoordC * tempInvFloat;
                                intersectionInfo.barycentricCoords.z = baryCoordB * tempInvFloat;
                                intersectionInfo.barycentricCoords.x = 1f - intersectionInfo.barycentricCoords.y - intersectionInfo.barycentricCoords.z;
                                // triangleIndex is the position in indices of the triangle's first
                                // index, not a triangle count. With indicesStartIndex 0, the third
                                // triangle reports 6.
                                intersectionInfo.triangleIndex = i;

                                intersectionInfos.Add(intersectionInfo);
                            }
                        }
                    }
                }
            }

            if (intersectionInfos.Count > 0)
            {
                hitInfos = intersectionInfos.ToArray();
            }

            return doesIntersect;
        }

        //http://geomalgorithms.com/a06-_intersect-2.html
        //http://gamedev.stackexchange.com/questions/60630/how-do-i-find-the-circumcenter-of-a-triangle-in-3d
        //http://answers.unity3d.com/questions/310981/barycentric-coordinates-given-screen-slope-mouse-c.html

        public static bool GetRay3Triangle3Intersection(Ray ray, Triangle3 triangle, out Vector3 interBarycentricCoords, out float interDistance)
        {
            // This is the same test as the mesh loop but without culling. Either facing is
            // accepted. A ray parallel to the plane, or a hit behind the origin, returns false and
            // leaves both outputs at zero.
            interBarycentricCoords = Vector3.zero;
            interDistance = 0f;

            Vector3 vecOrigToVert = ray.origin - triangle.a;
            Vector3 vecSideAB = triangle.b - triangle.a;
            Vector3 vecSideCA = triangle.c - triangle.a;

            Vector3 det = Vector3.Cross(vecSideAB, vecSideCA);
            float tempFloat = Vector3.Dot(ray.direction, det);
            float backfaceCullCommon;
            if (tempFloat > Mathf.Epsilon)
            {
                backfaceCullCommon = 1f;
            }
            else if (tempFloat < -Mathf.Epsilon)
            {
                backfaceCullCommon = -1f;
                tempFloat = -tempFloat;
            }
            else
            {
                return false;
            }

            float baryCoordC = backfaceCullCommon * Vector3.Dot(ray.direction, Vector3.Cross(vecOrigToVert, vecSideCA));
            if (baryCoordC < 0f)
            {
                return false;
            }

            float baryCoordB = backfaceCullCommon * Vector3.Dot(ray.direction, Vector3.Cross(vecSideAB, vecOrigToVert));
            if (baryCoordB < 0f || baryCoordC + baryCoordB > tempFloat)
            {
                return false;
            }

            float t = -backfaceCullCommon * Vector3.Dot(vecOrigToVert, det);
            if (t < 0f)
            {
                return false;
            }

            float invDiv = 1f / tempFloat;

            interDistance = t * invDiv;
            interBarycentricCoords.y = baryCoordC * invDiv;
            interBarycentricCoords.z = baryCoordB * invDiv;
            interBarycentricCoords.x = 1f - interBarycentricCoords.y - interBarycentricCoords.z;

            return true;
        }

        public static bool DoMovingSphereAABBIntersect(float sphereRadius, Ray moveRay, AABB aabb)
        {
            // The swept sphere can only hit the box if the ray hits the box grown by the radius on
            // every side. The grown box has sharp edges and corners where the true swept shape is
            // rounded, so hits in those regions are checked again below.
            AABB expandedAABB = new AABB(aabb.min - sphereRadius * Vector3.one, aabb.max + sphereRadius * Vector3.one);

            Vector3 intersection = Vector3.zero;
            bool hasIntersection = Ray3AABB3Intersection.Get(new EisemannRay(moveRay), expandedAABB.min, expandedAABB.max, out intersection);

            if (!hasIntersection)
            {
                return false;
            }

            // Bits 1, 2 and 4 stand for x, y and z. minTest marks the axes where the hit point
            // lies below the original box, and maxTest the axes where it lies above.
            int minTest = 0;
            int maxTest = 0;
            if (intersection.x < aabb.min.x) { minTest |= 1; }
            if (intersection.x > aabb.max.x) { maxTest |= 1; }
            if (intersection.y < aabb.min.y) { minTest |= 2; }
            if (intersection.y > aabb.max.y) { maxTest |= 2; }
            if (intersection.z < aabb.min.z) { minTest |= 4; }
            if (intersection.z > aabb.max.z) { maxTest |= 4; }

            int orTest = minTest | maxTest;
            // The edge tests below measure against the whole line through moveRay, including the
            // part behind its origin.
            Line3 line = new Line3(moveRay);
            float sqrSphereRadius = sphereRadius * sphereRadius;

            if (orTest == 7) // bit pattern of "111": the hit point is outside the box on all three axes
            {
                // In the corner region, maxTest alone names the corner, because axes below the box
                // take the min side. The sphere hits if the line passes within the radius of any
                // of the three edges meeting there; each edge is found by flipping one bit.
                Segment3 tempSegment = new Segment3(GetAABBCorner(aabb, maxTest), GetAABBCorner(aabb, maxTest ^ 1));
                if (GetSegment3Line3SqrDistance(tempSegment, line) > sqrSphereRadius && GetSegment3Line3SqrDistance(new Segment3(GetAABBCorner(aabb, maxTest), GetAABBCorner(aabb, maxTest ^ 2)), line) > sqrSphereRadius &&
                    GetSegment3Line3SqrDistance(new Segment3(GetAABBCorner(aabb, maxTest), GetAABBCorner(aabb, maxTest ^ 4)), line) > sqrSphereRadius)
                {
                    return false;
                }

                return true;
            }

            if ((orTest & orTest - 1) == 0) // at most one bit is set
            {
                // With no bit set, the point lies within the original box's range. With one bit
                // set, it lies on a face of the grown box directly over a real face. Either way
                // the hit is real.
                return true;
            }

            // With two bits set, the edge runs along the remaining axis. For example, x below and
            // y above give minTest 1 and maxTest 2. The edge then joins corner 6 (min x, max y,
            // max z) and corner 2 (min x, max y, min z).
            Segment3 segment = new Segment3(GetAABBCorner(aabb, minTest ^ 7),
                GetAABBCorner(aabb, maxTest));
            float sqrDist = GetSegment3Line3SqrDistance(segment, line);

            return sqrDist <= sqrSphereRadius;
        }

        /// <summary>
        /// Bits 1, 2 and 4 of n pick max over min for x, y and z. For example, n = 5 gives (max.x,
        /// min.y, max.z).
        /// </summary>
        private static Vector3 GetAABBCorner(AABB aabb, int n)
        {
            Vector3 p;

            p.x = ((n & 1) != 0 ? aabb.max.x : aabb.min.x);
            p.y = ((n & 2) != 0 ? aabb.max.y : aabb.min.y);
            p.z = ((n & 4) != 0 ? aabb.max.z : aabb.min.z);

            return p;
        }

        /// <summary>
        /// http://link.springer.com/article/10.1007/s003710050134
        /// </summary>
        public static float GetSegment3Line3SqrDistance(Segment3 segment, Line3 line)
        {
            // Minimizes the distance between line.origin + s0*line.direction and segment.center +
            // s1*segment.direction, with |s1| <= extent. Both directions must be unit, because det
            // = 1 - a11^2 relies on it; det is then the squared sine of the angle between them.
            Vector3 diff = line.origin - segment.center;
            float a11 = -Vector3.Dot(line.direction, segment.direction);
            float b0 = Vector3.Dot(diff, line.direction);
            float c = diff.sqrMagnitude;
            float det = Mathf.Abs(1f - a11 * a11);

            float sqrDist, b1, s1, s0;
            if (det > Mathf.Epsilon)
            {
                // The line and segment are not parallel.
                b1 = -Vector3.Dot(diff, segment.direction);
                s1 = a11 * b0 - b1;
                float extDet = segment.extent * det;

                if (s1 >= -extDet)
                {
                    if (s1 <= extDet)
                    {
                        // Two interior points are closest, one on the line and one
                        // on the segment.
                        float invDet = 1f / det;
                        s0 = (a11 * b1 - b0) * invDet;
                        s1 *= invDet;
                        sqrDist = s0 * (s0 + a11 * s1 + 2f * b0) +
                            s1 * (a11 * s0 + s1 + 2f * b1) + c;
                    }
                    else
                    {
                        // The endpoint e1 of the segment and an interior point of
                        // the line are closest.
                        s1 = segment.extent;
                        s0 = -(a11 * s1 + b0);
                        sqrDist = -s0 * s0 + s1 * (s1 + 2f * b1) + c;
                    }
                }
                else
                {
                    // The endpoint e0 of the segment and an interior point of the
                    // line are closest.
                    s1 = -segment.extent;
                    s0 = -(a11 * s1 + b0);
                    sqrDist = -s0 * s0 + s1 * (s1 + 2f * b1) + c;
                }
            }
            else
            {
                // The line and segment are parallel.  Choose the closest pair so that one
                // point is at segment center.
                s1 = 0f;
                s0 = -b0;
                sqrDist = b0 * s0 + c;
            }

            // Rounding can leave a tiny or negative value, which is reported as 0.
            if (sqrDist < Mathf.Epsilon)
            {
                sqrDist = 0f;
            }

            return sqrDist;
        }

        public static float GetSegment3Line3SqrDistance(Segment3 segment, Line3 line, out float segmentParameter, out float lineParameter)
        {
            // Gives the same solution as the overload above, and also returns s1 (from the center,
            // within plus or minus extent) and s0 (from line.origin). This result is not clamped
            // at zero, and det equal to Mathf.Epsilon counts as non-parallel here.
            Vector3 diff = line.origin - segment.center;
            float a11 = Vector3.Dot(-line.direction, segment.direction);
            float b0 = Vector3.Dot(diff, line.direction);
            float c = diff.sqrMagnitude;
            float det = Mathf.Abs(1f - a11 * a11);

            float sqrDist, b1, s1, s0;
            if (det >= Mathf.Epsilon)
            {
                // The line and segment are not parallel.
                b1 = -Vector3.Dot(diff, segment.direction);
                s1 = a11 * b0 - b1;
                float extDet = segment.extent * det;

                if (s1 >= -extDet)
                {
                    if (s1 <= extDet)
                    {
                        // Two interior points are closest, one on the line and one
                        // on the segment.
                        float invDet = 1f / det;
                        s0 = (a11 * b1 - b0) * invDet;
                        s1 *= invDet;
                        sqrDist = s0 * (s0 + a11 * s1 + 2f * b0) +
                            s1 * (a11 * s0 + s1 + 2f * b1) + c;
                    }
                    else
                    {
                        // The endpoint e1 of the segment and an interior point of
                        // the line are closest.
                        s1 = segment.extent;
                        s0 = -(a11 * s1 + b0);
                        sqrDist = -s0 * s0 + s1 * (s1 + 2f * b1) + c;
                    }
                }
                else
                {
                    // The endpoint e0 of the segment and an interior point of the
                    // line are closest.
                    s1 = -segment.extent;
                    s0 = -(a11 * s1 + b0);
                    sqrDist = -s0 * s0 + s1 * (s1 + 2f * b1) + c;
                }
            }
            else
            {
                // The line and segment are parallel.  Choose the closest pair so that one
                // point is at segment center.
                s1 = 0f;
                s0 = -b0;
                sqrDist = b0 * s0 + c;
            }

            lineParameter = s0;
            segmentParameter = s1;

            return sqrDist;
        }

        /// <summary>
        /// http://www.geometrictools.com/GTEngine/Include/Mathematics/GteDistLineLine.h
        /// </summary>
        public static void GetClosestPointLine3Line3(Line3 line0, Line3 line1, out float lineParameter0, out float lineParameter1)
        {
            // det = 1 - (d0·d1)^2 equals the general |d0|^2|d1|^2 - (d0·d1)^2 only for unit
            // directions. Parallel lines have no unique pair: line0 keeps its origin and line1
            // gets the projection of that origin.
            float a00 = Vector3.Dot(line0.direction, line1.direction);

            float det = 1f - a00 * a00;
            if (det <= Mathf.Epsilon)
            {
                // The lines are parallel.
                lineParameter0 = 0f;
                lineParameter1 = Vector3.Dot(line0.origin - line1.origin, line1.direction);
                return;
            }

            Vector3 diff = line0.origin - line1.origin;
            float a01 = Vector3.Dot(line0.direction, line0.direction); // |D0|^2
            float a11 = Vector3.Dot(line0.direction, line1.direction);
            float b0 = Vector3.Dot(line0.direction, diff);
            float a31 = Vector3.Dot(line1.direction, line1.direction);
            float b1 = Vector3.Dot(line1.direction, diff);

            // These are the parameters of the closest points line0.origin + p0*d0 and line1.origin
            // + p1*d1.
            lineParameter0 = (a11 * b1 - b0 * a31) / det;
            lineParameter1 = (a01 * b1 - a11 * b0) / det;
        }

        /// <summary>
        /// http://geomalgorithms.com/a07-_distance.html
        /// </summary>
        public static float GetRay3Segment3SqrDistance(Ray ray, Segment3 segment, out float rayParameter, out float segmentParameter)
        {
            // The two line parameters are clamped separately: the segment to plus or minus extent
            // around its center, and the ray to t >= 0. The distance is then taken between the
            // clamped points.
            float closestLineParameterLine, closestLineParameterSegment;
            GetClosestPointLine3Line3(new Line3(segment), new Line3(ray), out closestLineParameterSegment, out closestLineParameterLine);

            segmentParameter = Mathf.Clamp(closestLineParameterSegment, -segment.extent, segment.extent);
            rayParameter = Mathf.Clamp(closestLineParameterLine, 0f, float.PositiveInfinity);

            return (segment.center + segmentParameter * segment.direction - ray.origin - rayParameter * ray.direction).sqrMagnitude;
        }

        /// <summary>
        /// http://geomalgorithms.com/a02-_lines.html
        /// </summary>
        public static float GetRay3Point3SqrDistance(Ray ray, Vector3 point)
        {
            // With a unit direction, c1 is the distance along the ray to the foot of the
            // perpendicular. A point behind the origin is measured to the origin itself. For
            // example, origin 0, direction (1,0,0) and point (-2,1,0) give 5.
            Vector3 vecRayOrToPoint = point - ray.origin;
            float c1 = Vector3.Dot(ray.direction, vecRayOrToPoint);

            Vector3 nearestRayPoint;
            if (c1 > 0)
            {
                nearestRayPoint = ray.origin + c1 * ray.direction;
            }
            else
            {
                nearestRayPoint = ray.origin;
                c1 = 0f;
            }

            return (nearestRayPoint - point).sqrMagnitude;
        }


        public static bool GetMovingSphereMeshIntersection(float sphereRadius, Ray moveRay, Transform transform, int[] indices, Vector3[] vertices, int indicesStartIndex, int indicesCount, 
            bool testFrontFacesOnly, out Triangle3InterInfo[] hitInfos)
        {
            hitInfos = null;
            // The sphere's center starts at moveRay.origin and moves along moveRay.direction. The
            // direction must be unit, because DoRay3SphereIntersect relies on that. Scale
            // handling, index rules, facing rules and the hitInfos result follow
            // GetRay3MeshIntersection.
            List<Triangle3InterInfo> intersectionInfos = new List<Triangle3InterInfo>();

            Vector3 scale = transform.lossyScale;
            bool scales = false;
            if (scale.x < 0.999f || scale.x > 1.001f || scale.y < 0.999f || scale.y > 1.001f || scale.z < 0.999f || scale.z > 1.001f)
            {
                scales = true;
            }

            if (!scales)
            {
                //http://www.realtimerendering.com/intersections.html
                moveRay.origin = transform.InverseTransformPoint(moveRay.origin);
                moveRay.direction = transform.InverseTransformDirection(moveRay.direction);
            }

            bool doesIntersect = false;

            Triangle3 tempTriangle = new Triangle3();
            for (int i = indicesStartIndex; i < indicesStartIndex + indicesCount; i += 3)
            {
                int v0 = indices[i + 0];
                int v1 = indices[i + 1];
                int v2 = indices[i + 2];

                tempTriangle.a = vertices[v0];
                tempTriangle.b = vertices[v1];
                tempTriangle.c = vertices[v2];

                if (scales)
                {
                    tempTriangle.a = transform.TransformPoint(tempTriangle.a);
                    tempTriangle.b = transform.TransformPoint(tempTriangle.b);
                    tempTriangle.c = transform.TransformPoint(tempTriangle.c);
                }

                Vector3 vecSideAB = tempTriangle.b - tempTriangle.a;
                Vector3 vecSideAC = tempTriangle.c - tempTriangle.a;

                Vector3 triangleNormal = Vector3.Cross(vecSideAB, vecSideAC);
                // The normal is normalized so that signed distances to the plane are in world
                // units.
                triangleNormal.Normalize();

                float dot = Vector3.Dot(moveRay.direction, triangleNormal);

                float backfaceCullCommon = 0f;
                if (dot > Mathf.Epsilon)
                {
                    backfaceCullCommon = 1f;
                }
                else if (dot < -Mathf.Epsilon)
                {
                    backfaceCullCommon = -1f;
                    dot = -dot;
                }

                if (backfaceCullCommon < 0f || (!testFrontFacesOnly && backfaceCullCommon > 0f))
                {
                    // Determine which feature on the triangle is closest to the sphere center point.
                    float originToTriangleSignedDistance = Vector3.Dot(triangleNormal, moveRay.origin) -
                        Vector3.Dot(tempTriangle.a, triangleNormal);

                    // The signed distance computed above is positive on the side that AB x AC
                    // points to. When it is within the radius, the sphere already touches the
                    // plane at the start, and hitPoint is the center projected onto the plane.
                    Vector3 hitPoint = Vector3.zero;
                    // If sphere center in triangle plane
                    if (Mathf.Abs(originToTriangleSignedDistance) <= sphereRadius)
                    {
                        // Because triangleNormal is normalized ---> projectedpoint = point + (normal * distance)
                        hitPoint = moveRay.origin - originToTriangleSignedDistance * triangleNormal;
                    }
                    else
                    {
                        // When normal is pointing towards the origin and the line, opposite as well, is going inside the triangle
                        float dot2 = Vector3.Dot(triangleNormal, moveRay.direction);
                        // Skips triangles that the sphere moves away from or parallel to; dot2
                        // keeps its raw sign, unlike dot. Otherwise the center travels until it is
                        // one radius from the plane. For example, distance 5, radius 1 and dot2 =
                        // -1 give a travel of 4, and the contact point lies one radius beyond the
                        // center along the normal.
                        if (dot2 * originToTriangleSignedDistance >= 0f)
                        {
                            continue;
                        }

                        // distance to the closest point when at least sphere touches the triangle
                        float tangentSphereTriangleDist = (originToTriangleSignedDistance > 0f ? sphereRadius : -sphereRadius);

                        // When we move to t ray distance, only do so until triangle plane is touched at point
                        float tToHitSpherePlane = (tangentSphereTriangleDist - originToTriangleSignedDistance) / dot2;

                        // move ray moveRay.direction distance t in order to reach the closest point on the triangle
                        hitPoint = moveRay.origin + tToHitSpherePlane * moveRay.direction - tangentSphereTriangleDist * triangleNormal;
                    }

                    // These are the same Gram-system barycentrics as in
                    // GetPointBarycentricCoordinates, with u weighting b and v weighting c.
                    Vector3 posInTriangle = hitPoint - tempTriangle.a;
                    float dot00 = Vector3.Dot(vecSideAB, vecSideAB);
                    float dot01 = Vector3.Dot(vecSideAB, vecSideAC);
                    float dot02 = Vector3.Dot(vecSideAB, posInTriangle);
                    float dot11 = Vector3.Dot(vecSideAC, vecSideAC);
                    float dot12 = Vector3.Dot(vecSideAC, posInTriangle);

                    float commonDet = 1f / (dot00 * dot11 - dot01 * dot01);
                    float u = (dot11 * dot02 - dot01 * dot12) * commonDet;
                    float v = (dot00 * dot12 - dot01 * dot02) * commonDet;

                    // is the point inside the triangle?
                    if (u >= 0f && v >= 0f && u + v <= 1f)
                    {
                        doesIntersect = true;

                        Triangle3InterInfo intersectionInfo = new Triangle3InterInfo();

                        intersectionInfo.barycentricCoords = new Vector3(1f - u - v, u, v);
                        // distance runs from the sphere's starting center to the contact point,
                        // not over the distance the center travels.
                        intersectionInfo.distance = (hitPoint - moveRay.origin).magnitude;
                        intersectionInfo.triangleIndex = i;

                        intersectionInfos.Add(intersectionInfo);
                    }
                    else // it is outside... but is it intersecting sphere?
                    { 
                        // Which feature on the triangle is closest to hitPoint
                        // https://en.wikipedia.org/wiki/Barycentric_coordinate_system

                        // http://www.flipcode.com/archives/Fast_Point-In-Cylinder_Test.shtml

                        Vector3 pointInA = GetPoint3ClosestPointOnSegment3(hitPoint, new Segment3(tempTriangle.a, tempTriangle.b));
                        Vector3 pointInB = GetPoint3ClosestPointOnSegment3(hitPoint, new Segment3(tempTriangle.a, tempTriangle.c));
                        Vector3 pointInC = GetPoint3ClosestPointOnSegment3(hitPoint, new Segment3(tempTriangle.b, tempTriangle.c));

                        float distToPointInA = (pointInA - hitPoint).sqrMagnitude;
                        float distToPointInB = (pointInB - hitPoint).sqrMagnitude;
                        float distToPointInC = (pointInC - hitPoint).sqrMagnitude;

                        // Outside the triangle, the edge point nearest to hitPoint is cast back
                        // along -direction. The sphere hits if that backward ray meets the sphere
                        // at its start position. On equal distances, the edge checked later (in
                        // the order a-b, a-c, b-c) wins.
                        Vector3 closestPointToHitPoint = pointInC;

                        if (distToPointInA < distToPointInB)
                        {
                            if (distToPointInA < distToPointInC)
                            {
                                closestPointToHitPoint = pointInA;
                            }
                        }
                        else if (distToPointInB < distToPointInC)
                        {
                            closestPointToHitPoint = pointInB;
                        }

                        // Does ray of the sphere position (originToTriangleSignedDistance) intersect with the sphere at closestPointToHitPoint
                        if (DoRay3SphereIntersect(new Ray(closestPointToHitPoint, -moveRay.direction), moveRay.origin, sphereRadius))
                        {
                            doesIntersect = true;

                            Triangle3InterInfo intersectionInfo = new Triangle3InterInfo();

                            intersectionInfo.barycentricCoords = GetPointBarycentricCoordinates(closestPointToHitPoint, tempTriangle);
                            intersectionInfo.distance = (closestPointToHitPoint - moveRay.origin).magnitude;
                            intersectionInfo.triangleIndex = i;

                            intersectionInfos.Add(intersectionInfo);
                        }
                    }
                }
            }

            if (intersectionInfos.Count > 0)
            {
                hitInfos = intersectionInfos.ToArray();
            }

            return doesIntersect;
        }

        /// <summary>
        /// http://gamedev.stackexchange.com/questions/23743/whats-the-most-efficient-way-to-find-barycentric-coordinates
        /// </summary>
        public static Vector3 GetPointBarycentricCoordinates(Vector3 p, Triangle3 t)
        {
            // Returns weights (u, v, w) for a, b and c by Cramer's rule on the 2x2 Gram system. A
            // point off the plane gets the weights of its projection onto the plane. For example,
            // p = b gives (0, 1, 0), and a weight outside [0, 1] means the point is outside the
            // triangle.
            Vector3 ab = t.b - t.a;
            Vector3 ac = t.c - t.a;
            Vector3 ap = p - t.a;

            float d00 = Vector3.Dot(ab, ab);
            float d01 = Vector3.Dot(ab, ac);
            float d11 = Vector3.Dot(ac, ac);
            float d20 = Vector3.Dot(ap, ab);
            float d21 = Vector3.Dot(ap, ac);

            float commonDenominator = 1f / (d00 * d11 - d01 * d01);

            float v = (d11 * d20 - d01 * d21) * commonDenominator;
            float w = (d00 * d21 - d01 * d20) * commonDenominator;
            float u = 1f - v - w;

            return new Vector3(u, v, w);
        }

        /// <summary>
        /// Assumes ray direction is unit vector
        /// https://www.cs.princeton.edu/courses/archive/fall00/cs426/lectures/raycast/sld017.htm
        /// </summary>
        public static bool DoRay3SphereIntersect(Ray ray, Vector3 sphereCenter, float sphereRadius)
        {
            // Expects a unit direction. The ray has no upper length, so any hit ahead counts.
            Vector3 originToShere = ray.origin - sphereCenter;
            float c = Vector3.Dot(originToShere, originToShere) - sphereRadius * sphereRadius;

            // If the ray origin already intersects with the sphere!
            if (c <= 0f)
            {
                return true;
            }

            float raySphereProjection = Vector3.Dot(ray.direction, originToShere);

            // Once the origin is outside, b >= 0 means the center is not ahead. Otherwise the ray
            // hits when b^2 >= c, the discriminant of t^2 + 2bt + c = 0.
            if (raySphereProjection >= 0f)
            {
                return false;
            }

            // true if intersecting
            return raySphereProjection * raySphereProjection >= c;
        }

        public static bool GetRay3SphereIntersection(Ray ray, Vector3 sphereCenter, float sphereRadius, out Vector3 inter)
        {
            // Returns the first point ahead of the origin where the ray meets the sphere, or the
            // exit point when the origin is inside. The direction must be unit. inter stays zero
            // when false is returned.
            inter = Vector3.zero;

            Vector3 originToShere = ray.origin - sphereCenter;
            float c = Vector3.Dot(originToShere, originToShere) - sphereRadius * sphereRadius;

            // If the ray origin already intersects with the sphere!
            if (c <= 0f)
            {
                float raySphereProjection = Vector3.Dot(ray.direction, originToShere);

                float discriminant = raySphereProjection * raySphereProjection - c;
                float discriminantSqrt = Mathf.Sqrt(discriminant);

                // From inside, c <= 0 keeps the discriminant non-negative, and only the larger
                // root -b + sqrt lies ahead.
                float t = -raySphereProjection + discriminantSqrt;

                inter = ray.origin + t * ray.direction;

                return true;
            }

            float raySphereProjection1 = Vector3.Dot(ray.direction, originToShere);

            if (raySphereProjection1 >= 0f)
            {
                return false;
            }

            // For example, origin (0,0,-5), direction (0,0,1), center 0 and radius 1 give b = -5,
            // c = 24 and a discriminant of 1. That gives t = 4 and the point (0,0,-1).
            float discriminant1 = raySphereProjection1 * raySphereProjection1 - c;

            if (discriminant1 < 0f)
            {
                return false;
            }

            // A discriminant below Mathf.Epsilon is a tangent touch, so the single root -b is used
            // without the square root.
            if (discriminant1 >= Mathf.Epsilon)
            {
                float discriminantSqrt = Mathf.Sqrt(discriminant1);

                float t = -raySphereProjection1 - discriminantSqrt;

                inter = ray.origin + t * ray.direction;
            }
            else
            {
                float t = -raySphereProjection1;
                inter = ray.origin + t * ray.direction;
            }

            return true;
        }

        /// <summary>
        /// http://www.geometrictools.com/GTEngine/Include/Mathematics/GteDistPointSegment.h
        /// </summary>
        public static float GetPoint3Segment3SqrDistance(Vector3 point, Segment3 segment)
        {
            // The segment is represented by Y(t) = c + t * d for |t| <= e.

            // The closest point X on the segment is
            //   Y(t) = c + tbar * d, where tbar is the root of the equation
            //   (X-c) * d = 0.
            // If tbar <= -e, then X = Y(-e) is the closest point.
            // If tbar >= e, then X = Y(e) is the closest point.
            // If |tbar| < e, then X = Y(tbar) is the closest point.
            // If the segment is degenerate, t = 0 and X = Y(t) is the
            // closest point.

            // The difference X - c.
            Vector3 diff = point - segment.center;
            float t = Vector3.Dot(segment.direction, diff);

            Vector3 closestPointToSegment;
            if (-segment.extent < t)
            {
                if (t < segment.extent)
                {
                    closestPointToSegment = segment.center + t * segment.direction;
                }
                else
                {
                    closestPointToSegment = segment.P1;
                }
            }
            else
            {
                closestPointToSegment = segment.P0;
            }

            return (closestPointToSegment - point).sqrMagnitude;
        }

        public static Vector3 GetPoint3ClosestPointOnSegment3(Vector3 point, Segment3 segment)
        {
            // The segment is represented by Y(t) = c + t * d for |t| <= e.

            // The closest point X on the segment is
            //   Y(t) = c + tbar * d, where tbar is the root of the equation
            //   (X-c) * d = 0.
            // If tbar <= -e, then X = Y(-e) is the closest point.
            // If tbar >= e, then X = Y(e) is the closest point.
            // If |tbar| < e, then X = Y(tbar) is the closest point.
            // If the segment is degenerate, t = 0 and X = Y(t) is the
            // closest point.

            // The difference X - c.
            Vector3 diff = point - segment.center;
            float t = Vector3.Dot(segment.direction, diff);

            Vector3 closestPointToSegment;
            if (-segment.extent < t)
            {
                if (t < segment.extent)
                {
                    closestPointToSegment = segment.center + t * segment.direction;
                }
                else
                {
                    closestPointToSegment = segment.P1;
                }
            }
            else
            {
                closestPointToSegment = segment.P0;
            }

            return closestPointToSegment;
        }

        /// <summary>
        /// http://www.geometrictools.com/GTEngine/Include/Mathematics/GteDistPointAlignedBox.h
        /// </summary>
        public static Vector3 GetClosestPoint3OnAABB(Vector3 p, AABB aabb)
        {
            // Clamps each axis to [min, max], so a point inside the box is returned unchanged.
            Vector3 pointOnAABB = Vector3.zero;
            for (int d = 0; d < 3; d++)
            {
                float v = p[d];

                if (v < aabb.min[d])
                {
                    v = aabb.min[d];
                }

                if (v > aabb.max[d])
                {
                    v = aabb.max[d];
                }

                pointOnAABB[d] = v;
            }

            return pointOnAABB;
        }

        /// <summary>
        /// http://www.geometrictools.com/GTEngine/Include/Mathematics/GteDistPointAlignedBox.h
        /// </summary>
        public static float GetPoint3AABBSqrDistance(Vector3 p, AABB aabb)
        {
            // Only axes outside the box add to the sum, so a point inside gives 0. For example,
            // (3,0,0) against [-1,1] on every axis gives 4.
            float sqrDist = 0f;
            for (int d = 0; d < 3; d++)
            {
                float v = p[d];

                if (v < aabb.min[d])
                {
                    sqrDist += (aabb.min[d] - v) * (aabb.min[d] - v);
                }

                if (v > aabb.max[d])
                {
                    sqrDist += (v - aabb.max[d]) * (v - aabb.max[d]);
                }
            }

            return sqrDist;
        }

        /// <summary>
        /// http://gamedev.stackexchange.com/questions/44330/distance-between-aabb-and-sphere-creating-funny-shapes
        /// </summary>
        public static bool DoSphereAABBIntersect(Vector3 sphereCenter, float sphereRadius, AABB aabb)
        {
            float dist = GetPoint3AABBSqrDistance(sphereCenter, aabb);

            // Touching counts as intersecting.
            return dist <= sphereRadius * sphereRadius;
        }

        /// <summary>
        /// http://www.geometrictools.com/GTEngine/Include/Mathematics/GteDistLine3Triangle3.h
        /// outputs:
        /// lineParameter, the parameter for any point Y on the line with 
        /// Y = mOrigin + lineParameter*mDirection.  When lineParameter = 0, Y is 
        /// the closest point to the triangle.
        /// barycentric, the barycentric coordinates for any point Z on the 
        /// triangle with 
        /// Z = sum_{i=0}^2 barycentric[i]*V[i], 
        /// where sum_{i=0}^{2} barycentric[i] = 1 and each barycentric[i] 
        /// is in [0,1]. If the closest point to line is interior to the triangle,
        /// the triangle barycentric coordinates are stored in theClosestPointOnTriangle.
        /// </summary>
        public static float GetLine3Triangle3SqrDistance2(Line3 line, Triangle3 triangle, out float lineParameter, out Vector3 closestPointBaryCoords)
        {
            // Barycentric output defaults to the centroid until a closest point is found.
            lineParameter = 0f;
            closestPointBaryCoords = Vector3.one / 3f;

            Vector3 edge0 = triangle.b - triangle.a;
            Vector3 edge1 = triangle.c - triangle.a;

            // Test whether the line and triangle are parallel.
            if (Mathf.Abs(Vector3.Dot(Vector3.Cross(edge0, edge1).normalized, line.direction)) > Mathf.Epsilon)
            {
                // The line and triangle are not parallel, so find the point of
                // intersection.

                Vector3 diff = line.origin - triangle.a;
                Vector3 biDir;
                Vector3 triDir;
                // Solves a + b1*edge0 + b2*edge1 = point on the line in the plane spanned by two
                // directions orthogonal to the line. This makes the line's own parameter drop out.
                // line.direction must be unit.
                GenerateComplementBasis(out biDir, out triDir, ref line.direction);
                float d11 = Vector3.Dot(biDir, edge0);
                float d12 = Vector3.Dot(biDir, edge1);
                float d13 = Vector3.Dot(biDir, diff);
                float d21 = Vector3.Dot(triDir, edge0);
                float d22 = Vector3.Dot(triDir, edge1);
                float d23 = Vector3.Dot(triDir, diff);

                float invDet = 1f / (d11 * d22 - d12 * d21);
                float b1 = (d22 * d13 - d12 * d23) * invDet;
                float b2 = (d11 * d23 - d21 * d13) * invDet;
                float b0 = 1f - b1 - b2;

                if (b0 >= 0f && b1 >= 0f && b2 >= 0f)
                {
                    // Line parameters for the closest points.
                    float cls0 = Vector3.Dot(line.direction, edge0);
                    float cls1 = Vector3.Dot(line.direction, edge1);
                    float cls2 = Vector3.Dot(line.direction, diff);
                    // With a unit direction, this is the line parameter of the crossing point.
                    lineParameter = b1 * cls0 + b2 * cls1 - cls2;

                    // Barycentric coordinates for the closest point on the
                    // triangle.
                    closestPointBaryCoords = new Vector3(b0, b1, b2);
                    return 0f;
                }
            }

            // Either (1) the line is not parallel to the triangle and the
            // point of intersection of the line and the plane of the
            // triangle is outside the triangle or (2) the line and
            // triangle are parallel. Regardless, the closest point on the
            // triangle is on an edge of the triangle. Compare the line to
            // all three edges of the triangle.

            float sqrDistLineTri = float.PositiveInfinity;
            Vector3[] vertices = new Vector3[3];
            vertices[0] = triangle.a;
            vertices[1] = triangle.b;
            vertices[2] = triangle.c;

            // The edges are c-a, a-b and b-c. 3 - i0 - i1 is the third vertex; for example, i0 = 2
            // and i1 = 0 give 1.
            for (int i0 = 2, i1 = 0; i1 < 3; i0 = i1++)
            {
                Segment3 segment = new Segment3(vertices[i0], vertices[i1]);
                float segmentParameter;
                float linparam;
                float sqrDist = GetSegment3Line3SqrDistance(segment, line, out segmentParameter, out linparam);

                if (sqrDist < sqrDistLineTri)
                {
                    sqrDistLineTri = sqrDist;
                    lineParameter = linparam;
                    // The segment parameter runs from -extent at the start to +extent at the end,
                    // so the start's weight is 0.5 * (1 - s/extent). For example, s = extent/2
                    // gives 0.25 for the start and 0.75 for the end.
                    float sDivExt = segmentParameter / segment.extent;
                    closestPointBaryCoords[i0] = 0.5f * (1.0f - sDivExt);
                    closestPointBaryCoords[i1] = 1f - closestPointBaryCoords[i0];
                    closestPointBaryCoords[3 - i0 - i1] = 0f;
                }
            }

            return sqrDistLineTri;
        }

        /// <summary>
        /// Gives the same result as GetLine3Triangle3SqrDistance2, with the three edges unrolled in
        /// the same order and no vertex array allocated.
        /// </summary>
        public static float GetLine3Triangle3SqrDistance(Line3 line, Triangle3 triangle, out float lineParameter, out Vector3 closestPointBaryCoords)
        {
            lineParameter = 0f;
            closestPointBaryCoords = Vector3.one / 3f;

            Vector3 edge0 = triangle.b - triangle.a;
            Vector3 edge1 = triangle.c - triangle.a;

            // Test whether the line and triangle are parallel.
            if (Mathf.Abs(Vector3.Dot(Vector3.Cross(edge0, edge1).normalized, line.direction)) > Mathf.Epsilon)
            {
                // The line and triangle are not parallel, so find the point of
                // intersection.

                Vector3 diff = line.origin - triangle.a;
                Vector3 biDir;
                Vector3 triDir;
                GenerateComplementBasis(out biDir, out triDir, ref line.direction);
                float d11 = Vector3.Dot(biDir, edge0);
                float d12 = Vector3.Dot(biDir, edge1);
                float d13 = Vector3.Dot(biDir, diff);
                float d21 = Vector3.Dot(triDir, edge0);
                float d22 = Vector3.Dot(triDir, edge1);
                float d23 = Vector3.Dot(triDir, diff);

                float invDet = 1f / (d11 * d22 - d12 * d21);
                float b1 = (d22 * d13 - d12 * d23) * invDet;
                float b2 = (d11 * d23 - d21 * d13) * invDet;
                float b0 = 1f - b1 - b2;

                if (b0 >= 0f && b1 >= 0f && b2 >= 0f)
                {
                    // Line parameters for the closest points.
                    float cls0 = Vector3.Dot(line.direction, edge0);
                    float cls1 = Vector3.Dot(line.direction, edge1);
                    float cls2 = Vector3.Dot(line.direction, diff);
                    lineParameter = b1 * cls0 + b2 * cls1 - cls2;

                    // Barycentric coordinates for the closest point on the
                    // triangle.
                    closestPointBaryCoords = new Vector3(b0, b1, b2);
                    return 0f;
                }
            }

            // Either (1) the line is not parallel to the triangle and the
            // point of intersection of the line and the plane of the
            // triangle is outside the triangle or (2) the line and
            // triangle are parallel. Regardless, the closest point on the
            // triangle is on an edge of the triangle. Compare the line to
            // all three edges of the triangle.

            float minSqrDist = float.PositiveInfinity;
            Segment3 tempSegment;

            float segmentParameter;
            float linparam;
            float sqrDist;

            tempSegment = new Segment3(triangle.c, triangle.a);
            sqrDist = GetSegment3Line3SqrDistance(tempSegment, line, out segmentParameter, out linparam);
            if (sqrDist < minSqrDist)
            {
                minSqrDist = sqrDist;
                lineParameter = linparam;
                float sDivExt = segmentParameter / tempSegment.extent;
                closestPointBaryCoords[2] = 0.5f * (1.0f - sDivExt);
                closestPointBaryCoords[0] = 1f - closestPointBaryCoords[2];
                closestPointBaryCoords[1] = 0f;
            }

            tempSegment = new Segment3(triangle.a, triangle.b);
            sqrDist = GetSegment3Line3SqrDistance(tempSegment, line, out segmentParameter, out linparam);
            if (sqrDist < minSqrDist)
            {
                minSqrDist = sqrDist;
                lineParameter = linparam;
                float sDivExt = segmentParameter / tempSegment.extent;
                closestPointBaryCoords[0] = 0.5f * (1f - sDivExt);
                closestPointBaryCoords[1] = 1f - closestPointBaryCoords[0];
                closestPointBaryCoords[2] = 0f;
            }

            tempSegment = new Segment3(triangle.b, triangle.c);
            sqrDist = GetSegment3Line3SqrDistance(tempSegment, line, out segmentParameter, out linparam);
            if (sqrDist < minSqrDist)
            {
                minSqrDist = sqrDist;
                lineParameter = linparam;
                float sDivExt = segmentParameter / tempSegment.extent;
                closestPointBaryCoords[1] = 0.5f * (1f - sDivExt);
                closestPointBaryCoords[2] = 1f - closestPointBaryCoords[1];
                closestPointBaryCoords[0] = 0f;
            }

            return minSqrDist;
        }

        /// <summary>
        /// http://www.geometrictools.com/GTEngine/Include/Mathematics/GteDistPointTriangle.h
        /// outputs:
        /// closestPointBaryCoords, the barycentric coordinates for any point Z on the 
        /// triangle with p + Z = sum_{i=0}^2 barycentric[i]*V[i], 
        /// where sum_{i=0}^{2} barycentric[i] = 1 and each barycentric[i] 
        /// is in [0,1].
        /// </summary>
        public static float GetPoint3Triangle3SqrDistance(Vector3 point, Triangle3 triangle, out Vector3 closestPointBaryCoords)
        {
            // point = a + s*edge0 + t*edge1 is minimized over the triangle. The branches follow
            // the regions of the (s, t) plane around the triangle, and the final weights are (1 -
            // s - t, s, t) for a, b and c.
            Vector3 diff = triangle.a - point;
            Vector3 edge0 = triangle.b - triangle.a;
            Vector3 edge1 = triangle.c - triangle.a;
            float a00 = edge0.sqrMagnitude;
            float a01 = Vector3.Dot(edge0, edge1);
            float a11 = edge1.sqrMagnitude;
            float b0 = Vector3.Dot(diff, edge0);
            float b1 = Vector3.Dot(diff, edge1);
            float c = diff.sqrMagnitude;
            float det = Mathf.Abs(a00 * a11 - a01 * a01);
            float s = a01 * b1 - a11 * b0;
            float t = a01 * b0 - a00 * b1;

            float sqrDistance;

            if (s + t <= det)
            {
                if (s < 0f)
                {
                    if (t < 0f)  // region 4
                    {
                        if (b0 < 0f)
                        {
                            t = 0f;
                            if (-b0 >= a00)  // V0
                            {
                                s = 1f;
                                sqrDistance = a00 + 2f * b0 + c;
                            }
                            else  // E01
                            {
                                s = -b0 / a00;
                                sqrDistance = b0 * s + c;
                            }
                        }
                        else
                        {
                            s = 0f;
                            if (b1 >= 0f)  // V0
                            {
                                t = 0f;
                                sqrDistance = c;
                            }
                            else if (-b1 >= a11)  // V2
                            {
                                t = 1f;
                                sqrDistance = a11 + 2f * b1 + c;
                            }
                            else  // E20
                            {
                                t = -b1 / a11;
                                sqrDistance = b1 * t + c;
                            }
                        }
                    }
                    else  // region 3
                    {
                        s = 0f;
                        if (b1 >= 0f)  // V0
                        {
                            t = 0f;
                            sqrDistance = c;
                        }
                        else if (-b1 >= a11)  // V2
                        {
                            t = 1f;
                            sqrDistance = a11 + 2f * b1 + c;
                        }
                        else  // E20
                        {
                            t = -b1 / a11;
                            sqrDistance = b1 * t + c;
                        }
                    }
                }
                else if (t < 0f)  // region 5
                {
                    t = 0f;
                    if (b0 >= 0f)  // V0
                    {
                        s = 0f;
                        sqrDistance = c;
                    }
                    else if (-b0 >= a00)  // V1
                    {
                        s = 1f;
                        sqrDistance = a00 + 2f * b0 + c;
                    }
                    else  // E01
                    {
                        s = -b0 / a00;
                        sqrDistance = b0 * s + c;
                    }
                }
                else  // region 0
                {
                    // minimum at interior point
                    float invDet = 1f / det;
                    // For example, a = 0, b = (1,0,0), c = (0,1,0) and point (0.25,0.25,1) land
                    // here with s = t = 0.25. That gives a squared distance of 1 and weights (0.5,
                    // 0.25, 0.25).
                    s *= invDet;
                    t *= invDet;
                    sqrDistance = s * (a00 * s + a01 * t + 2f * b0) +
                        t * (a01 * s + a11 * t + 2f * b1) + c;
                }
            }
            else
            {
                float tmp0, tmp1, numer, denom;

                if (s < 0f)  // region 2
                {
                    tmp0 = a01 + b0;
                    tmp1 = a11 + b1;

                    if (tmp1 > tmp0)
                    {
                        numer = tmp1 - tmp0;
                        denom = a00 - 2f * a01 + a11;

                        if (numer >= denom)  // V1
                        {
                            s = 1f;
                            t = 0f;
                            sqrDistance = a00 + 2f * b0 + c;

                        }
                        else  // segment E02
                        {
                            s = numer / denom;
                            t = 1f - s;
                            sqrDistance = s * (a00 * s + a01 * t + 2f * b0) +
                                t * (a01 * s + a11 * t + 2f * b1) + c;
                        }
                    }
                    else  // segment E20
                    {
                        s = 0f;
                        if (tmp1 <= 0f)
                        {
                            t = 1f;
                            sqrDistance = a11 + 2f * b1 + c;
                        }
                        else if (b1 >= 0f)
                        {
                            t = 0f;
                            sqrDistance = c;
                        }
                        else  // V2
                        {
                            t = -b1 / a11;
                            sqrDistance = b1 * t + c;
                        }
                    }
                }
                else if (t < 0f)  // region 6
                {
                    tmp0 = a01 + b1;
                    tmp1 = a00 + b0;

                    if (tmp1 > tmp0)
                    {
                        numer = tmp1 - tmp0;
                        denom = a00 - 2f * a01 + a11;

                        if (numer >= denom)  // V2
                        {
                            t = 1f;
                            s = 0f;
                            sqrDistance = a11 + 2f * b1 + c;

                        }
                        else  // segment E12
                        {
                            t = numer / denom;
                            s = 1f - t;
                            sqrDistance = s * (a00 * s + a01 * t + 2f * b0) +
                                t * (a01 * s + a11 * t + 2f * b1) + c;
                        }
                    }
                    else  // segment E20
                    {
                        t = 0f;
                        if (tmp1 <= 0f)
                        {
                            s = 1f;
                            sqrDistance = a00 + 2f * b0 + c;
                        }
                        else if (b0 >= 0f)
                        {
                            s = 0f;
                            sqrDistance = c;
                        }
                        else  // V1
                        {
                            s = -b0 / a00;
                            sqrDistance = b0 * s + c;
                        }
                    }
                }
                else  // region 1
                {
                    numer = a11 + b1 - a01 - b0;

                    if (numer <= 0f)  // V2
                    {
                        s = 0f;
                        t = 1f;
                        sqrDistance = a11 + 2f * b1 + c;
                    }
                    else
                    {
                        denom = a00 - 2f * a01 + a11;
                        if (numer >= denom)  // V1
                        {
                            s = 1f;
                            t = 0f;
                            sqrDistance = a00 + 2f * b0 + c;
                        }
                        else  // segment E12
                        {
                            s = numer / denom;
                            t = 1f - s;
                            sqrDistance = s * (a00 * s + a01 * t + 2f * b0) +
                                t * (a01 * s + a11 * t + 2f * b1) + c;
                        }
                    }
                }
            }

            // Rounding can push the expanded quadratic slightly below zero.
            if (sqrDistance < 0f)
            {
                sqrDistance = 0f;
            }

            closestPointBaryCoords = new Vector3(1 - s - t, s, t);
            return sqrDistance;
        }

        public static float GetSegment3Triangle3SqrDistance(Segment3 segment, Triangle3 triangle, out Vector3 closestPointBaryCoords)
        {
            float segmentParameter = 0f;
            float sqrDist = GetLine3Triangle3SqrDistance(new Line3(segment), triangle, out segmentParameter, out closestPointBaryCoords);

            // When the line's closest point lies past an end of the segment, that end's
            // point-to-triangle distance replaces the line result. Parameters are measured from
            // the segment center because Line3(segment) starts there.
            if (segmentParameter < -segment.extent)
            {
                sqrDist = GetPoint3Triangle3SqrDistance(segment.P0, triangle, out closestPointBaryCoords);
            }
            else if (segmentParameter > segment.extent)
            {
                sqrDist = GetPoint3Triangle3SqrDistance(segment.P1, triangle, out closestPointBaryCoords);
            }

            return sqrDist; // Distance between original segment and triangle
        }

        /// <summary>
        /// For each triangle: (Is used in a loop) --> 
        /// triangle calculation; http://www.geometrictools.com/Documentation/DistancePoint3Triangle3.pdf
        /// segment triangle: http://www.geometrictools.com/Documentation/DistanceSegment3Triangle3.pdf
        /// </summary>
        public static bool GetCapsuleMeshIntersection(Capsule3 capsule, Transform transform, int[] indices, Vector3[] vertices, int indicesStartIndex,
            int indicesCount, out Triangle3InterInfo[] hitInfos)
        {
            // Scale handling and index rules follow GetRay3MeshIntersection. A hit means the
            // segment comes within the radius of a triangle.
            hitInfos = null;
            List<Triangle3InterInfo> intersectionInfos = new List<Triangle3InterInfo>();

            Vector3 scale = transform.lossyScale;
            bool scales = false;
            if (scale.x < 0.999f || scale.x > 1.001f || scale.y < 0.999f || scale.y > 1.001f || scale.z < 0.999f || scale.z > 1.001f)
            {
                scales = true;
            }

            // The segment is copied because Segment3 is a class, and it is moved to local space
            // below. Its extent is kept unchanged, which is valid only because scale is then close
            // to 1.
            Segment3 tempSegment = new Segment3(capsule.segment);
            float sqrCapsuleRadius = capsule.radius * capsule.radius;

            if (!scales)
            {
                //http://www.realtimerendering.com/intersections.html
                tempSegment.center = transform.InverseTransformPoint(tempSegment.center);
                tempSegment.direction = transform.InverseTransformDirection(tempSegment.direction);
            }

            bool doesIntersect = false;
            Triangle3 triangle = new Triangle3();
            float sqrDist = 0f;
            Vector3 baryCoord = Vector3.zero;
            for (int i = indicesStartIndex; i < indicesStartIndex + indicesCount; i += 3)
            {
                int v0 = indices[i + 0];
                int v1 = indices[i + 1];
                int v2 = indices[i + 2];

                triangle.a = vertices[v0];
                triangle.b = vertices[v1];
                triangle.c = vertices[v2];

                if (scales)
                {
                    triangle.a = transform.TransformPoint(triangle.a);
                    triangle.b = transform.TransformPoint(triangle.b);
                    triangle.c = transform.TransformPoint(triangle.c);
                }

                // Only triangles whose front side faces the capsule center are tested
                Vector3 edge0 = triangle.b - triangle.a;
                Vector3 edge1 = triangle.c - triangle.a;
                Vector3 normal = Vector3.Cross(edge0, edge1);
                Vector3 centroid = (triangle.a + triangle.b + triangle.c) / 3f;

                // The dot product with an unnormalized normal keeps the correct sign. A center
                // exactly on the plane counts as facing.
                if (Vector3.Dot(tempSegment.center - centroid, normal) >= 0f)
                {
                    sqrDist = GetSegment3Triangle3SqrDistance(tempSegment, triangle, out baryCoord);

                    // Intersection occurs!
                    if (sqrDist <= sqrCapsuleRadius)
                    {
                        if (!doesIntersect)
                        {
                            doesIntersect = true;
                        }

                        Triangle3InterInfo intersectionInfo = new Triangle3InterInfo();

                        intersectionInfo.barycentricCoords = baryCoord;
                        // This is zero or negative: minus the penetration depth. For example, a
                        // squared distance of 0.25 with radius 1 gives -0.5.
                        intersectionInfo.distance = Mathf.Sqrt(sqrDist) - capsule.radius;
                        intersectionInfo.triangleIndex = i;

                        intersectionInfos.Add(intersectionInfo);
                    }
                }
            }

            if (intersectionInfos.Count > 0)
            {
                hitInfos = intersectionInfos.ToArray();
            }

            return doesIntersect;
        }

        public static void GenerateComplementBasis(out Vector3 u, out Vector3 v, ref Vector3 w)
        {
            // w must be unit; u and v then form an orthonormal basis with it, with v = w x u.
            u = v = Vector3.zero;
            float invLength;

            // Branching on the larger of |x| and |y| keeps the square-rooted length at least
            // sqrt(0.5). For example, if |x| >= |y| then y^2 <= 0.5, so x^2 + z^2 = 1 - y^2 >=
            // 0.5.
            if (Mathf.Abs(w[0]) >= Mathf.Abs(w[1]))
            {
                // w.x or w.z is the largest magnitude component, swap them
                invLength = 1f / Mathf.Sqrt(w[0] * w[0] + w[2] * w[2]);
                u[0] = -w[2] * invLength;
                u[1] = 0f;
                u[2] = w[0] * invLength;
                // For example, w = (0,0,1) gives u = (-1,0,0) and v = (0,-1,0).
                v[0] = w[1] * u[2];
                v[1] = w[2] * u[0] - w[0] * u[2];
                v[2] = -w[1] * u[0];
            }
            else
            {
                // w.y or w.z is the largest magnitude component, swap them
                invLength = 1f / Mathf.Sqrt(w[1] * w[1] + w[2] * w[2]);
                u[0] = 0f;
                u[1] = w[2] * invLength;
                u[2] = -w[1] * invLength;
                v[0] = w[1] * u[2] - w[2] * u[1];
                v[1] = -w[0] * u[2];
                v[2] = w[0] * u[1];
            }
        }

        public enum MetricLengthFormat
        {
            Millimeters,
            Meters
        }

        public enum ImperialLengthFormat
        {
            Inches,
            Feet,
        }

        public static string FormatLengthMetric(float lengthInMeters, MetricLengthFormat format, bool appendUnits, bool useNumberSpacing)
        {
            string outputString = string.Empty;

            switch (format)
            {
                case MetricLengthFormat.Millimeters:
                    // Millimeters are rounded to a whole number.
                    outputString = Mathf.Round(lengthInMeters * 1000f).ToString();
                    break;
                case MetricLengthFormat.Meters:
                    // Meters are printed unrounded, with the current culture's decimal separator.
                    outputString = lengthInMeters.ToString();
                    break;
            }

            if (useNumberSpacing)
            {
                // Iterate backwards through the string, and put a space before each number length that's a factor of three.
                var characters = new List<char>(outputString.ToCharArray());
                // Counts every character from the end of the whole string. For example, "1234567"
                // becomes "1 234 567".
                for (int charIndex = characters.Count - 3; charIndex > 0; charIndex -= 3)
                {
                    characters.Insert(charIndex, ' ');
                }

                outputString = new string(characters.ToArray());
            }

            if (appendUnits)
            {
                switch (format)
                {
                    case MetricLengthFormat.Millimeters:
                        outputString += " mm";
                        break;
                    case MetricLengthFormat.Meters:
                        outputString += " m";
                        break;
                }
            }

            return outputString;
        }

        public static string FormatLengthImperial(float lengthInMeters, bool roundInchToInt,
            ImperialLengthFormat format = ImperialLengthFormat.Feet)
        {
            string outputString = string.Empty;
            if (format == ImperialLengthFormat.Inches)
            {
                // Convert meters to inches
                float lengthInInches = lengthInMeters * 39.37008f;

                // 39.37008 inches per meter. For example, 1 m gives "39\"" when rounded to an
                // integer, or "39.4\"" with tenths.
                if (roundInchToInt)
                {
                    lengthInInches = Mathf.Round(lengthInInches);
                }
                else
                {
                    lengthInInches = Mathf.Round(lengthInInches * 10) / 10;
                }

                outputString = lengthInInches.ToString() + "\"";
            }
            else
            { // Convert to feet and inches
                // For example, 1 m is 3.28084 ft: 3 feet plus 3.37 inches, which gives "3'3\"" or
                // "3'3,4\"".
                float lengthInFeet = lengthInMeters / 0.3048f;
                float lengthInInches = (lengthInFeet - Mathf.Floor(lengthInFeet)) * 12;
                if (roundInchToInt)
                {
                    lengthInInches = Mathf.Round(lengthInInches);
                }
                else
                {
                    lengthInInches = Mathf.Round(lengthInInches * 10) / 10;
                }
 
                lengthInFeet = Mathf.Floor(lengthInFeet);

                // Rounding can reach 12 inches, for example 11.96 to a tenth. That carries into
                // the next foot, so the output never shows 12".
                if (lengthInInches == 12)
                {
                    lengthInInches = 0;
                    lengthInFeet += 1;
                }

                outputString = lengthInFeet.ToString() + "'";
                if (lengthInInches > Mathf.Epsilon)
                {
                    // Zero inches are omitted, so 0.3048 m gives "1'". The decimal point is
                    // written as a comma.
                    outputString += lengthInInches.ToString().Replace('.', ',') + "\"";
                }
            }

            return outputString;
        }

        public static float ParseLengthToMeters(string lengthString, UnitSystem formatUnitSystem)
        {
            // Returns NaN for a null or empty string. A part that fails to parse is logged and
            // counts as 0, so a partly bad string still gives a number.
            if (string.IsNullOrEmpty(lengthString))
            {
                Logger.LogError("Length is undefined or empty\n");
                return float.NaN;
            }

            if (formatUnitSystem == UnitSystem.Imperial)
            {
                float lengthInFeet = 0f;
                int feetIndex = lengthString.IndexOf('\'');
                // An apostrophe at index 0, or no apostrophe, leaves feet at 0. With no
                // apostrophe, Substring(0) hands the whole string to the inch parse, so "7" means
                // 7 inches, 0.1778 m.
                if (feetIndex > 0)
                {
                    string foot = lengthString.Substring(0, feetIndex).Trim().Replace(',', '.').Replace(" ", string.Empty);
                    if (!float.TryParse(foot, out lengthInFeet))
                    {
                        Logger.LogError("Unable to parse feet in : " + foot + "\n");
                        lengthInFeet = 0f;
                    }
                }

                float lengthInInches = 0f;
                // Commas become points, the reverse of the comma FormatLengthImperial writes for
                // inches.
                string inchesString = lengthString.Substring(feetIndex + 1).Trim(new char[] { ' ', '"' }).Replace(',', '.').Replace(" ", string.Empty);
                if (!string.IsNullOrEmpty(inchesString) && !float.TryParse(inchesString, out lengthInInches))
                {
                    Logger.LogError("Unable to parse inches in : " + inchesString + "\n");
                    lengthInInches = 0f;
                }

                // For example, "3'3,4\"" gives 3 * 0.3048 + 3.4 * 0.0254 = 1.00076 m.
                return lengthInFeet * 0.3048f + lengthInInches * 0.0254f;
            }
            else
            {
                float lengthInMeters = 0f;
                // When the first 'm' is the start of "mm", or there is no 'm' at all, both
                // searches return the same index and there is no meter part. Otherwise the first
                // 'm' ends the meter number.
                int metersIndex = lengthString.IndexOf("mm", System.StringComparison.Ordinal) == lengthString.IndexOf('m') ? -1 : lengthString.IndexOf('m');
                if (metersIndex > 0)
                {
                    string meter = lengthString.Substring(0, metersIndex).Trim().Replace(" ", string.Empty);
                    if (!float.TryParse(meter, out lengthInMeters))
                    {
                        Logger.LogError("Unable to parse meters in : " + meter + "\n");
                        lengthInMeters = 0f;
                    }
                }

                float lengthInMillimiters = 0f;
                // Without a meter part, the whole string is read as millimeters, so a bare "1500"
                // and "1500mm" both give 1.5 m. "2m 300mm" gives 2 + 300 / 1000 = 2.3 m.
                string millimetersString = lengthString.Substring(metersIndex + 1).Trim(new char[] { ' ', 'm' }).Replace(" ", string.Empty);
                if (!string.IsNullOrEmpty(millimetersString) && !float.TryParse(millimetersString, out lengthInMillimiters))
                {
                    Logger.LogError("Unable to parse millimeters in : " + millimetersString + "\n");
                    lengthInMillimiters = 0f;
                }

                return lengthInMeters + lengthInMillimiters / 1000f;
            }
        }

        public class Vector3i
        {
            public int x;
            public int y;
            public int z;

            public Vector3i()
            {
                x = y = z = 0;
            }

            public Vector3i(int x, int y, int z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }
        }

        /// <summary>
        /// Lines
        /// </summary>
        public class Line3
        {
            public Vector3 origin;
            public Vector3 direction;

            /// <summary>
            /// Unlike the other constructors, this one normalizes the direction.
            /// </summary>
            public Line3(Vector3 P0, Vector3 P1)
            {
                origin = P0;
                direction = (P1 - P0).normalized;
            }

            public Line3(Ray ray)
            {
                origin = ray.origin;
                direction = ray.direction;
            }

            public Line3(Segment3 segment)
            {
                origin = segment.center;
                direction = segment.direction;
            }
        }

        /// <summary>
        /// Plane
        /// </summary>
        public class Plane3
        {
            public Vector3 normal;
            public float constant;

            public Plane3(Vector3 normal, float constant)
            {
                this.normal = normal;
                this.constant = constant;
            }

            /// <summary>
            /// This constructor normalizes the normal, and the other one stores it as given.
            /// DistanceTo is signed and in units of the normal's length. For example, normal
            /// (0,1,0) through (0,2,0) gives constant 2, and (0,5,0) is then at distance 3.
            /// </summary>
            public Plane3(Vector3 normal, Vector3 point)
            {
                this.normal = normal.normalized;
                constant = Vector3.Dot(this.normal, point);
            }

            public float DistanceTo(Vector3 point)
            {
                return Vector3.Dot(point, normal) - constant;
            }
        }

        public class Segment3
        {
            /// <summary>
            /// Center point
            /// </summary>
            public Vector3 center;

            /// <summary>
            /// Unit direction
            /// </summary>
            public Vector3 direction;

            /// <summary>
            /// Half segment distance
            /// </summary>
            public float extent;

            public Vector3 P0
            {
                get
                {
                    return center - extent * direction;
                }
            }

            public Vector3 P1
            {
                get
                {
                    return center + extent * direction;
                }
            }

            /// <summary>
            /// For example, (0,0,0) to (4,0,0) gives center (2,0,0), direction (1,0,0) and extent
            /// 2.
            /// </summary>
            public void Set(Vector3 start, Vector3 end)
            {
                this.center = 0.5f * (start + end);
                this.direction = end - start;

                float distance = direction.magnitude;
                this.extent = 0.5f * distance;

                // A zero-length segment gets a zero direction and zero extent, so P0 and P1 both
                // equal the center.
                if (distance > Mathf.Epsilon)
                {
                    this.direction /= distance;
                }
                else
                {
                    this.direction = Vector3.zero;
                }
            }

            public Segment3(Vector3 start, Vector3 end)
            {
                this.Set(start, end);
            }

            public Segment3(Segment3 segment)
            {
                this.center = segment.center;
                this.direction = segment.direction;
                this.extent = segment.extent;
            }
        }

        public struct Segment2
        {
            public Vector2 origin;
            /// <summary>
            /// Unit vector
            /// </summary>
            public Vector2 direction;
            public float extent;

            /// <summary>
            /// The same center/extent form as Segment3; a zero-length input gives a zero direction.
            /// </summary>
            public Segment2(Vector2 end0, Vector2 end1)
            {
                origin = 0.5f * (end0 + end1);
                direction = end1 - end0;
                float length = direction.magnitude;
                extent = 0.5f * length;

                if (length > Mathf.Epsilon)
                {
                    direction /= length;
                }
                else
                {
                    direction = Vector2.zero;
                }
            }

            public Vector2 End0
            {
                get
                {
                    return origin - extent * direction;
                }
            }

            public Vector2 End1
            {
                get
                {
                    return origin + extent * direction;
                }
            }
        }

        /// <summary>
        /// Triangles
        /// </summary>
        public struct Triangle3
        {
            public Vector3 a;
            public Vector3 b;
            public Vector3 c;

            public Triangle3(Vector3 a, Vector3 b, Vector3 c)
            {
                this.a = a;
                this.b = b;
                this.c = c;
            }

            public Triangle3(Vector3 init)
            {
                a = b = c = init;
            }

            /// <summary>
            /// Not normalized: its length is twice the triangle's area, and its direction follows
            /// AB x AC.
            /// </summary>
            public Vector3 GetNormal()
            {
                return Vector3.Cross(b - a, c - a);
            }

            public Triangle3(Triangle3 other)
            {
                a = other.a;
                b = other.b;
                c = other.c;
            }
        }

        /// <summary>
        /// Capsules
        /// </summary>
        public class Capsule3
        {
            public Segment3 segment;
            public float radius;

            public Capsule3(Segment3 segment, float radius)
            {
                this.segment = segment;
                this.radius = radius;
            }
        }

        public struct Triangle3InterInfo
        {
            /// <summary>
            /// Infinite distance and index -1 mark an info that holds no hit.
            /// </summary>
            public void Reset()
            {
                barycentricCoords = Vector3.zero;
                distance = float.PositiveInfinity;
                triangleIndex = -1;
            }

            public Vector3 barycentricCoords;
            public float distance;
            public int triangleIndex;
        }

        /// <summary>
        /// Frustum
        /// </summary>
        public class Frustum3 // axes: forwards, right, up
        {
            public Vector3 origin;
            public Vector3 forwardDir;
            public Vector3 rightDir;
            public Vector3 upDir;
            /// <summary>
            /// Half-width and half-height of the near-plane rectangle, at distance near along
            /// forwardDir. The three direction fields must be orthonormal, with 0 &lt; near &lt;
            /// far.
            /// </summary>
            public Vector2 nearPlaneExtents;
            public float near;
            public float far;

            public Frustum3(Vector3 origin, Vector3 forwardDir, Vector3 rightDir, Vector3 upDir, Vector2 nearPlaneExtents, float near, float far)
            {
                this.origin = origin;
                this.forwardDir = forwardDir;
                this.rightDir = rightDir;
                this.upDir = upDir;
                this.nearPlaneExtents = nearPlaneExtents;
                this.near = near;
                this.far = far;
            }
        }

        public static float dotEpsilon = 1.5230867E-06f; //i.e, 1-cos(angle)
        /// <summary>
        /// For unit vectors, a value of 1 - dot below this means they are less than one degree
        /// apart.
        /// </summary>
        public static float dot1degEpsilon = 0.00015230484f; //1-cos(1deg)
    }
}
