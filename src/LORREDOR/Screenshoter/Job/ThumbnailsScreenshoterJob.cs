/*
 * Renders catalogue item thumbnails, one per shoot property, in perspective or in an orthographic
 * side view. Before each normal shot, PrepareShoot picks the multi-shape item's variant, which can
 * force the hanger or mannequin shape and shrink a hanging cloth mesh for side views, and then
 * frames the camera. When ImagePPM is positive, the orthographic image size comes from the item's
 * framed extent. The original mesh kept in _unshrunkMesh is put back in OnScreenshotDone before
 * the base completion runs, so each shot starts from the unshrunk item. HD shots are accepted only
 * for perspective properties.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using LORREDOR.Displayer.Items.Model;

namespace LORREDOR.Screenshoter.Job
{
    public class ThumbnailsScreenshoterJob : ScreenshoterJob
    {
        /// <summary>
        /// Target depth passed to MeshDepthShrinker when a hanging cloth item is shot from the
        /// side.
        /// </summary>
        private const float _hangerSideMaximumThickness = 0.06f;
        
        private readonly List<ThumbnailSettings.ShootProperties> m_shootProperties;

        /// <summary>
        /// Null when the current item is not a MultiShapeItem, in which case all variant handling
        /// is skipped.
        /// </summary>
        private readonly MultiShapeItem m_multiShapeItem;

        /// <summary>
        /// Holds the mesh that the shrunk copy replaced; it is non-null only while a shrunk mesh is
        /// applied.
        /// </summary>
        private Mesh _unshrunkMesh = null;

        public ThumbnailsScreenshoterJob(IJobSettings settings, System.Action<bool, string> onDoneCallback)
        {
            if (!Initialize(settings, onDoneCallback)) return;

            // Make a copy because ICamSettings cannot be converted to ShootProperties implicitly (while Settings to ISettings is implicit)
            m_shootProperties = m_iCamSettings.ConvertAll(
                o => (ThumbnailSettings.ShootProperties)o);
            m_multiShapeItem = ScreenshoterManager.GetInstance().CurrentItem as MultiShapeItem;

            SetupRender();
        }

        protected override bool SetupNormalRender()
        {
            // Floor and grid are hidden so that only the item appears in the thumbnail.
            SceneManager.GetInstance().IsFloorVisible = false;
            var uiVisuals = GraphicsManager.GetInstance();
            uiVisuals.ShowGrid = false;
            return true;
        }

        protected override bool SetupHDRender()
        {
            return SetupNormalRender();
        }

        protected override bool PrepareShoot()
        {
            var shootProperty = m_shootProperties[m_currentRenderIndex];
            
            // White with zero alpha, which gives a transparent background around the item.
            m_cameraController.Camera.backgroundColor = new Color(1, 1, 1, 0);
            // The variant is chosen before framing, because the camera fits whatever shape is
            // visible.
            PrepareMultishapeItemForShooting(shootProperty);            

            if (shootProperty.Orientation != CameraSettingBase.Orientation.Perspective)
            {
                // A positive ImagePPM means the image size is derived from the item's dimensions
                // rather than taken from the settings.
                return PrepareOrthoShoot((CameraController.ViewOrientation)shootProperty.Orientation, ImagePPM > 0.0f);
            }
            else
            {
                return PreparePerspectiveShoot();
            }
        }

        protected override bool PrepareShootHD()
        {
            var shootProperty = m_shootProperties[m_currentRenderIndex];

            // Orthographic properties fail here, so an HD shot can only be a perspective one.
            if (shootProperty.Orientation != CameraSettingBase.Orientation.Perspective)
            {
                Logger.LogError("Cannot shoot HD render in orientation " + shootProperty.Orientation + "!\n");
                return false;
            }
            else
            {
                return PreparePerspectiveShoot();
            }
        }

        protected override void Shoot()
        {
            m_cameraController.TakeScreenshot(ImageWidth, ImageHeight, m_imagesPath[m_currentRenderIndex], true, OnScreenshotDone);
        }

        protected override void ShootHD()
        {
            RoveScreenshoter.GetInstance().Capture(m_imagesPath[m_currentRenderIndex], OnScreenshotDone);
        }

        protected override void OnScreenshotDone(bool everythingOk, string error = null)
        {
            // Restoring first means the original shared mesh is back before the base completion
            // handling runs.
            if (_unshrunkMesh)
            {
                SetBackUnshrunkMesh();
            }
            base.OnScreenshotDone(everythingOk, error);
        }

        void ShrinkCurrentVisibleMesh()
        {
            var visualVariant = m_multiShapeItem.VisualRepresentation.CurrentVariant;
            // Only the first pickable's mesh is ever shrunk.
            var pickable = visualVariant.Pickables[0];

            if (pickable != null)
            {
                var meshFilter = pickable.GetComponent<MeshFilter>();
                if (meshFilter)
                {
                    try
                    {
                        _unshrunkMesh = meshFilter.sharedMesh;
                        // sharedMesh is the mesh asset itself, so every object using it shows the
                        // shrunk copy until SetBackUnshrunkMesh restores it.
                        meshFilter.sharedMesh = MeshDepthShrinker.Shrink(_unshrunkMesh, _hangerSideMaximumThickness);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(m_multiShapeItem.Model.LibEntry.CatalogItem.Id + ": Could not shrink the hanger shape mesh.\n" + e);
                        // If Shrink throws, sharedMesh was never replaced, so there is nothing to
                        // restore.
                        _unshrunkMesh = null; // We won't try to set it back later !!
                    }
                }
            }
        }

        void SetBackUnshrunkMesh()
        {
            // _unshrunkMesh is cleared even when the pickable or its MeshFilter is gone, so the
            // restore is attempted only once.
            if (_unshrunkMesh)
            {
                var visualVariant = m_multiShapeItem.VisualRepresentation.CurrentVariant;
                var pickable = visualVariant.Pickables[0];
                if (pickable != null)
                {
                    var meshFilter = pickable.GetComponent<MeshFilter>();
                    if (meshFilter)
                    {
                        meshFilter.sharedMesh = _unshrunkMesh;
                    }
                }
                _unshrunkMesh = null;
            }
        }

        bool PreparePerspectiveShoot()
        {
            if (!ValidateImageSize())
                return false;

            m_cameraController.Camera.orthographic = false;
            // Fixed viewing angle of 28 degrees pitch and 25 degrees yaw; FocusOnScene with the
            // Custom orientation then frames the scene.
            m_cameraController.transform.rotation = Quaternion.Euler(28, 25, 0);
            // no ImagePPM - must be set manually
            m_cameraController.Camera.aspect = (float)ImageWidth / ImageHeight;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false);
            return true;
        }


        bool PrepareOrthoShoot(CameraController.ViewOrientation orientation, bool imageSizeFromItemDimensions)
        {
            // In Rove, objects must have same size in pixels in both renderings
            // For that (scene width / image width) must be the same as (scene height / image height)
            m_cameraController.Camera.orthographic = true;
            // The first focus only measures the item's extent through SceneOrthoSize, before the
            // image size and aspect are known.
            m_cameraController.FocusOnScene(orientation, false);
            var orthoSize = m_cameraController.SceneOrthoSize;

            // check if ortho size in m are supported by Image PPM from server
            if (imageSizeFromItemDimensions)
            {
                // Example: ImagePPM 200 and an extent of 1.5 by 2.0 give a 300 by 400 image; the
                // products are truncated, so 1.234 gives 246 pixels, not 247.
                if (!TrySetImageSize((int)(ImagePPM * orthoSize.x), (int)(ImagePPM * orthoSize.y)))
                {
                    Logger.LogError($"Invalid image dimensions : ( {ImagePPM * orthoSize.x}, {ImagePPM * orthoSize.y} )\n");
                    return false;
                };
            }
            else
            {
                if (!ValidateImageSize())
                    return false;
            }

            m_cameraController.Camera.aspect = ImageWidth / (ImageHeight * 1.0f);
            // The second focus refits the view with the aspect of the final image.
            m_cameraController.FocusOnScene(orientation, false);

            // Add two pixels on both sides
            float pixelSize = m_cameraController.Camera.orthographicSize / ImageHeight;
            // Example: orthographicSize 1.0 and ImageHeight 400 give pixelSize 0.0025, so
            // orthographicSize becomes 1.005.
            m_cameraController.Camera.orthographicSize += 2.0f * pixelSize;

            //
            // For shadow
            //
            UIMainController.SetScreenSize(ImageWidth, ImageHeight);

            Logger.Log("Image width : " + ImageWidth + "  height : " + ImageHeight + "  at : " + m_imagesPath[m_currentRenderIndex] + "\n");
            return true;
        }

        void PrepareMultishapeItemForShooting(ThumbnailSettings.ShootProperties shootProperty)
        {
            if (m_multiShapeItem == null)
                return;

            // Starts from the requested shape; the orthographic rules below may override it.
            ShapeType state = (ShapeType)shootProperty.Shape;
            var itemTypes = ItemTypes.GetInstance();

            // We force piece items to have a particular state depending their type when we have an orthogonal screenshot
            // The orthogonal screenshot are only sent in a thumbnail context
            if (shootProperty.Orientation != CameraSettingBase.Orientation.Perspective)
            {
                // Special condition for cloth: 3D views must be on hanger (image.csv says OnOther < 2) and front only on “on model” (image.csv says OnOther < 3) since OnModel == 2
                if (m_multiShapeItem.Model.LibEntry.CatalogItem.Type != itemTypes.Cloth.Name
                    && m_multiShapeItem.HasAVariantForShape(ShapeType.Hanging))
                {
                    // Non-cloth items that have a hanging variant are always shot on the hanger in
                    // orthographic views.
                    Logger.LogWarning($"{m_multiShapeItem.Model.LibEntry.CatalogItem.Id}: Forcing shoot OnHanger\n");
                    state = ShapeType.Hanging;
                }
                else if (m_multiShapeItem.VisualRepresentation.ShapeCount < 3
                    && m_multiShapeItem.HasAVariantForShape(ShapeType.Mannequin)
                    && (m_multiShapeItem.Model.LibEntry.CatalogItem.Type == itemTypes.Cloth.Name
                        || m_multiShapeItem.Model.LibEntry.CatalogItem.Type == itemTypes.TextileAccessory.Name
                        || m_multiShapeItem.Model.LibEntry.CatalogItem.Type == itemTypes.Shoes.Name))
                {
                    // Reached for cloth, textile accessories and shoes with fewer than 3 shapes
                    // and a mannequin variant; for example, a cloth item with 2 shapes shot from
                    // the front is switched to Mannequin.
                    Logger.LogWarning($"{m_multiShapeItem.Model.LibEntry.CatalogItem.Id}: Item with only 2 shapes ! Forcing state to OnModel.\n");
                    state = ShapeType.Mannequin;
                }
            }

            // The variant id is looked up by the final shape in the model's VariantIdByShape.
            m_multiShapeItem.SetVariant(state, m_multiShapeItem.Parent, ((LORREDOR.Displayer.Items.Model.MultiShapeItemModel)m_multiShapeItem.Model).VariantIdByShape[state]); // Default variant
            if (m_multiShapeItem.Model.LibEntry.CatalogItem.Type == itemTypes.Cloth.Name)
            {
                // Checks the shape actually applied, read back through CurrentShape; only hanging
                // cloth shot from the Left or Right is shrunk, e.g. a cloth item with 3 shapes
                // requested as Hanging in a Left view.
                if (m_multiShapeItem.CurrentShape == ShapeType.Hanging)
                {
                    if (shootProperty.Orientation == CameraSettingBase.Orientation.Left
                        || shootProperty.Orientation == CameraSettingBase.Orientation.Right)
                    {
                        ShrinkCurrentVisibleMesh();
                    }
                }
            }
        }
    }
}
