/*************************
 * LOCALIZATION
 *************************/
public partial class GuidelineManager
{
    /// <summary>
    /// Load the localized texts of the user language (from the client config locales), with the user measure unit.
    /// </summary>
    private void InitLocalize()
    {
        // The listener is added before LoadLocalize starts, so the availability flag is set even
        // if texts arrive during that call.
        _localizer.AddLocalizedTextsAvailableListener(OnLocalizedTextsAvailable);
        LORREDOR.UI.Interface.UIMainController.Instance.RegisterLocalizeDelegate(_localizer.Localize);
        // GetUserMeasureUnit falls back to "mm" when the user infos carry no unit.
        _localizer.LoadLocalize(_sessionInfo.UserLanguageString, _locales.Dictionary, GetUserMeasureUnit());
    }

    private void OnLocalizedTextsAvailable()
    {
        m_localizedTextsAvailable = true;
    }
}
