/*
 * Takes one thumbnail per camera setting, with the floor and grid hidden and an aspect matching
 * the configured image size. The base class runs SetupNormalRender once, then PrepareShoot and
 * Shoot for each setting, or the HD variants when the manager asks for the HD raycaster. In the
 * Telreno context the normal path uses an orthographic straight-on view with a transparent
 * background. Otherwise, and always on the HD path, a fixed tilted view with an opaque white
 * background is used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.UI;
using LORREDOR.UI.Interface;

namespace LORREDOR.Screenshoter.Job
{
public class CompositeThumbnailsScreenshoterJob : ScreenshoterJob
{
    private List<ThumbnailSettings.ShootProperties> m_shoots;
    private bool m_preserveAlpha;

    public CompositeThumbnailsScreenshoterJob(IJobSettings settings, Action<bool, string> onDoneCallback)
    {
        if (!Initialize(settings, onDoneCallback)) return;
        // Every camera setting must be a ShootProperties; an incompatible entry makes the cast
        // throw.
        m_shoots = m_iCamSettings.ConvertAll(o => (ThumbnailSettings.ShootProperties)o);

        SetupRender();
    }

    protected override bool SetupNormalRender()
    {
        // Both sides from the item settings must be between 1 and 8192.
        if (!ValidateImageSize()) return false;

        SceneManager.GetInstance().IsFloorVisible = false;
        GraphicsManager.GetInstance().ShowGrid = false;
        m_cameraController.Camera.aspect = (float)ImageWidth / (float)ImageHeight;
        UIMainController.SetScreenSize(ImageWidth, ImageHeight);
        return true;
    }

    protected override bool SetupHDRender()
    {
        return SetupNormalRender();
    }

    protected override bool PrepareShoot()
    {
        if (ScreenshoterManager.GetInstance().IsTelrenoContext)
        {
            PrepareTelrenoModule();
        }
        else
        {
            m_cameraController.Camera.backgroundColor = new Color(1f, 1f, 1f, 1f);
            m_cameraController.transform.rotation = Quaternion.Euler(28, 25, 0);
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false);
        }

        return true;
    }

    protected override bool PrepareShootHD()
    {
        m_cameraController.Camera.backgroundColor = new Color(1f, 1f, 1f, 1f);
        m_cameraController.transform.rotation = Quaternion.Euler(28, 25, 0);
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false);

        return true;
    }

    protected override void Shoot()
    {
        m_cameraController.TakeScreenshot(ImageWidth, ImageHeight, m_imagesPath[m_currentRenderIndex], false, OnScreenshotDone);
    }

    protected override void ShootHD()
    {
        RoveScreenshoter.GetInstance().Capture(m_imagesPath[m_currentRenderIndex], OnScreenshotDone, 20000);
    }

    void PrepareTelrenoModule()
    {
        Logger.Log("### SHOOT TELRENO COMPOSITE ### \n"); 

        m_preserveAlpha = true;

        m_cameraController.transform.rotation = Quaternion.Euler(0, 0, 0);
        m_cameraController.Camera.backgroundColor = new Color(1f, 1f, 1f, 0);
        m_cameraController.Camera.orthographic = true;

        var nodes = SceneManager.GetInstance().GetRootNode().Children;

        // Only the first child of the root node has its objects rendered, each with Render(false).
        if (nodes != null && nodes.Count > 0)
        {
            var node = nodes[0];

            for (int i = 0; i < node.NodeObjects.Count; ++i)
            {
                node.NodeObjects[i].Render(false);
            }
        }

        // The image aspect is applied before the first focus, so SceneOrthoSize can be compared
        // against it.
        float sceneWidth = (float)ImageWidth;
        float sceneHeight = (float)ImageHeight;

        float imgRatio = sceneWidth / sceneHeight;

        m_cameraController.Camera.aspect = imgRatio;

        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false);

        Vector2 sceneOrthoSize = m_cameraController.SceneOrthoSize;

        float sceneRatio = sceneOrthoSize.x / sceneOrthoSize.y;

        Logger.Log("Scene ortho size x : " + sceneOrthoSize.x + "  y : " + sceneOrthoSize.y + "  scene aspect : " + sceneRatio + "\n");

        // A scene relatively narrower than the image is fitted by height, otherwise by width, both
        // anchored at the bottom. For example, a 1920 by 1080 image (1.78) with a 4 by 3 scene
        // (1.33) fits vertically.
        if (sceneRatio < imgRatio)
        {
            Logger.Log("Focus scene fit vertically\n");
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false, CameraController.FocusFitScheme.FitVerticallyBottom);
        }
        else
        {
            Logger.Log("Focus scene fit horizontally\n");
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false, CameraController.FocusFitScheme.FitHorizontallyBottom);
        }
            
        Logger.Log("Image width : " + ImageWidth + "  height : " + ImageHeight + "  at : " + m_imagesPath[m_currentRenderIndex]+"\n");
    }
}
}
