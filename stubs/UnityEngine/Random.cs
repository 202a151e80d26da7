// Stand-in for the Unity engine: Random (value, onUnitSphere, ColorHSV).
namespace UnityEngine
{
    public class Random
    {
        static readonly System.Random s_rng = new System.Random();
        /// <summary>
        /// Values lie in [0, 1) and never reach 1; Unity's Random.value can return 1.0.
        /// </summary>
        static float Next() { lock (s_rng) return (float)s_rng.NextDouble(); }

        public static float value => Next();
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Next() * 2f - 1f, a = Next() * 2f * Mathf.PI, r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }
        public static Color ColorHSV()
        {
            float h = Next() * 6f, s = Next(), v = Next();
            int i = (int)h % 6; float f = h - (int)h;
            float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            switch (i)
            {
                case 0: return new Color(v, t, p, 1f);
                case 1: return new Color(q, v, p, 1f);
                case 2: return new Color(p, v, t, 1f);
                case 3: return new Color(p, q, v, 1f);
                case 4: return new Color(t, p, v, 1f);
                default: return new Color(v, p, q, 1f);
            }
        }
    }
}
