/*
 * Builds wireframe outlines of frustums, boxes, points, axes, circles, arcs, spheres, capsules and
 * planes out of straight segments. Each vertex is computed from a center and a set of axis
 * vectors, and each segment is sent to the GraphicsManager instance. Most shapes can also send the
 * same segments to Unity's Debug.DrawLine when a debug flag is set, so they show in the editor as
 * well. The helpers keep no state of their own. Higher-level shapes reuse lower ones: DrawSphere
 * and DrawCapsule are built from DrawCircle and DrawArc, and the frustum overloads all lead into
 * one corner-based version. Camera-facing shapes read CameraController.Main at the moment of the
 * call, so they face the view as it is then.
 */
using UnityEngine;

namespace LORREDOR.Utils {
    /// <summary>
    /// A set of static methods with nothing kept between calls; each method that draws through
    /// GraphicsManager fetches its instance again on every call.
    /// </summary>
    public class DrawUtils {
        /// <summary>
        /// Expands a Frustum3 into a symmetric frustum. nearPlaneExtents holds half the width and
        /// half the height of the near plane, so left/right become -x/+x and bottom/top become
        /// -y/+y. These extents are measured at the near distance, which is what the corner-based
        /// overload expects.
        /// </summary>
        public static void DrawFrustum(MathUtils.Frustum3 frustum, Color color, bool enableDebug) {
            DrawFrustum(frustum.origin, frustum.rightDir, frustum.upDir, frustum.forwardDir, -frustum.nearPlaneExtents.x, frustum.nearPlaneExtents.x, -frustum.nearPlaneExtents.y, frustum.nearPlaneExtents.y, frustum.near, frustum.far, color, enableDebug);
        }

        /// <summary>
        /// Derives the near-plane extents from the camera's projection settings, and the frame from
        /// its transform. Example: fieldOfView 60, nearClipPlane 0.3 and aspect 16/9 give top = 0.3
        /// * tan(30°) ≈ 0.173 and right ≈ 0.308.
        /// </summary>
        public static void DrawFrustum(Camera camera, Color color, bool enableDebug) {
            float nearClipPlane = camera.nearClipPlane;
            float farClipPlane = camera.farClipPlane;
            // fieldOfView is the vertical angle in degrees, so it is halved and converted to
            // radians before the tangent; the result is the half-height of the near plane.
            float top = nearClipPlane * Mathf.Tan(Mathf.Deg2Rad / 2.0f * camera.fieldOfView);
            float bottom = -top;
            // aspect = width/height
            float right = camera.aspect * top;
            float left = -right;

            // Transform.right, up and forward are unit world-space directions, so the extents
            // computed above stay in world units when applied along them.
            Transform cameraTransform = camera.transform;

            DrawFrustum(cameraTransform.position, cameraTransform.right, cameraTransform.up, cameraTransform.forward, left, right, bottom, top, nearClipPlane, farClipPlane, color, enableDebug);
        }

