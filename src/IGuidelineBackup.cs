using System;

/// <summary>
/// Call Setup first, since it supplies the guidelineId that names this instance's files and the
/// source callback that automated saving reads; Load, Save and auto-backup work on those files.
/// </summary>
public interface IGuidelineBackup
{
    /// <summary>
    /// Loads a backup copy of the guideline in local storage, if its timestamp is valid
    /// </summary>
    /// <param name="scene"></param>
    /// <returns></returns>
    bool Load(IGuideline scene);
    
    /// <summary>
    /// Returns the loaded guideline's source as a string
    /// </summary>
    /// <returns></returns>
    string GetSource();

    /// <summary>
    /// The name marks this value as UTC, so compare it only with other UTC times.
    /// </summary>
    DateTime GetUtcTime();
    
    /// <summary>
    /// Sets the guideline parameters and prepares the local files (guidelineId will identify the component's instance files and getGuidelineSource is used for automated backup saving).
    /// getGuidelineSource is a callback used by this backup instance to provide the guideline source to save (it may vary from time to time).
    /// </summary>
    /// <param name="guidelineId"></param>
    /// <param name="getGuidelineSource"></param>
    void Setup(string guidelineId, Func<string> getGuidelineSource);

    /// <summary>
    /// Enables automated backup loop saving if true, disables it if false
    /// </summary>
    /// <param name="enable"></param>
    void EnableAutoBackup(bool enable);
    
    /// <summary>
    /// Attempts to delete the current backup component instance file, if it exists
    /// </summary>
    bool DeleteBackupFile();
    
    /// <summary>
    /// Attempts to save the current backup
    /// </summary>
    /// <returns></returns>
    bool Save();
}
