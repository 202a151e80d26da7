/*
 * Runs a progressive Rove3D render of the scene and saves it as a PNG. Capture starts RenderView,
 * which stores the callback and runs StartRove: DoStart adds a RoveCamera to the main camera,
 * instantiates the RoveAPI prefab and finds the scene root, then Parse attaches RoveObject
 * components to the scene's renderers. RenderView then waits until the RoveCamera reaches the
 * requested render loop count and calls Screenshot to write the file. StopRove tears everything
 * down and reports success or failure through OnScreenshotDoneCallback, which is shared by the
 * whole session.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.IO;


namespace LORREDOR.UI
{
    public class RoveScreenshoter : MonoBehaviour
    {

        /// <summary>
        /// Assigned in Start, so GetInstance returns null until a RoveScreenshoter has started, and
        /// returns the most recently started one after that.
        /// </summary>
        private static RoveScreenshoter m_instance;
        /// <summary>
        /// StopRove invokes this at most once and then clears it, so later StopRove calls in the
        /// same session find it null.
        /// </summary>
        public Action<bool, string> OnScreenshotDoneCallback { get; set; }

        [SerializeField]
        private bool doRoveUpdate = true;
        [SerializeField]
        private RoveAPI rovePrefab;
        [SerializeField]
        private RoveMaterial floorMat;
        private GameObject _sceneRoot;
        private RoveAPI _rove;

        /// <summary>
        /// Show/hide packer debug textures
        /// </summary>
        [SerializeField]
        private bool drawDebugPacker = false;
        RoveCamera _cam;

        /// <summary>
        /// The renderer named "FloorObject" seen by AddToRove; Screenshot enables it briefly while
        /// removing the background.
        /// </summary>
        Renderer _floorObject;
        /// <summary>
        /// Packed texture to draw in debug mode (if drawDebugPacker is true)
        /// </summary>
        [SerializeField]
        private RoveTextureType debugPackerType = RoveTextureType.COLOR;
        [SerializeField]
        private bool parseNow;

        [SerializeField]
        private Color _backgroundColor = Color.white;

        public string RenderTime
        {
            get
            {
                // Reads like "250 (…)": the loop count, then the camera's time string in
                // parentheses.
                return _cam != null ? _cam.RenderLoopCount + " (" + _cam.RenderTimeString + ")" : "not rendering";
            }
        }
        /// <summary>
        /// Number of renderloop before we can start tweaking quality settings
        /// </summary>
        private const int FIRST_LOG_FRAME_NB = 100;
        /// <summary>
        /// Number of logs between first and last logged frame
        /// </summary>
        private const int NB_LOGS_PER_SHOOT = 5;

        public static RoveScreenshoter GetInstance()
        {
            return m_instance;
        }

        void Start()
        {
            m_instance = this;
            // A vSyncCount of 0 stops frames being capped to the display refresh rate, so render
            // loops are not throttled by vsync.
            QualitySettings.vSyncCount = 0;
        }

        void Update()
        {
            if (_cam)
            {
                _cam.doRoveUpdate = doRoveUpdate;
            }
            // The inspector flag triggers a parse; Parse clears it only after both of its checks
            // pass.
            if (parseNow)
            {
                Parse();
            }
        }

        void OnGUI()
        {
            if (drawDebugPacker && _rove)
            {
                RoveAPI.Instance.Packer.DrawForDebug(debugPackerType);
            }
        }

        void OnDrawGizmos()
        {
            if (drawDebugPacker && _rove)
            {
                RoveAPI.Instance.Packer.OnDrawGizmos(debugPackerType);
            }
        }

        /// <summary>
        /// Requires DoStart to have run first: without a RoveAPI instance or a scene root, the
        /// session is ended as a failure.
        /// </summary>
        private void Parse()
        {
            if (!_rove)
            {
                StartCoroutine(StopRove(false, "RoveScreenshoter cannot find RoveAPI!"));
                return;
            }

            if (_sceneRoot == null)
            {
                StartCoroutine(StopRove(false, "Couldn't find scene root.\n"));
                return;
            }

            parseNow = false;
            Logger.Log("Parsing scene for Rove3D\n");
            Renderer[] renderers = _sceneRoot.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
            {
                AddToRove(r);
            }
        }

        private IEnumerator StartRove()
        {
            DoStart();
            Parse();
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Teardown happens first; waiting for the end of the frame lets the Destroy calls take
        /// effect before the callback runs.
        /// </summary>
        private IEnumerator StopRove(bool success, string message)
        {
            DoStop();
            yield return new WaitForEndOfFrame();
            if (OnScreenshotDoneCallback != null)
            {
                OnScreenshotDoneCallback.Invoke(success, message);
                OnScreenshotDoneCallback = null;
            }
        }

        private void OnRoveError(string error)
        {
            StartCoroutine(StopRove(false, "Rove3D raycaster error : " + error + " \n"));
        }

        private void DoStart()
        {
            Logger.Log("Start Rove Raycaster\n");

            CameraController.Main.Camera.Render();
            _cam = CameraController.Main.gameObject.AddComponent<RoveCamera>();
            _cam.enabled = false;

            // Resets the static material map so each session starts without materials left from
            // the previous one.
            RoveObject.materials = new Dictionary<Material, RoveMaterial>();
            _rove = Instantiate(rovePrefab) as RoveAPI;
            _rove.OnRoveError += OnRoveError;
            _cam.image_exposure = 5f;

            // positions, rotations scale from camera are not taken in
            // account unless we flag hasChanged.
            CameraController.Main.transform.hasChanged = true;

            if (_sceneRoot == null)
            {
                // The scene root is cached, so the name lookup runs only in the first session that
                // needs it.
                _sceneRoot = GameObject.Find("-1");
            }
        }

        private void DoStop()
        {
            if (_rove)
            {
                _rove.OnRoveError -= OnRoveError;
                Destroy(_rove.gameObject);
                _rove.enabled = false;
            }
            Destroy(CameraController.Main.gameObject.GetComponent<RoveCamera>());
            RoveObject.materials = new Dictionary<Material, RoveMaterial>();
            // Removing every RoveObject matters because AddToRove skips renderers that already
            // have one; a later session would otherwise parse nothing.
            foreach (var obj in FindObjectsOfType<RoveObject>() as RoveObject[])
            {
                Destroy(obj);
            }
            _rove = null;
            _cam = null;

            FindObjectOfType<CameraController>().renderGraphicsManager = true;
        }

        private bool AddToRove(Renderer r)
        {
            // Disabled renderers, off-screen renderers, those already registered and HUD lines are
            // all left out of the render.
            if (!r.enabled || !r.isVisible || r.GetComponent<RoveObject>() != null || r.GetComponent<HUDLineRenderer>() != null)
                return false;
            RoveObject obj = r.gameObject.AddComponent<RoveObject>();
            if (r.name == "FloorObject")
            {
                _floorObject = r;
                obj.roveMaterials = new RoveMaterial[] { floorMat };
            }
            if (r.name.StartsWith("outline_"))
            {
                // Outline renderers get their materials adjusted only once the RoveObject reports
                // them ready.
                obj.OnMaterialsReady = ModifyFloorPlanMaterials;
            }
            return true;
        }

        private void ModifyFloorPlanMaterials(RoveObject r)
        {
            foreach (RoveMaterial rm in r.roveMaterials)
            {
                if (rm.name.ToLower().Contains("ceiling"))
                {
                    rm.color_alpha = 0; // We don't want ceiling line art
                }
                // Every material gets the thin, smooth coating, ceiling ones included.
                rm.coating_thickness = 0.05f;
                rm.coating_roughness = new Vector2(.05f, .05f);
                rm.UpdateRoveMaterial();
            }

        }

        public void Capture(string filename, Action<bool, string> onScreenshotDone, int renderCount = 1000)
        {
            StartCoroutine(RenderView(filename, renderCount, onScreenshotDone));
        }

        private void Screenshot(string filename)
        {
            // Output matches the Rove texture size: blit through the output material, remove the
            // background, read the pixels back, then encode to PNG.
            var screenshot = new Texture2D(_rove.rove_texture.width, _rove.rove_texture.height, TextureFormat.RGB24, false);
            RenderTexture rt = RenderTexture.GetTemporary(_rove.rove_texture.width, _rove.rove_texture.height, 1, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            RenderTexture.active = rt;

            //final fx: gamma correction, glossy fix, etc.
            _rove.output_material.SetFloat("flip", 1);
            // The flip value is set only for this blit and then reset, so the material is left as
            // it was.
            Graphics.Blit(_rove.rove_texture, _rove.output_material);
            _rove.output_material.SetFloat("flip", 0);

            // Remembers whether the floor was enabled, so it is restored after background removal.
            bool oldState = (_floorObject != null ? _floorObject.enabled : false);
            if(_floorObject)
                _floorObject.enabled = true;

            RenderTexture newRT = RoveImageFx.RemoveBackground(rt, _cam.gameObject.GetComponent<Camera>(), _backgroundColor);

            if (_floorObject != null)
                _floorObject.enabled = oldState;

            RenderTexture.ReleaseTemporary(rt);

            RenderTexture.active = newRT;
            screenshot.ReadPixels(new Rect(0, 0, _rove.rove_texture.width, _rove.rove_texture.height), 0, 0);
            screenshot.Apply();
            RenderTexture.active = null;
            Destroy(newRT);
            // The finally destroys the texture even if the write throws; the exception still
            // reaches RenderView's catch.
            try
            {
                var file = new FileInfo(filename);
                file.Directory.Create();
                File.WriteAllBytes(file.FullName, screenshot.EncodeToPNG());
                Logger.Log("HD render successfully saved to " + filename);
            }
            finally
            {
                Destroy(screenshot);
            }

        }

        private IEnumerator RenderView(string filename, int renderCount, Action<bool, string> onScreenshotDone)
        {
            yield return new WaitForEndOfFrame();

            this.OnScreenshotDoneCallback = onScreenshotDone;

            yield return StartCoroutine(StartRove());
            // DoStart flags the camera transform as changed; rendering is waited on only once that
            // flag is clear.
            while (_cam && _cam.transform.hasChanged)
                yield return new WaitForEndOfFrame();

            if (!_cam)
            {
                StartCoroutine(StopRove(false, "RoveCamera had been destroyed.\n"));
                yield break;
            }

            Logger.Log("Wait for render loop count to be = " + renderCount + "\n");

            // With renderCount 1000 the interval is 200, so estimates are logged at loops 100,
            // 200, 400, 600 and 800.
            int logFrameInterval = Mathf.RoundToInt(renderCount / (float)NB_LOGS_PER_SHOOT);
            while (_cam && _cam.RenderLoopCount < renderCount)
            {
                if (_cam.RenderLoopCount > 0)
                {
                    if (_cam.RenderLoopCount == FIRST_LOG_FRAME_NB || _cam.RenderLoopCount % logFrameInterval == 0)
                    {
                        // Remaining time = average time per loop × total loops − elapsed time;
                        // e.g. 60 elapsed after 200 of 1000 loops gives 60/200×1000−60 = 240,
                        // logged as "4:00", and the countdown receives twice that.
                        int forceQuitTimer = Mathf.RoundToInt(_cam.RenderTime / _cam.RenderLoopCount * renderCount - _cam.RenderTime);
                        ScreenshoterManager.GetInstance().ForceQuitCountdown?.Update(forceQuitTimer * 2, "From HD render time estimation");
                        Logger.Log("ROVE: Estimated remaining time = " + (forceQuitTimer / 60) + ((forceQuitTimer % 60) < 10 ? ":0" : ":") + (forceQuitTimer % 60));
                    }
                }
                yield return new WaitForEndOfFrame();
            }
            
            // The RoveCamera can be destroyed while waiting, for instance by a StopRove started
            // from an error.
            if (!_cam)
            {
                StartCoroutine(StopRove(false, "RoveCamera had been destroyed.\n"));
                yield break;
            }

            string message = "";
            bool success = false;
            // Any exception from Screenshot becomes a failure message, so StopRove always runs and
            // the callback is always reported.
            try
            {
                Screenshot(filename);
                success = true;
            }
            catch (Exception e)
            {
                message = "Could not save HD render to: " + filename + "\n" + e + "\n";
            }

            StartCoroutine(StopRove(success, message));
        }
    }
}
