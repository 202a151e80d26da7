/*
 * Renders a blueprint of selected scene nodes and then a textured view of the same nodes, so each
 * camera setting yields two images. The constructor validates the settings and hands off to the
 * base SetupRender, which calls SetupNormalRender, then PrepareShoot, then Shoot. From there
 * control moves through callbacks. The effect's enable callback sizes the image and render target,
 * the text-update callback writes the shade list and takes the blueprint shot, and that shot's
 * callback takes the textured shot. The textured shot's completion goes to the base
 * OnScreenshotDone, which advances to the next camera setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LORREDOR.UI.Interface;


namespace LORREDOR.Screenshoter.Job
{
public class BlueprintScreenshoterJob : ScreenshoterJob
{
    /// <summary>
    /// Rotation text parsed as a Vector3; only its x component reaches the blueprint effect.
    /// </summary>
    private string m_camRotation;
    /// <summary>
    /// Export density in pixels per inch; it also selects the render quality whose export DPI
    /// matches it.
    /// </summary>
    private int m_resolution;
    private List<Node> m_nodesToShoot;
    private BluePrintEffect m_blueprintEffect;
    /// <summary>
    /// Acquired in OnEffectEnabled and released in TakeBlueprintScreenshot, once the camera no
    /// longer targets it.
    /// </summary>
    private RenderTexture m_tempRT;
    private BlueprintSettings m_blueprintSettings;
    private JobUISettings _jobUISettings;

    public BlueprintScreenshoterJob(IJobSettings settings, JobUISettings jobUISettings,
        Action<bool, string> onDoneCallback)
    {
        // Initialize has already reported its own failure, so the constructor only stops here.
        // Each check below also reports and returns before SetupRender, so no render starts on bad
        // input.
        if (!Initialize(settings, onDoneCallback)) return;

        // settings parsing
        if (settings != null)
        {
            m_blueprintSettings = settings as BlueprintSettings;

            m_camRotation = m_blueprintSettings.Rotation;
            string resolutionString = m_blueprintSettings.Resolution;

            if (string.IsNullOrEmpty(m_camRotation))
            {
                string err = "Camera Rotation is undefined\n";
                OnScreenshotDone(false, err);
                return;
            }

            if (string.IsNullOrEmpty(resolutionString))
            {
                string err = "Resolution is undefined\n";
                OnScreenshotDone(false, err);
                return;
            }

            if (!int.TryParse(resolutionString, out m_resolution))
            {
                string err = "Resolution should be an integer value\n";
                OnScreenshotDone(false, err);
                return;
            }

            // Converts pixels per inch to pixels per metre, which is used later to size the image;
            // zero or negative values are rejected.
            if (!TrySetImagePpmFromPpi(m_resolution))
            {
                string err = "Inavlid resolution " + m_resolution;
                OnScreenshotDone(false, err);
                return;
            }

            // Every selected id must resolve to a scene node; the first unknown id aborts the job,
            // and an empty list counts as missing.
            if (m_blueprintSettings.SelectedItems != null && m_blueprintSettings.SelectedItems.Count > 0)
            {
                m_nodesToShoot = new List<Node>();
                for (int i = 0; i < m_blueprintSettings.SelectedItems.Count; ++i)
                {
                    var node = SceneManager.GetInstance().GetNode(m_blueprintSettings.SelectedItems[i]);
                    if (node != null)
                        m_nodesToShoot.Add(node);
                    else
                    {
                        string err = "Node : " + m_blueprintSettings.SelectedItems[i] + " is undefined\n";
                        OnScreenshotDone(false, err);
                        return;
                    }
                }
            }
            else
            {
                string err = "Selected item list is undefined\n";
                OnScreenshotDone(false, err);
                return;
            }
        }
        else
        {
            string err = "BlueprintSettings is undefined\n";
            OnScreenshotDone(false, err);
            return;
        }

        if (jobUISettings != null)
        {
            _jobUISettings = jobUISettings;
        }
        else
        {
            string err = "UiSettings is undefined\n";
            OnScreenshotDone(false, err);
            return;
        }


        SetupRender();
    }

    /// <summary>
    /// Checks Low, then Average, then High for a configured export DPI equal to m_resolution, and
    /// the first match wins. An unmatched value is logged and falls back to Average. The
    /// BluePrintEffect on the same camera is kept for Shoot.
    /// </summary>
    protected override bool SetupNormalRender()
    {
        BlueprintCameraMode blueprintCameraModule = m_cameraController.GetComponent<BlueprintCameraMode>();

        if (blueprintCameraModule.GetRenderConfig(BluePrintEffect.RenderQuality.Low).exportDpiResolution == m_resolution)
        {
            blueprintCameraModule.RenderQuality = BluePrintEffect.RenderQuality.Low;
        }
        else if (blueprintCameraModule.GetRenderConfig(BluePrintEffect.RenderQuality.Average).exportDpiResolution == m_resolution)
        {
            blueprintCameraModule.RenderQuality = BluePrintEffect.RenderQuality.Average;
        }
        else if (blueprintCameraModule.GetRenderConfig(BluePrintEffect.RenderQuality.High).exportDpiResolution == m_resolution)
        {
            blueprintCameraModule.RenderQuality = BluePrintEffect.RenderQuality.High;
        }
        else
        {
            Logger.LogError("Unable to find blueprint render config corresponding to dpi resolution : " + m_resolution +
                ". Switching to default average quality\n");

            blueprintCameraModule.RenderQuality = BluePrintEffect.RenderQuality.Average;
        }

        if (m_blueprintSettings != null)
        {
            blueprintCameraModule.m_exportModules = m_blueprintSettings.ExportModules;
            blueprintCameraModule.m_exportedItems = m_blueprintSettings.ExportedItems;
        }

        blueprintCameraModule.m_useShadeIndexedCaption = m_blueprintSettings.UseShadeIndexedCaption;
        blueprintCameraModule.Enable();

        m_blueprintEffect = m_cameraController.GetComponent<BluePrintEffect>();

        return true;
    }

    protected override bool SetupHDRender()
    {
        return SetupNormalRender();
    }

    protected override bool PrepareShoot()
    {
        if (!VectorUtils.ParseNullableVector3(m_camRotation).HasValue)
        {
            Logger.LogError("Error while parsing camera rotation\n");
            return false;
        }
        return true;
    }

    protected override bool PrepareShootHD()
    {
        return PrepareShoot();
    }

    /// <summary>
    /// Rendering resumes in OnEffectEnabled once the effect calls back.
    /// </summary>
    protected override void Shoot()
    {
        m_blueprintEffect.Enable(m_nodesToShoot, VectorUtils.ParseVector3(m_camRotation).x, false, m_blueprintSettings.UseShadeIndexedCaption, _jobUISettings, OnEffectEnabled);
    }

    protected override void ShootHD()
    {
        Logger.LogWarning("HD Render for Blueprint export makes not much sense -> Setting up the standard Blueprint export\n");
        Shoot();
    }

    void OnEffectEnabled()
    {
        // fit render size to scene
        Vector2 sceneOrthoSize = m_cameraController.SceneOrthoSize;
        // Pixels are ImagePPM times the scene extent. For example, 300 ppi is about 11811 px/m, so
        // a 0.5 by 0.25 scene gives 5905 by 2952. A side above 8192 fails the check below and
        // aborts the job.
        int imageWidth = (int)(ImagePPM * sceneOrthoSize.x);
        int imageHeight = (int)(ImagePPM * sceneOrthoSize.y);

        if (!TrySetImageSize(imageWidth, imageHeight))
        {
            string err = "Could not set image size, aborting blueprint render";
            OnScreenshotDone(false, err);
            return;
        }

        UIMainController.SetScreenSize(ImageWidth, ImageHeight);

        // cameraEpsilon is one pixel's height in scene units. Adding it to the half-height leaves
        // a one-pixel margin above and below. Dividing x by the enlarged height keeps the visible
        // width at exactly sceneOrthoSize.x, since width equals aspect × 2 × orthographicSize.
        float cameraEpsilon = sceneOrthoSize.y / ImageHeight;
        m_cameraController.Camera.orthographicSize = 0.5f * sceneOrthoSize.y + cameraEpsilon;
        m_cameraController.Camera.aspect = sceneOrthoSize.x / (sceneOrthoSize.y + 2.0f * cameraEpsilon);

        Logger.Log("cameraController.Camera.aspect : " + m_cameraController.Camera.aspect + "\n");
        Logger.Log("Scene ortho size x : " + sceneOrthoSize.x + "  y : " + sceneOrthoSize.y + "\n");
        Logger.Log("Image width : " + ImageWidth + "  height : " + ImageHeight +
            "  ppi : " + m_resolution + "  at : " + m_imagesPath[m_currentRenderIndex] + "\n");

        int renderWidth = ImageWidth;
        int renderHeight = ImageHeight;

        // The index buffer is capped at 2048 on its longer side, keeping its aspect. In the
        // example, ratio ≈ 0.3468 gives about 2048 by 1024, and FinalImageRenderTargetRatio ≈
        // 2.88. When no side exceeds the cap, that property is left untouched.
        if (renderWidth > 2048 || renderHeight > 2048)
        {
            float ratio = 2048.0f / (renderWidth > renderHeight ? renderWidth : renderHeight);
            renderWidth = Mathf.CeilToInt(renderWidth * ratio);
            renderHeight = Mathf.CeilToInt(renderHeight * ratio);
            m_blueprintEffect.FinalImageRenderTargetRatio = 1.0f / ratio;
        }

        Logger.Log("Blueprint effect render index buffer at  w : " + renderWidth + "  h : " + renderHeight +
            "  ImageWidth : " + ImageWidth + "  ImageHeight : " + ImageHeight + "  ratio : " + m_blueprintEffect.FinalImageRenderTargetRatio + "\n");

        m_tempRT = RenderTexture.GetTemporary(renderWidth, renderHeight, 24, RenderTextureFormat.ARGB32);

        m_cameraController.Camera.targetTexture = m_tempRT;

        // Registered before the explicit Render call below, so that render is the next one.
        m_blueprintEffect.UpdateTextsOnNextRender(OnUpdateTextComplete);

        m_cameraController.Camera.Render();
    }

    void OnUpdateTextComplete()
    {
        if (m_blueprintSettings.UseShadeIndexedCaption)
        {
            WriteShadeList();
        }

        TakeBlueprintScreenshot();
    }

    /// <summary>
    /// Writes shadeList.json into the current image's folder, creating the folder first. Nothing is
    /// written when the effect is absent or its JSON string is empty.
    /// </summary>
    void WriteShadeList()
    {
        if (m_blueprintEffect != null && !string.IsNullOrEmpty(m_blueprintEffect.ShadeIndexJSONString))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_imagesPath[m_currentRenderIndex]));
            File.WriteAllText(Path.GetDirectoryName(m_imagesPath[m_currentRenderIndex]) + "/shadeList.json", m_blueprintEffect.ShadeIndexJSONString);
        }
    }

    void TakeBlueprintScreenshot()
    {
        // The camera stops targeting the temporary texture before it is returned to the pool.
        m_cameraController.Camera.targetTexture = null;
        RenderTexture.ReleaseTemporary(m_tempRT);
        // Replacing the $blueprintTarget$ placeholder gives the two images of one setting distinct
        // names: blueprint here, textured later.
        m_cameraController.TakeScreenshot(ImageWidth, ImageHeight,
            m_imagesPath[m_currentRenderIndex].Replace("$blueprintTarget$", "blueprint"), true, OnBlueprintScreenshotDone);
    }

    /// <summary>
    /// A failed blueprint shot ends the job without a textured shot. On success the effect is
    /// disabled and the camera refocused on the selected nodes, and the textured shot reports
    /// straight to OnScreenshotDone.
    /// </summary>
    void OnBlueprintScreenshotDone(bool success, string message = null)
    {
        if (!success)
        {
            OnScreenshotDone(success, message);
            return;
        }

        m_blueprintEffect.Disable();

        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false, CameraController.FocusFitScheme.AutoFit, m_nodesToShoot);

        m_cameraController.TakeScreenshot(ImageWidth, ImageHeight,
            m_imagesPath[m_currentRenderIndex].Replace("$blueprintTarget$", "textured"), true, OnScreenshotDone);
    }
}
}
