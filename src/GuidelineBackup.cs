using System;
using System.Globalization;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Handles backup of guideline
/// </summary>
public class GuidelineBackup : MonoBehaviour, IGuidelineBackup{
    
    /// <summary>
    /// The filesystem component in charge of binary file reading and writing
    /// </summary>
    private IFileSystem _fileSystem;

    /// <summary>
    /// The save frequency of our backup copies, only for auto backup
    /// </summary>
    private const float BACKUP_FREQUENCY = 300; //seconds

    /// <summary>
    /// Action that returns the current guideline's source
    /// </summary>
    private Func<string> _getGuidelineSource;
    
    /// <summary>
    /// A guideline info containing naming data, only for this instance of the backup component
    /// </summary>
    private GuidelineBackupInfo _guidelineBackupInfo;

    /// <summary>
    /// The local storage path for this component instance
    /// </summary>
    private string _backupStoragePath;
    
    /// <summary>
    /// Instance can automatically save backups every BACKUP_FREQUENCY seconds if true
    /// </summary>
    private bool _autoBackup;

    /// <summary>
    /// Infinity keeps the elapsed time negative until a timer start is set.
    /// </summary>
    private float _backupTimerStart = Mathf.Infinity;

    /// <summary>
    /// Text version of our guideline backup from a past session
    /// </summary>
    private string _backupContents;

    /// <summary>
    /// Loads the backup file with the maximum possible timestamp, if it is not older than the guideline's save datetime.
    /// </summary>
    /// <param name="guideline"></param>
    /// <returns>True if backup file was found and loaded correctly, false otherwise</returns>
    public bool Load(IGuideline guideline)
    {
        if (!_fileSystem.DirExists(_backupStoragePath))
            return false;

        if (guideline == null)
            return false;

        string[] files;
        try
        {
            files = _fileSystem.GetFiles(_backupStoragePath, "*" + GuidelineBackupInfo.Extension);
        }
        catch (Exception e)
        {
            Logger.LogError($"Could not check for existing backups in {_backupStoragePath}:{e.Message}");
            return false;
        }

        GuidelineBackupInfo backup = null;
        var validTimestamp = DateTime.MinValue;
        foreach (var filename in files)
        {
            
            GuidelineBackupInfo file = null;

            //Check wether we can extract guideline info from file
            try
            {
                file = new GuidelineBackupInfo(filename);
            }
            catch (Exception e)
            {
                Logger.LogError($"Could not create guideline backup info from file {filename}. File will be deleted\n{e}");
                try
                {
                    _fileSystem.DeleteFile(filename);
                }
                catch (Exception e2)
                {
                    Logger.LogError($"Could not delete {filename}\n{e2}");
                }
                continue;
            }
            
            //We only care about backups from our guideline
            if (!file.GuidelineId.Equals(guideline.Id))
                continue;
            
            //We only care about the backup with the greatest timestamp
            if (file.UtcTimestamp > validTimestamp)
            {
                if (backup != null)
                {
                    DeleteBackupFile(backup);
                }
                backup = file;
                validTimestamp = file.UtcTimestamp;
            }
        }

        if (backup == null)
            return false;

        // The backup is used only if the guideline was never saved or was saved no later than the
        // backup. Equal times favour the backup. An older backup, or one with empty contents, is
        // deleted.
        if (!guideline.SourceLastSaveDateUTC.HasValue || guideline.SourceLastSaveDateUTC.Value <= backup.UtcTimestamp)
        {
            _backupContents = ReadSource(backup);
            
            if (!string.IsNullOrEmpty(_backupContents))
            {
                _guidelineBackupInfo = backup;
                return true;
            }
        }
        DeleteBackupFile(backup);
        return false;
    }
    

    /// <summary>
    /// Returns the loaded guideline's source as a string
    /// </summary>
    /// <returns></returns>
    public string GetSource()
    {
        // Contents are handed out once: a second call returns null until Load runs again.
        Logger.Log($"Reading local guideline backup {_guidelineBackupInfo?.GetFilename()}");
        var src = _backupContents;
        _backupContents = null;
        return src;
    }
    
