/*
 * Small debug drawing helpers: lines go straight to Debug.DrawLine, points go to DrawUtils, and 2D
 * points are drawn as a cross facing the main camera.
 */
using UnityEngine;

namespace LORREDOR.Utils {
    /// <summary>
    /// Debug drawings: drawn with Debug.DrawLine only (seen in the editor scene view), never in the game view.
    /// </summary>
    public static class DebugUtils {

        public static void DrawLine(Vector3 start, Vector3 end, Color color) {
            Debug.DrawLine(start, end, color);
        }

        public static void DrawPoint(Vector3 point, Color color, float size) {
            DrawUtils.DrawPointDebug(point, color, size);
        }

        public static void Draw2DPoint(Vector3 point, Color color, float size) {
            Camera camera = Camera.main;
            if (camera == null) {
                DrawPoint(point, color, size);
                return;
            }
            // Example: size 0.2 draws two arms reaching 0.1 on each side of the point, along the
            // camera's right and up axes.
            float halfSize = 0.5f * size;
            Vector3 camRight = camera.transform.right;
            Vector3 camUp = camera.transform.up;
            Debug.DrawLine(point + halfSize * camRight, point - halfSize * camRight, color);
            Debug.DrawLine(point + halfSize * camUp, point - halfSize * camUp, color);
        }
    }
}
