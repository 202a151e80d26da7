/*
 * Bit flags, one per letter and digit pair, combined into six axis orderings.
 */
namespace LORREDOR.Utils
{
    /// <summary>
    /// Vector swap schema
    /// </summary>
    public enum SwapVectorSchema
    {
        NONE = 0x000,
        X0 = 0x001,
        X1 = 0x002,
        X2 = 0x004,
        Y0 = 0x008,
        Y1 = 0x010,
        Y2 = 0x020,
        Z0 = 0x040,
        Z1 = 0x080,
        Z2 = 0x100,
        /// <summary>
        /// Each ordering sets one bit per letter, the digit being that letter's position in the
        /// name, e.g. ZXY = Z0|X1|Y2 = 0x040|0x002|0x020 = 0x062.
        /// </summary>
        XYZ = X0 | Y1 | Z2,
        ZXY = Z0 | X1 | Y2,
        YZX = Y0 | Z1 | X2,
        ZYX = Z0 | Y1 | X2,
        YXZ = Y0 | X1 | Z2,
        XZY = X0 | Z1 | Y2
    }
}
