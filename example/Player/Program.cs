// The start: does Unity's part for the two scenes. It builds a scene's root objects (the Zenject scene context with
// its installer, and the scene's managers), injects them, wakes them and runs the frame loop.
using System;
using UnityEngine;
using Zenject;

public static class Player
{
    public static int Main(string[] args)
    {
        // Only args[0] is read here; with no arguments the mode is empty and falls through to the
        // usage text.
        string mode = args.Length > 0 ? args[0] : string.Empty;
        switch (mode)
        {
            case "display":
                Host.FrameSeconds = 1f / 60f;
                var display = LoadDisplayScene();
                // Runs frames until IsSceneReady turns true or 60 * 120 = 7200 frames pass, which
                // is two minutes at the 1/60 s frame set above; the console starts either way.
                Host.Run(IsSceneReady, 60 * 120);
                // Blocks on standard input until it ends or a quit is requested.
                RunConsole(Console.In, Console.Out);
                // Checked again after the console. The auto-save run follows only when the scene
                // is ready at this point and the session's AutoSaveSourceV5 is set; otherwise the
                // exit code is returned at once.
                if (IsSceneReady() && display.Container.Resolve<ISessionInfo>().AutoSaveSourceV5)
                {
                    Host.Run(() => false, int.MaxValue);   // the auto-save migration (SceneAutoSaver) saves and quits by itself
                }
                // Host.ExitCode holds the code passed to Application.Quit, which stores it there.
                return Host.ExitCode;
            case "screenshoter":
                Host.FrameSeconds = 1f / 60f;
                LoadScreenshoterScene();
                // The screenshot run reads no console. Its predicate never turns true, so it lasts
                // until a quit or the int.MaxValue cap.
                Host.Run(() => false, int.MaxValue);
                return Host.ExitCode;
            default:
                Console.Error.WriteLine("usage: Player display -session \"<session string>\" | screenshoter -job <job.json> -outputPath <dir>");
                // Exit code 2 marks a missing or unknown mode.
                return 2;
        }
    }