        /// <summary>
        /// Builds eight corners from origin plus offsets along the three axes.
        /// left/right/bottom/top are signed offsets at the near distance. near must be nonzero,
        /// since the far extents divide by it. The same twelve segments go to GraphicsManager and,
        /// when enableDebug is set, to Debug.DrawLine, so a change to the shape has to be made in
        /// both blocks. The axes are used as given, so non-unit or non-perpendicular axes scale or
        /// skew the frustum.
        /// </summary>
        public static void DrawFrustum(Vector3 origin, Vector3 rightAxis, Vector3 upAxis, Vector3 forwardAxis, float left, float right, float bottom, float top, float near, float far, Color color, bool enableDebug) {
            // near plane corners
            Vector3 nearTopLeft = origin + near * forwardAxis + left * rightAxis + top * upAxis;
            Vector3 nearTopRight = origin + near * forwardAxis + right * rightAxis + top * upAxis;
            Vector3 nearBottomRight = origin + near * forwardAxis + right * rightAxis + bottom * upAxis;
            Vector3 nearBottomLeft = origin + near * forwardAxis + left * rightAxis + bottom * upAxis;

            // similar triangles ratio
            float ratio = far / near;

            // far plane corners
            Vector3 farTopLeft = origin + far * forwardAxis + left * ratio * rightAxis + top * ratio * upAxis;
            // Far extents are the near extents times far/near. Example: near 0.3 and far 1000 turn
            // a near half-height of 0.173 into about 577 at the far plane.
            Vector3 farTopRight = origin + far * forwardAxis + right * ratio * rightAxis + top * ratio * upAxis;
            Vector3 farBottomRight = origin + far * forwardAxis + right * ratio * rightAxis + bottom * ratio * upAxis;
            Vector3 farBottomLeft = origin + far * forwardAxis + left * ratio * rightAxis + bottom * ratio * upAxis;

            // Fetched once and reused for every segment of this frustum.
            GraphicsManager graphicsManager = GraphicsManager.GetInstance();

            // draw near plane lines
            graphicsManager.DrawLine(nearTopLeft, nearTopRight, color);
            graphicsManager.DrawLine(nearTopRight, nearBottomRight, color);
            graphicsManager.DrawLine(nearBottomRight, nearBottomLeft, color);
            graphicsManager.DrawLine(nearBottomLeft, nearTopLeft, color);

            // draw far plane lines
            graphicsManager.DrawLine(farTopLeft, farTopRight, color);
            graphicsManager.DrawLine(farTopRight, farBottomRight, color);
            graphicsManager.DrawLine(farBottomRight, farBottomLeft, color);
            graphicsManager.DrawLine(farBottomLeft, farTopLeft, color);

            // draw near-far lines
            graphicsManager.DrawLine(origin, farTopLeft, 0.7f * color);
            // These edges start at origin rather than at the near corners, so they draw the full
            // pyramid back to the apex. They use 0.7 times the color; Unity's Color multiply
            // scales alpha too, so they come out both darker and more transparent.
            graphicsManager.DrawLine(origin, farTopRight, 0.7f * color);
            graphicsManager.DrawLine(origin, farBottomRight, 0.7f * color);
            graphicsManager.DrawLine(origin, farBottomLeft, 0.7f * color);

            // Debug.DrawLine with its default duration shows for a single frame, so a caller that
            // wants these lines to persist must call this every frame.
            if (enableDebug) {
                // draw near plane lines
                Debug.DrawLine(nearTopLeft, nearTopRight, color);
                Debug.DrawLine(nearTopRight, nearBottomRight, color);
                Debug.DrawLine(nearBottomRight, nearBottomLeft, color);
                Debug.DrawLine(nearBottomLeft, nearTopLeft, color);

                // draw far plane lines
                Debug.DrawLine(farTopLeft, farTopRight, color);
                Debug.DrawLine(farTopRight, farBottomRight, color);
                Debug.DrawLine(farBottomRight, farBottomLeft, color);
                Debug.DrawLine(farBottomLeft, farTopLeft, color);

                // draw near-far lines
                Debug.DrawLine(origin, farTopLeft, 0.7f * color);
                Debug.DrawLine(origin, farTopRight, 0.7f * color);
                Debug.DrawLine(origin, farBottomRight, 0.7f * color);
                Debug.DrawLine(origin, farBottomLeft, 0.7f * color);
            }
        }

        /// <summary>
        /// Draws the twelve edges of an oriented box whose corners are worldCenter plus or minus
        /// each of the three scaled axes, so worldExtents are half-sizes: extents (1,2,3) give a
        /// box 2 by 4 by 6. The first four lines are the +up face, the next four the -up face, and
        /// the last four the vertical edges joining them. The axes are used as passed and should be
        /// unit length for the extents to be in world units.
        /// </summary>
        public static void DrawBox(Vector3 worldExtents, Vector3 worldCenter, Vector3 worldRight, Vector3 worldUp, Vector3 worldForward, Color color, bool overlay) {
            Vector3 right = worldExtents.x * worldRight;
            Vector3 up = worldExtents.y * worldUp;
            Vector3 forward = worldExtents.z * worldForward;

            GraphicsManager graphicsManager = GraphicsManager.GetInstance();
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter - right + up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter - right + up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + right + up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - right + up - forward, color, overlay);