    public DateTime GetUtcTime()
    {
        if (_guidelineBackupInfo == null)
        {
            Logger.LogError("Guideline backup info is undefined, cannot read its timestamp!");
            // Returns DateTime.MinValue when nothing was loaded or set up.
            return default(DateTime);
        }
        return _guidelineBackupInfo.UtcTimestamp;
    }

    /// <summary>
    /// Sets the guideline parameters and prepares the local files (guidelineId will identify the component's instance files and getGuidelineSource is used for automated backup saving).
    /// getGuidelineSource is a callback used by this backup instance to provide the guideline source to save (it may vary from time to time).
    /// </summary>
    /// <param name="guidelineId"></param>
    /// <param name="getGuidelineSource"></param>
    public void Setup(string guidelineId, Func<string> getGuidelineSource)
    {
        if (string.IsNullOrEmpty(guidelineId))
        {
            Logger.LogError("Cannot setup backup, guideline id is null or empty");
            return;
        }

        if (getGuidelineSource == null)
        {
            Logger.LogError("Cannot setup backup, no valid method to get guideline source");
            return;
        }

        _getGuidelineSource = getGuidelineSource;

        //Should not override on first creation
        if(_guidelineBackupInfo == null)
            _guidelineBackupInfo = new GuidelineBackupInfo(guidelineId, DateTime.UtcNow);
        
        Logger.Log($"Guideline backup info successfully initialized {_guidelineBackupInfo.GetFilename()}");
    }

    /// <summary>
    /// Enables automated backup loop saving if true, disables it if false
    /// </summary>
    /// <param name="enable"></param>
    public void EnableAutoBackup(bool enable)
    {
        if (!enable)
        {
            _autoBackup = false;
            return;
        }

        // Enabling again while already on does not restart the timer.
        if (_autoBackup)
            return;
        
        _autoBackup = true;
        _backupTimerStart = Time.realtimeSinceStartup;
    }
    
    /// <summary>
    /// Attempts to delete the current backup component instance file, if it exists
    /// </summary>
    public bool DeleteBackupFile()
    {
        return DeleteBackupFile(_guidelineBackupInfo);
    }

