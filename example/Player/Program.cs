// The start: does Unity's part for the two scenes. It builds a scene's root objects (the Zenject scene context with
// its installer, and the scene's managers), injects them, wakes them and runs the frame loop.
using System;
using UnityEngine;
using Zenject;

public static class Player
{
    public static int Main(string[] args)
    {
        string mode = args.Length > 0 ? args[0] : string.Empty;
        switch (mode)
        {
            case "display":
                LoadDisplayScene();
                Host.Run(() => false, 600);
                RunConsole(Console.In, Console.Out);
                return Host.ExitCode;
            case "screenshoter":
                LoadScreenshoterScene();
                Host.Run(() => false, int.MaxValue);
                return Host.ExitCode;
            default:
                Console.Error.WriteLine("usage: Player display -session \"<session string>\" | screenshoter -job <job.json> -outputPath <dir>");
                return 2;
        }
    }

    // The Display 3D scene: SceneContext + DisplayInstaller, and GuidelineManager with StandaloneManager.
    public static SceneContext LoadDisplayScene()
    {
        return LoadScene<DisplayInstaller>(root =>
        {
            root.AddComponent<GuidelineManager>();
            root.AddComponent<StandaloneManager>();
        }, "GuidelineManager");
    }

    // The Screenshoter scene: SceneContext + ScreenshoterInstaller, and ScreenshoterManager.
    public static SceneContext LoadScreenshoterScene()
    {
        return LoadScene<ScreenshoterInstaller>(root => root.AddComponent<ScreenshoterManager>(), "ScreenshoterManager");
    }

    static SceneContext LoadScene<TInstaller>(Action<GameObject> addManagers, string managerName) where TInstaller : MonoInstaller
    {
        var contextObject = new GameObject("SceneContext");
        contextObject.SetActive(false);
        var context = contextObject.AddComponent<SceneContext>();
        contextObject.AddComponent<TInstaller>();
        var managers = new GameObject(managerName);
        managers.SetActive(false);
        addManagers(managers);
        var eventSystem = new GameObject("EventSystem");
        eventSystem.AddComponent<UnityEngine.EventSystems.EventSystem>();
        context.Run();
        contextObject.SetActive(true);
        managers.SetActive(true);
        return context;
    }

    // The command console: each line goes to CommandManager.SetCommand; frames run until the command ends; the new
    // console lines are printed.
    public static void RunConsole(System.IO.TextReader input, System.IO.TextWriter output)
    {
        string line;
        while (!Host.QuitRequested && (line = input.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
            {
                continue;
            }
            var commandManager = CommandManager.GetInstance();
            if (commandManager == null)
            {
                output.WriteLine("[ERROR] no CommandManager in the scene");
                continue;
            }
            var lines = commandManager.GetConsoleLines();
            var last = lines.Count > 0 ? lines.Peek() : null;
            commandManager.SetCommand(line);
            Host.Run(() => !commandManager.IsWaitingForSynchronizedCommandEnd, 3600);
            Host.Frame();
            var added = new System.Collections.Generic.List<CommandManager.ConsoleLine>();
            foreach (var consoleLine in lines)
            {
                if (ReferenceEquals(consoleLine, last)) break;
                added.Insert(0, consoleLine);
            }
            foreach (var consoleLine in added)
            {
                output.WriteLine("[" + consoleLine.msgType + "] " + consoleLine.msg);
            }
        }
    }
}
