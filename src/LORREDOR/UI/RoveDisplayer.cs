/*
 * Manages an HD rendering session built on RoveAPI. StartRove asks for confirmation, and DoStart
 * then creates the RoveAPI instance, adds a RoveCamera to the main camera and parses the scene
 * root, the object named "-1", tagging its renderers with RoveObject. StopRove tears all of this
 * down. Capture either saves a single screenshot or runs RenderJob, which visits each camera
 * waypoint, waits for the requested number of render loops and then saves a screenshot. Each
 * screenshot is a PNG pair in a Renders folder. The shared state is _rove, _cam, _sceneRoot and
 * _floorObject, which stay null outside a session.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using LORREDOR.UI.Interface;

namespace LORREDOR.UI
{
    public class RoveDisplayer : MonoBehaviour
    {
       public RoveAPI rovePrefab;
       public RoveMaterial floorMat;
       
       public RectTransform rovePanel;
       public Toggle    settings;
       GameObject _sceneRoot;
       Coroutine _delayedParse;
       
       RoveAPI _rove;
       RectTransform _rovePanel;
       
       public bool doRoveUpdate = true;
       
       public bool drawDebugPacker;
       public RoveTextureType debugPackerType = RoveTextureType.COLOR;
       
       RoveCamera _cam;
       Renderer _floorObject;
       
       /// <summary>
       /// Passed to RoveImageFx.RemoveBackground when a screenshot is composed.
       /// </summary>
       [SerializeField] Color backgroundColor = Color.white;
       
       public string RenderTime
       {
           get
           {
               if (_cam != null)
               {
                   // Produces text such as "12 (...)": the loop count followed by the camera's
                   // time string in parentheses.
                   return _cam.RenderLoopCount + " (" + _cam.RenderTimeString + ")";
               }
               return "not rendering";
           }
       }
       
       /// <summary>
       /// Parse clears this only after it actually runs, so a flag set before a session starts
       /// stays set and is retried every frame.
       /// </summary>
       public bool parseNow;
       public Shader replacementShader;
       
       void Start()
       {
           settings.gameObject.SetActive(false);
           settings.onValueChanged.AddListener(OnToggleHDSettings);
           
           // Already commented; it runs once, at start.
           QualitySettings.vSyncCount = 0; // we need to vsync off for HD rendering
       }
       
       void Update()
       {
           if (_sceneRoot == null)
           {
               // Polls each frame until the root appears, then subscribes to resource-loaded
               // events so newly loaded content gets parsed.
               _sceneRoot = GameObject.Find("-1");
               if (_sceneRoot != null)
               {
                   AssetManager.GetInstance().OnResourceLoaded += delegate ()
                   {                    
                       // Restarting the coroutine debounces the events: a burst of loads produces
                       // a single parse, three frames after the last one.
                       if (_delayedParse != null)
                           StopCoroutine(_delayedParse);
                       _delayedParse = StartCoroutine(DelayedParse());
                   };
               }
           }
           
           
           if (_cam)
           {
               _cam.doRoveUpdate = doRoveUpdate;
           }
           
           if (parseNow)
               Parse();
       }
       
       private IEnumerator DelayedParse()
       {
           yield return new WaitForEndOfFrame();
           yield return new WaitForEndOfFrame();
           yield return new WaitForEndOfFrame();
           
           Parse();
       }

       void OnGUI()
       {
           // Debug drawing happens only while a session exists, and goes through the RoveAPI
           // singleton.
           if (drawDebugPacker && _rove)
               RoveAPI.Instance.Packer.DrawForDebug(debugPackerType);
       }
       void OnDrawGizmos()
       {
           if (drawDebugPacker && _rove)
               RoveAPI.Instance.Packer.OnDrawGizmos(debugPackerType);
       }
       
       public void Parse()
       {
           // Does nothing without a running session and a found root.
           if (!_rove || _sceneRoot == null)
               return;
           
           parseNow = false;
           
           Debug.Log("parsing scene for Rove3D");
           
           // Picks up only renderers on active objects, the default for GetComponentsInChildren.
           // AddToRove skips renderers that are already tagged, so a repeated parse adds only new
           // ones.
           foreach (var t in _sceneRoot.GetComponentsInChildren<Renderer>())
           {
               AddToRove(t);
           }
       }

       public void OnToggleHDSettings(bool state)
       {
           if (state)
           {
               // Created only once per session, parented under the first CanvasScaler found and
               // placed 150 units up. After Destroy, Unity treats the reference as null, so the
               // next toggle creates a new panel.
               if (_rovePanel == null)
               {
                   _rovePanel = Instantiate<RectTransform>(rovePanel);
                   _rovePanel.transform.SetParent(FindObjectOfType<UnityEngine.UI.CanvasScaler>().transform);
                   _rovePanel.transform.localPosition = new Vector3(0, 150, 0);
               }
           }
           else
           {
               if (_rovePanel != null)
               {
                   Destroy(_rovePanel.gameObject);
               }
           }
       }
       
       public void OnToggleHD(bool state)
       {
           if (state)
           {
               StartRove();
           }
           else
           {
               StopRove();
           }
       }       
       
       void StartRove()
       {
           // Sleep on focus loss is turned off as soon as the confirmation is shown; the session
           // itself is only created by DoStart, which is handed to the popup as a callback.
           ApplicationFocusController.GetInstance().EnableSleepWhenFocusLost = false;


           UIMainController.Instance.DisplayPopup(new PopupContext("HD Rendering", 
               "This feature is experimental. It requires a fast computer and may cause crashes. " +
               "Make sure you have saved your scene before proceeding.",
               PopupContext.Mode.OkCancel,   
               true, 
               null, 
               DoStart,
               null), 
               PopupSkin.Default);
       }
       
       void OnRoveError(string error)
       {
           // Shows the GPU name and memory along with the error; Abort is the popup callback,
           // stopping the session and deactivating this object.
           UIMainController.Instance.DisplayPopup(new PopupContext("HD Rendering Error",
               "The LORREDOR DISPLAY HD rendering engine failed to init.\n" +
               "Graphics Card: " + SystemInfo.graphicsDeviceName + "\n" +
               "Memory: " + SystemInfo.graphicsMemorySize + "mb\n" +
               "Please check your configuration and graphics card drivers.\n" +
               "Error: " + error,

               PopupContext.Mode.Ok,
               true,
               null,
               Abort,
               null),
               PopupSkin.Default);
       } 
       
       void Abort()
       {
           StopRove();
           gameObject.SetActive(false);
       }
       
       void DoStart()
       {
           // Resets the shared material map, so materials from a previous session are not reused.
           RoveObject.materials = new Dictionary<Material, RoveMaterial>();
           _rove = Instantiate<RoveAPI>(rovePrefab);
           _rove.OnRoveError += OnRoveError;
           
           _cam = Camera.main.gameObject.AddComponent<RoveCamera>();
           _cam.image_exposure = 5.0f;
           Camera.main.transform.hasChanged = true; // we need this to refresh camera
           Parse();
           
           
           // The settings toggle is shown only during a session, and the panel reopens if the
           // toggle is already on.
           settings.gameObject.SetActive(true);
           if (settings.isOn)
           {
               OnToggleHDSettings(true);
           }
       }
       
       void StopRove()
       {
           if (_rove)
           {
		    // Clears the shared material map again before the RoveAPI object is released.
		    RoveObject.materials = new Dictionary<Material, RoveMaterial>();
           _rove.OnRoveError -= OnRoveError;
	   Destroy(_rove.gameObject);
           _rove.enabled = false;
	   }

           Destroy(Camera.main.gameObject.GetComponent<RoveCamera>());
           // Removing every RoveObject means the next session's Parse tags all renderers again.
           foreach(var ro in FindObjectsOfType<RoveObject>())
               Destroy(ro);
           
           _rove = null;
           _cam = null;
           OnToggleHDSettings(false);
           
           settings.gameObject.SetActive(false);
           
           // Hands rendering back to the regular camera controller.
           FindObjectOfType<CameraController>().renderGraphicsManager = true;
       }       

       bool AddToRove(Renderer r)
       {
           // Returns false without tagging for disabled renderers, renderers that are already
           // tagged, and HUD lines.
           if (!r.enabled ||
               r.GetComponent<RoveObject>() != null ||
               r.GetComponent<HUDLineRenderer>() != null)
               return false;
           
           var ro = r.gameObject.AddComponent<RoveObject>();
           
           // setting the texture for empty floor
           if (r.name == "FloorObject")
           {
               // Remembered so Screenshot can force the floor visible while the background is
               // removed.
               _floorObject = r;
               ro.roveMaterials = new RoveMaterial[] { floorMat };
           }
           
           if (r.name.StartsWith("outline_"))
           {
               // Outline meshes get their materials adjusted once they are ready.
               ro.OnMaterialsReady = ModifyFloorPlanMaterials;
           }
           
           return true;
       }
       
       void ModifyFloorPlanMaterials(RoveObject r)
       {
           foreach(var m in r.roveMaterials)
           {
               if (m.name.ToLower().Contains("ceiling"))
               {
                   // Ceiling materials are made fully transparent; every material gets a thin 0.05
                   // coating with 0.05 roughness and is then pushed to Rove.
                   m.color_alpha = 0;
               }
               m.coating_thickness = 0.05f;
               m.coating_roughness = new Vector2(0.05f, 0.05f);
               m.UpdateRoveMaterial();
           }
       }
       
       public void SetRenderToRawImage(RawImage img)
       {
           if (_cam != null)
           {
             // Does nothing when no session camera exists.
             _cam.rawImage = img;
           }
       }

       public void Capture(int renderCount, bool currentViewOnly)
       {
           if (currentViewOnly)
           {
            // renderCount is ignored for current-view captures, and a confirmation popup is shown.
            StartCoroutine(Screenshot(true));
               return;
        }

           StartCoroutine(RenderJob(renderCount));
       }

       string GetFileName()
       {
           // The folder sits one level above persistentDataPath and is created if missing.
           string folder = Application.persistentDataPath + "/../Renders/";
           if (!System.IO.Directory.Exists(folder))
             System.IO.Directory.CreateDirectory(folder);

           string name   = UIMainController.Instance.sceneInfo.Value.name;
           // A scene named "My Room" gives "My_Room_0.png". If that file exists the index rises to
           // 1, and so on; the companion file is named "_before.png".
           name = name.Replace("/", "_").Replace("\\", "_").Replace(" ", "_");
           string path   = folder +  name.Replace(" ", "_") + "_*.png";
           uint idx      = 0;
           while (System.IO.File.Exists(path.Replace("*", idx.ToString()))) idx++;
           path = path.Replace("*", idx.ToString());
           
           return path;
       }

       IEnumerator Screenshot(bool showFinishedPopup)
       {
           string filename = GetFileName();
           
           Transform t = transform;
               // Walks up to the topmost transform, which must carry a Canvas; hiding it keeps the
               // UI out of both captures.
               while (t.parent != null)
                   t = t.parent;
       
           Canvas mainCanvas = t.GetComponent<Canvas>();
           mainCanvas.enabled = false;
           UIMainController.Instance.uiEnabled.Value = false;
           yield return new WaitForEndOfFrame();
           
           // save HD rendered image
           Texture2D rendered_image = new Texture2D(_rove.rove_texture.width, _rove.rove_texture.height, TextureFormat.RGB24, false);
           RenderTexture rt = RenderTexture.GetTemporary(_rove.rove_texture.width, _rove.rove_texture.height, 1, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
           RenderTexture.active = rt;
           // The flip parameter is set only for this blit and is reset to 0 straight after.
           _rove.output_material.SetFloat("flip", 1);
           Graphics.Blit(_rove.rove_texture, _rove.output_material);
           _rove.output_material.SetFloat("flip", 0);
           
           // we have to show the floor here, because there's a chance they never showed it
           bool fp = (_floorObject != null && _floorObject.enabled);
           if (_floorObject)
               _floorObject.enabled = true;
           
           RenderTexture rtFinal = RoveImageFx.RemoveBackground(rt, _cam.gameObject.GetComponent<Camera>(), backgroundColor);
           if (_floorObject != null) {
               _floorObject.enabled = fp;
           }
           RenderTexture.ReleaseTemporary(rt);
           RenderTexture.active = rtFinal;
           
           // Reads from rtFinal, the active render texture, so the saved image is the one with the
           // background removed.
           rendered_image.ReadPixels(new Rect(0, 0, _rove.rove_texture.width, _rove.rove_texture.height), 0, 0);
           rendered_image.Apply();

           byte[] bytesRove = rendered_image.EncodeToPNG();
           
           // save non-hd rendered image
           _cam.blitToScreen = false;
           // Blitting to the screen is turned off for one frame so the screen shows the normal
           // render, which is then read into the same texture resized to the screen.
           yield return new WaitForEndOfFrame();
           _cam.blitToScreen = true;

           rendered_image.Resize(Screen.width, Screen.height);
           rendered_image.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
           rendered_image.Apply();
           
           byte[] bytesWeb      = rendered_image.EncodeToPNG();
           RenderTexture.active = null;
           Destroy(rendered_image);
           Destroy(rtFinal);

           mainCanvas.enabled = true;
           UIMainController.Instance.uiEnabled.Value = true;
           // Files are written only after the UI is restored. A failure in either write shows the
           // error popup, though the first file may already have been saved.
           try
           {
               System.IO.File.WriteAllBytes(filename, bytesRove);
               System.IO.File.WriteAllBytes(filename.Replace(".png", "_before.png"), bytesWeb);
               if (showFinishedPopup)
                 UIMainController.Instance.DisplayPopup(new PopupContext("Capture", "Screenshot saved to:\n" + filename, PopupContext.Mode.Ok, true, null), PopupSkin.Default);
           }
           catch
           {
               if (showFinishedPopup)
                 UIMainController.Instance.DisplayPopup(new PopupContext("Capture", "Could not save to:\n" + filename, PopupContext.Mode.Ok, true, null), PopupSkin.Default);
           }
           
       }
       
       IEnumerator RenderJob(int renderCount)
       {
           /* get waypoints from camera animation */
           var cc = CameraController.Main as AnimatedCameraController;
           // With no waypoints, the current camera pose is used, together with the guideline
           // controller's horizontal FOV.
           var wpts = cc.GetAnimWaypoints();
           var view = _cam.GetComponent<Camera>();
           int layerMask = view.cullingMask;
           
           // a 'temporary' fix for users that make renders w/o using the wypoint setup stuff
           if (wpts.Count == 0)
           {
               var gcc = (GuidelineCameraController)GuidelineCameraController.Main;
               wpts.Add(new CameraWayPoint("tmp", view.transform.position, view.transform.rotation, gcc.HorizontalFov, view.nearClipPlane));
           }
           
           bool cancel = false;
           
           
           for (int i = 0; i < wpts.Count; i++)
           {
               /* transition to each waypoint */
               var wpt = wpts[i];
               GuidelineCameraController gcc = (GuidelineCameraController)GuidelineCameraController.Main;
               gcc.TransitionTo(wpt.position, wpt.rotation, wpt.fov, wpt.nearClipPlane, 0);
               
               
              // The Unity camera draws no layers while Rove renders. The mask is restored after
              // each waypoint, and on cancel.
              view.cullingMask = 0;
              ProgressDisplayer popup   = UIMainController.Instance.DisplayPopup(
                                                                                 new PopupContext("Rendering", null, 
                                                             PopupContext.Mode.Cancel, true, null, 
                                                             null, 
                                                             delegate()
                                                             {
                                                             cancel = true;
                                                             }), 
                                         PopupSkin.ProgressBar).GetComponent<ProgressDisplayer>();
              popup.SetProgressDelegates(() => CalculateRenderProgress(_cam, renderCount), () => DisplayEstimatedTime(_cam, renderCount));
              
              yield return new WaitForEndOfFrame();
              
              // Waits until the camera has done renderCount loops; the cancel callback sets a flag
              // that is checked once per frame.
              while (_cam.RenderLoopCount < renderCount)
              {
                  if (cancel)
                  {
                      view.cullingMask = layerMask;
                      yield break;
                  }
                  yield return new WaitForEndOfFrame();
              }
              
              Destroy(popup.gameObject);

              view.cullingMask = layerMask;

              // Waits for each screenshot before moving on, and only the last waypoint shows the
              // saved popup.
              yield return StartCoroutine(Screenshot(i == wpts.Count-1));
           }
           
       }

       private float CalculateRenderProgress(RoveCamera cam, int currentRenderCount)
       {
           // Gives a 0-to-1 fraction, so 8 of 32 loops gives 0.25; a target of 0 returns 0.
           if (currentRenderCount == 0) return 0;
           return cam.RenderLoopCount * 1.0f / currentRenderCount;
       }

       private string DisplayEstimatedTime(RoveCamera cam, int currentRenderCount)
       {
           if (cam.RenderLoopCount == 0)
           {
               return "Estimating remaining time ... ";
           }

           // The estimate is the average time per loop times the target, minus the elapsed time.
           // With RenderTime 30 after 3 loops and a target of 32, that is 10*32-30 = 290, shown as
           // "4:50". After exactly one loop it returns 0.
           var remainingMins = Mathf.RoundToInt(cam.RenderLoopCount > 1 ? 
               cam.RenderTime / cam.RenderLoopCount * currentRenderCount - cam.RenderTime : 0);
           return "Estimated remaining time = " + (remainingMins / 60) +
                  (remainingMins % 60 < 10 ? ":0" : ":") + remainingMins % 60;

       }
    }
}
