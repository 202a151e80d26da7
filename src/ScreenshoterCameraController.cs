/*
 * Renders the camera view to a PNG file, either in one pass or as a grid of tiles that an external
 * magick command stitches together. TakeScreenshot stores the request and starts a coroutine.
 * ShootFullFrame renders at four times the size per axis, downsamples with a shader, draws the UI
 * camera on top and writes the file. The tiled path runs InitTiledShootFrame, then chains
 * ShootNextTile, ShootTile and RenderTile, giving each tile an off-centre projection cut from the
 * near-plane rectangle. When the last tile is done, a flag lets Update call FinishShootTiles,
 * which runs batch files, restores HUD state and invokes the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using LORREDOR.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

/// <summary>
/// The request, tile counters and command builders live in instance fields that each TakeScreenshot
/// call overwrites, so overlapping captures would mix their state.
/// </summary>
public class ScreenshoterCameraController : AnimatedCameraController
{
    /// <summary>
    /// Shader used by Graphics.Blit to shrink a supersampled render; its _duv vector receives the
    /// texel sizes of source and target.
    /// </summary>
    public Shader m_downSample4xShader;
    /// <summary>
    /// Largest width and height rendered in a single pass, and the side of each square tile; with
    /// 1024, a 3000x1500 blueprint is split into 3 by 2 tiles.
    /// </summary>
    public int m_screenshotMaxRTsize = 1024;

    private int m_frameWidth;
    private int m_frameHeight;
    private string m_screenshotPath;
    private string m_screenshotDirectory;
    private string m_screenshotName;
    private bool m_preserveAlpha;
    /// <summary>
    /// Receives true and null on success, or false and an error message.
    /// </summary>
    private Action<bool, string> _onScreenshotDoneCallback;

    private Camera m_uiCamera;

    /// <summary>
    /// Near-plane rectangle and tile size of the main camera and, when a canvas camera exists, of
    /// the UI camera, filled by ComputeSplittedScreenshotCameraData.
    /// </summary>
    private SplittedScreenshotCameraData m_viewCameraData;
    private SplittedScreenshotCameraData m_uiCameraData;
    /// <summary>
    /// UI camera projection saved before tiling and written back in FinishShootTiles, because
    /// SetupTileProjection overwrites it for every tile.
    /// </summary>
    private Matrix4x4 m_uiCameraProjectionMatrix;

    private int m_tilesCountX;
    private int m_tilesCountY;
    /// <summary>
    /// One reusable CPU texture that receives each downsampled tile before PNG encoding.
    /// </summary>
    private Texture2D m_tileTexture;
    /// <summary>
    /// Side of the tile render target, S_MSAA_SAMPLES times m_screenshotMaxRTsize, so 4096 for
    /// 1024.
    /// </summary>
    private int m_superSampledScreenshotMaxRTsize;

    private Material m_downSample4xMaterial;

#pragma warning disable 414
    private RenderTexture m_tileRenderTexture;

    /// <summary>
    /// Batch text that composites tiles with magick; it is built by InitTiledShootFrame,
    /// RenderTile, ShootNextTile and AddCmdMergeLastImages, in that order.
    /// </summary>
    private StringBuilder m_convertCmdString = null;
    /// <summary>
    /// Collects a del line for every tile PNG, written out by DeleteTiles.
    /// </summary>
    private StringBuilder m_deleteCmdString = null;

    /// <summary>
    /// Index of the tile being rendered: X counts columns left to right, Y counts rows top to
    /// bottom. X starts at -1 so the first ShootNextTile lands on 0.
    /// </summary>
    private int m_renderingTileX;
    private int m_renderingTileY;
#pragma warning restore 414
    /// <summary>
    /// UtcNow ticks at request time. Elapsed ticks divided by 10000 give milliseconds and then by
    /// 1000 give seconds, so 25,000,000 ticks log as 2.5 s.
    /// </summary>
    private long m_screenshotStartTime;

    /// <summary>
    /// Supersampling factor per axis: frames render at 4x width and 4x height, i.e. 16 rendered
    /// pixels for each output pixel, before downsampling.
    /// </summary>
    private static int S_MSAA_SAMPLES = 4;

    private const int TIMEOUT_TILED_RENDERING = 1;

    /// <summary>
    /// Set by ShootNextTile when the rows run out; Update consumes it so FinishShootTiles runs from
    /// Update rather than inside the tile coroutine chain.
    /// </summary>
    private bool m_hasFinished;

    protected override void Awake()
    {
        base.Awake();

        m_transform = transform;
        m_camera = GetComponent<Camera>();

        m_superSampledScreenshotMaxRTsize = S_MSAA_SAMPLES * m_screenshotMaxRTsize;

        // Without the shader only an error is logged and the material stays null.
        if (m_downSample4xShader != null)
        {
            m_downSample4xMaterial = new Material(m_downSample4xShader);
        }
        else
        {
            Logger.LogError("Down sample 4x shader is undefined\n");
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Records the request, then chooses the capture path. Only Blueprint and Screenshot jobs
    /// larger than m_screenshotMaxRTsize on either side are tiled: 2048x800 tiles, 1024x1024 does
    /// not. Every other job type takes the full-frame path at any size.
    /// </summary>
    public void TakeScreenshot(int width, int height, string screenshotPath, bool preserveAlpha, Action<bool, string> onDoneCallback)
    {
        Logger.Log("ScreenshoterCameraController.TakeScreenshot  width : " + width.ToString() + "  height : " + height.ToString() + "\n");

        m_frameWidth = width;
        m_frameHeight = height;
        m_screenshotPath = screenshotPath;
        m_preserveAlpha = preserveAlpha;
        _onScreenshotDoneCallback = onDoneCallback;

        m_screenshotStartTime = DateTime.UtcNow.Ticks;

        if (ScreenshoterManager.GetInstance().JobType == JobType.Blueprint ||
            ScreenshoterManager.GetInstance().JobType == JobType.Screenshot)
        {
            if (width <= m_screenshotMaxRTsize && height <= m_screenshotMaxRTsize)
            {
                StartCoroutine(ShootFullFrame());
            }
            else
            {
                StartCoroutine(InitTiledShootFrame());
            }
        }
        else
        {
            StartCoroutine(ShootFullFrame());
        }
    }

    IEnumerator ShootFullFrame()
    {
        // This frame-sized target is assigned first and held over two frame ends so the camera
        // renders into it before the supersampled pass; it is released after that pass.
        RenderTexture originalRenderTexture = RenderTexture.GetTemporary(m_frameWidth, m_frameHeight, 16, RenderTextureFormat.Default);
        m_camera.targetTexture = originalRenderTexture;

        //Wait to force the camera to render its targeted texture
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        //Disable all the canvas to prevent drawing the nodes without protection
        if (CanvasCameraController.Instance != null)
        {
            // HUD notes and star icons are hidden during the supersampled world render and turned
            // back on only for the UI pass below.
            HUDNoteV2Manager.Instance.AllNotesEnabled = false;
            HUDStarItemIconsController.Instance.AllIconsEnabled = false;
        }

        // For a 1920x1080 request this gives 7680x4320.
        int superSampledWidth = S_MSAA_SAMPLES * m_frameWidth;
        int superSampledHeight = S_MSAA_SAMPLES * m_frameHeight;

        RenderTexture superSampledRenderTexture = RenderTexture.GetTemporary(superSampledWidth, superSampledHeight, 24, RenderTextureFormat.Default);
        superSampledRenderTexture.filterMode = FilterMode.Point;
        m_camera.targetTexture = superSampledRenderTexture;

        // Ruler lines are updated right before the manual render so the capture shows their
        // current state.
        HUDRuler.UpdateAndDrawAllLinesNow();
        m_camera.Render();

        yield return new WaitForEndOfFrame();

        m_camera.targetTexture = null;
        RenderTexture.ReleaseTemporary(originalRenderTexture);

        RenderTexture compactedRenderTexture = RenderTexture.GetTemporary(m_frameWidth, m_frameHeight, 0, RenderTextureFormat.Default);

        // _duv holds the source texel size in xy and the target texel size in zw, e.g. 1/7680,
        // 1/4320, 1/1920, 1/1080.
        m_downSample4xMaterial.SetVector("_duv",
            new Vector4(1.0f / (superSampledWidth), 1.0f / (superSampledHeight), 1.0f / m_frameWidth, 1.0f / m_frameHeight));

        GL.sRGBWrite = true;
        Graphics.Blit(superSampledRenderTexture, compactedRenderTexture, m_downSample4xMaterial);

        //Render canvas
        if (CanvasCameraController.Instance != null)
        {
            Logger.Log("Render canvas on downsampled texture\n");

            // The UI camera draws straight onto the downsampled image at output resolution, using
            // the project UI shader if it is found and its own shaders otherwise.
            Camera uiCamera = CanvasCameraController.Instance.Camera;
            uiCamera.targetTexture = compactedRenderTexture;
            HUDNoteV2Manager.Instance.AllNotesEnabled = true;
            HUDStarItemIconsController.Instance.AllIconsEnabled = true;

            var uiRenderShader = Shader.Find("UI/DefaultLORREDOR");
            if (uiRenderShader != null)
            {
                uiCamera.RenderWithShader(uiRenderShader, null);
            }
            else
            {
                Debug.LogWarning("Could not find UI/DefaultLORREDOR shader. Rendering UI with default Unity shader");
                uiCamera.Render();
            }

            uiCamera.targetTexture = null;
        }

        // RGBAHalf keeps an alpha channel when preserveAlpha is set; RGB24 drops it.
        TextureFormat readPixelsTextureFormat = TextureFormat.RGBAHalf;
        if (!m_preserveAlpha)
        {
            readPixelsTextureFormat = TextureFormat.RGB24;
        }

        Texture2D finalTexture = new Texture2D(m_frameWidth, m_frameHeight, readPixelsTextureFormat, false);
        // ReadPixels copies from RenderTexture.active, so the compacted texture must be made
        // active before the call.
        RenderTexture.active = compactedRenderTexture;
        finalTexture.ReadPixels(new Rect(0, 0, m_frameWidth, m_frameHeight), 0, 0, false);
        finalTexture.Apply();
        RenderTexture.ReleaseTemporary(compactedRenderTexture);

        // A write failure is reported through the callback instead of thrown; the temporaries
        // below are released either way.
        string errorMessage = null;
        bool success = true;
        try
        {
            File.WriteAllBytes(m_screenshotPath, finalTexture.EncodeToPNG());
        }
        catch (Exception e)
        {
            errorMessage = "Could not save image to " + m_screenshotPath + ": " + e.Message + "\n" + e.StackTrace;
            success = false;
        }

        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(superSampledRenderTexture);
        Destroy(finalTexture);

        if (errorMessage == null)
        {
            float generatingTime = (DateTime.UtcNow.Ticks - m_screenshotStartTime) / 10000L / 1000F;
            Logger.Log("Screenshot generated in " + generatingTime.ToString() + " seconds.\n");
        }

        // Invoked once per full-frame capture, after all temporaries are released; the duration is
        // logged only when the write succeeded.
        _onScreenshotDoneCallback?.Invoke(success, errorMessage);
    }

    /// <summary>
    /// One tile step: set the projections for the current tile, then render it; RenderTile
    /// continues the chain.
    /// </summary>
    void ShootTile()
    {
        SetupTileProjection();

        StartCoroutine(RenderTile());
    }

    /// <summary>
    /// Narrows the frustum to the current tile by cutting the stored near-plane rectangle. With
    /// tile size s and origin (ox, oy), tile (x, y) spans left ox + x*s.x to right ox + (x+1)*s.x,
    /// and top oy - y*s.y down to oy - (y+1)*s.y. Tile (0,0) is the top-left corner. When the width
    /// is not a multiple of the tile size, the last column extends past the frame edge, and the
    /// magick canvas crops that overhang.
    /// </summary>
    void SetupTileProjection()
    {
        HUDRuler.UpdateAndDrawAllLinesNow();

        float top = m_viewCameraData.topLeftOrigin.y - m_renderingTileY * m_viewCameraData.nearClipPlaneTileSize.y;
        float bottom = m_viewCameraData.topLeftOrigin.y - (m_renderingTileY + 1) * m_viewCameraData.nearClipPlaneTileSize.y;
        float left = m_viewCameraData.topLeftOrigin.x + m_renderingTileX * m_viewCameraData.nearClipPlaneTileSize.x;
        float right = m_viewCameraData.topLeftOrigin.x + (m_renderingTileX + 1) * m_viewCameraData.nearClipPlaneTileSize.x;

        Matrix4x4 projectionMatrix = Matrix4x4.identity;

        // Near and far come from the stored data, so the clip range matches the camera as it was
        // in InitTiledShootFrame.
        if (m_camera.orthographic)
        {
            projectionMatrix = MiscUtils.BuildOrthographicProjectionMatrix(left,
                                                            right,
                                                            bottom,
                                                            top,
                                                            m_viewCameraData.near,
                                                            m_viewCameraData.far);
        }
        else
        {
            projectionMatrix = MiscUtils.BuildPerspectiveProjectionMatrix(left,
                                                            right,
                                                            bottom,
                                                            top,
                                                            m_viewCameraData.near,
                                                            m_viewCameraData.far);
        }

        m_camera.projectionMatrix = projectionMatrix;

        // The UI camera gets the matching sub-frustum from its own data, so UI elements line up
        // with the world tile.
        if (m_uiCamera != null)
        {
            top = m_uiCameraData.topLeftOrigin.y - m_renderingTileY * m_uiCameraData.nearClipPlaneTileSize.y;
            bottom = m_uiCameraData.topLeftOrigin.y - (m_renderingTileY + 1) * m_uiCameraData.nearClipPlaneTileSize.y;
            left = m_uiCameraData.topLeftOrigin.x + m_renderingTileX * m_uiCameraData.nearClipPlaneTileSize.x;
            right = m_uiCameraData.topLeftOrigin.x + (m_renderingTileX + 1) * m_uiCameraData.nearClipPlaneTileSize.x;

            if (m_uiCamera.orthographic)
            {
                projectionMatrix = MiscUtils.BuildOrthographicProjectionMatrix(left,
                                                                right,
                                                                bottom,
                                                                top,
                                                                m_uiCameraData.near,
                                                                m_uiCameraData.far);
            }
            else
            {
                projectionMatrix = MiscUtils.BuildPerspectiveProjectionMatrix(left,
                                                                right,
                                                                bottom,
                                                                top,
                                                                m_uiCameraData.near,
                                                                m_uiCameraData.far);
            }

            m_uiCamera.projectionMatrix = projectionMatrix;
        }
    }

    /// <summary>
    /// Renders the tile at the supersampled size and downsamples it to m_screenshotMaxRTsize. It
    /// then draws the UI on top, saves the result as x-y.png in the screenshot directory and
    /// appends its placement to the magick command before moving on.
    /// </summary>
    IEnumerator RenderTile()
    {
        m_camera.targetTexture = m_tileRenderTexture;

        m_camera.Render();

        yield return new WaitForEndOfFrame();

        m_camera.targetTexture = null;
        // The projection is reset after the render; SetupTileProjection sets it again for the next
        // tile.
        m_camera.ResetProjectionMatrix();

        RenderTexture downSampledRenderTexture = RenderTexture.GetTemporary(m_screenshotMaxRTsize, m_screenshotMaxRTsize,
                                                                            0, RenderTextureFormat.Default);

        //Downsample render
        m_downSample4xMaterial.SetVector("_duv",
            new Vector4(1.0f / (m_superSampledScreenshotMaxRTsize), 1.0f / (m_superSampledScreenshotMaxRTsize), 1.0f / m_screenshotMaxRTsize, 1.0f / m_screenshotMaxRTsize));

        GL.sRGBWrite = true;
        Graphics.Blit(m_tileRenderTexture, downSampledRenderTexture, m_downSample4xMaterial);

        // The UI camera keeps its tile projection from SetupTileProjection until FinishShootTiles
        // restores the saved one.
        if (m_uiCamera != null)
        {
            m_uiCamera.targetTexture = downSampledRenderTexture;
            m_uiCamera.Render();
            m_uiCamera.targetTexture = null;
        }

        RenderTexture.active = downSampledRenderTexture;
        m_tileTexture.ReadPixels(new Rect(0, 0, m_screenshotMaxRTsize, m_screenshotMaxRTsize), 0, 0, false);
        m_tileTexture.Apply();
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(downSampledRenderTexture);

        // Tile (2,0) becomes 2-0.png, used both in the composite command and in its del line.
        string fileName = m_renderingTileX.ToString() + "-" + m_renderingTileY.ToString() + ".png";
        string fullPath = m_screenshotDirectory + fileName;

        //Write into file and .bat cmd
        try
        {
            File.WriteAllBytes(fullPath, m_tileTexture.EncodeToPNG());
        }
        catch (Exception e)
        {
            // A failed write is only logged; the tile is still added to the commands and the chain
            // continues.
            Logger.LogError("Could not save tile image " + fullPath + ": " + e.Message);
        }

        // With several columns, a tile goes into its row strip at +x*size+0, e.g. 1-0.png at
        // +1024+0. With a single column it goes straight into the full image at +0+y*size.
        m_convertCmdString.Append(fileName);
        m_convertCmdString.Append(" -geometry +");
        m_convertCmdString.Append(m_renderingTileX * m_screenshotMaxRTsize);

        m_convertCmdString.Append("+" +
          (m_tilesCountX > 1 ? "0" : (m_renderingTileY * m_screenshotMaxRTsize).ToString()));
        m_convertCmdString.Append(" -composite ");
        m_deleteCmdString.AppendLine("del " + fileName);

        // Each tile starts the next step as a new coroutine, forming a chain rather than a loop.
        StartCoroutine(ShootNextTile());
    }

    /// <summary>
    /// Prepares tiled rendering: counts tiles, allocates the supersampled tile target and the CPU
    /// texture, and computes near-plane data for both cameras. It then splits the output path,
    /// opens the first magick command, hides HUD overlays and starts the tile chain.
    /// </summary>
    IEnumerator InitTiledShootFrame()
    {
        //wait 2 seconds to recover from the loading overhead
        yield return new WaitForSeconds(2.0f);

        // Ceiling division: 3000x1500 with 1024 gives 3 columns and 2 rows.
        m_tilesCountX = Mathf.CeilToInt((float)m_frameWidth / (float)m_screenshotMaxRTsize);
        m_tilesCountY = Mathf.CeilToInt((float)m_frameHeight / (float)m_screenshotMaxRTsize);

        int nbTiles = m_tilesCountX * m_tilesCountY;
        // The manager's countdown, if present, is given the tile count and a label;
        // FinishShootTiles updates it again for stitching.
        ScreenshoterManager.GetInstance().ForceQuitCountdown?.Update(nbTiles, "Tiled shoot frame timeout");

        //Texture pour chaque tuile rendu
        m_tileRenderTexture = RenderTexture.GetTemporary(
            m_superSampledScreenshotMaxRTsize, m_superSampledScreenshotMaxRTsize, 24, RenderTextureFormat.Default);

        m_viewCameraData = new SplittedScreenshotCameraData();
        ComputeSplittedScreenshotCameraData(m_camera, m_viewCameraData);

        //On check si la camera canvas existe pour set la projection pour chaque tuile
        if (CanvasCameraController.Instance != null)
        {
            m_uiCamera = CanvasCameraController.Instance.Camera;
            m_uiCameraProjectionMatrix = m_uiCamera.projectionMatrix;
            m_uiCameraData = new SplittedScreenshotCameraData();
            ComputeSplittedScreenshotCameraData(m_uiCamera, m_uiCameraData);
        }

        // The path is split at the last backslash. D:\renders\plan.png gives directory
        // D:\renders\, whose trailing separator later concatenations rely on, and name plan.png.
        int imageNameStartIndex = m_screenshotPath.LastIndexOf('\\');

        if (imageNameStartIndex < 0)
        {
            Logger.LogError("Unable to extract image directory path!\n");
            yield return null;
        }

        m_screenshotDirectory = m_screenshotPath.Substring(0, imageNameStartIndex + 1);
        m_screenshotName = m_screenshotPath.Substring(imageNameStartIndex + 1);

        // cd /D changes the drive as well as the folder, so relative tile names resolve in the
        // screenshot directory.
        m_convertCmdString = new StringBuilder("cd /D \"" + m_screenshotDirectory + "\"\n");

        // The first canvas is a transparent row strip of frameWidth x m_screenshotMaxRTsize when
        // there are several columns, otherwise the whole image, e.g. 3000x1024 or 800x3000.
        m_convertCmdString.Append("magick -size ");
        m_convertCmdString.Append(m_frameWidth);
        m_convertCmdString.Append("x");
        //Si image qui dépasse pas du screenshotMaxRTsize alors on fixe le heigh de l'image comme ça on montage horizontalement
        m_convertCmdString.Append(m_tilesCountX > 1 ? m_screenshotMaxRTsize : m_frameHeight);
        m_convertCmdString.Append(" xc:none ");

        m_deleteCmdString = new StringBuilder();

        TextureFormat readPixelsTextureFormat = TextureFormat.RGBAHalf;

        if (!m_preserveAlpha)
        {
            readPixelsTextureFormat = TextureFormat.RGB24;
        }

        //Texture readpixel par tuile pour la tosser direct
        m_tileTexture = new Texture2D(m_screenshotMaxRTsize, m_screenshotMaxRTsize, readPixelsTextureFormat, false);

        m_renderingTileX = -1;
        m_renderingTileY = 0;

        //Wait to force the camera to render its targeted texture
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        HUDNoteV2Manager.Instance.AllNotesEnabled = false;
        HUDStarItemIconsController.Instance.AllIconsEnabled = false;

        // Each star icon component is also disabled individually, and FinishShootTiles re-enables
        // them the same way.
        List<HUDStarItemIcon> allStarIcons = HUDStarItemIconsController.Instance.GetAllStarIcons();
        if (allStarIcons != null && allStarIcons.Count > 0)
        {
            for (var i = 0; i < allStarIcons.Count; ++i)
            {
                allStarIcons[i].enabled = false;
            }
        }

        Logger.Log("### Screenshoter start tiled render: " +
                      m_tilesCountX.ToString() + " x " + m_tilesCountY.ToString() + " \n");

        StartCoroutine(ShootNextTile());
    }

    /// <summary>
    /// Advances to the next tile in row-major order. Past the last column, X wraps to 0; with
    /// several columns the row command is then closed with the strip name y.png, and a new strip
    /// canvas opens unless this was the last row. For 3x2 tiles the order is 0-0, 1-0, 2-0, strip
    /// 0.png, 0-1, 1-1, 2-1, strip 1.png, then the finish flag.
    /// </summary>
    IEnumerator ShootNextTile()
    {
        yield return new WaitForEndOfFrame();

        ++m_renderingTileX;

        if (m_renderingTileX >= m_tilesCountX)
        {
            m_renderingTileX = 0;

            //Start another magick row x cmd
            if (m_tilesCountX > 1)
            {
                //Add line to merge last tiled images
                m_convertCmdString.AppendLine(m_renderingTileY.ToString() + ".png");

                //magick -size Wx(H/tileH)*tileH crop
                if (m_renderingTileY < m_tilesCountY - 1)
                {
                    m_convertCmdString.Append("magick -size ");
                    m_convertCmdString.Append(m_frameWidth);
                    m_convertCmdString.Append("x");
                    m_convertCmdString.Append(m_screenshotMaxRTsize);
                    m_convertCmdString.Append(" xc:none ");
                }
            }

            ++m_renderingTileY;
        }

        if (m_renderingTileY < m_tilesCountY)
        {
            ShootTile();
        }
        else
        {
            m_hasFinished = true;
        }
    }

    /// <summary>
    /// Finishing is picked up here on a frame after the flag is set; the flag is cleared first so
    /// finishing runs once per capture.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (m_hasFinished)
        {
            m_hasFinished = false;

            FinishShootTiles();
        }
    }

    /// <summary>
    /// With several columns, a final magick command stacks strip y at +0+y*size on a frameWidth x
    /// frameHeight canvas, e.g. 0.png at +0+0 and 1.png at +0+1024 for 3000x1500, cropping the last
    /// strip's overhang. The quoted output name then closes that command, or, with a single column,
    /// the one command that already holds every tile.
    /// </summary>
    void AddCmdMergeLastImages()
    {
        if (m_tilesCountX > 1)
        {
            m_convertCmdString.Append("\nmagick -size ");
            m_convertCmdString.Append(m_frameWidth);
            m_convertCmdString.Append("x");
            m_convertCmdString.Append(m_frameHeight);

            m_convertCmdString.Append(" xc:none ");

            for (int y = 0; y < m_tilesCountY; ++y)
            {
                m_convertCmdString.Append(y.ToString() + ".png");
                m_convertCmdString.Append(" -geometry +0+");
                m_convertCmdString.Append(y * m_screenshotMaxRTsize);
                m_convertCmdString.Append(" -composite ");
            }
        }

        //Always merge with the first imagyes with the good name
        m_convertCmdString.AppendLine("\"" + m_screenshotName + "\"");
    }

    /// <summary>
    /// Adds del lines for the row strips; RenderTile already listed the tile files. A single column
    /// produces no strips.
    /// </summary>
    void AddCmdDeleteTiles(string batFileName)
    {
        if (m_tilesCountX > 1)
        {
            for (int y = 0; y < m_tilesCountY; ++y)
            {
                m_deleteCmdString.AppendLine("del " + y.ToString() + ".png");
            }
        }
    }

    /// <summary>
    /// Overwrites the file with ASCII text; any failure is rethrown as a plain Exception carrying
    /// the message and stack trace.
    /// </summary>
    void WriteInBatFile(string batFileFullPath, string txt)
    {
        try
        {
            using (StreamWriter outputFile = new StreamWriter(batFileFullPath, false, Encoding.ASCII))
            {
                outputFile.WriteLine(txt);
            }
        }
        catch (Exception e)
        {
            throw new Exception("Could not create batchfile : " + e.Message + "\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// Runs the batch through the shell from the screenshot directory in a visible window and
    /// blocks until it exits, stalling the calling frame meanwhile. A non-zero exit code throws,
    /// every failure is rethrown with the batch name, and the process is disposed in all cases.
    /// </summary>
    void ExecuteBatch(string batFileName)
    {
        Process p = new Process();

        try
        {
            p.StartInfo.FileName = m_screenshotDirectory + batFileName;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.WorkingDirectory = m_screenshotDirectory;

            try
            {
                Logger.Log("Starting " + p.StartInfo.FileName);
                p.Start();

                long compositeStartTime = DateTime.UtcNow.Ticks;
                p.WaitForExit();

                var compositingTime = (DateTime.UtcNow.Ticks - compositeStartTime) / 10000L / 1000F;
                if (p.ExitCode != 0)
                {
                    throw new Exception("Composite.bat exited with errors! Exit code " + p.ExitCode);
                }

                Logger.Log(batFileName + " executed successfully after " + compositingTime.ToString() + " seconds!\n");
            }
            catch (Exception e)
            {
                throw new Exception("Error " + batFileName + ", exception : " + e);
            }
        }
        finally
        {
            p?.Dispose();
        }
    }

    /// <summary>
    /// The only success check is that the output file exists after compositing.
    /// </summary>
    private bool IsBluePrintWellGenerated()
    {
        if (!File.Exists(m_screenshotPath))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Order matters: the final merge text must be appended before the file is written, and the
    /// output check runs only after the batch has exited.
    /// </summary>
    void MergeLastImagesToGenerateBluePrint(string batFileName)
    {
        AddCmdMergeLastImages();
        WriteInBatFile(m_screenshotDirectory + batFileName, m_convertCmdString.ToString());
        ExecuteBatch(batFileName);

        if (!IsBluePrintWellGenerated())
        {
            throw new Exception("Fail generate blueprint png");
        }
    }

    /// <summary>
    /// Uses the same batch file name, so the deletion script overwrites the compositing script.
    /// </summary>
    void DeleteTiles(string batFileName)
    {
        AddCmdDeleteTiles(batFileName);
        WriteInBatFile(m_screenshotDirectory + batFileName, m_deleteCmdString.ToString());
        ExecuteBatch(batFileName);
    }

    /// <summary>
    /// Runs once after the last tile, from Update. A failed merge skips deletion and leaves the
    /// tile files in place, while the batch file is removed in finally either way. Afterwards tile
    /// resources are freed, HUD overlays return, the UI camera projection is restored and the
    /// callback gets the result.
    /// </summary>
    void FinishShootTiles()
    {
        int nbTiles = m_tilesCountX * m_tilesCountY;
        ScreenshoterManager.GetInstance().ForceQuitCountdown?.Update(nbTiles, "Stitching timeout");

        string batFileName = "composite.bat";

        bool success = true;
        string errorMessage = null;

        Logger.Log("### Screenshoter end tiled render\n");

        // The main camera goes back to its own projection and to the screen before the blocking
        // batch runs.
        m_camera.ResetProjectionMatrix();
        m_camera.targetTexture = null;

        try
        {
            MergeLastImagesToGenerateBluePrint(batFileName);
            DeleteTiles(batFileName);
        }
        catch (Exception e)
        {
            Debug.LogError("Error : " + e.Message);
            // Both command texts are logged so a failed batch can be reproduced by hand.
            Logger.Log("CMD CONVERT : " + m_convertCmdString?.ToString());
            Logger.Log("CMD DELETE : " + m_deleteCmdString?.ToString());

            //Set error and apply deleted convert
            success = false;
            errorMessage = e.Message;
        }
        finally
        {
            if (File.Exists(m_screenshotDirectory + batFileName))
            {
                try
                {
                    File.Delete(m_screenshotDirectory + batFileName);
                }
                catch (Exception e)
                {
                    Logger.LogError("Could not delete " + m_screenshotDirectory + batFileName + "!\n" + e.Message);
                }
            }
        }

        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(m_tileRenderTexture);

        Destroy(m_tileTexture);

        // Unlike the full-frame path, the duration is logged whether or not stitching succeeded.
        float generatingTime = (DateTime.UtcNow.Ticks - m_screenshotStartTime) / 10000L / 1000F;
        Logger.Log("Screenshot generated in " + generatingTime.ToString() + " seconds.\n");

        HUDNoteV2Manager.Instance.AllNotesEnabled = true;
        HUDStarItemIconsController.Instance.AllIconsEnabled = true;

        List<HUDStarItemIcon> allStarIcons = HUDStarItemIconsController.Instance.GetAllStarIcons();
        if (allStarIcons != null && allStarIcons.Count > 0)
        {
            for (var i = 0; i < allStarIcons.Count; ++i)
            {
                allStarIcons[i].enabled = true;
            }
        }

        if (m_uiCamera != null)
        {
            m_uiCamera.projectionMatrix = m_uiCameraProjectionMatrix;
        }

        _onScreenshotDoneCallback?.Invoke(success, errorMessage);
    }

    /// <summary>
    /// Measures the near-plane rectangle and the slice one tile covers. Height is
    /// 2*orthographicSize for orthographic cameras and otherwise 2*near*tan(fov/2), using
    /// m_camera.fieldOfView; width is height times the requested frame ratio. Example: near 0.3,
    /// fov 60, 3840x2160 gives height 0.346, width 0.616, tile 0.164 by 0.164, origin (-0.308,
    /// 0.173).
    /// </summary>
    private void ComputeSplittedScreenshotCameraData(Camera camera, SplittedScreenshotCameraData camData)
    {
        camData.near = camera.nearClipPlane;
        camData.far = camera.farClipPlane;

        Vector2 nearClipPlaneViewportSize = Vector2.zero;

        if (camera.orthographic)
        {
            nearClipPlaneViewportSize.y = 2 * camera.orthographicSize;
        }
        else
        {
            nearClipPlaneViewportSize.y =
                2 * camData.near * Mathf.Tan(Mathf.Deg2Rad * 0.5f * m_camera.fieldOfView);
        }

        float viewportRatio = (float)m_frameWidth / (float)m_frameHeight;
        nearClipPlaneViewportSize.x = viewportRatio * nearClipPlaneViewportSize.y;

        camData.nearClipPlaneTileSize.x =
            (float)m_screenshotMaxRTsize / (float)m_frameWidth * nearClipPlaneViewportSize.x;
        camData.nearClipPlaneTileSize.y =
            (float)m_screenshotMaxRTsize / (float)m_frameHeight * nearClipPlaneViewportSize.y;

        camData.topLeftOrigin.y = 0.5f * nearClipPlaneViewportSize.y;
        camData.topLeftOrigin.x = -0.5f * nearClipPlaneViewportSize.x;
    }

    /// <summary>
    /// Per-camera tiling values: clip planes, the size of one tile on the near plane, and the near
    /// plane's top-left corner relative to its centre.
    /// </summary>
    private class SplittedScreenshotCameraData
    {
        public float near;
        public float far;
        public Vector2 nearClipPlaneTileSize;
        public Vector2 topLeftOrigin;
    };
}
