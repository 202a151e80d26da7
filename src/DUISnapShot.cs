/*
 * Captures the screen into a PNG, hands it to a download notification, and plays a white flash
 * that fades over flashTime. TakeSnapShot starts Process, which hides the UI, cursor, grid,
 * tooltip and overlay canvas, waits for the frame to end, and reads pixels through
 * ScreenBufferToTexture. It then shows the notification and waits for Update to finish the flash
 * before restoring what it hid. With the background off, the image takes its alpha from a
 * silhouette render, for which ReplaceShaders swaps material shaders and records the originals for
 * restoration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LORREDOR.UI.Interface;

public class DUISnapShot : MonoBehaviour
{

    private static DUISnapShot onlyInstance;
    /// <summary>
    /// Finds the scene's DUISnapShot on first access and caches it; if none exists, it logs an
    /// error and returns null.
    /// </summary>
    public static DUISnapShot Instance
    {
        get
        {
            if (onlyInstance == null)
            {
                onlyInstance = FindObjectOfType( typeof(DUISnapShot) ) as DUISnapShot;
                if (onlyInstance == null) Debug.LogError("Could not locate a UISnapShot object. You have to have exactly one DUILibrary in the scene.");
            }

            return onlyInstance;
        }
    }


    public string relativeUrl = "/data/file/forcedownloaddata";
    /// <summary>
    /// Process replaces '#' with the current index, so the third capture is named
    /// display_snapshot_3.png; Start reassigns this same value, overriding any inspector setting.
    /// </summary>
    public string snapShotFileName = "display_snapshot_#.png";
    private int _snapShotIndex = 1;
    
    //flash parameters
    public float flashTime = 0.5f;
    /// <summary>
    /// An alpha of -1 marks a flash that was just requested; Update turns it into 1 on the next
    /// frame and then fades it.
    /// </summary>
    public Color flashColor = Color.white;
    private Texture2D _flashTexture;
    private bool _startFlash = false;
    private bool _flashDone = false;
    
    private Texture2D _texture;
    private Texture2D _receivedTexture;

    /// <summary>
    /// Holds a material's shader and render queue from before the silhouette swap, so both can be
    /// put back afterwards.
    /// </summary>
    private class ShaderInfo
    {
        public Shader shader;
        public int renderQueue;

        public ShaderInfo(Material material)
        {
            shader = material.shader;
            renderQueue = material.renderQueue;
        }
    }
    
    /// <summary>
    /// Keyed by shared material, so a material used by several renderers is recorded and swapped
    /// once; emptied after each restore.
    /// </summary>
    private Dictionary<Material, ShaderInfo> _materialsReplacedShaders;

    void Start()
    {
        _materialsReplacedShaders = new Dictionary<Material, ShaderInfo>();
        
        snapShotFileName = "display_snapshot_#.png";
        flashColor.a = -1;
        // A plain white texture; the flash color and fading alpha come from the GUI.color tint in
        // OnGUI.
        _flashTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                _flashTexture.SetPixel(i, j, Color.white);
            }
        }
        _flashTexture.Apply();
    }

    void Update()
    {
        // flash background
        if (_startFlash)
        {
            if (flashColor.a == -1)
            {
                flashColor.a = 1;
            }
            else
            {
                // Example: with flashTime 0.5 at 60 frames per second, alpha drops by about 0.033
                // per frame and reaches zero after roughly 30 frames; the next frame then marks
                // the flash done.
                if (flashColor.a > 0)
                {
                    flashColor.a -= Time.deltaTime / flashTime;
                }
                else
                {
                    _flashDone = true;
                    _startFlash = false;
                }
            }
        }
    }

    void OnGUI()
    {
        // background flash
        if (_startFlash) {
            // OnGUI also runs for layout and input events, so drawing only on Repaint draws the
            // overlay once per frame.
            if (Event.current.type.Equals(EventType.Repaint)) {
                GUI.color = flashColor;
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _flashTexture);
            }
        }
    }
    
    public void TakeSnapShot()
    {
        StartCoroutine(Process());
    }

    IEnumerator Process()
    {
        // take snapshot
        _startFlash = false;
        // Cleared so the wait loop below ends only on this capture's flash.
        _flashDone = false;

        //hide main UI
        UIMainController.Instance.uiEnabled.Value = false;

        //hide cursor
        UIMainController.Instance.Cursor.IsVisible = false;

        // Records whether the grid was on, so it is turned back on only in that case.
        bool wasGridShown = false;
        if (GraphicsManager.GetInstance().ShowGrid == true)
        {
            wasGridShown = true;
            GraphicsManager.GetInstance().ShowGrid = false;
        }
        
        UIMainController.Instance.TooltipController.EnableScenePickedItemInfoTooltip = false;

        //disable overlay canvas to avoid treating it in silhouette pass
        UIMainController.Instance.OverlayCanvas.enabled = false;

        // Waits until this frame has finished rendering, so the pixel reads that follow copy a
        // completed frame buffer.
        yield return new WaitForEndOfFrame();
        yield return StartCoroutine(ScreenBufferToTexture());
        byte[] data = _texture.EncodeToPNG();

        //re enable the overlay to display the notification
        UIMainController.Instance.OverlayCanvas.enabled = true;
        NotificationManagerDownload notif = NotificationFactory.NotificationController.DisplayNotification(new NotificationDataDownload("guideline.3d.notification.snapshot",null, snapShotFileName.Replace("#", _snapShotIndex.ToString()), data), NotificationSkin.Download, true, transform.GetSiblingIndex()) as NotificationManagerDownload;
        notif.FinishedExportType = ExportType.SNAPSHOT;

        _startFlash = true;
        flashColor.a = -1;

        // until _flashDone, wait here
        while (_flashDone == false)
        {
            yield return null;
        }

        // show cursor
        UIMainController.Instance.Cursor.IsVisible = true;

        // show main UI
        UIMainController.Instance.uiEnabled.Value = true;

        if (wasGridShown == true)
        {
            GraphicsManager.GetInstance().ShowGrid = true;
        }
    
        UIMainController.Instance.TooltipController.EnableScenePickedItemInfoTooltip = true;

        // Incremented only after a full run, so the next capture gets the next number.
        _snapShotIndex++;
    }

    /// <summary>
    /// Walks the node tree depth first and gives each shared material not yet recorded the
    /// replacing shader, saving its original first. Because shared materials are changed, every
    /// renderer using them is affected until the restore loop. Children must be non-null.
    /// </summary>
    private void ReplaceShaders(Node node, Shader replacingShader)
    {
        List<NodeObject> nodeObjects = node.NodeObjects;
        if (nodeObjects != null && nodeObjects.Count > 0)
        {
            for (int i = 0; i < nodeObjects.Count; ++i)
            {
                NodeObject nodeObject = nodeObjects[i];
                if (nodeObject.Renderer != null)
                {
                    Material[] materials = nodeObject.Renderer.sharedMaterials;
                    if (materials != null && materials.Length > 0)
                    {
                        for (int j = 0; j < materials.Length; ++j)
                        {
                            Material material = materials[j];
                            if (!_materialsReplacedShaders.ContainsKey(material))
                            {
                                _materialsReplacedShaders.Add(material, new ShaderInfo(material));
                                material.shader = replacingShader;                                
                            }
                        }
                    }
                }
            }
        }

        List<Node> children = node.Children;
        if (children.Count > 0)
        {
            for (int i = 0; i < children.Count; ++i)
            {
                ReplaceShaders(children[i], replacingShader);
            }
        }
    }

    /// <summary>
    /// Reads the screen into _texture and reallocates it when the screen size or the needed format
    /// changes: RGB24 while the background is shown, ARGB32 with a transparent background
    /// otherwise. For example, a 1920 by 1080 screen with the background off gets a 1920 by 1080
    /// ARGB32 texture.
    /// </summary>
    IEnumerator ScreenBufferToTexture()
    {
        int width = Screen.width;
        int height = Screen.height;

        bool background = GraphicsManager.GetInstance().ShowBackground;

        // setup format
        if (_texture == null || _texture.width != width || _texture.height != height || (background == true && _texture.format != TextureFormat.RGB24) || (background == false && _texture.format != TextureFormat.ARGB32))
            _texture = new Texture2D(width, height, (background == true) ? TextureFormat.RGB24 : TextureFormat.ARGB32, false);

        if (_texture.format == TextureFormat.ARGB32)
        {
            //renders selection silhouette
            bool aoIsActive = false;
            // Image effects are switched off, and a frame end is awaited, before the silhouette
            // render.
            PostProcessingSwitch ppSwitch = FindObjectOfType<PostProcessingSwitch>();
            if (ppSwitch != null)
            {
                aoIsActive = ppSwitch.imageFxActivated;
                ppSwitch.imageFxActivated = false;
                yield return new WaitForEndOfFrame();
            }
            
            ReplaceShaders(SceneManager.GetInstance().GetRootNode(), GraphicsManager.GetInstance().m_silhouetteShader);
            // The manual render draws the scene with silhouette shaders, and ReadPixels copies it
            // into a separate texture.
            CameraController.Main.Camera.Render();
            Texture2D silhouetteTexture = new Texture2D(_texture.width, _texture.height, TextureFormat.ARGB32, false);
            silhouetteTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
            silhouetteTexture.Apply();
            
            // Puts back every recorded shader and queue, then renders again with the normal
            // materials.
            foreach (KeyValuePair<Material, ShaderInfo> pair in _materialsReplacedShaders)
            {
                pair.Key.shader = pair.Value.shader;
                pair.Key.renderQueue = pair.Value.renderQueue;
            }
            _materialsReplacedShaders.Clear();
            CameraController.Main.Camera.Render();           

            // Restores the previous image effect state and waits for a frame end before the normal
            // image is read.
            if (ppSwitch != null)
            {
                ppSwitch.imageFxActivated = aoIsActive;
                yield return new WaitForEndOfFrame();
            }

            _texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
            _texture.Apply();
            for (int i = 0; i < _texture.width; ++i)
            {
                for (int j = 0; j < _texture.height; ++j)
                {
                    Color color = _texture.GetPixel(i, j);
                    Color colorS = silhouetteTexture.GetPixel(i, j);
                    // Near-black silhouette pixels become fully transparent, and the others take
                    // the silhouette's alpha: a silhouette red of 0.002 clears the pixel, while
                    // red 0.8 with alpha 1 keeps it opaque.
                    if (colorS.r < 0.005f)
                    {
                        color.a = 0;
                    }
                    else
                    {
                        color.a = colorS.a;
                    }                        
                    _texture.SetPixel(i, j, color);
                }
            }
            _texture.Apply();

            //renders canvas description in texture
            if (CanvasCameraController.Instance != null)
            {
                // Copies the composited texture into a temporary render target, renders the canvas
                // camera into it, and reads the result back, since ReadPixels reads from the
                // active render texture.
                RenderTexture renderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
                RenderTexture.active = renderTexture;
                Graphics.Blit(_texture, renderTexture);
                Logger.Log("Render canvas on screenshot texture\n"); // feedback
                Camera canvasCamera = CanvasCameraController.Instance.Camera;
                canvasCamera.targetTexture = renderTexture;
                canvasCamera.Render();
                canvasCamera.targetTexture = null;
                _texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
                _texture.Apply();
                RenderTexture.active = null;
                RenderTexture.ReleaseTemporary(renderTexture);
            }

            // The silhouette texture is created on every call, so it is destroyed here.
            Destroy(silhouetteTexture);
        }
        else
        {
            _texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
            _texture.Apply();
        }
    }
}