    // The Display 3D scene: SceneContext + DisplayInstaller, and GuidelineManager with StandaloneManager.
    public static SceneContext LoadDisplayScene()
    {
        // Set before the scene is built, so the order is in place when the root's components first
        // wake.
        Host.ExecutionOrder[typeof(InputController)] = -100;   // the input modes switch before their listeners read them
        // The Display scene's managers root is named GuidelineManager. Every object the lambda
        // builds hangs under it, directly or through the camera and UI objects, so all of it stays
        // inactive until LoadScene activates the root after context.Run.
        return LoadScene<DisplayInstaller>(root =>
        {
            root.AddComponent<GuidelineManager>();
            root.AddComponent<StandaloneManager>();
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.SetParent(root.transform);
            camera.AddComponent<Camera>();
            camera.AddComponent<CustomCharacterController>();   // the walk mode's capsule
            // All eight camera modes start disabled. The cast is needed because AddComponent(Type)
            // returns a Component, which has no enabled flag.
            foreach (var mode in new[] { typeof(OrbitCameraMode), typeof(PanCameraMode), typeof(ZoomCameraMode), typeof(WalkCameraMode),
                         typeof(FreeCameraMode), typeof(FocusItemCameraMode), typeof(Guideline3d.AnimCameraMode), typeof(Guideline3d.BlueprintCameraMode) })
            {
                ((Behaviour)camera.AddComponent(mode)).enabled = false;
            }
            // Each scene gets its own list, since BlueprintRenderConfigs builds a new one on each
            // call. It holds three presets, Low 10, Average 20 and High 40, each double the last.
            camera.GetComponent<Guideline3d.BlueprintCameraMode>().m_renderConfigs = BlueprintRenderConfigs();   // the blueprint export's dpi presets
            camera.GetComponent<WalkCameraMode>().m_collisionLayers = LORREDOR.Displayer.Layers.LayerDefines.allPickablesMask;   // the walk's floor probe: items and floor, shown or hidden
            camera.AddComponent<Guideline3d.GuidelineCameraController>().enabled = false;
            camera.AddComponent<PostProcessingSwitch>();
            var ui = new GameObject("UI");
            ui.transform.SetParent(root.transform);
            var canvas = new GameObject("Canvas");
            canvas.transform.SetParent(ui.transform);
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<UnityEngine.UI.CanvasScaler>();
            var tooltip = new GameObject("Tooltip");
            tooltip.transform.SetParent(ui.transform);
            tooltip.AddComponent<RectTransform>();
            tooltip.AddComponent<Canvas>();
            var tooltipText = new GameObject("Text");
            tooltipText.transform.SetParent(tooltip.transform);
            tooltipText.AddComponent<UnityEngine.UI.Text>();
            tooltipText.AddComponent<UnityEngine.UI.LayoutElement>();
            tooltip.AddComponent<LORREDOR.UI.TooltipController>();
            ui.AddComponent<LORREDOR.UI.UIInit>().uiRootTransform = ui.transform;
            // Prefabs are loaded by path under Resources and instantiated under UI. A missing
            // prefab makes Resources.Load give null and Instantiate throw, which stops the scene
            // build.
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MouseCursor"), ui.transform);
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Library"), ui.transform);
            var templates = new GameObject("Templates");
            templates.transform.SetParent(ui.transform);
            // Templates is deactivated before the LoadingWheel is added under it, so the wheel
            // stays inactive even after LoadScene activates the root. The one LoadingWheel
            // component is then given to both the 2D and the 3D slot.
            templates.SetActive(false);
            var wheel = new GameObject("LoadingWheel");
            wheel.transform.SetParent(templates.transform);
            var wheels = ui.AddComponent<LORREDOR.UI.LoadingWheelController>();
            wheels.loadingWheel2D = wheels.loadingWheel3D = wheel.AddComponent<LORREDOR.UI.LoadingWheel>();
            // These five prefabs are instantiated in the listed order, after MouseCursor and
            // Library, so they come later among UI's children.
            foreach (var panel in new[] { "Popups", "Inspector", "MeasureLabelController", "TopBar", "Windows" })
            {
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/" + panel), ui.transform);
            }
            var canvasCamera = new GameObject("CanvasCamera");   // the notes' canvas (NoteWindow)
            canvasCamera.transform.SetParent(ui.transform);
            canvasCamera.AddComponent<Camera>();
            var noteCanvas = new GameObject("NoteCanvas");
            noteCanvas.transform.SetParent(canvasCamera.transform);
            noteCanvas.AddComponent<RectTransform>();
            noteCanvas.AddComponent<Canvas>();
            canvasCamera.AddComponent<CanvasCameraController>();
            ui.AddComponent<DUISnapShot>();
            var notifications = new GameObject("NotificationPanel");   // the notifications list (NotificationFactory)
            notifications.transform.SetParent(ui.transform);
            notifications.AddComponent<NotificationPanelController>();
            root.AddComponent<CrashDumpCheck>();
            var culling = root.AddComponent<ContributionCullingManager>();   // X27: one cull layer, the items' own (Pickable), so they stay pickable
            // 1 << pickable turns the layer index into a one-bit mask. The default layer and the
            // first cull layer are both that mask, and a count of 1 keeps culling to that single
            // layer.
            culling.m_defaultLayer = culling.m_firstCullLayer = 1 << LORREDOR.Displayer.Layers.LayerDefines.pickable;
            culling.m_cullLayersCount = 1;
        }, "GuidelineManager");
    }

    // The Screenshoter scene: SceneContext + ScreenshoterInstaller, and ScreenshoterManager.
    public static SceneContext LoadScreenshoterScene()
    {
        return LoadScene<ScreenshoterInstaller>(root =>
        {
            root.AddComponent<ScreenshoterManager>();
            // Instantiated under the still-inactive root, so the prefab instances also wake only
            // after injection.
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Rove/RoveScreenshoter"), root.transform);   // HD jobs (useHDRaycaster)
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MeasureLabelController"), root.transform);   // a modular item's measure labels (as the Display scene's UI)
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.SetParent(root.transform);
            camera.AddComponent<Camera>();
            camera.AddComponent<ScreenshoterCameraController>().m_downSample4xShader = Shader.Find("Hidden/DownSample4x");
            camera.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
            var blueprint = camera.AddComponent<Guideline3d.BlueprintCameraMode>();   // the blueprint job's render settings
            blueprint.enabled = false;
            blueprint.m_blueprintEffectShader = Shader.Find("Hidden/BlueprintEffect");
            blueprint.m_indexBufferShader = Shader.Find("Hidden/IndexBuffer");
            blueprint.m_erosionDilatationShader = Shader.Find("Hidden/ErosionDilatation");
            blueprint.m_renderConfigs = BlueprintRenderConfigs();
        }, "ScreenshoterManager");
    }

