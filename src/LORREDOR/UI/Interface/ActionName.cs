/*
 * Names user-triggerable actions, such as view presets, undo and redo, editing and export
 * commands, with some values pinned.
 */
namespace LORREDOR.UI.Interface
{
    public enum ActionName
    {
        //Options
        ViewPerspective = 0,
        ViewFront,
        ViewBack,
        ViewLeft,
        ViewRight,
        ViewTop,

        Undo,
        Redo,

        AddOutlineTemplate0,

        //Edition
        Delete,
        DeleteOnlyParent,
        Group,
        UnGroup,
        HideSelected,
        HideUnselected,
        UnhideAll,
        Freeze,
        UnfreezeAll,
        CompositeSave,
        CompositeBreak,
        RotateAxis,

        SnapShot,
        Export3D,
        CreateFloorPlan,
        ImportItems,
        /// <summary>
        /// Pinned to 26, while ImportItems implicitly gets 24, so 25 is unused.
        /// </summary>
        Save = 26,
        /// <summary>
        /// Pinned to 30, skipping 27 to 29; later members continue from 31 up to Warnings at 38.
        /// </summary>
        ExportPDF = 30,
        ExportXLS,
        ExportPNG,
        BluePrintExport,
        Settings,
        Help,
        Whatsnew,
        ExportPPT,
        Warnings,
    };
}
