using System;
using LORREDOR.Displayer;
using LORREDOR.Displayer.Scene;
using FurnitureLocator = LORREDOR.Displayer.Scene.FurnitureLocator;


namespace LORREDOR.Screenshoter.Job
{
    /// <summary>
    /// Shoots either one guideline preview from the main camera's authoring view, or one image per
    /// fixture with every other fixture hidden.
    /// </summary>
    public sealed class GuidelineDocumentJob : ScreenshoterJob
    {
        readonly GuidelineDocumentSettings.Item _settingsItem;
        Node _nodeToShoot;
        UnityEngine.Quaternion _originalRotation;

        readonly JobUISettings _jobUISettings = JobUISettings.Default;

        public GuidelineDocumentJob(GuidelineDocumentSettings settings, Action<bool,string> onDoneCallback)
        {
            // Without a callback, the job neither initializes nor reports anything.
            if (onDoneCallback == null)
            {
                UnityEngine.Debug.LogError("onDoneCallback is null");
                return;
            }
            if (settings == null)
            {
                onDoneCallback(false, "GuidelineDocumentSettings are undefined\n");
                return;
            }

            // The direct cast throws if CurrentItem is not a GuidelineDocumentSettings.Item.
            _settingsItem = (GuidelineDocumentSettings.Item)settings.CurrentItem;

            // We have a first call to the job, with no camSetting nor node id, so we create a parameter for it !
            if(_settingsItem.Type == GuidelineDocumentSettings.GuidelineDocumentItemType.GuidelinePreview)
            {
                GuidelineDocumentSettings.ShootSettings guidelinePreviewCamSetting = new GuidelineDocumentSettings.ShootSettings();
                // NodeId -1 marks a shot that targets no node. The preview path uses
                // SetupMainCamera instead of node isolation.
                guidelinePreviewCamSetting.NodeId = -1;
                guidelinePreviewCamSetting.FileName = "\\screenshots\\guidelinePreview.png";
                _settingsItem.CamSettings.Add(guidelinePreviewCamSetting);

                // Reset show notes
                _jobUISettings.ShowNotes = JobUISettings.Default.ShowNotes;
            }
            else
            {
                //Using a camSettings for each fixture of the scene to create the camSettings for each fixture
                foreach(FurnitureLocator.Furniture furniture in FurnitureLocator.Furniture.GetFurnitures(SceneManager.GetInstance().GetRootNode()))
                {
                    // Furniture without children is skipped. File names follow the node id, for
                    // example id 42 gives \screenshots\fixture_42.png.
                    if(furniture.RootNode.AllChildren.Count > 0)
                    {
                        GuidelineDocumentSettings.ShootSettings settingsToAdd = new GuidelineDocumentSettings.ShootSettings();
                        settingsToAdd.NodeId = furniture.RootNode.m_id;
                        settingsToAdd.FileName = "\\screenshots\\fixture_" + settingsToAdd.NodeId + ".png";
                        _settingsItem.CamSettings.Add(settingsToAdd);
                    }
                }

                // With no fixtures, the job is initialized only so OnScreenshotDone has a
                // callback, then reports success without rendering.
                if(_settingsItem.CamSettings.Count == 0)
                {
                    UnityEngine.Debug.Log("No fixtures found to shoot, screenshot done");

                    Initialize(settings, onDoneCallback);
                    OnScreenshotDone(true, null);
                    return;
                }
                else
                {
                    UnityEngine.Debug.Log("Found fixtures " + _settingsItem.CamSettings.Count);

                   _jobUISettings.ShowNotes = false;
                   SceneManager.GetInstance().IsFloorVisible = false;
                }
            }

            if (!Initialize(settings, onDoneCallback)) return;
            SetupRender();
        }

        protected override bool AreCamSettingsValid()
        {
            // A fixtures preview is valid even with no cam settings; a guideline preview needs at
            // least one.
            return _settingsItem.Type == GuidelineDocumentSettings.GuidelineDocumentItemType.FixturesPreview
                   || _settingsItem.CamSettings.Count > 0;
        }

        protected override bool SetupNormalRender()
        {
            if (!ValidateImageSize())
                return false;

            var uiVisuals = GraphicsManager.GetInstance();
            uiVisuals.ShowBackground  = _jobUISettings.ShowBackground;
            HUDNoteV2Manager.Instance.ShowNotes   = _jobUISettings.ShowNotes;
            HUDRuler.ShowRulers       = _jobUISettings.ShowRulers;
            uiVisuals.ShowGrid        = _jobUISettings.ShowGrid;

            return true;
        }

        protected override bool SetupHDRender()
        {
            return SetupNormalRender();
        }