            graphicsManager.DrawLine(worldCenter + right - up + forward, worldCenter - right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right - up - forward, worldCenter - right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right - up + forward, worldCenter + right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right - up + forward, worldCenter - right - up - forward, color, overlay);

            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up - forward, worldCenter - right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter + right - up - forward, color, overlay);
        }

        /// <summary>
        /// Same twelve edges, with the axes taken from transform.right/up/forward. The transform
        /// supplies only orientation; the center and extents are passed already in world space, so
        /// the transform's position and scale have no effect.
        /// </summary>
        public static void DrawBox(Vector3 worldExtents, Vector3 worldCenter, Transform transform, Color color, bool overlay = false) {
            Vector3 right = worldExtents.x * transform.right;
            Vector3 up = worldExtents.y * transform.up;
            Vector3 forward = worldExtents.z * transform.forward;

            GraphicsManager graphicsManager = GraphicsManager.GetInstance();
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter - right + up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter - right + up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + right + up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - right + up - forward, color, overlay);

            graphicsManager.DrawLine(worldCenter + right - up + forward, worldCenter - right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right - up - forward, worldCenter - right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right - up + forward, worldCenter + right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right - up + forward, worldCenter - right - up - forward, color, overlay);

            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up - forward, worldCenter - right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter + right - up - forward, color, overlay);
        }


        /// <summary>
        /// Adds an optional echo of every edge through Debug.DrawLine. overlay has no default here,
        /// so a call with five arguments still resolves to the overload above and a sixth argument
        /// selects this one.
        /// </summary>
        public static void DrawBox(Vector3 worldExtents, Vector3 worldCenter, Transform transform, Color color, bool overlay, bool debug) {
            Vector3 right = worldExtents.x * transform.right;
            Vector3 up = worldExtents.y * transform.up;
            Vector3 forward = worldExtents.z * transform.forward;

            GraphicsManager graphicsManager = GraphicsManager.GetInstance();
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter - right + up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter - right + up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + right + up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - right + up - forward, color, overlay);

            graphicsManager.DrawLine(worldCenter + right - up + forward, worldCenter - right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right - up - forward, worldCenter - right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right - up + forward, worldCenter + right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right - up + forward, worldCenter - right - up - forward, color, overlay);

            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up - forward, worldCenter - right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter + right - up - forward, color, overlay);


            // Debug lines take no overlay flag, so they keep Debug.DrawLine's default depth
            // testing whatever overlay is.
            if (debug) {
                Debug.DrawLine(worldCenter + right + up + forward, worldCenter - right + up + forward, color);
                Debug.DrawLine(worldCenter + right + up - forward, worldCenter - right + up - forward, color);
                Debug.DrawLine(worldCenter + right + up + forward, worldCenter + right + up - forward,color);
                Debug.DrawLine(worldCenter - right + up + forward, worldCenter - right + up - forward, color);

                Debug.DrawLine(worldCenter + right - up + forward, worldCenter - right - up + forward, color);
                Debug.DrawLine(worldCenter + right - up - forward, worldCenter - right - up - forward, color);
                Debug.DrawLine(worldCenter + right - up + forward, worldCenter + right - up - forward, color);
                Debug.DrawLine(worldCenter - right - up + forward, worldCenter - right - up - forward, color);

                Debug.DrawLine(worldCenter + right + up + forward, worldCenter + right - up + forward, color);
                Debug.DrawLine(worldCenter - right + up + forward, worldCenter - right - up + forward, color);
                Debug.DrawLine(worldCenter - right + up - forward, worldCenter - right - up - forward, color);
                Debug.DrawLine(worldCenter + right + up - forward, worldCenter + right - up - forward, color);
            }
        }

        /// <summary>
        /// Axis-aligned version that uses world X, Y and Z instead of an object's axes, so the box
        /// never rotates; the edge order and debug echo match the transform overload.
        /// </summary>
        public static void DrawWorldBox(Vector3 worldExtents, Vector3 worldCenter, Color color, bool overlay, bool debug) {
            Vector3 right = worldExtents.x * Vector3.right;
            Vector3 up = worldExtents.y * Vector3.up;
            Vector3 forward = worldExtents.z * Vector3.forward;

            GraphicsManager graphicsManager = GraphicsManager.GetInstance();
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter - right + up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter - right + up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + right + up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - right + up - forward, color, overlay);
            
            graphicsManager.DrawLine(worldCenter + right - up + forward, worldCenter - right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right - up - forward, worldCenter - right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right - up + forward, worldCenter + right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right - up + forward, worldCenter - right - up - forward, color, overlay);

            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - right - up + forward, color, overlay);
            graphicsManager.DrawLine(worldCenter - right + up - forward, worldCenter - right - up - forward, color, overlay);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter + right - up - forward, color, overlay);

            
            if(debug) {
                Debug.DrawLine(worldCenter + right + up + forward, worldCenter - right + up + forward, color);
                Debug.DrawLine(worldCenter + right + up - forward, worldCenter - right + up - forward, color);
                Debug.DrawLine(worldCenter + right + up + forward, worldCenter + right + up - forward,color);
                Debug.DrawLine(worldCenter - right + up + forward, worldCenter - right + up - forward, color);

                Debug.DrawLine(worldCenter + right - up + forward, worldCenter - right - up + forward, color);
                Debug.DrawLine(worldCenter + right - up - forward, worldCenter - right - up - forward, color);
                Debug.DrawLine(worldCenter + right - up + forward, worldCenter + right - up - forward, color);
                Debug.DrawLine(worldCenter - right - up + forward, worldCenter - right - up - forward, color);

                Debug.DrawLine(worldCenter + right + up + forward, worldCenter + right - up + forward, color);
                Debug.DrawLine(worldCenter - right + up + forward, worldCenter - right - up + forward, color);
                Debug.DrawLine(worldCenter - right + up - forward, worldCenter - right - up - forward, color);
                Debug.DrawLine(worldCenter + right + up - forward, worldCenter + right - up - forward, color);
            }
        }

        /// <summary>
        /// Draws only the corner parts of each edge: every corner gets three short ticks along its
        /// three edges, 24 segments in all. Each tick runs from a corner to the point where that
        /// axis's ±1 factor is replaced by ±visibilityCoeff, so it covers (1 - visibilityCoeff) / 2
        /// of the edge. Example: a unit axis vector with visibilityCoeff 0.6 gives ticks 0.4 long
        /// on an edge 2 long. At 0 the ticks meet in the middle and form whole edges; at 1 they
        /// have zero length.
        /// </summary>
        public static void DrawBoxHighlight(Vector3 worldExtents, Vector3 worldCenter, Transform transform, Color color, float visibilityCoeff) {
            Vector3 right = worldExtents.x * transform.right;
            Vector3 up = worldExtents.y * transform.up;
            Vector3 forward = worldExtents.z * transform.forward;

            GraphicsManager graphicsManager = GraphicsManager.GetInstance();
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + visibilityCoeff * right + up + forward, color);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - visibilityCoeff * right + up + forward, color);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter + visibilityCoeff * right + up - forward, color);
            graphicsManager.DrawLine(worldCenter - right + up - forward, worldCenter - visibilityCoeff * right + up - forward, color);

            // Ticks along forward on the top face, one from each of the four top corners.
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + right + up + visibilityCoeff * forward, color);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter + right + up - visibilityCoeff * forward, color);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - right + up + visibilityCoeff * forward, color);
            graphicsManager.DrawLine(worldCenter - right + up - forward, worldCenter - right + up - visibilityCoeff * forward, color);

            graphicsManager.DrawLine(worldCenter + right - up + forward, worldCenter + visibilityCoeff * right - up + forward, color);
            graphicsManager.DrawLine(worldCenter - right - up + forward, worldCenter - visibilityCoeff * right - up + forward, color);
            graphicsManager.DrawLine(worldCenter + right - up - forward, worldCenter + visibilityCoeff * right - up - forward, color);
            graphicsManager.DrawLine(worldCenter - right - up - forward, worldCenter - visibilityCoeff * right - up - forward, color);

            // These four run from the shortened end back to the corner; reversing the endpoints
            // draws the same segment.
            graphicsManager.DrawLine(worldCenter + right - up + visibilityCoeff * forward, worldCenter + right - up + forward, color);
            graphicsManager.DrawLine(worldCenter + right - up - visibilityCoeff * forward, worldCenter + right - up - forward, color);
            graphicsManager.DrawLine(worldCenter - right - up + visibilityCoeff * forward, worldCenter - right - up + forward, color);
            graphicsManager.DrawLine(worldCenter - right - up - visibilityCoeff * forward, worldCenter - right - up - forward, color);

            // Ticks along up: the first four start at the corners of the +forward face, the next
            // four at the corners of the -forward face.
            graphicsManager.DrawLine(worldCenter + right + up + forward, worldCenter + right + visibilityCoeff * up + forward, color);
            graphicsManager.DrawLine(worldCenter + right - up + forward, worldCenter + right - visibilityCoeff * up + forward, color);
            graphicsManager.DrawLine(worldCenter - right + up + forward, worldCenter - right + visibilityCoeff * up + forward, color);
            graphicsManager.DrawLine(worldCenter - right - up + forward, worldCenter - right - visibilityCoeff * up + forward, color);

            graphicsManager.DrawLine(worldCenter - right + up - forward, worldCenter - right + visibilityCoeff * up - forward, color);
            graphicsManager.DrawLine(worldCenter - right - up - forward, worldCenter - right - visibilityCoeff * up - forward, color);
            graphicsManager.DrawLine(worldCenter + right + up - forward, worldCenter + right + visibilityCoeff * up - forward, color);
            graphicsManager.DrawLine(worldCenter + right - up - forward, worldCenter + right - visibilityCoeff * up - forward, color);
        }


        /// <summary>
        /// Marks a point with three perpendicular strokes along the world axes crossing at it. size
        /// is the full stroke length, so size 0.2 gives strokes from 0.1 before the point to 0.1
        /// past it on each axis. The marker does not turn with the camera or any object.
        /// </summary>
        public static void DrawPoint(Vector3 point, Color color, float size, bool overlay = false, bool debug = false) {
            float pointSize = 0.5f * size;

            GraphicsManager graphicsManager = GraphicsManager.GetInstance();
            graphicsManager.DrawLine(point + pointSize * Vector3.left, point + pointSize * Vector3.right, color, overlay);
            graphicsManager.DrawLine(point + pointSize * Vector3.back, point + pointSize * Vector3.forward, color, overlay);
            graphicsManager.DrawLine(point + pointSize * Vector3.down, point + pointSize * Vector3.up, color, overlay);

            // The debug echo repeats the same three strokes; it does not use the overlay flag.
            if (debug) {
                Debug.DrawLine(point + pointSize * Vector3.left, point + pointSize * Vector3.right, color);
                Debug.DrawLine(point + pointSize * Vector3.back, point + pointSize * Vector3.forward, color);
                Debug.DrawLine(point + pointSize * Vector3.down, point + pointSize * Vector3.up, color);
            }
        }

        /// <summary>
        /// Variant for the editor only: it sends the same three strokes straight to Debug.DrawLine
        /// and never calls GraphicsManager.
        /// </summary>
        public static void DrawPointDebug(Vector3 point, Color color, float size) {
            float pointSize = 0.5f * size;

            Debug.DrawLine(point + pointSize * Vector3.left, point + pointSize * Vector3.right, color);
            Debug.DrawLine(point + pointSize * Vector3.back, point + pointSize * Vector3.forward, color);
            Debug.DrawLine(point + pointSize * Vector3.down, point + pointSize * Vector3.up, color);
        }

        /// <summary>
        /// Draws a flat plus sign in the camera's view plane, using CameraController.Main's right
        /// and up at the moment of the call, so the marker faces the viewer instead of following
        /// the world axes. size is the full stroke length, as in DrawPoint.
        /// </summary>
        public static void Draw2DPoint(Vector3 point, Color color, float size, bool overlay = false) {
            float halfSize = 0.5f * size;
            Vector3 camRight = CameraController.Main.transform.right;
            Vector3 camUp = CameraController.Main.transform.up;

            GraphicsManager graphicsManager = GraphicsManager.GetInstance();
            graphicsManager.DrawLine(point + halfSize * camRight, point - halfSize * camRight, color, overlay);
            graphicsManager.DrawLine(point + halfSize * camUp, point - halfSize * camUp, color, overlay);
        }

        /// <summary>
        /// Draws a world-space axis gizmo at position: red for X, green for Y and blue for Z, each
        /// axisSize long. drawDuration is passed to GraphicsManager.DrawLine unchanged, and no
        /// Debug output is produced.
        /// </summary>
        public static void DrawAxis(Vector3 position, float axisSize, bool overlay = false, float drawDuration = 0f) {
            GraphicsManager graphicsManager = GraphicsManager.GetInstance();
            graphicsManager.DrawLine(position, position + axisSize * Vector3.right, Color.red, overlay, drawDuration);
            graphicsManager.DrawLine(position, position + axisSize * Vector3.up, Color.green, overlay, drawDuration);
            graphicsManager.DrawLine(position, position + axisSize * Vector3.forward, Color.blue, overlay, drawDuration);
        }

        /// <summary>
        /// Draws a single segment through GraphicsManager and, when debug is set, also through
        /// Debug.DrawLine. Having no defaults keeps it distinct from the overload below: calls with
        /// three or four arguments go there, and only five-argument calls come here.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, bool overlay, bool debug) {
            GraphicsManager.GetInstance().DrawLine(start, end, color, overlay);

            if (debug) {
                Debug.DrawLine(start, end, color);
            }
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, bool overlay = false) {
            GraphicsManager.GetInstance().DrawLine(start, end, color, overlay);
        }

        /// <summary>
        /// Approximates a circle with sidesCount straight sides in the camera's view plane. Vertex
        /// i sits at angle i * 2π/sidesCount, turning from camRight toward camUp. Example:
        /// sidesCount 4 draws a diamond with vertices to the right of, above, left of and below
        /// position. A sidesCount of zero or less draws nothing, because the loop never runs; the
        /// float division by zero gives infinity rather than throwing.
        /// </summary>
        public static void Draw2DCircle(Vector3 position, float radius, int sidesCount, Color color, bool overlay = false) {
            GraphicsManager graphicsManager = GraphicsManager.GetInstance();

            float deltaAngle = (2.0f * Mathf.PI) / sidesCount;

            Vector3 camRight = CameraController.Main.transform.right;
            Vector3 camUp = CameraController.Main.transform.up;

            // The first vertex is placed at angle zero before the loop, so each pass draws from
            // the previous vertex to the new one. Running i up to sidesCount makes the last vertex
            // come back to this start and close the outline.
            Vector3 prevPos = position + radius * camRight;
            for (int i = 1; i <= sidesCount; i++) {
                Vector3 nextPos = position + radius * (Mathf.Cos(i * deltaAngle) * camRight + Mathf.Sin(i * deltaAngle) * camUp);
                graphicsManager.DrawLine(prevPos, nextPos, color, overlay);
                prevPos = nextPos;
            }
        }

        /// <summary>
        /// Builds the same polygon on the horizontal world plane: angles run from +X toward +Z and
        /// Y stays at position.y, so the circle lies flat whatever the camera does. This version
        /// has no debug echo.
        /// </summary>
        public static void DrawCircleXZ(Vector3 position, float radius, int sidesCount, Color color, bool overlay) {
            GraphicsManager graphicsManager = GraphicsManager.GetInstance();

            float deltaAngle = (2.0f * Mathf.PI) / sidesCount;

            Vector3 prevPos = position + radius * Vector3.right;
            for (int i = 1; i <= sidesCount; i++) {
                Vector3 nextPos = position + radius * new Vector3(Mathf.Cos(i * deltaAngle), 0.0f, Mathf.Sin(i * deltaAngle));
                graphicsManager.DrawLine(prevPos, nextPos, color, overlay);
                prevPos = nextPos;
            }
        }

        /// <summary>
        /// General circle in the plane spanned by right and forward, starting at position + radius
        /// * right and turning toward forward. If the two axes are not unit length and
        /// perpendicular, the outline becomes an ellipse or a skewed shape. When debug is set, each
        /// segment is also sent to Debug.DrawLine as it is drawn.
        /// </summary>
        public static void DrawCircle(Vector3 position, Vector3 right, Vector3 forward, float radius, int sidesCount, Color color, bool overlay, bool debug) {
            GraphicsManager graphicsManager = GraphicsManager.GetInstance();

            float deltaAngle = (2.0f * Mathf.PI) / sidesCount;

            Vector3 prevPos = position + radius * right;
            for (int i = 1; i <= sidesCount; i++) {
                Vector3 nextPos = position + radius * (Mathf.Cos(i * deltaAngle) * right + Mathf.Sin(i * deltaAngle) * forward);
                graphicsManager.DrawLine(prevPos, nextPos, color, overlay);
                if(debug) {
                    Debug.DrawLine(prevPos, nextPos, color);
                }
                prevPos = nextPos;
            }
        }

        /// <summary>
        /// Draws the part of a circle from startAngle to endAngle, both in degrees, measured from
        /// right toward forward. It uses the same step size as a full circle of sidesCount sides,
        /// so arcs and circles drawn together look equally smooth.
        /// </summary>
        public static void DrawArc(Vector3 position, Vector3 right, Vector3 forward, float radius, float startAngle, float endAngle, int sidesCount, Color color, bool overlay, bool debug) {
            GraphicsManager graphicsManager = GraphicsManager.GetInstance();

            float deltaAngle = (2.0f * Mathf.PI) / sidesCount;

            // Step count is the share of a full turn the arc covers, times sidesCount, rounded
            // down, plus one so a last partial step reaches endAngle. Example: 32 sides over 0 to
            // 100 degrees gives floor(8.89) + 1 = 9 steps of 11.25 degrees, and the ninth, at
            // 101.25, is clamped to 100. If endAngle is below startAngle the floor is at most -1,
            // so no steps run and nothing is drawn.
            int sidesInArc = Mathf.FloorToInt(sidesCount * ((endAngle - startAngle) / 360.0f)) + 1;

            float startRad = startAngle * Mathf.Deg2Rad;
            float endRad = endAngle * Mathf.Deg2Rad;

            // Unlike the full circles, the first vertex sits at startAngle rather than along
            // right.
            Vector3 prevPos = position + radius * (Mathf.Cos(startRad) * right + Mathf.Sin(startRad) * forward);
            for (int i = 1; i <= sidesInArc; i++) {
                float angle = i * deltaAngle + startRad;
                // Clamping keeps the final step from overshooting, so the arc ends exactly at
                // endAngle.
                if(angle > endRad) {
                    angle = endRad;
                }
                
                Vector3 nextPos = position + radius * (Mathf.Cos(angle) * right + Mathf.Sin(angle) * forward);

                graphicsManager.DrawLine(prevPos, nextPos, color, overlay);
                if(debug) {
                    Debug.DrawLine(prevPos, nextPos, color);
                }
                prevPos = nextPos;
            }
        }

        /// <summary>
        /// Outlines a sphere with three 32-sided great circles in the world XZ, XY and YZ planes;
        /// it ignores any object orientation.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius, Color color, bool overlay, bool debug) {
            const int sidesCount = 32;

            DrawCircle(center, Vector3.right, Vector3.forward, radius, sidesCount, color, overlay, debug);
            DrawCircle(center, Vector3.right, Vector3.up, radius, sidesCount, color, overlay, debug);
            DrawCircle(center, Vector3.up, Vector3.forward, radius, sidesCount, color, overlay, debug);
        }

        /// <summary>
        /// Draws a capsule wireframe: four side lines along the segment, a ring at each end, and
        /// two half-circle arcs over each end cap. right sets how the rings are turned around the
        /// segment, and up is derived from it. Returns without drawing when no GraphicsManager
        /// instance is returned; this method and DrawPlane are the only ones here that check for
        /// that.
        /// </summary>
        public static void DrawCapsule(MathUtils.Capsule3 capsule, Vector3 right, Vector3 localOffset, Color color, bool overlay, bool debug) {
            GraphicsManager graphicsManager = GraphicsManager.GetInstance();
            if(graphicsManager == null) {
                return;
            }

            const int sidesCount = 32;

            // P0 and P1 are the segment ends and direction is the axis the caps bulge along; the
            // side lines are offset from the ends by radius along right and up.
            Vector3 start = capsule.segment.P0;
            Vector3 end = capsule.segment.P1;
            Vector3 dir = capsule.segment.direction;
            // The cross product of the segment direction and right gives the third axis. Its
            // length is |dir|·|right|·sin of the angle between them, so right should be a unit
            // vector perpendicular to a unit dir for up to be unit. A right parallel to dir makes
            // up zero and flattens the wireframe.
            Vector3 up = Vector3.Cross(dir, right);

            graphicsManager.DrawLine(start + capsule.radius * right, end + capsule.radius * right, color, overlay);
            graphicsManager.DrawLine(start - capsule.radius * right, end - capsule.radius * right, color, overlay);
            graphicsManager.DrawLine(start + capsule.radius * up, end + capsule.radius * up, color, overlay);
            graphicsManager.DrawLine(start - capsule.radius * up, end - capsule.radius * up, color, overlay);
            if(debug) {
                Debug.DrawLine(start + capsule.radius * right, end + capsule.radius * right, color);
                Debug.DrawLine(start - capsule.radius * right, end - capsule.radius * right, color);
                Debug.DrawLine(start + capsule.radius * up, end + capsule.radius * up, color);
                Debug.DrawLine(start - capsule.radius * up, end - capsule.radius * up, color);
            }

            // The end rings lie in the right/up plane, which is perpendicular to the segment when
            // both axes are perpendicular to dir.
            DrawCircle(start, right, up, capsule.radius, sidesCount, color, overlay, debug);
            DrawCircle(end, right, up, capsule.radius, sidesCount, color, overlay, debug);

            // Each arc runs from 0 to 180 degrees, from one side axis through dir to the opposite
            // side, tracing a half circle that bulges beyond the end point. The two arcs cross at
            // right angles to outline the cap. With 32 sides each arc gets floor(16) + 1 = 17
            // steps.
            DrawArc(end, right, dir, capsule.radius, 0.0f, 180.0f, sidesCount, color, overlay, debug);
            DrawArc(end, up, dir, capsule.radius, 0.0f, 180.0f, sidesCount, color, overlay, debug);

            // The start cap uses -dir, so its arcs bulge backward, away from the rest of the
            // segment.
            DrawArc(start, right, -dir, capsule.radius, 0.0f, 180.0f, sidesCount, color, overlay, debug);
            DrawArc(start, up, -dir, capsule.radius, 0.0f, 180.0f, sidesCount, color, overlay, debug);
        }

        /// <summary>
        /// Draws a square patch of the plane, 2 * extent on a side, centred where referencePoint
        /// lands after being moved along the normal. It also draws a stub along the normal, half of
        /// extent long, that shows which way the plane faces. referenceRight only sets how the
        /// square is turned within the plane.
        /// </summary>
        public static void DrawPlane(MathUtils.Plane3 plane, Vector3 referencePoint, Vector3 referenceRight, float extent, Color color, bool overlay, bool debug) {
            GraphicsManager graphicsManager = GraphicsManager.GetInstance();
            if(graphicsManager == null) {
                return;
            }

            // adjust the plane's point of intersection to the reference point
            referencePoint = referencePoint - plane.DistanceTo(referencePoint) * plane.normal;

            Vector3 normal = plane.normal;
            // right is perpendicular to both referenceRight and the normal, and up completes the
            // in-plane pair. If referenceRight is parallel to the normal, the cross product is
            // zero, Unity's normalized returns a zero vector, and the square shrinks to a point.
            Vector3 right = Vector3.Cross(referenceRight, normal).normalized;
            Vector3 up = Vector3.Cross(normal, right);

            // Corners sit at plus or minus extent along up and right. The four lines below join
            // them around the edge of the square, not across its diagonals.
            Vector3 topLeft = referencePoint + extent * up + extent * right;
            Vector3 topRight = referencePoint + extent * up - extent * right;
            Vector3 botLeft = referencePoint - extent * up + extent * right;
            Vector3 botRight = referencePoint - extent * up - extent * right;

            graphicsManager.DrawLine(topLeft, topRight, color, overlay);
            graphicsManager.DrawLine(topLeft, botLeft, color, overlay);
            graphicsManager.DrawLine(topRight, botRight, color, overlay);
            graphicsManager.DrawLine(botLeft, botRight, color, overlay);
            graphicsManager.DrawLine(referencePoint, referencePoint + 0.5f * extent * normal, color, overlay);

            // The debug echo repeats the outline and the normal stub without the overlay flag.
            if(debug) {
                Debug.DrawLine(topLeft, topRight, color);
                Debug.DrawLine(topLeft, botLeft, color);
                Debug.DrawLine(topRight, botRight, color);
                Debug.DrawLine(botLeft, botRight, color);
                Debug.DrawLine(referencePoint, referencePoint + 0.5f * extent * normal, color);
            }
        }
    }
}
