/*
 * Takes one screenshot per camera setting, each from a stored camera position, rotation,
 * horizontal field of view and near clip plane. The constructor gathers the settings, adding one
 * from the main authoring camera when requested and none exist, and one per animation waypoint
 * when client cameras are requested. It then copies them into _camSettings and calls SetupRender.
 * SetupNormalRender applies the image aspect and the UI visibility flags, PrepareShoot moves the
 * camera to the setting at m_currentRenderIndex, and Shoot captures one frame later and reports
 * through OnScreenshotDone.
 */
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


namespace LORREDOR.Screenshoter.Job
{
    public sealed class ScreenshotScreenshoterJob : ScreenshoterJob
    {
        readonly List<ScreenshotSettings.CamSettings> _camSettings;

        readonly JobUISettings _jobUISettings = JobUISettings.Default;

        public ScreenshotScreenshoterJob(ScreenshotSettings screenshotSettings, JobUISettings jobUISettings, Action<bool, string> onDoneCallback)
        {
            // A null settings object ends the job before any camera setting is built.
            if (screenshotSettings == null)
            {
                OnScreenshotDone(false, "ScreenshotSettings is undefined\n");
                return;
            }

            // setup cam settings
            IItemModel item = screenshotSettings.CurrentItem;

            // Is there some camSettings to shoot the screenshot from that settings file (look at Server.Test parameters)?
            if (screenshotSettings.UseMainCamera && item.CamSettings.Count == 0)
            {
                // The main camera is only a fallback: when the item already has camera settings,
                // none is added here.
                item.CamSettings.Add(new ScreenshotSettings.CamSettings(CameraController.Main.SourceAuthoringCamera));
            }

            // Is it a rove screenshot for each participant camera ?
            if (screenshotSettings.UseClientCameras)
            {
                // We need to change the scene settings file name to participant name
                foreach (CameraWayPoint wp in ((AnimatedCameraController)CameraController.Main).GetAnimWaypoints())
                {
                    ScreenshotSettings.CamSettings newCamSettingsFile = new ScreenshotSettings.CamSettings(wp);
                    // Swaps the file's base name for the waypoint name and keeps the folder and
                    // extension: with FileName "out\shot.png" and a waypoint named "cam2", "shot."
                    // becomes "cam2.", giving "out\cam2.png".
                    newCamSettingsFile.FileName = newCamSettingsFile.FileName.Replace(
                        Path.GetFileNameWithoutExtension(newCamSettingsFile.FileName) + ".",
                        wp.name + ".");
                    item.CamSettings.Add(newCamSettingsFile);
                }
            }

            // request up the job
            if (jobUISettings != null)
            {
                _jobUISettings = jobUISettings;
            }
            // The grid is hidden whatever the passed UI settings say.
            _jobUISettings.ShowGrid = false;

            if (!Initialize(screenshotSettings, onDoneCallback)) return;

            // Make a copy because ICamSettings cannot be converted to CamSettings implicitly (while Settings to ISettings is implicit)
            _camSettings = m_iCamSettings.ConvertAll(
                o => (ScreenshotSettings.CamSettings)o);
            // _camSettings is filled before SetupRender because SetCamSetting reads it by
            // m_currentRenderIndex; each element is cast, so a setting of another type throws.
            SetupRender();
        }

        protected override bool SetupNormalRender()
        {
            if (!ValidateImageSize())
                return false;

            // Camera aspect follows the requested image size, e.g. 1920 by 1080 gives about 1.778.
            m_cameraController.Camera.aspect = (float)ImageWidth / (float)ImageHeight;

            var uiVisuals = GraphicsManager.GetInstance();
            uiVisuals.ShowBackground = _jobUISettings.ShowBackground;
            HUDNoteV2Manager.Instance.ShowNotes = _jobUISettings.ShowNotes;
            HUDRuler.ShowRulers = _jobUISettings.ShowRulers;
            uiVisuals.ShowGrid = _jobUISettings.ShowGrid;
            // The screen size is set to the image size as well, so later rendering steps match the
            // output.
            UIMainController.SetScreenSize(ImageWidth, ImageHeight);
            
            return true;
        }

        protected override bool SetupHDRender()
        {
            return SetupNormalRender();
        }

        bool SetCamSetting()
        {
            Vector3 newPosition, newEulerRotation;
            Quaternion newRotation;
            float fov;
            float clipPlane;
            // Any exception while reading the stored vectors rejects this shot instead of
            // propagating.
            try
            {
                newPosition = _camSettings[m_currentRenderIndex].Translate;
                newEulerRotation = _camSettings[m_currentRenderIndex].Rotate;
            }
            catch (Exception ex)
            {
                Logger.Log("Unable to parse camera vectors\n" + ex);
                return false;
            }
            newRotation = Quaternion.Euler(newEulerRotation);
            fov = _camSettings[m_currentRenderIndex].HFov;
            clipPlane = _camSettings[m_currentRenderIndex].NearClipPlane;
            // A non-positive field of view is treated as missing data and rejects the shot.
            if (fov <= 0f)
            {
                Logger.Log("Unable to parse horFov from undefined string\n");
                return false;
            }

            // The camera is changed only after every value has been read and checked, so a
            // rejected setting leaves it where it was.
            m_cameraController.transform.position = newPosition;
            m_cameraController.transform.rotation = newRotation;
            m_cameraController.HorizontalFov = fov;
            m_cameraController.Camera.nearClipPlane = clipPlane;
            
            Logger.Log("SetCamSetting\n");
            return true;
        }

        protected override bool PrepareShoot()
        {
            return SetCamSetting();
        }

        protected override bool PrepareShootHD()
        {
            return SetCamSetting();
        }

        protected override void Shoot()
        {
            // Avoid weird semi rendering for level shadow shuffling
            ScreenshoterManager.GetInstance().CallOnNextFrame(TakeScreenshot);
        }

        protected override void ShootHD()
        {
            // The HD path hands the capture to RoveScreenshoter at the same output path, with no
            // one-frame delay.
            RoveScreenshoter.GetInstance().Capture(m_imagesPath[m_currentRenderIndex], OnScreenshotDone);
        }

        /// <summary>
        /// Runs one frame after Shoot and reports through the same OnScreenshotDone as the HD path.
        /// </summary>
        private void TakeScreenshot()
        {
            m_cameraController.TakeScreenshot(ImageWidth, ImageHeight, m_imagesPath[m_currentRenderIndex], true, OnScreenshotDone);
        }
    }
}