        protected override bool PrepareShoot()
        {
            // We have a particular setup if we are calling for a preview
            if(_settingsItem.Type == GuidelineDocumentSettings.GuidelineDocumentItemType.GuidelinePreview)
            {
                return SetupMainCamera();
            }

            // First, we disable all fixtures but the targeted one
            int nodeToKeep = (m_iCamSettings[m_currentRenderIndex] as GuidelineDocumentSettings.ShootSettings).NodeId;
            // The root starts with parentIsVisible false, so only the target and its subtree stay
            // visible.
            DeactivateRecursively(SceneManager.GetInstance().GetRootNode(), nodeToKeep, false);

            m_cameraController.Camera.backgroundColor = new UnityEngine.Color(1f, 1f, 1f, 0);
            uint nodeId = (uint)nodeToKeep;
            // Node id 1 is treated as the floor and shot from the main camera rather than
            // isolated.
            const uint FLOOR_ID = 1;
            if (nodeId == FLOOR_ID)
            {
                SetupMainCamera();
            }
            else
            {
                // We setup the camera to look at the main node (the fixture node) as if it was floating in nowhere ( Set its rotation to Zero, focus camera only on that node (post-orientation) )
                _nodeToShoot = SceneManager.GetInstance().GetNode(nodeToKeep);
                // The rotation is saved before being zeroed and is restored in the
                // OnScreenshotDone override.
                _originalRotation = _nodeToShoot.transform.rotation;

                _nodeToShoot.transform.rotation = UnityEngine.Quaternion.identity;
                bool setupSuccess;
                if (_settingsItem.Orientation == CameraSettingBase.Orientation.Perspective)
                {
                    setupSuccess = PreparePerspectiveShoot(_nodeToShoot);
                }
                else
                {
                    setupSuccess = PrepareOrthoShoot((CameraController.ViewOrientation)_settingsItem.Orientation, _nodeToShoot);
                }
                if (!setupSuccess)
                    return false;
            }
            return true;
        }

        protected override void OnScreenshotDone(bool everythingOK, string error = null)
        {
            //We reset the node
            if(_nodeToShoot)
            {
                _nodeToShoot.transform.rotation = _originalRotation;
                _nodeToShoot = null;
            }

            base.OnScreenshotDone(everythingOK, error);
        }

        protected override bool PrepareShootHD()
        {
            return PrepareShoot();
        }

        protected override void Shoot()
        {
            m_cameraController.TakeScreenshot(ImageWidth, ImageHeight, m_imagesPath[m_currentRenderIndex], true, OnScreenshotDone);
        }

        protected override void ShootHD()
        {
            Shoot();
        }

        /// <summary>
        /// Deactivate recursively all nodes (set their visibility to false) except the node targeted by its Id and its children
        /// </summary>
        /// <param name="node">The node to maybe deactiavte</param>
        /// <param name="idToKeep">The node Id to keep</param>
        /// <param name="parentIsVisible">If the parent is visible, if parent is visible we set the child visible too</param>
        void DeactivateRecursively(Node node, int idToKeep, bool parentIsVisible)
        {
            // Nodes with id -1 keep their visibility but still pass parentIsVisible on to their
            // children.
            if(node.m_id != -1)
            {
                if (node.m_id == idToKeep)
                {
                    node.IsVisible = true;
                    parentIsVisible = true;
                }
                else if (parentIsVisible)
                {
                    node.IsVisible = true;
                }
                else
                {
                    node.IsVisible = false;
                }
            }
            foreach (Node child in node.AllChildrenCopy)
            {
                DeactivateRecursively(child, idToKeep, parentIsVisible);
            }
        }

        bool PreparePerspectiveShoot(Node nodeToShoot)
        {
            m_cameraController.Camera.orthographic = false;
            m_cameraController.transform.rotation = UnityEngine.Quaternion.Euler(28, 25, 0);
            // no ImagePPM - must be set manually
            m_cameraController.Camera.aspect = (float)ImageWidth / ImageHeight;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false, CameraController.FocusFitScheme.AutoFit, new System.Collections.Generic.List<Node>() { nodeToShoot });
            return true;
        }

        bool PrepareOrthoShoot(CameraController.ViewOrientation orientation, Node nodeToShoot)
        {
            // In Rove, objects must have same size in pixels in both renderings
            // For that (scene width / image width) must be the same as (scene height / image height)
            m_cameraController.Camera.orthographic = true;
            // Portrait will have issue in HD
            m_cameraController.Camera.aspect = ImageWidth / (ImageHeight * 1.0f);
            m_cameraController.FocusOnScene(orientation, false, CameraController.FocusFitScheme.AutoFit, new System.Collections.Generic.List<Node>() { nodeToShoot });
            
            //
            // Add two pixels on both sides
            //
            float pixelSize = m_cameraController.Camera.orthographicSize / ImageHeight;
            m_cameraController.Camera.orthographicSize += 2.0f * pixelSize;

            //
            // For shadow
            //
            LORREDOR.UI.Interface.UIMainController.SetScreenSize(ImageWidth, ImageHeight);

            Logger.Log("Image width : " + ImageWidth + "  height : " + ImageHeight + "  at : " + m_imagesPath[m_currentRenderIndex] + "\n");

            return true;
        }

        bool SetupMainCamera()
        {
            // The shot copies the authoring camera's position, rotation, horizontal FOV and near
            // clip plane, so the preview matches the main view.
            ICameraBase sourceCam = CameraController.Main.SourceAuthoringCamera;
            // We use original render settings
            m_cameraController.Camera.orthographic = false;
            // Fov and near clip plane
            m_cameraController.transform.position = sourceCam.Translate;
            m_cameraController.transform.rotation = UnityEngine.Quaternion.Euler(sourceCam.Rotate);
            m_cameraController.HorizontalFov = sourceCam.HFov;
            m_cameraController.Camera.nearClipPlane = sourceCam.NearClipPlane;
            // image size, aspect and guides, ImageWidth and ImageHeight values have been prepared by sourceRequester
            m_cameraController.Camera.aspect = (float)ImageWidth / (float)ImageHeight;

            // For shadow
            LORREDOR.UI.Interface.UIMainController.SetScreenSize(ImageWidth, ImageHeight);

            return true;
        }
    }
}
