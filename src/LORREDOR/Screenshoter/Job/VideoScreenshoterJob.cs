using System;
using UnityEngine;


namespace LORREDOR.Screenshoter.Job
{
    /// <summary>
    /// Records the camera animation as a sequence of frames. AnimCameraMode triggers one screenshot
    /// per completed frame, and only the last frame completes the job.
    /// </summary>
    public class VideoScreenshoterJob : ScreenshoterJob
    {
        private AnimCameraMode m_animCameraMode;
        /// <summary>
        /// Substituted for "$index$" in the output path.
        /// </summary>
        private long m_videoFramesCount;
        private bool m_isLastFrame;

        public VideoScreenshoterJob(IJobSettings settings, Action<bool, string> onDoneCallback)
        {
            if (!Initialize(settings, onDoneCallback)) return;
            SetupRender();
        }

        /// <summary>
        /// Registered as the frame-completed callback, and it is what chains every frame after the
        /// first.
        /// </summary>
        void OnAnimCameraModeFrameCompleted(bool lastFrame)
        {
            // Prepare the next frame next frame
            // ( we delay to avoid small changes in the camera position ending in the image as an artefact )
            m_isLastFrame = lastFrame;
            ScreenshoterManager.GetInstance().CallOnNextFrame(Shoot);
        }

        protected override bool SetupNormalRender()
        {
            if (!ValidateImageSize())
                return false;

            m_videoFramesCount = 0;

            m_isLastFrame = false;
            // retrieve animCameraMode component in m_cameraController
            m_animCameraMode = m_cameraController.GetComponent<AnimCameraMode>();
            m_animCameraMode.m_useCustomFrameRate = true;
            // Capture runs at a fixed 60 frames per second, independent of real frame time.
            m_animCameraMode.m_customFrameRate = 60;

            //  animCameraMode.OnFrameCompleted is never removed because m_cameraController will be destroyed on scene reopening
            m_animCameraMode.AddOnFrameCompletedCallback(OnAnimCameraModeFrameCompleted);

            // The first waypoint gives the starting pose; without any waypoint the job fails.
            CameraWayPoint wp = m_cameraController.GetAnimWayPoint(0);
            if (wp != null)
            {
                // We use original render settings
                m_cameraController.Camera.aspect = (float)ImageWidth / (float)ImageHeight;
                m_cameraController.transform.position = wp.position;
                m_cameraController.transform.rotation = wp.rotation;
                m_cameraController.HorizontalFov = wp.fov;

                // For shadow
                LORREDOR.UI.Interface.UIMainController.SetScreenSize(ImageWidth, ImageHeight);
                // move on to the next waypoint
                m_cameraController.SetCurrentMode<AnimCameraMode>();
                // Enabling- animCameraMode will automatically move the camera to the first waypoint
                m_animCameraMode.GoToNextWaypoint();

                // The camera controller (dis)abling is synchronous, we can disable it just after enabling the animCameramode
                m_cameraController.enabled = false;
            }
            else
            {
                Logger.LogError("No camera waypoints to render video!\n");
                return false;
            }
            return true;
        }

        protected override bool SetupHDRender()
        {
            Logger.LogWarning("HD Render for Video export is not allowed for now -> Setting up the standard Video export\n");
            return SetupNormalRender();
        }

        protected override bool PrepareShoot()
        {
            // we are preparing next rendering. index should be incremented, else, all frames will have the same name
            m_videoFramesCount++;

            return true;
        }

        protected override bool PrepareShootHD()
        {
            // we are preparing next rendering. index should be incremented, else, all frames will have the same name
            m_videoFramesCount++;

            return true;
        }

        protected override void Shoot()
        {
            // Make sure it is enabled when taking a screenshot...
            if (!m_cameraController.enabled)
            {
                m_cameraController.enabled = true;
            }

            // Every frame uses the first path as a template, with "$index$" replaced by the frame
            // counter.
            string imagePath = m_imagesPath[0].Replace("$index$", m_videoFramesCount.ToString());

            if (m_isLastFrame)
            {
                // Only the last frame passes OnScreenshotDone, so the job advances once, at the
                // end of the animation.
                m_cameraController.TakeScreenshot(ImageWidth, ImageHeight, imagePath, false, OnScreenshotDone);
            }
            else
            {
                m_cameraController.TakeScreenshot(ImageWidth, ImageHeight, imagePath, false, null);
            }
        }

        protected override void ShootHD()
        {
            Shoot();
        }
    }
}
