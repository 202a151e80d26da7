/*
 * A double-precision 3D vector, copied by value, used for positions and normals.
 */
using System;

// Point3D
struct Point3D
{
    public double x, y, z;

    public Point3D(double x, double y, double z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// Cross product: (1, 0, 0) ^ (0, 0, 1) gives (0, -1, 0).
    /// </summary>
    public static Point3D operator ^(Point3D a, Point3D b)
    {
        return new Point3D((a.y * b.z) - (a.z * b.y), (a.z * b.x) - (a.x * b.z), (a.x * b.y) - (a.y * b.x));
    }

    /// <summary>
    /// Dot product of two points, whereas Point3D * double scales a point.
    /// </summary>
    public static double operator *(Point3D a, Point3D b)
    {
        return a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public static Point3D operator +(Point3D a, Point3D b)
    {
        return new Point3D(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static Point3D operator /(Point3D a, double div)
    {
        return new Point3D(a.x / div, a.y / div, a.z / div);
    }

    public static Point3D operator *(Point3D a, double mul)
    {
        return new Point3D(a.x * mul, a.y * mul, a.z * mul);
    }

    public double Mod()
    {
        return System.Math.Sqrt(x * x + y * y + z * z);
    }

    public Point3D Normalise()
    {
        double mod = Mod();

        // A zero vector is returned unchanged instead of being divided by zero.
        if (mod == 0) return this;
        return this / mod;
    }

    public Point3D Norm()
    {
        return Normalise();
    }
}
