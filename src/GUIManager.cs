/*
 * Draws a debug overlay with Unity's immediate-mode GUI: a command console, a tech-log viewer, and
 * two small entry forms. It also reports whether that GUI currently holds the mouse or keyboard.
 * Update reads named input events to toggle the panels, submit commands, browse command history
 * and autocomplete. OnGUI draws the enabled panels and records the hot and keyboard control ids,
 * and LateUpdate clears the focus flag once both ids are zero. Tech logs reach a bounded stack
 * through OnFlushLogs, which is subscribed only in the editor or in non-release builds. A static
 * field holds the single instance, which Awake sets.
 */
using System.Collections.Generic;
using LORREDOR.Input;
using System.Text;
using JetBrains.Annotations;
using Zenject;
using LORREDOR.Command;

/// <summary>
/// Manage all IMGUI related stuff (console, guidelines, etc.)
/// </summary>
[UnityEngine.AddComponentMenu("LORREDOR/Displayer/Managers/GUI manager")]
public class GUIManager : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Capacity of the tech-log stack; it is read once in Awake, so changing it after Awake does
	/// not resize the existing stack.
	/// </summary>
	public int _techLogsEntriesMaxCount = 1000;

	// UI elements

	public bool m_showDebugConsoleGUI;

	/// <summary>
	/// Toggled in Update by the "showCommandConsole" event; OnGUI draws the console panel only
	/// while this is true.
	/// </summary>
	public bool m_showCommandConsoleGUI;

	public bool m_showItemCreationGUI;

	public bool m_showGuidelineImportGUI;

	// GUI style
	public UnityEngine.GUIStyle m_consoleErrorStyle;

	public UnityEngine.GUIStyle m_consoleInfoStyle;

	// Command console related stuff
	private string m_commandLine = string.Empty;

	/// <summary>
	/// Name given to the command text field through SetNextControlName; Update compares the focused
	/// control with it, so the command keys act only while that field has focus.
	/// </summary>
	private string m_commandLineGuiControlName = "CommandLine";

	/// <summary>
	/// Shared by the command console and debug console scroll views, so both panels move to the
	/// same scroll offset.
	/// </summary>
	private UnityEngine.Vector2 m_consoleScrollPosition = UnityEngine.Vector2.zero;

	/// <summary>
	/// Value -1 means no history entry is shown; a value n selects the (n+1)th COMMAND line that
	/// UpdateCommandHistory pops.
	/// </summary>
	private int m_commandHistoryIndex = -1;

	private bool m_showInfoLog = true;

	private bool m_showWarnLog = true;

	private string m_itemToCreateId = string.Empty;

	private string m_g2dToCreateId = string.Empty;

	private int m_guiHotControl = 0;

	private int m_keyboardControl = 0;

	private bool m_guiControlWasHot = false;

	private List<string> m_availableCommands;

	/// <summary>
	/// Filled by OnFlushLogs and read, through a copy, by the debug console in OnGUI.
	/// </summary>
	private LimitedStack<ITechLog> _techLogs;

	private CommandManager m_commandManager;

	private GuidelineCameraController m_cameraController;

	private InputController m_inputController;

	private InputEventListener m_inputEventListener;

    /// <summary>
    /// SINGLETON !
    /// </summary>
    private static GUIManager m_instance;

    /// <summary>
    /// SINGLETON !
    /// </summary>
    /// <returns></returns>
    public static GUIManager GetInstance()
    {
        return m_instance;
    }

	/// <summary>
	/// SINGLETON !
	/// </summary>
    public void Awake()
    {
        // A duplicate destroys only this component, not its GameObject; the first instance stays
        // registered.
        if (m_instance != null)
        {
            Logger.LogError("GUIManager manager must be a singleton!\n");
            UnityEngine.Object.Destroy(this);
        }
        else
        {
            m_instance = this;
            Logger.Log("GUIManager manager initialized\n", Logger.DebugMask.GUI);

            // Only the registered instance creates the log stack, using the capacity set in the
            // inspector at that moment.
            _techLogs = new LimitedStack<ITechLog>(_techLogsEntriesMaxCount);
        }
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    public void Start()
    {  
        // Start expects CommandManager, CameraController.Main and InputController.Main to exist
        // already; the direct cast throws if the main camera controller is not a
        // GuidelineCameraController.
        m_commandManager = CommandManager.GetInstance();
		m_cameraController = (GuidelineCameraController)CameraController.Main;

		m_availableCommands = m_commandManager.GetAvailableCommands();

        m_inputController = InputController.Main;
        // The listener starts on the "default" mode and also listens to the item creation and
        // guideline import modes, so the toggle keys work in all three.
        m_inputEventListener = new InputEventListener(m_inputController, "default");

        m_inputEventListener.AddInputModeToListen("itemCreation");
        m_inputEventListener.AddInputModeToListen("guidelineImport");

		// if we are on a released build we disable the GUIManager
		if(!UnityEngine.Application.isEditor && AppVersion.Instance.IsReleaseBuild())
		{
			// A disabled MonoBehaviour no longer gets Update, LateUpdate or OnGUI calls, so no
			// panel can open in such a build.
			enabled = false;
		}
	}

	/// <summary>
	/// Receives each batch flushed by TechLogDispatcher and pushes the entries in list order.
	/// </summary>
	public void OnFlushLogs(List<ITechLog> techLogs)
	{
		foreach(var log in techLogs)
		{
			_techLogs.Push(log);
		}
	}

	public void OnGUI()
    {
		// if command manager is Available
        if (m_showCommandConsoleGUI)
        {
            // The content is 120 high inside a 140-high view, so the view scrolls only
            // horizontally, across the 1000-wide content.
            m_consoleScrollPosition  = UnityEngine.GUI.BeginScrollView(new UnityEngine.Rect(0, 0, 600, 140), m_consoleScrollPosition, new UnityEngine.Rect(0, 0, 1000, 120));

            LimitedStack<CommandManager.ConsoleLine> consoleLines = m_commandManager.GetConsoleLines();
            int lineCount = 0;
            foreach (CommandManager.ConsoleLine line in consoleLines)
            {
                // we print 5 console lines
                if (lineCount >= 5)
                    break;

                if (line.msgType == CommandManager.ConsoleLine.MsgType.ERROR)
                {
                    // Labels go from bottom to top: the first line enumerated is placed at y = 25
                    // * 4 = 100, and the fifth at y = 0.
                    UnityEngine.GUI.Label(new UnityEngine.Rect(0, 25 * (4 - lineCount), 1000, 25), line.msg, m_consoleErrorStyle); 
                }
                else if (line.msgType == CommandManager.ConsoleLine.MsgType.INFO)
                {
                    UnityEngine.GUI.Label(new UnityEngine.Rect(0, 25 * (4 - lineCount), 1000, 25), line.msg, m_consoleInfoStyle); 
                }
                else
                {
                    UnityEngine.GUI.Label(new UnityEngine.Rect(0, 25 * (4 - lineCount), 1000, 25), line.msg);
                }

                lineCount++;
            }

            UnityEngine.GUI.EndScrollView(); 

            UnityEngine.GUI.SetNextControlName(m_commandLineGuiControlName);
            // The control name set on the line above applies to this field, which Update uses to
            // detect focus.
            m_commandLine = UnityEngine.GUI.TextField(new UnityEngine.Rect(0, 140, 600, 25), m_commandLine);
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(605, 140, 40, 25), "run"))
            {
                // Same submission as the "setCommand" key in Update: send the text, clear the
                // field, and leave history browsing.
                m_commandManager.SetCommandLog(m_commandLine);

                m_commandLine = string.Empty;
                m_commandHistoryIndex = -1;
            }
        }

		// debug console gui
		if (m_showDebugConsoleGUI)
		{
            UnityEngine.GUILayout.BeginArea(new UnityEngine.Rect(0, 0, 1000, 200));

            UnityEngine.GUI.Box(new UnityEngine.Rect(0, 0, 1000, 200), string.Empty);

            m_consoleScrollPosition = UnityEngine.GUILayout.BeginScrollView(m_consoleScrollPosition);

			// We have to make a copy of the log, because If a log is pushed while we iterate
			// then the collection is modified, thus throwing an exception
			ITechLog[] logsCopy = new ITechLog[_techLogs.Count];
			// The walk below reads only this snapshot, so logs that arrive during the draw are
			// shown on a later pass.
			_techLogs.CopyTo(logsCopy);

			StringBuilder sb = new StringBuilder();

			string userEmail = GuidelineManager.GetInstance().GetUserEmail();
			// Walks the snapshot from last index to first. Errors and criticals are always shown;
			// warnings, infos and any other level appear only while their toggle is on.
			for (int index = _techLogs.Count - 1; index >= 0; index--)
			{
				ITechLog techLog = logsCopy[index];
				switch (techLog.Level)
				{
					case LogLevel.ERROR:
                    case LogLevel.CRITICAL:
						{
							sb.Append("[ERROR] (" + userEmail + ")  ");
							sb.AppendLine(techLog.Message + "\n");
							sb.AppendLine(techLog.StackTrace);
							break;
						}
					case LogLevel.WARN:
						if (m_showWarnLog)
						{
							sb.Append("[WARNING] (" + userEmail + ")  ");
							sb.AppendLine(techLog.Message + "\n");
							sb.AppendLine(techLog.StackTrace);
						}
						break;
					case LogLevel.INFO:
					default:
						if (m_showInfoLog)
						{
							sb.Append("[INFO] (" + userEmail + ")  ");
							sb.AppendLine(techLog.Message + "\n");
							sb.AppendLine(techLog.StackTrace);
						}
						break;
				}
			}

			// A max length of int.MaxValue keeps the text area from cutting the log text; the
			// returned string is used only for the length readout below.
			string notUsefulStringImSorry = UnityEngine.GUILayout.TextArea(sb.ToString(), int.MaxValue);

            UnityEngine.GUILayout.EndScrollView();

            UnityEngine.GUILayout.TextField("Text area text length : " + notUsefulStringImSorry.Length.ToString() + "  sb length : " + sb.Length.ToString());

			UnityEngine.GUILayout.EndArea();

            // Box behind the toggle row, placed just under the 200-high log area.
            UnityEngine.GUI.Box(new UnityEngine.Rect(0, 200, 220, 25), string.Empty);
            UnityEngine.GUILayout.BeginArea(new UnityEngine.Rect(0, 200, 1000, 25));
            UnityEngine.GUILayout.BeginHorizontal();
                m_showInfoLog = UnityEngine.GUILayout.Toggle(m_showInfoLog, "Show infos", UnityEngine.GUILayout.Width(100));
                m_showWarnLog = UnityEngine.GUILayout.Toggle(m_showWarnLog, "Show warnings");                
            UnityEngine.GUILayout.EndHorizontal();
			UnityEngine.GUILayout.EndArea();
        }

        // if item creation
        if (m_showItemCreationGUI)
        {
            m_itemToCreateId = UnityEngine.GUI.TextField(new UnityEngine.Rect(0, 200, 100, 25), m_itemToCreateId);
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(100, 200, 100, 25), "Create item!"))
            {
                // Clearing keyboardControl takes focus off the text field, so the next OnGUI can
                // record 0 and HasFocus can turn false again.
                GuidelineUIManager.GetInstance().LibraryItemHandler(m_itemToCreateId, string.Empty);

                // remove textfield focus
                UnityEngine.GUIUtility.keyboardControl = 0;
            }
        }

        // if g2d import
        if (m_showGuidelineImportGUI)
        {
            m_g2dToCreateId = UnityEngine.GUI.TextField(new UnityEngine.Rect(0, 230, 100, 25), m_g2dToCreateId);
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(100, 230, 100, 25), "Import g2d!"))
            {
                GuidelineUIManager.GetInstance().LibraryGuidelineHandler(m_g2dToCreateId, Guideline_Type.guideline2D);

                // remove textfield focus
                UnityEngine.GUIUtility.keyboardControl = 0;
            }
        }

        // Captured at the end of each OnGUI pass. The flag latches true when any control is hot or
        // focused and is cleared only in LateUpdate.
        m_guiHotControl = UnityEngine.GUIUtility.hotControl;
        m_keyboardControl = UnityEngine.GUIUtility.keyboardControl;

        // In order to lock the mouse click propagation when the gui is active we have to keep
        //  track of previous hot over GUI events

        if(m_guiHotControl != 0 || m_keyboardControl != 0)
        {
            m_guiControlWasHot = true;
        }
    }

	[Inject]
	[UsedImplicitly]
	private void Init(TechLogDispatcher techLogDispatcher, IAppVersion appVersion)
	{
		// Same condition as the check in Start, so a released non-editor build neither collects
		// logs nor shows them.
		if (UnityEngine.Application.isEditor || !appVersion.IsReleaseBuild())
		{
			techLogDispatcher.OnLogsFlushed += OnFlushLogs;
		}
	}

    /// <summary>
    /// Called when manip item has been selected in the command console. We remove camera gui focus.
    /// </summary>
    private void OnManipCommandSelected()
    {
        // The input mode goes back to "default" before the camera modes are turned off.
        m_inputController.SetActiveInputMode("default");

        // we disable all camera modes (we do not want the camera to move when the values are changed)
        m_cameraController.DisableAllCameraModes();
    }

    /// <summary>
    /// Return true when curson has hit a gui.
    /// </summary>
    /// <returns></returns>
    public bool HasFocus()
    {
        // Stays true from the OnGUI pass that saw a hot or focused control until LateUpdate finds
        // both ids zero.
        return m_guiControlWasHot;
    }

    public void UpdateCommandHistory()
    {
        // Pops from a new LimitedStack built from the console lines, not from the one that
        // GetConsoleLines returns.
        LimitedStack<CommandManager.ConsoleLine> consoleLines = new LimitedStack<CommandManager.ConsoleLine>(m_commandManager.GetConsoleLines());

        int commandCount = 0;
        CommandManager.ConsoleLine splittedLine = null;
        do
        {
            // Pops until it has counted index + 1 command lines, or the lines run out. Example: at
            // index 1 the loop stops at the second COMMAND line popped.
            splittedLine = consoleLines.Pop();

            if (splittedLine.msgType == CommandManager.ConsoleLine.MsgType.COMMAND)
                commandCount++;
        }
        while (commandCount <= m_commandHistoryIndex && consoleLines.Count > 0);
        
        // If the lines run out on a line that is not a command, the command line text is left
        // unchanged.
        if (splittedLine.msgType == CommandManager.ConsoleLine.MsgType.COMMAND)
            m_commandLine = splittedLine.msg;
    }

    public void Update()
    {
        // if command area has focus
        if (UnityEngine.GUI.GetNameOfFocusedControl().Equals(m_commandLineGuiControlName))
        {
            // validate command line (set command log)
            if (m_inputEventListener.GetInputEvent("setCommand"))
            {
                m_commandManager.SetCommandLog(m_commandLine);
                m_commandLine = string.Empty;
                m_commandHistoryIndex = -1;
            }

            //navigate command line log (to previous entries)
            if (m_inputEventListener.GetInputEvent("nextCmdLine"))
            {                
                // "nextCmdLine" moves toward index 0. From 0 it leaves history and empties the
                // field, and at -1 it does nothing.
                if (m_commandHistoryIndex > 0 )
                {
                    m_commandHistoryIndex--;

                    UpdateCommandHistory();
                }
                else if (m_commandHistoryIndex == 0)
                {
                    m_commandHistoryIndex = -1;
                    m_commandLine = string.Empty;
                }
            }

            //navigate command line log (to next entries)
            if (m_inputEventListener.GetInputEvent("prevCmdLine") && m_commandHistoryIndex < m_commandManager.GetConsoleLines().Count - 1)
            {
                m_commandHistoryIndex++;

                UpdateCommandHistory();
            }

            if (m_inputEventListener.GetInputEvent("autoComplete"))
            {
                string completedCommand = string.Empty;
                int matchCount = 0;
                for (int i = 0; i < m_availableCommands.Count; i++)
                {
                    string availableCommand = m_availableCommands[i];

                    // A case-insensitive prefix match. Example: with "help" and "hide", typing "h"
                    // matches both and changes nothing, while "he" completes to "help". An empty
                    // line matches every command.
                    if (availableCommand.ToLower().StartsWith(m_commandLine.ToLower()))
                    {
                        matchCount++;
                        completedCommand = availableCommand;
                    }
                }

                // Replaces the text only on a single match, so any ambiguous prefix stays as
                // typed.
                if (matchCount == 1)
                    m_commandLine = completedCommand;
            }
        }

		// show command console
		if (m_inputEventListener.GetInputEvent("showCommandConsole"))
		{
			m_showCommandConsoleGUI = !m_showCommandConsoleGUI;

			Logger.Log("show command console : " + m_showCommandConsoleGUI.ToString() + "\n");
		}

		// show debug log console
		if (m_inputEventListener.GetInputEvent("showDebugConsole"))
		{
			m_showDebugConsoleGUI = !m_showDebugConsoleGUI;

			Logger.Log("show debug console : " + m_showDebugConsoleGUI.ToString() + "\n");
		}

        // show item creation gui
        if (m_inputEventListener.GetInputEvent("showItemCreation"))
        {
            m_showItemCreationGUI = !m_showItemCreationGUI;

            Logger.Log("show item creation : " + m_showItemCreationGUI.ToString() + "\n");
        }

        // show g2d importation gui
        if (m_inputEventListener.GetInputEvent("showG2dImport"))
        {
            // Unlike the other toggles, this one writes no log line.
            m_showGuidelineImportGUI = !m_showGuidelineImportGUI;
        }
    }

    /// <summary>
    /// Reset values
    /// </summary>
    public void LateUpdate()
    {
        // we reset the value if there is no more control on the gui
        if(m_guiHotControl == 0 && m_keyboardControl == 0 && m_guiControlWasHot)
        {
            m_guiControlWasHot = false;
        }
    }
}
