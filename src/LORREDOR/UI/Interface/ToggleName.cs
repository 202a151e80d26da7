/*
 * Named UI toggles, some with pinned values.
 */
namespace LORREDOR.UI.Interface
{
    public enum ToggleName
    {
        HideNearbyObjects,
        /// <summary>
        /// Pinned to 2, leaving 1 unused.
        /// </summary>
        Focal = 2,
        ImportItems,
        Snap,
        Starify,
        ShowGrid,
        ShowBackground,
        ShowRulers,
        ShowAnnotations,
        ShowCamera,
        /// <summary>
        /// Pinned to 12; ShowCamera is 10, so 11 is unused.
        /// </summary>
        ShowOpeningsLibrary = 12,
        ShowTurnover,
    }
}
