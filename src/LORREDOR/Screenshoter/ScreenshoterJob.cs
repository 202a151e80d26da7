/*
 * Base for jobs that shoot one image per camera setting of the current item and report the outcome
 * once through a callback. A subclass constructor calls Initialize, which reads size, density and
 * output paths and creates the folders, and then calls SetupRender. SetupRender runs a setup step,
 * then prepare and shoot for the first setting, on the normal or HD path chosen by the manager.
 * Each shot ends in OnScreenshotDone, which advances m_currentRenderIndex and either shoots the
 * next setting or ends the job through QuitJob.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using System.IO;
using LORREDOR.UI;
using LORREDOR.UI.Interface;

namespace LORREDOR.Screenshoter
{
public abstract class ScreenshoterJob
{
    /// <summary>
    /// Inclusive upper bound in pixels for either image side.
    /// </summary>
    const int MAX_IMG_SIZE = 8192;

    /// <summary>
    /// One output path per camera setting, in the same order.
    /// </summary>
    protected List<string> m_imagesPath;
    protected int m_currentRenderIndex;
    protected List<ICamSettings> m_iCamSettings;
    protected ScreenshoterCameraController m_cameraController;

    public Action<bool, string> _onDoneCallback;

    protected abstract bool SetupNormalRender();

    protected abstract bool SetupHDRender();

    protected abstract bool PrepareShoot();

    protected abstract bool PrepareShootHD();

    protected abstract void Shoot();

    protected abstract void ShootHD();

    protected int ImageWidth { get; private set; }
    protected int ImageHeight { get; private set; }
    protected float ImagePPM { get; private set; }

    public ScreenshoterJob()
    {
        m_cameraController = CameraController.Main as ScreenshoterCameraController;
        m_cameraController.ResetSceneOrthoSize();
    }

    protected bool Initialize(IJobSettings settings, Action<bool, string> onDoneCallback)
    {
        var itemModel = settings.CurrentItem;

        UpdateWithDefaultTimeout();
        // Stored before validation so the failures below can report through OnScreenshotDone.
        _onDoneCallback = onDoneCallback;

        m_iCamSettings = itemModel.CamSettings;

        InitImageSize(itemModel);
        InitImagePpi(itemModel);

        // A false return means the failure was already reported, and the caller must not go on to
        // SetupRender.
        if (!AreCamSettingsValid())
        {
            OnScreenshotDone(false, "Camera settings parameter is empty\n");
            return false;
        }
        else if (!HasValidFilenamePath())
        {
            OnScreenshotDone(false, "An empty/null filename have been found\n");
            return false;
        }

        InitImagesPaths();

        try
        {
            CreateOutputPaths();
        }
        catch (Exception e)
        {
            Logger.LogError(e.StackTrace);
            OnScreenshotDone(false, "ScreenshoterJob.Initialize(): error while creating output path: " + e.Message);
        }

        m_currentRenderIndex = 0;
        return true;
    }

    protected void SetupRender()
    {
        if (m_iCamSettings.Count == 0)
        {
            string err = "Camera settings are not set\n";
            OnScreenshotDone(false, err);
            return;
        }

        // Each step must succeed before the next runs; a false from setup or prepare ends the job
        // as failed with no message.
        if (!ScreenshoterManager.GetInstance().UseHDRaycaster)
        {
            if (SetupNormalRender())
            {
                if (PrepareShoot())
                {
                    Shoot();
                }
                else
                {
                    QuitJob(false);
                }
            }
            else
            {
                QuitJob(false);
            }
        }
        else
        {
            Logger.Log("Start HD rendering\n");
            if (SetupHDRender())
            {
                if (PrepareShootHD())
                {
                    ShootHD();
                }
                else
                {
                    QuitJob(false);
                }
            }
            else
            {
                QuitJob(false);
            }
        }
    }

    /// <summary>
    /// For example, with three settings each success moves the index 0→1→2 and shoots again, and
    /// the third brings it to 3 and ends the job successfully. A failure ends the job at once and
    /// passes the error on.
    /// </summary>
    protected virtual void OnScreenshotDone(bool everythingOK, string error = null)
    {
        if (!everythingOK)
        {
            QuitJob(everythingOK, error);
            return;
        }

        ++m_currentRenderIndex;

        if (m_iCamSettings != null && m_currentRenderIndex < m_iCamSettings.Count)
        {
            UpdateWithDefaultTimeout();
            if (!ScreenshoterManager.GetInstance().UseHDRaycaster)
            {
                if (PrepareShoot()) Shoot();
                else QuitJob(false, error);
            }
            else
            {
                if (PrepareShootHD()) ShootHD();
                else QuitJob(false, error);
            }
        }
        else
        {
            QuitJob(everythingOK, error);
        }
    }

    protected bool ValidateImageSize()
    {
        return ValidateImageSize(ImageWidth, ImageHeight);
    }

    /// <summary>
    /// Both sides must lie in 1..MAX_IMG_SIZE, so 8192 passes while 0 or 8193 fails.
    /// </summary>
    bool ValidateImageSize(int w, int h)
    {
        if (w <= 0 || h <= 0 || w > MAX_IMG_SIZE || h > MAX_IMG_SIZE)
        {
            Logger.LogError("Invalid image dimensions : ( " + w + ", " + h + " )");
            return false;
        }
        return true;
    }
    protected bool TrySetImageSize(int imageWidth, int imageHeight)
    {
        if (!ValidateImageSize(imageWidth, imageHeight)) return false;

        ImageWidth = imageWidth;
        ImageHeight = imageHeight;
        return true;
    }

    protected bool TrySetImagePpmFromPpi(int imagePPI)
    {
        if (imagePPI <= 0) return false;
        // An inch is 0.0254 m, so 96 ppi gives about 3779.5 pixels per metre. Non-positive input
        // leaves ImagePPM unchanged.
        ImagePPM = imagePPI / 0.0254f;
        return true;
    }

    void UpdateWithDefaultTimeout()
    {
        ScreenshoterManager.GetInstance().ForceQuitCountdown?.Update(ScreenshoterManager.JOB_TIMEOUT_DEFAULT_VALUE, "Default timeout");
    }

    void InitImagesPaths()
    {
        var basePath = ScreenshoterManager.GetInstance().OutputPath;
        m_imagesPath = new List<string>();
        foreach (var iCamSetting in m_iCamSettings)
        {
            string newPath = Path.Combine(basePath, GetSafeCamName(iCamSetting.FileName));

            // Duplicates get _1 inserted before the extension until the path is unique, so three
            // settings named a.png give a.png, a_1.png and a_1_1.png.
            while (m_imagesPath.Contains(newPath))
            {
                var extension = Path.GetExtension(newPath);
                newPath = newPath.Replace(extension, "_1" + extension);
            }

            m_imagesPath.Add(newPath);
        }
    }

    void InitImageSize(IItemModel item)
    {
        int w = 0;
        int h = 0;

        // ImageSize is "width,height", such as "1920,1080". An empty value or an unparsable part
        // leaves that side at 0, which fails ValidateImageSize.
        if (!string.IsNullOrEmpty(item.ImageSize))
        {
            var size = item.ImageSize.Split(',');
            int.TryParse(size[0], out w);
            int.TryParse(size[1], out h);
        }

        ImageWidth = w;
        ImageHeight = h;
    }

    void InitImagePpi(IItemModel item)
    {
        // A missing or unparsable value gives 0, which TrySetImagePpmFromPpi ignores.
        int.TryParse(item.ImagePpi, out int ppi);
        TrySetImagePpmFromPpi(ppi);
    }

    protected virtual bool AreCamSettingsValid()
    {
        if (m_iCamSettings == null || m_iCamSettings.Count == 0) return false;
        return true;
    }

    bool HasValidFilenamePath()
    {
        if (m_iCamSettings.Any(shoot => string.IsNullOrEmpty(shoot.FileName)))
            return false;
        return true;
    }

    void CreateOutputPaths()
    {
        foreach (string filePath in m_imagesPath)
        {
            string directoryPath = filePath;
            // A path with an extension is treated as a file and its folder is created; a path
            // without one is created as a folder.
            if (Path.HasExtension(directoryPath))
            {
                directoryPath = Path.GetDirectoryName(directoryPath);
            }
            Directory.CreateDirectory(directoryPath);
        }
    }

    void QuitJob(bool everythingOK, string error = null)
    {
        _onDoneCallback?.Invoke(everythingOK, error);
    }

    #region Filename sanitizing

    /// <summary>
    /// Splits on both slash kinds, drops empty, "." and ".." folder segments, and sanitises the
    /// rest before joining them with backslashes. The last segment is always the file name, so
    /// "renders/./front/Vue é.png" becomes "renders\front\Vue e.png".
    /// </summary>
    string GetSafeCamName(string filepath)
    {
        string combined = "";
        var splittedPath = filepath.Split('\\', '/');
        for (int i = 0; i < splittedPath.Length - 1; ++i)
        {
            var name = splittedPath[i];
            if (!string.IsNullOrEmpty(name) && name != "." && name != "..")
            {
                combined += GetSafePath(name) + "\\";
            }
        }
        string filename = GetSafeFileName(splittedPath.Last());
        combined += filename;

        return combined;
    }

    string GetSafePath(string path)
    {
        return string.Join("_", path.Split(Path.GetInvalidFileNameChars()));
    }

    /// <summary>
    /// Empty, "." or ".." names become screenshot.png, and a name without an extension gets .png.
    /// Invalid characters become underscores before diacritics are stripped.
    /// </summary>
    string GetSafeFileName(string filename)
    {
        if (string.IsNullOrEmpty(filename) || filename == "." || filename == "..")
        {
            return "screenshot.png";
        }

        string result = string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));

        if (!Path.HasExtension(result))
        {
            result += ".png";
        }

        return RemoveDiacritics(result);
    }

    string RemoveDiacritics(string text)
    {
        // FormD splits é into e plus a combining accent; the marks are dropped and the rest is
        // recomposed with FormC.
        var normalizedString = text.Normalize(NormalizationForm.FormD);
        var outStr = new StringBuilder();
        foreach (char ch in normalizedString)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
            {
                outStr.Append(ch);
            }
        }
        return outStr.ToString().Normalize(NormalizationForm.FormC);
    }
    #endregion
}
}
