/*
 * Two states: composite writing enabled or disabled.
 */
namespace LORREDOR.UI.Interface
{
    public enum CompositeMode
    {
        COMPOSITE_WRITE_ENABLED,
        COMPOSITE_WRITE_DISABLED,
    }
}
