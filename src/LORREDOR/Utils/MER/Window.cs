/*
 * One open strip of the empty-rectangle sweep: an x interval from l to r and the y where it began.
 */
namespace LORREDOR.Utils.MER
{
public class Window
{
    public float l;
    public float r;
    public float h;

    public Window(float l, float r, float h)
    {
        this.l = l;
        this.r = r;
        this.h = h;

        if (this.r < this.l)
        {
            Logger.LogError("Invalid window interval : [ " + l + ", " + r + " ]\n");
        }
    }

    public Window()
    {
        this.l = 0;
        this.r = 0;
        this.h = 0;
    }

    /// <summary>
    /// Closed-interval test, so touching ends count: [0,3] meets [3,5].
    /// </summary>
    public bool IntersectInterval(float l, float r)
    {
        if (r < this.l || l > this.r) return false;
        return true;
    }

    public override string ToString()
    {
        return "( l: " + l + " r: " + r + " h: " + h + " )";
    }
}


}
