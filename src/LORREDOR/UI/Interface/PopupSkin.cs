/*
 * Popup appearance variants: a default plus dedicated skins for exports, settings, progress,
 * import, saving, help and warning dialogs.
 */
namespace LORREDOR.UI.Interface
{
    public enum PopupSkin
    {
        Default,
        PDFExport,
        PNGExport,
        Blueprint,
        Settings,
        ProgressBar,
        ImportItems,
        ExcelExport,
        TurnoverImport,
        Save,
        Help,
        NewFeatures,
        MissingItems,
        Warnings,
        LoadSceneBackup
    }
}