    // The blueprint render presets of the scenes' camera (BlueprintCameraMode.m_renderConfigs): the export dialog's dpi
    // choices, matched back by the blueprint job.
    static System.Collections.Generic.List<Guideline3d.BlueprintCameraMode.RenderConfig> BlueprintRenderConfigs() => new()
    {
        new() { renderQuality = BluePrintEffect.RenderQuality.Low, exportDpiResolution = 10 },
        new() { renderQuality = BluePrintEffect.RenderQuality.Average, exportDpiResolution = 20 },
        new() { renderQuality = BluePrintEffect.RenderQuality.High, exportDpiResolution = 40 },
    };

    /// <summary>
    /// Builds a scene so Zenject can inject before anything wakes. The context object and the
    /// managers root are created inactive and filled, then SceneContext.Run installs TInstaller's
    /// bindings, and only then are the context and the managers activated. managerName names the
    /// managers root, and the returned context gives Main the container.
    /// </summary>
    static SceneContext LoadScene<TInstaller>(Action<GameObject> addManagers, string managerName) where TInstaller : MonoInstaller
    {
        var contextObject = new GameObject("SceneContext");
        // Kept inactive so the SceneContext and its installer do not wake while the object is
        // still being assembled; Run is called explicitly below.
        contextObject.SetActive(false);
        var context = contextObject.AddComponent<SceneContext>();
        contextObject.AddComponent<TInstaller>();
        var managers = new GameObject(managerName);
        managers.SetActive(false);
        addManagers(managers);
        // The EventSystem sits outside both roots and is created active.
        var eventSystem = new GameObject("EventSystem");
        eventSystem.AddComponent<UnityEngine.EventSystems.EventSystem>();
        context.Run();
        // The context is activated first and the managers second, so the managers' wake-up code
        // runs after Run has injected them.
        contextObject.SetActive(true);
        managers.SetActive(true);
        return context;
    }

    // The editor is ready for commands once its guideline or item is loaded (or the start gave up with an error).
    public static bool IsSceneReady()
    {
        // False while either singleton is missing, while no document is available or while any
        // scene is still loading.
        var sceneManager = SceneManager.GetInstance();
        return CommandManager.GetInstance() != null && sceneManager != null && sceneManager.IsDocumentAvailable
               && !sceneManager.IsLoadingAnyScene;
    }

    // The command console: each line goes to CommandManager.SetCommand; frames run until the command ends; the new
    // console lines are printed.
    public static void RunConsole(System.IO.TextReader input, System.IO.TextWriter output)
    {
        string line;
        // Ends at the end of input, when ReadLine gives null, or once a quit was requested; both
        // are checked before each read.
        while (!Host.QuitRequested && (line = input.ReadLine()) != null)
        {
            // Blank or whitespace-only lines are skipped without running any frame.
            if (line.Trim().Length == 0)
            {
                continue;
            }
            var commandManager = CommandManager.GetInstance();
            // Looked up for each line, so a CommandManager that appears later is still found.
            // Without one, the line is reported and dropped.
            if (commandManager == null)
            {
                output.WriteLine("[ERROR] no CommandManager in the scene");
                continue;
            }
            // The newest console line before the command marks where the new output starts. With
            // an empty list it is null, so every line present after the command gets printed.
            var lines = commandManager.GetConsoleLines();
            var last = lines.Count > 0 ? lines.Peek() : null;
            try
            {
                // A throwing command is logged and the frames still run, so the lines it logged
                // are still printed.
                commandManager.SetCommand(line);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            // Runs frames until the command's synchronized end, with a cap of 3600 frames (one
            // minute at 1/60 s). Host.Frame then runs one frame more before the lines are read.
            Host.Run(() => !commandManager.IsWaitingForSynchronizedCommandEnd, 3600);
            Host.Frame();
            var added = new System.Collections.Generic.List<CommandManager.ConsoleLine>();
            foreach (var consoleLine in lines)
            {
                // The walk assumes the list enumerates newest first. With A and B before (last =
                // B) and C and D added, it sees D, then C, then stops at B. Insert(0) puts them in
                // the order C, D, oldest first.
                if (ReferenceEquals(consoleLine, last)) break;
                added.Insert(0, consoleLine);
            }
            foreach (var consoleLine in added)
            {
                // Each new line prints as [msgType] msg.
                output.WriteLine("[" + consoleLine.msgType + "] " + consoleLine.msg);
            }
        }
    }
}
