/*
 * Holds a ray in a precomputed form for box tests: origin and direction components, their
 * reciprocals, six ratios between direction components, six intercept constants built from those,
 * and a label for the direction's sign pattern. BVH builds one per ray cast and passes it to
 * Ray3AABB3Intersection.Test for every node. All values are filled in the constructor, and nothing
 * in the struct updates them afterwards.
 */
using UnityEngine;

namespace LORREDOR.Collision
{
    public struct EisemannRay
    {
        /// <summary>Ray origins</summary>
        public float x, y, z;

        /// <summary>Ray directions</summary>
        public float i, j, k;

        /// <summary>
        /// Reciprocals of the direction components; a zero component gives an infinity whose sign
        /// follows the sign of that zero.
        /// </summary>
        public float ii, ij, ik;

        /// <summary>
        /// Each letter stands for one axis in x, y, z order: M for a negative component, P for
        /// positive and O for zero. Every sign pattern maps to one of these 26 values, and an
        /// all-zero direction is labelled OOP.
        /// </summary>
        public enum Classification
        {
            MMM,
            MMP,
            MPM,
            MPP,
            PMM,
            PMP,
            PPM,
            PPP,
            POO,
            MOO,
            OPO,
            OMO,
            OOP,
            OOM,
            OMM,
            OMP,
            OPM,
            OPP,
            MOM,
            MOP,
            POM,
            POP,
            MMO,
            MPO,
            PMO,
            PPO
        };

        /// <summary>Direction class</summary>
        public Classification classification;

        /// <summary>i / j</summary>
        public float ibyj;

        /// <summary>j / i</summary>
        public float jbyi;

        /// <summary>k / j</summary>
        public float kbyj;

        /// <summary>j / k</summary>
        public float jbyk;

        /// <summary>i / k</summary>
        public float ibyk;

        /// <summary>k / i</summary>
        public float kbyi;

        /// <summary>Constants for the intersection test.</summary>
        /// <remarks>
        /// <para>origin.y - jbyi * origin.x</para>
        /// </remarks>
        public float c_xy;

        /// <summary>Constants for the intersection test.</summary>
        /// <remarks>
        /// <para>origin.z - kbyi * origin.x</para>
        /// </remarks>
        public float c_xz;

        /// <summary>Constants for the intersection test.</summary>
        /// <remarks>
        /// <para>origin.x - ibyj * origin.y</para>
        /// </remarks>
        public float c_yx;

        /// <summary>Constants for the intersection test.</summary>
        /// <remarks>
        /// <para>origin.z - kbyj * origin.y</para>
        /// </remarks>
        public float c_yz;

        /// <summary>Constants for the intersection test.</summary>
        /// <remarks>
        /// <para>origin.x - ibyk * origin.z</para>
        /// </remarks>
        public float c_zx;

        /// <summary>Constants for the intersection test.</summary>
        /// <remarks>
        /// <para>origin.y - jbyk * origin.z</para>
        /// </remarks>
        public float c_zy;

        /// <summary>Default constructor</summary>
        /// <param name="ray">Ray object containing the origin and direction</param>
        public EisemannRay(Ray ray)
            : this(ray.origin, ray.direction)
        {
        }

        /// <summary>Default constructor</summary>
        /// <param name="origin">Origin of the ray</param>
        /// <param name="direction">Direction of the ray</param>
        public EisemannRay(Vector3 origin, Vector3 direction)
        {
            // The direction is used as given, without normalizing, so the ratios and constants
            // scale with it.
            this.x = origin.x;
            this.y = origin.y;
            this.z = origin.z;
            this.i = direction.x;
            this.j = direction.y;
            this.k = direction.z;

            // A ratio divided by a zero component becomes infinite, or NaN when its numerator is
            // zero too. For example, direction (1, 0, 0) gives jbyi = 0 and kbyi = 0, but ibyj is
            // infinite and kbyj is NaN.
            this.ii = 1.0f / i;
            this.ij = 1.0f / j;
            this.ik = 1.0f / k;

            // Computed values
            this.ibyj = i * ij;
            this.jbyi = j * ii;
            this.jbyk = j * ik;
            this.kbyj = k * ij;
            this.ibyk = i * ik;
            this.kbyi = k * ii;
            // Each constant is the intercept of the ray's projection onto a coordinate plane; c_xy
            // is the y value where the projected line crosses x = 0. For example, origin (2, 1, 0)
            // with direction (1, 2, 0) gives jbyi = 2 and c_xy = 1 - 2*2 = -3.
            this.c_xy = y - jbyi * x;
            this.c_xz = z - kbyi * x;
            this.c_yx = x - ibyj * y;
            this.c_yz = z - kbyj * y;
            this.c_zx = x - ibyk * z;
            this.c_zy = y - jbyk * z;

            // Sign tests use < 0 and == 0, so a negative zero counts as O even though its
            // reciprocal is negative infinity. For example, (-0.5, 0, 0.8) reaches the i < 0, j >=
            // 0, k >= 0 branch and, since j == 0, becomes MOP.
            if (i < 0)
            {
                if (j < 0)
                {
                    if (k < 0)
                    {
                        classification = Classification.MMM;
                    }
                    else if (k > 0)
                    {
                        classification = Classification.MMP;
                    }
                    else
                    {
                        classification = Classification.MMO;
                    }
                }
                else // j >= 0
                {
                    if (k < 0)
                    {
                        classification = Classification.MPM;
                        // This branch also admits j == 0, so the zero case replaces MPM here.
                        if (j == 0)
                        {
                            classification = Classification.MOM;
                        }

                    }
                    else // k >= 0
                    {
                        if (j == 0 && k == 0)
                            classification = Classification.MOO;
                        else if (k == 0)
                            classification = Classification.MPO;
                        else if (j == 0)
                            classification = Classification.MOP;
                        else
                            classification = Classification.MPP;
                    }
                }
            }
            else // i >= 0
            {
                if (j < 0)
                {
                    if (k < 0)
                    {
                        classification = Classification.PMM;
                        // This branch also admits i == 0, so the zero case replaces PMM here.
                        if (i == 0)
                        {
                            classification = Classification.OMM;
                        }
                    }
                    else // k >= 0
                    {
                        if (i == 0 && k == 0)
                            classification = Classification.OMO;
                        else if (k == 0)
                            classification = Classification.PMO;
                        else if (i == 0)
                            classification = Classification.OMP;
                        else
                            classification = Classification.PMP;
                    }
                }
                else   // j >= 0
                {
                    if (k < 0)
                    {
                        if (i == 0 && j == 0)
                            classification = Classification.OOM;
                        else if (i == 0)
                            classification = Classification.OPM;
                        else if (j == 0)
                            classification = Classification.POM;
                        else
                            classification = Classification.PPM;
                    }
                    else // k >= 0
                    {
                        // With i, j and k all zero, this path yields OOP.
                        if (i == 0)
                        {
                            if (j == 0)
                                classification = Classification.OOP;
                            else if (k == 0)
                                classification = Classification.OPO;
                            else
                                classification = Classification.OPP;
                        }
                        else // i != 0
                        {
                            if (j == 0 && k == 0)
                                classification = Classification.POO;
                            else if (j == 0)
                                classification = Classification.POP;
                            else if (k == 0)
                                classification = Classification.PPO;
                            else
                                classification = Classification.PPP;
                        }
                    }
                }
            }
        }
    }
}