    /// <summary>
    /// Attempts to save the current backup file
    /// </summary>
    /// <returns></returns>
    public bool Save()
    {
        if (_guidelineBackupInfo == null)
        {
            Logger.LogError("No backup info was created, cannot save");
            return false;
        }

        try
        {
            _fileSystem.CreateDir(_backupStoragePath);
        }
        catch (Exception e)
        {
            Logger.LogError($"Could not create backup storage path at {_backupStoragePath}!\n{e.Message}");
            return false;
        }

        // Timestamps have one-second resolution, so two saves in the same second produce the same
        // filename and the second write is skipped.
        var infoSaved = new GuidelineBackupInfo(_guidelineBackupInfo.GuidelineId,
            DateTime.UtcNow);

        //If we already saved the current backup file, nothing needs to be done
        if (!infoSaved.GetFilename().Equals(_guidelineBackupInfo.GetFilename()))
        {
            try
            {
                // The new file is written before the old one is deleted, so a failed write leaves
                // the previous backup in place.
                _fileSystem.WriteText($"{_backupStoragePath}/{infoSaved.GetFilename()}",
                    _getGuidelineSource(), FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            }
            catch (Exception e)
            {
                Logger.LogError($"Could not save backup {_guidelineBackupInfo.GetFilename()}!\n{e}");
                return false;
            }

            if (!DeleteBackupFile(_guidelineBackupInfo))
            {
                Logger.LogError($"Unable to clean up previous backup version {_guidelineBackupInfo.GetFilename()}");
            }
        }
        else
        {
            Logger.LogWarning("A backup was already saved with this timestamp, will not write the new file, it should be the same!");
        }

        // Info and timer advance even when the write was skipped as a duplicate.
        _guidelineBackupInfo = infoSaved;
        _backupTimerStart = Time.realtimeSinceStartup;
        return true;
    }

    /// <summary>
    /// Inject dependencies and prepare local storage path info
    /// </summary>
    /// <param name="fileSystem"></param>
    /// <param name="sessionInfo"></param>
    [Inject, UsedImplicitly]
    // ReSharper disable once UnusedMember.Local, UnusedParameter.Local
    private void Init(IFileSystem fileSystem, ISessionInfo sessionInfo)
    {
        _fileSystem = fileSystem;
        // Backups are kept apart per session instance name.
        _backupStoragePath = $"{Application.persistentDataPath}/backup/{sessionInfo.InstanceName}";
    }

    /// <summary>
    /// Check for save timer update
    /// </summary>
    private void Update()
    {
        if (!_autoBackup)
            return;

        // A successful Save resets the timer itself. On failure the timer is reset here, so the
        // retry comes after another BACKUP_FREQUENCY seconds instead of on every frame.
        if (Time.realtimeSinceStartup - _backupTimerStart > BACKUP_FREQUENCY && !Save())
        {
            _backupTimerStart = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Attempts to read the contents of the specified backup file
    /// </summary>
    /// <param name="backupInfo"></param>
    /// <returns></returns>
    private string ReadSource(GuidelineBackupInfo backupInfo)
    {
        if (backupInfo == null)
        {
            Logger.LogError("Backup info is undefined, cannot read its source!");
            return null;
        }
        var backupAbsolutePath = $"{_backupStoragePath}/{backupInfo.GetFilename()}";
        return _fileSystem.ReadText(backupAbsolutePath, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    private bool DeleteBackupFile(GuidelineBackupInfo backup)
    {
        var backupAbsolutePath = $"{_backupStoragePath}/{backup.GetFilename()}";
        try
        {
            _fileSystem.DeleteFile(backupAbsolutePath);
        }
        catch (Exception e)
        {
            Logger.LogError($"Could not delete backup file {backupAbsolutePath}\n{e}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Wrapper info class for backup files
    /// </summary>
    private class GuidelineBackupInfo
    {

        /// <summary>
        /// Timestamp formatting
        /// </summary>
        private const string TIME_FORMAT = "yy-MM-dd-HH-mm-ss";
        
        /// <summary>
        /// Backup file extension
        /// </summary>
        public static string Extension => ".sceneBak";

        /// <summary>
        /// The id of the guideline this backup file belongs to
        /// </summary>
        public string GuidelineId { get; }
        
        /// <summary>
        /// The Utc timestamp of the backup file
        /// </summary>
        public DateTime UtcTimestamp { get; }

        /// <summary>
        /// Creates a new file info using its guideline id and utc timestamp components
        /// </summary>
        /// <param name="guidelineId"></param>
        /// <param name="utcTimestamp"></param>
        public GuidelineBackupInfo(string guidelineId, DateTime utcTimestamp)
        {
            GuidelineId = guidelineId;
            UtcTimestamp = utcTimestamp;
        }

        /// <summary>
        /// Creates a new file info from the specified file, if the filename is not in the correct format an exception will occur
        /// </summary>
        /// <param name="filename"></param>
        public GuidelineBackupInfo(string filename)
        {
            // The id is the text before the first '_' and the timestamp the second segment; any
            // further segments are ignored.
            var name = Path.GetFileNameWithoutExtension(filename).Split('_');
            GuidelineId = name[0];
            UtcTimestamp = DateTime.ParseExact(name[1], TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the guideline backup filename, which complies to the following format:
        /// idGuideline_timestampUTC where timestampUTC has the year-month-day-hour-minute-second format (without "-&lt;fractional part&gt;").
        /// The rest of the filename may be different in the future, but it will always belong to the following format:
        /// "idGuideline[...]_timestampUTC[...]"
        /// </summary>
        /// <returns></returns>
        public string GetFilename()
        {
            // For id "abc" the name is "abc_" plus the time as yy-MM-dd-HH-mm-ss, then
            // ".sceneBak".
            return  $"{GuidelineId}_{UtcTimestamp.ToString(TIME_FORMAT, CultureInfo.InvariantCulture)}{Extension}";
        }
    }
}
