/*
 * Shows one selected item on its own over a blurred copy of the scene, and lets the user spin it
 * by dragging with the left mouse button. Enable either uses a selected composite item directly or
 * spawns a temporary item loaded from the selected item's catalog entry; StartFocusOnItem runs
 * once that item exists. StartFocusOnItem moves the item onto the transparentFX layer, tilts it,
 * and creates a second camera that sees only that layer. OnRenderImage blurs the main image and
 * draws that camera on top of it. Disable undoes the layer, rotation, camera and selection
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;

using LORREDOR.Input;
using LORREDOR.UI.Interface;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Layers;

/// <summary>
/// Represents the camera mode used to focus on an item
/// </summary>
[AddComponentMenu("LORREDOR/Camera/Modes/FocusItem camera mode")]
public class FocusItemCameraMode : CameraMode
{
    /// <summary>
    /// Seconds for the blur fade-in; also passed to the item camera controller as its view
    /// transition time.
    /// </summary>
    public float m_transitionDuration = 0.2f;
    public float m_pitchSensitivity = 1.0f;
    public float m_yawSensitivity = 1.0f;
    public Shader m_blurShader;
    public Shader m_blendTexturesShader;

    /// <summary>
    /// Both materials are built in Start and stay null if either shader is missing.
    /// </summary>
    private Material m_blurMaterial;
    private Material m_blendTexturesMaterial;

    private Camera m_camera;
    private CameraController m_itemCameraController;
    private Camera m_itemCamera;
    private Item m_selectedItem; // the item that was selected when we trigger this camera mode
    private Item m_focusItem; // the item we want to focus on (can be the same as m_selectedItem, or a Composite3DItem if m_selectedItem was a LibItem)
    private List<Node> m_focusNodes; // used to focus on multiple items
    /// <summary>
    /// Rotation of a composite item before focusing; Disable restores it.
    /// </summary>
    private Quaternion m_focusItemRotation = Quaternion.identity;
    /// <summary>
    /// Original layer of each transform moved to transparentFX, keyed by transform; ResetLayers
    /// writes these layers back.
    /// </summary>
    private Dictionary<Transform, int> m_itemLayers;

    /// <summary>
    /// Time.time when the blur fade-in began; set in StartFocusOnItem and compared against the
    /// duration in OnRenderImage, which clears m_isInTransition when the fade is over.
    /// </summary>
    private float m_transitionStartTime;
    private bool m_isInTransition;

    private float m_pitchRotAngle;
    private float m_yawRotAngle;

    protected override void Awake()
    {
        base.Awake();

        m_itemLayers = new Dictionary<Transform, int>();
    }

    private void Start()
    {
        if (m_blurShader == null)
        {
            Logger.LogError("Blur effect shader is undefined\n");
            return;
        }

        if (m_blendTexturesShader == null)
        {
            Logger.LogError("Blend textures shader is undefined\n");
            return;
        }

        m_blurMaterial = new Material(m_blurShader);
        m_blendTexturesMaterial = new Material(m_blendTexturesShader);
    }

    /// <summary>
    /// <see cref="CameraMode.Enable"/>
    /// </summary>
    public override void Enable()
    {
        List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodesCopy;
        // Focusing needs exactly one selected node; with none or several, the mode does nothing.
        if (selectedNodes.Count != 1)
            return;
        m_selectedItem = selectedNodes[0] as Item;

        if (m_selectedItem == null)
        {
            Logger.LogError("selected item is undefined\n");
            return;
        }

        // A composite item is focused in place, so its rotation is saved first for Disable to
        // restore.
        if (m_selectedItem is Composite3dItem)
        {
            m_focusItem = m_selectedItem;
            m_focusNodes = selectedNodes;

            m_focusItemRotation = m_selectedItem.Transform.rotation;

            StartFocusOnItem();
        }
        else
        {
            // Create dummy item.
            DummyLibItem dummyItem = new GameObject("dummy") { transform = { position = m_selectedItem.Transform.position } }.AddComponent<DummyLibItem>();
            // The temporary item created just above sits at the selected item's position and is
            // hung under the scene root. Its model is rebuilt from the selected item's catalog id,
            // so the selected item itself is never moved or rotated.
            dummyItem.Parent = SceneManager.GetInstance().GetRootNode();
            DummyLibItemModel m = new DummyLibItemModel();
            m.ExternalId = ((IElement)m_selectedItem.Model.LibEntry.CatalogItem).Id;
            // Focus starts only in OnItemLoaded, once the temporary item has finished loading.
            dummyItem.Init(-1, m);
            dummyItem.AddOnLoadedCallback(OnItemLoaded);
        }

        // The selection is cleared while focusing; Disable reselects m_selectedItem.
        ManipulationsManager.GetInstance().Select(null);

        UIMainController.Instance.TooltipController.EnableScenePickedItemInfoTooltip = false;
    }

    private void OnItemLoaded(ItemLoadInfo loadInfo)
    {
        // A load that yields no nodes leaves the mode without a focus item, so Update keeps
        // returning early.
        if (loadInfo.loadedNodes != null && loadInfo.loadedNodes.Count > 0)
        {
            m_focusItem = loadInfo.loadedItem;
            m_focusNodes = loadInfo.loadedNodes;
            StartFocusOnItem();
        }
        else
        {
            Logger.LogError("Error while creating item to focus on\n");
        }
    }

    private void StartFocusOnItem()
    {
        // The callback receives each transform with its earlier layer. m_itemLayers must be empty
        // here, because Dictionary.Add throws on a transform that is already recorded.
        LayerVisibility.SetLayerRecursively(m_focusItem.Transform, LayerDefines.transparentFX, (t, layer) =>
        {
            m_itemLayers.Add(t, layer);
        });

        // Starts from the main camera's orientation, then tilts the item -45 degrees about the
        // camera's right axis and -45 degrees about the item's own up axis, which gives an angled
        // view of it.
        m_focusItem.Transform.rotation = m_cameraController.Transform.rotation;
        m_focusItem.Transform.Rotate(m_cameraController.Transform.right, -45.0f, Space.World);
        m_focusItem.Transform.Rotate(m_focusItem.Transform.up, -45.0f, Space.World);
        // Bounds are recomputed after rotating, so the fit below uses the turned shape.
        m_focusItem.UpdateBoundsFull();

        m_camera = m_cameraController.Camera;

        // Set up item camera.
        var itemCameraObj = new GameObject("itemCamera");
        m_itemCamera = itemCameraObj.AddComponent<Camera>();
        // Copies the main camera's settings, then clears only depth and culls everything outside
        // transparentFX. The camera therefore draws just the focused item over whatever is already
        // in the target.
        m_itemCamera.CopyFrom(m_camera);
        m_itemCamera.clearFlags = CameraClearFlags.Depth;
        m_itemCamera.cullingMask = 1 << LayerDefines.transparentFX;
        // A short near/far range of 0.01 to 10 units around the fitted item.
        m_itemCamera.nearClipPlane = 0.01f;
        m_itemCamera.farClipPlane = 10.0f;

        // Set up item camera controller.
        m_itemCameraController = itemCameraObj.AddComponent<CameraController>();
        m_itemCameraController.m_name = "itemCamera";
        m_itemCameraController.m_viewsTransitionDuration = m_transitionDuration;
        // Frames the focus nodes with the item camera; the transition time set just above drives
        // its move.
        m_itemCameraController.FocusOnScene(CameraController.ViewOrientation.Custom, true, CameraController.FocusFitScheme.AutoFit, m_focusNodes);

        m_transitionStartTime = Time.time;
        m_isInTransition = true;

        m_pitchRotAngle = 0.0f;
        m_yawRotAngle = 0.0f;

        // The component is enabled only here, so Update and the image effect run only after a
        // focus item exists.
        enabled = true;
    }

    private void ResetLayers()
    {
        // Restores each recorded layer and empties the map so that the next focus can record
        // again.
        foreach (KeyValuePair<Transform, int> itemLayer in m_itemLayers)
            itemLayer.Key.gameObject.layer = itemLayer.Value;

        m_itemLayers.Clear();
    }

    private void OnTransitionDone()
    {
        m_itemCamera.orthographic = true;
    }

    /// <summary>
    /// <see cref="CameraMode.Disable"/>
    /// </summary>
    public override void Disable()
    {
        base.Disable();

        if (m_itemCamera != null)
        {
            // Destroys the controller before the GameObject that holds both it and the camera.
            m_itemCameraController.Destroy();
            Destroy(m_itemCamera.gameObject);
            m_itemCamera = null;
        }

        if (m_focusItem != null)
        {
            // A composite item belongs to the scene, so it gets back its rotation and layers. The
            // temporary item is destroyed whole, so its recorded layers are simply discarded.
            if (m_focusItem is Composite3dItem)
            {
                m_focusItem.Transform.rotation = m_focusItemRotation;

                ResetLayers();
            }
            else
            {
                m_focusItem.DestroyRecursively(); // dummy item was used

                m_focusItem = null;

                m_itemLayers.Clear();
            }
        }

        if (m_selectedItem != null)
        {
            ManipulationsManager.GetInstance().Select(m_selectedItem);
        }

        m_focusNodes = null;

        UIMainController.Instance.TooltipController.EnableScenePickedItemInfoTooltip = true;
    }

    private void OnRenderImage(RenderTexture srcRT, RenderTexture dstRT)
    {
        // Two half-size bilinear targets for the blur, so each pass works on a quarter of the
        // pixels and the upscale on the final blit is smoothed.
        var tmpRT1 = RenderTexture.GetTemporary(srcRT.width / 2, srcRT.height / 2);
        tmpRT1.filterMode = FilterMode.Bilinear;
        var tmpRT2 = RenderTexture.GetTemporary(srcRT.width / 2, srcRT.height / 2);
        tmpRT2.filterMode = FilterMode.Bilinear;

        // Full-size copy of the unblurred source, used as the first texture of the fade-in blend.
        var srcTmpRT = RenderTexture.GetTemporary(srcRT.width, srcRT.height);

        Graphics.Blit(srcRT, srcTmpRT);

        // Copy the source into the first temporary render target.
        Graphics.Blit(srcRT, tmpRT1);

        // Blur the temporary render target 2 times using a vertical and an horizontal pass.
        // pass 0 : vertical.
        // pass 1 : horizontal.
        Graphics.Blit(tmpRT1, tmpRT2, m_blurMaterial, 0);
        // Two vertical/horizontal rounds; after the fourth blit the blurred image is back in
        // tmpRT1.
        Graphics.Blit(tmpRT2, tmpRT1, m_blurMaterial, 1);
        Graphics.Blit(tmpRT1, tmpRT2, m_blurMaterial, 0);
        Graphics.Blit(tmpRT2, tmpRT1, m_blurMaterial, 1);

        if (m_isInTransition)
        {
            float curTime = Time.time;
            // The factor stays 1 once the transition time has passed. Otherwise it is the elapsed
            // time over 0.2 seconds; for example, 0.1 s gives 0.5.
            float lerpFactor = 1.0f;
            if (curTime - m_transitionStartTime > m_transitionDuration)
            {
                m_isInTransition = false;
            }
            else
            {
                lerpFactor = (Time.time - m_transitionStartTime) / 0.2f;
            }

            m_blendTexturesMaterial.SetTexture("_Tex1", srcTmpRT);
            m_blendTexturesMaterial.SetTexture("_Tex2", tmpRT1);
            m_blendTexturesMaterial.SetFloat("_BlendFactor", lerpFactor);
            // A null source lets the material sample only the two textures set above.
            Graphics.Blit(null, dstRT, m_blendTexturesMaterial);
        }
        else
        {
            // Render the blurred render target onto the destination render target.
            Graphics.Blit(tmpRT1, dstRT);
        }

        if (m_itemCamera != null)
        {
            // Render item that we want to focus onto the destination render target.
            RenderTexture.active = dstRT;
            // Draws the item camera straight into the destination, over the blurred image.
            m_itemCamera.Render();
            RenderTexture.active = null;
        }

        // The temporaries are requested and released within every frame.
        RenderTexture.ReleaseTemporary(tmpRT1);
        RenderTexture.ReleaseTemporary(tmpRT2);
        RenderTexture.ReleaseTemporary(srcTmpRT);
    }

    protected override void Update()
    {
        if (m_focusItem == null)
        {
            return;
        }

        // Each frame the item turns by that frame's mouse motion, not by an accumulated total. Yaw
        // is about the item's own up axis and pitch about the item camera's right axis, both
        // around the item's center.
        if (m_cameraController.CameraInput.GetInputEvent(InputEventType.MouseButtonPressed, MouseButton.Left, false))
        {
            m_yawRotAngle = -m_yawSensitivity * UnityEngine.Input.GetAxis("Mouse X");
            m_pitchRotAngle = m_pitchSensitivity * UnityEngine.Input.GetAxis("Mouse Y");

            m_focusItem.Transform.RotateAround(m_focusItem.GetCenter(), m_focusItem.Transform.up, m_yawRotAngle);
            m_focusItem.Transform.RotateAround(m_focusItem.GetCenter(), m_itemCameraController.Transform.right, m_pitchRotAngle);
        }
    }
}
