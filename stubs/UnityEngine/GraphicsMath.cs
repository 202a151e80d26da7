// Stand-in for the Unity engine: matrix helpers shared by the camera and skinning code (internal).
namespace UnityEngine
{
    internal static class GraphicsMath
    {
        public static Matrix4x4 Mul(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    r[row, col] = a[row, 0] * b[0, col] + a[row, 1] * b[1, col] + a[row, 2] * b[2, col] + a[row, 3] * b[3, col];
            return r;
        }

        // Homogeneous transform with the divide by w.
        public static Vector3 Project(Matrix4x4 m, Vector3 p, out float w)
        {
            Vector4 v = m * new Vector4(p.x, p.y, p.z, 1f);
            w = v.w;
            return new Vector3(v.x / v.w, v.y / v.w, v.z / v.w);
        }
    }
}
