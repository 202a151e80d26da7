/*
 * Left, right and middle mouse buttons with explicit indices 0, 1 and 2.
 */
namespace LORREDOR.Input 
{
    public enum MouseButton 
    {
        Left = 0,
        Right = 1,
        Middle = 2
    };
}
