/*
 * Dispatches editor commands, arriving as command objects, typed generic calls or console text, to
 * an undo/redo invoker, to a macro under construction, or to waiting queues. Console text is split
 * by SetCommand(string) against a name-to-signature table that RegisterCommands fills by
 * reflection. ParseArgument turns each argument into its parameter type, and ConvertToString
 * writes arguments back in matching text for the log. While a synchronized command runs, later
 * commands wait in two queues that Update drains once it is done, and logged commands feed a
 * console history and a timed cache sent by FlushCommandLog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using UnityEngine;
using LORREDOR.Input;
using LORREDOR.Manipulation;
using LORREDOR.Command;
using LORREDOR.Displayer.Commands;
using Zenject;
using JetBrains.Annotations;
using System.Reflection;
using ModeledPointOfSale = LORREDOR.Displayer.Commands.ModeledPointOfSale;

[AddComponentMenu("LORREDOR/Displayer/Managers/Command manager")]
public class CommandManager : MonoBehaviour
{
	/// <summary>
	/// Only Awake reads this, to size the invoker; later changes do not resize the existing undo
	/// history.
	/// </summary>
	public int m_undoHistorySize = 100;//The maximum number of commands to undo (limited by RAM)
	/// <summary>
	/// AppendToConsoleLog flushes once the cache reaches this count; with 10, the tenth logged
	/// command causes a non-blocking flush.
	/// </summary>
	public int m_commandLogCacheSize = 10;			//Size of the log cache. Logs are sent every time the log cache is full. (if log is enabled)
	/// <summary>
	/// Update compares this with the time since the last flush, so a single cached command is held
	/// roughly this long, plus up to a frame, before sending.
	/// </summary>
	public float m_commandLogCacheFlushPeriod = 5f;		//Maximum time in seconds a command log is cached before being sent, even if the cache is not full. (if log is enabled)
	/// <summary>
	/// Only Awake reads this, to size the console line stack.
	/// </summary>
	public int m_commandConsoleHistorySize = 100; //Size of the log output display history (capped by RAM)

	/// <summary>
	/// Compared with ICommand.GetName(). A null list makes IsCommandAltersScene return false for
	/// every command, so blocking and the altered flag never apply.
	/// </summary>
	public List<string> m_commandsNotAlteringScene; //List of the commands that are known to not alter the scene. They will not trigger the synchronization process.

	/// <summary>
	/// These tokens also sit in the command table so help and GetAvailableCommands list them, yet
	/// SetCommand(string) handles them before any lookup.
	/// </summary>
	private string m_macroStartToken = "BeginMacro";
	private string m_macroEndToken = "EndMacro";
	/// <summary>
	/// Compared with the text before '(' and with GetName() of command objects; in
	/// SetCommand(ICommand) a match skips the invoker and calls Do directly.
	/// </summary>
	private string m_undoCommandName = "Undo";
	private string m_redoCommandName = "Redo";

	/// <summary>
	/// Owns the undo and redo stacks; Awake creates it with m_undoHistorySize.
	/// </summary>
	private Invoker m_invoker;
	/// <summary>
	/// Keyed by command name; each entry holds the concrete type and the parameter signature that
	/// console parsing follows.
	/// </summary>
	private Dictionary<string, CommandDesc> m_registeredCommands;

	/// <summary>
	/// While true, SetCommand(Type, object[]) appends new commands to m_macroCmd instead of
	/// dispatching them.
	/// </summary>
	private bool m_macroCreateMode;
	private MacroCommand m_macroCmd;

	/// <summary>
	/// Time-stamped text of every COMMAND console entry since the last flush; each FlushCommandLog
	/// call empties it, sent or not.
	/// </summary>
	private List<string> m_lastLoggedCommands; //Store the last commands set by the user
	private float m_lastCommandLogCacheFlushTime; //Time of the last log cache flush

	/// <summary>
	/// Console history handed out by GetConsoleLines; capacity comes from
	/// m_commandConsoleHistorySize.
	/// </summary>
	private LimitedStack<ConsoleLine> m_consoleLines;

	/// <summary>
	/// Set when a synchronized command is accepted, or undone or redone while unfinished; Update
	/// clears it once m_waitingForTheEndCommand reports IsDone.
	/// </summary>
	private bool m_waitForCommandEnd = false;
	private ISynchronizedCommand m_waitingForTheEndCommand = null;
	/// <summary>
	/// Command objects reaching SetCommand(ICommand) during a wait; Update replays them after the
	/// text queue.
	/// </summary>
	private Queue<ICommand> m_inputCommandsWaitingQueue;
	/// <summary>
	/// Raw SetCommandLog lines received during a wait; Update replays these first.
	/// </summary>
	private Queue<string> m_commandLogWaitingQueue;

	/// <summary>
	/// Called from Update only when a wait ends and both queues drain without a new wait starting.
	/// </summary>
	private Action m_onSynchronizedCommandEndCallback;
	/// <summary>
	/// Called from SetCommand(ICommand) whenever the invoker accepts a command; undo and redo
	/// command objects skip the invoker and do not trigger it.
	/// </summary>
	private Action m_onSetCommandCallback;

	private InputEventListener m_inputEventListener;

	public event Action OnRegisterActivity;
	
	private bool m_isSceneAltered;

	/// <summary>
	/// The IsSceneAltered setter raises this with the new value on every assignment, unchanged
	/// values included.
	/// </summary>
	private event Action<bool> _onSceneAltered;

	/// <summary>
	/// Null until the first instance has run Awake.
	/// </summary>
	public static CommandManager GetInstance()
	{
		return m_instance;
	}

	private bool m_blockCommandsAlteringScene;
	/// <summary>
	/// Awake sets this to true. While true, SetCommand(ICommand) drops commands that
	/// IsCommandAltersScene flags, and Undo, Redo and UndoAll return immediately without inspecting
	/// any command.
	/// </summary>
	public bool BlockCommandsAlteringScene
	{
		get
		{
			return m_blockCommandsAlteringScene;
		}
		set
		{
			m_blockCommandsAlteringScene = value;
		}
	}
	/// <summary>
	/// Command handling here only ever assigns true; resetting it is up to callers.
	/// </summary>
	public bool IsSceneAltered
	{
		get
		{
			return m_isSceneAltered;
		}
		set
		{
			m_isSceneAltered = value;
			if(_onSceneAltered != null) _onSceneAltered(value);
		}
	}

	public void AddOnSceneAlteredCallback(Action<bool> callback)
	{
		if(_onSceneAltered == null)
		{
			_onSceneAltered = callback;
			return;
		}
		_onSceneAltered += callback;
	}

	public void RemoveOnSceneAlteredCallback(Action<bool> callback)
	{
		if(_onSceneAltered != null)
		{
			_onSceneAltered -= callback;
		}
	}

    /// <summary>
    /// Zenject's LazyInject resolves each dependency only when .Value is read, which
    /// FlushCommandLog does only outside the editor.
    /// </summary>
    private Zenject.LazyInject<ILogSender<IActionLog>> _actionLogSender;
    private Zenject.LazyInject<ActionLogFactory> _actionLogFactory;
    private Zenject.LazyInject<ISessionInfo> _sessionInfo;

    /// <summary>
    /// Zenject calls this method during injection because of [Inject]; this class never calls it.
    /// </summary>
    [Inject]
    [UsedImplicitly]
    private void Init(Zenject.LazyInject<ILogSender<IActionLog>> actionLogSender, 
                    Zenject.LazyInject<ActionLogFactory> actionLogFactory,
                    Zenject.LazyInject<ISessionInfo> sessionInfo) {
        _actionLogSender = actionLogSender;
        _actionLogFactory = actionLogFactory;
        _sessionInfo = sessionInfo;
    }

	/// <summary>
	/// Keeps a single instance: a later one logs an error and destroys only this component, leaving
	/// its GameObject. All collections the other methods rely on are created here, so no other
	/// method may run before Awake.
	/// </summary>
	void Awake()
	{
		if(m_instance != null)
		{
			Logger.LogError("Command manager must be a singleton!\n");
			Destroy(this);
			return;
		}
		
		m_instance = this;

		Logger.Log("Command manager initialized\n", Logger.DebugMask.LORREDOR);

		//Init undo/redo invoker
		m_invoker = new Invoker(m_undoHistorySize);

		//Build command by name dictionary
		m_registeredCommands = new Dictionary<string, CommandDesc>();
		// Fills m_registeredCommands, which therefore has to be created just before.
		RegisterCommands();
		
		m_lastLoggedCommands = new List<string>();

		m_consoleLines = new LimitedStack<ConsoleLine>(m_commandConsoleHistorySize);

		m_inputCommandsWaitingQueue = new Queue<ICommand>();
		m_commandLogWaitingQueue = new Queue<string>();

		m_synchronizedCommandsToWatch = new List<SynchronizedCommandToWatch>();

		// Scene-altering commands are refused from the outset until something sets this to false.
		BlockCommandsAlteringScene = true;
	}

	// Use this for initialization
	void Start () 
	{
		// Built for the default input mode and also listening to modifyItem; Update polls it every
		// frame for the undo and redo events.
		m_inputEventListener = new InputEventListener(InputController.Main, "default");
		m_inputEventListener.AddInputModeToListen("modifyItem");
	}

	/// <summary>
	/// The flush timer is reset first, so Update's timeout restarts even when nothing is sent.
	/// Cached lines become action logs only outside the editor and within a guideline session;
	/// otherwise they are thrown away. blocking selects Send rather than Enqueue on the sender.
	/// </summary>
	public void FlushCommandLog(bool blocking)
	{
		m_lastCommandLogCacheFlushTime = Time.time;

		//Do not send in editor
		if(!Application.isEditor)
		{
			//Send command log only if in guidelines mode
			if(_sessionInfo.Value.GuidelineContext)
			{
				// One action log per cached line, kept in logging order.
				var actionLogList = new List<IActionLog>();
				foreach(var commandLog in m_lastLoggedCommands)
				{
					var actionLog = _actionLogFactory.Value.Create(commandLog);
					actionLogList.Add(actionLog);
				}


                if (blocking)
                {
                    _actionLogSender.Value.Send(actionLogList);
                }
                else
                {
                    _actionLogSender.Value.Enqueue(actionLogList);
                }
			}
		}

		// Executed on every path, so entries cached in the editor or outside guidelines mode are
		// discarded rather than kept.
		m_lastLoggedCommands.Clear();
	}

	/// <summary>
	/// A copy of the table keys, BeginMacro and EndMacro among them; editing it leaves the table
	/// untouched.
	/// </summary>
	public List<string> GetAvailableCommands()
	{
		return new List<string>(m_registeredCommands.Keys);
	}

	/// <summary>
	/// All messages go onto the console stack. COMMAND messages also raise OnRegisterActivity and
	/// join the flush cache with a timestamp prefix, while ERROR messages are also passed to
	/// Logger.LogError. The size test follows the add, so the call that fills the cache flushes it.
	/// </summary>
	private void AppendToConsoleLog(ConsoleLine.MsgType msgType, string msg)
	{
		//We record all commands in this cache
		if(msgType == ConsoleLine.MsgType.COMMAND)
		{
			if(OnRegisterActivity != null) OnRegisterActivity();
			m_lastLoggedCommands.Add(Logger.GetLogTime(true) + msg);
		}

		m_consoleLines.Push(new ConsoleLine(msgType, msg));

		if(msgType == ConsoleLine.MsgType.ERROR)
		{
			Logger.LogError(msg + "\n");
		}

		if(m_lastLoggedCommands.Count >= m_commandLogCacheSize)
		{
			FlushCommandLog(false);
		}
	}

	/// <summary>
	/// The live stack is returned, not a copy, so later pushes are visible to the caller.
	/// </summary>
	public LimitedStack<ConsoleLine> GetConsoleLines()
	{
		return m_consoleLines;
	}

	/// <summary>
	/// True while a synchronized command holds a wait, from its acceptance until Update sees it
	/// done; new commands queue meanwhile.
	/// </summary>
	public bool IsWaitingForSynchronizedCommandEnd
	{
		get
		{
			return m_waitForCommandEnd;
		}
	}

	/// <summary>
	/// Couples a command with a callback for WatchSynchronizedCommand; watched commands, unlike the
	/// main wait, never delay other commands.
	/// </summary>
	private class SynchronizedCommandToWatch
	{
		public ISynchronizedCommand command;
		public Action onDoneCallback;

		public SynchronizedCommandToWatch(ISynchronizedCommand command, Action onDoneCallback)
		{
			this.command = command;
			this.onDoneCallback = onDoneCallback;
		}
	}

	private List<SynchronizedCommandToWatch> m_synchronizedCommandsToWatch;
	/// <summary>
	/// Update checks each watched command every frame, runs its callback once IsDone turns true,
	/// and removes the entry. Watching one command twice gives two entries and two callbacks.
	/// </summary>
	public void WatchSynchronizedCommand(ISynchronizedCommand synchronizedCommandToWatch, Action onWatchedSynchronizedCommandToWatchDoneCallback)
	{
		m_synchronizedCommandsToWatch.Add(new SynchronizedCommandToWatch(synchronizedCommandToWatch, onWatchedSynchronizedCommandToWatchDoneCallback));
	}

	public bool IsMacroCommandCreateMode()
	{
		return m_macroCreateMode;
	}

	public MacroCommand GetCurrentMacroCommand()
	{
		return m_macroCmd;
	}

	/// <summary>
	/// Begins recording, so SetCommand(Type, object[]) gathers commands into the new macro. Calling
	/// again before EndMacroCommand only logs an error and keeps the macro in progress.
	/// </summary>
	public void BeginMacroCommand()
	{
		if(!m_macroCreateMode)
		{
			m_macroCmd = new MacroCommand();
			m_macroCreateMode = true;
			AppendToConsoleLog(ConsoleLine.MsgType.COMMAND, m_macroStartToken + "()");
		}
		else
		{
			Logger.LogError("End macro command before beginning a new one!\n");
		}
	}

	/// <summary>
	/// Sends the gathered macro as a single command through SetCommand(ICommand), so blocking,
	/// queueing and undo treat it as one. The BeginMacro() and EndMacro() console entries surround
	/// the logged commands, so replaying the log rebuilds the same macro.
	/// </summary>
	public void EndMacroCommand()
	{
		if(m_macroCreateMode)
		{
			// Cleared before dispatch, so code run inside SetCommand, such as OnSetCommand
			// callbacks, sees recording as over.
			m_macroCreateMode = false;
			SetCommand(m_macroCmd);
			m_macroCmd = null;
			AppendToConsoleLog(ConsoleLine.MsgType.COMMAND, m_macroEndToken + "()");
		}
		else
		{
			Logger.LogError("Begin macro command before ending it!\n");
		}
	}

	/// <summary>
	/// Creates the command from its type and arguments, then logs it in the Name( a, b ) form
	/// SetCommand(string) parses. For instance args {3, 1.5f} produce "Name( 3, 1.5 )", and no args
	/// produce "Name()". The entry is logged even if the command is then blocked or queued.
	/// </summary>
	private void SetCommand(Type commandType, object[] args)
	{
		// Activator chooses the public constructor matching the argument types; null or empty args
		// choose the parameterless one.
		ICommand cmd = Activator.CreateInstance(commandType, args) as ICommand; 

		StringBuilder sb = new StringBuilder(cmd.GetName());

		if(args != null && args.Length != 0)
		{
			sb.Append("( ");

			int argsCount = args.Length;
			for(int i = 0; i < argsCount; ++i)
			{
				sb.Append(ConvertToString(args[i]));

				if(i != (argsCount - 1))
				{
					sb.Append(", ");
				}
			}

			sb.Append(" )");
		}
		else
		{
			sb.Append("()");
		}

		// While recording, the command is only stored; blocking, queueing and the scene-altered
		// check happen when the finished macro is dispatched.
		if(!m_macroCreateMode)
		{
			SetCommand(cmd);
		}
		else
		{	
			m_macroCmd.AddCommand(cmd);
		}

		AppendToConsoleLog(ConsoleLine.MsgType.COMMAND, sb.ToString());
	}

	/// <summary>
	/// Typed entry point: builds the command from T and the arguments with no text parsing, then
	/// handles it like a parsed console line.
	/// </summary>
	public void SetCommand<T>(params object[] args)
	{
		SetCommand(typeof(T), args);
	}

	/// <summary>
	/// Check order: blocked scene-altering commands are dropped first and never queued. During a
	/// wait, every other command is queued as is. Only after that is the altered flag raised and
	/// the command passed on.
	/// </summary>
	public void SetCommand(ICommand command)
	{
		if(m_blockCommandsAlteringScene && IsCommandAltersScene(command))
		{
			Logger.Log("Block command altering scene : " + command.GetName() + ". \n");
			return;
		}

		//If an input command waiting for the end of the last synchronized command arrives, the command is queued
		//until the previous synchronized commands are done.
		if(m_waitForCommandEnd)
		{
			m_inputCommandsWaitingQueue.Enqueue(command);
			return;
		}

		// Raised before the invoker is called, whether or not it accepts the command.
		if(IsCommandAltersScene(command))
		{
			Logger.Log("Scene is altered. Command : " + command.GetName() + ". \n", Logger.DebugMask.LORREDOR);
            IsSceneAltered = true;
		}

		//undo and redo are special commands
		if(!command.GetName().Equals(m_undoCommandName) && !command.GetName().Equals(m_redoCommandName))
		{
			// The wait and the OnSetCommand callbacks happen only when the invoker returns true.
			if(m_invoker.SetCommand(command))
			{
				//If the command arrives is of type ISynchronizedCommand then wait for its execution before
				//setting the next commands onto the invoker
				if(command is ISynchronizedCommand)
				{
					// There is no IsDone test here: every accepted synchronized command starts a
					// wait, which Update ends a frame later if it is already done.
					m_waitForCommandEnd = true;
					m_waitingForTheEndCommand = command as ISynchronizedCommand;
				}
				
				//If there are any registered callbacks for OnSetCommand, then call them all
				if(m_onSetCommandCallback != null)
				{
					m_onSetCommandCallback();
				}
			}
		}
		else
		{
			// Undo and redo command objects stay out of the invoker's history and act through
			// their own Do.
			command.Do();
		}
	}

	/// <summary>
	/// A macro alters the scene when any contained command does, checked recursively, so an empty
	/// macro does not. Any other command alters it unless its name appears in
	/// m_commandsNotAlteringScene.
	/// </summary>
	private bool IsCommandAltersScene(ICommand command)
	{
		bool isAlteringScene = false;	
		//If the command is any command but macro command doesn't alter scene, the scene is not marked as altered
		if(m_commandsNotAlteringScene != null)
		{
			MacroCommand macroCommand = command as MacroCommand;
			if(macroCommand != null)
			{
				List<ICommand> commands = macroCommand.GetCommands();
				foreach(ICommand commandInMacroCommand in commands)
				{
					if(IsCommandAltersScene(commandInMacroCommand))
					{
						isAlteringScene = true;
						break;
					}
				}
			}
			else if(!m_commandsNotAlteringScene.Contains(command.GetName()))
			{
				// Reached only when the name is missing from the list; List.Contains compares
				// strings exactly and case-sensitively.
				isAlteringScene = true;
			}
		}
		return isAlteringScene;
	}
	/**
	Build a dictionary mapping a command name with a description of the command.
	*/
	private void RegisterCommands()
	{
		// Only the assembly declaring ICommand is scanned, so command classes from other
		// assemblies stay unregistered.
		Type[] types = typeof(ICommand).Assembly.GetTypes();
		int typesCount = types.Length;

		for(int i = 0; i < typesCount; ++i)
		{
			Type type = types[i];
			// GetInterface matches by simple name, so any implemented interface named ICommand
			// qualifies the type.
			Type typeInterface = type.GetInterface("ICommand");

			// MacroCommand is excluded, so it can only arise through BeginMacro and EndMacro;
			// interfaces are skipped since they cannot be instantiated.
			if((typeInterface != null) && (!type.Name.Equals("MacroCommand")) && !type.IsInterface )
			{
				// A public parameterless constructor is required on every registered type, because
				// the name comes from a throwaway instance.
				string commandName = (Activator.CreateInstance(type, null) as ICommand).GetName();

				ConstructorInfo[] commandConstructors = type.GetConstructors();
				// Just a warning; registration still uses the first constructor with parameters.
				if( commandConstructors.Length > 2 )
				{
					Logger.LogWarning( commandName + ": There should be only a default constructor and possibly a constructor with arguments\n" );
				}
	
				Type[] parametersType = null;
				string[] parametersName = null;
				bool foundAValueTypeConstructor = false;
				int j = 0;
				// Goes through the public constructors in reflection order and keeps the first
				// signature with one or more parameters. If all are parameterless, both arrays
				// stay null and the command takes no arguments.
				do
				{
					ParameterInfo[] parameters = commandConstructors[j].GetParameters();
					if(parameters.Length != 0)
					{
						int count = parameters.Length;
						parametersType = new Type[count];
						parametersName = new string[count];

						for(int k = 0; k < count; ++k)
						{
							ParameterInfo p = parameters[k];
							parametersType[k] = p.ParameterType;
							parametersName[k] = p.Name;
						}

						foundAValueTypeConstructor = true;
					}
					
					++j;
				}
				while((j < commandConstructors.Length) && !foundAValueTypeConstructor);

				// Dictionary.Add throws on a repeated key, so two command types with the same name
				// stop registration inside Awake.
				m_registeredCommands.Add(commandName, new CommandDesc(commandName, type, parametersType, parametersName));
			}
		}
		
		// Null type and signature: these entries serve help, usage and GetAvailableCommands only.
		m_registeredCommands.Add(m_macroStartToken, new CommandDesc(m_macroStartToken, null, null, null));
		m_registeredCommands.Add(m_macroEndToken, new CommandDesc(m_macroEndToken, null, null, null));
	}

	/// <summary>
	/// Renders an argument in the text ParseArgument reads back, so logged commands replay through
	/// SetCommandLog. Scene objects are written as ids, and notes by GameObject name.
	/// </summary>
	private string ConvertToString(object arg)
	{
		if(arg == null)
		{
			return "null";
		}
		Type argType = arg.GetType();
		if(argType == typeof(Vector3))
		{
			Vector3 v = (Vector3)arg;
			return "Vector3( " + v.x.ToString(CultureInfo.InvariantCulture) + ", " + v.y.ToString(CultureInfo.InvariantCulture) + ", " + v.z.ToString(CultureInfo.InvariantCulture) + " )";
		}
		else if(argType == typeof(Color))
		{
			Color c = (Color)arg;
			// Only r, g and b are written; reading a Color back sets alpha to 1.
			return "Color( " + c.r.ToString(CultureInfo.InvariantCulture) + ", " + c.g.ToString(CultureInfo.InvariantCulture) + ", " + c.b.ToString(CultureInfo.InvariantCulture) + " )";
		}
		else if(argType == typeof(Quaternion))
		{
			Quaternion q = (Quaternion)arg;
			return "Quaternion( " + q.x.ToString(CultureInfo.InvariantCulture) + ", " + q.y.ToString(CultureInfo.InvariantCulture) + ", " + q.z.ToString(CultureInfo.InvariantCulture) + ", " + q.w.ToString(CultureInfo.InvariantCulture) + " )";
		}
		else if(argType == typeof(Pickable))
		{
			Pickable p = (Pickable)arg;
			return p.Id.ToString();
		}
		else if(argType == typeof(Node) || argType.IsSubclassOf(typeof(Node)))
		{
			// IsSubclassOf lets derived node types share this branch, so they are logged by id
			// too.
			Node item = (Node)arg;
			return item.m_id.ToString();
		}
		else if(argType == typeof(NodeReference))
		{
			NodeReference nodeRef = (NodeReference)arg;
			return nodeRef.Node.m_id.ToString();
		}
		else if(argType == typeof(HUDRuler))
		{
			HUDRuler hr = (HUDRuler)arg;
			return hr.Id.ToString();
		}
		else if(argType == typeof(HUDNoteV2) || argType.IsSubclassOf(typeof(HUDNoteV2)))
		{
			HUDNoteV2 note = (HUDNoteV2)arg;
			return note.gameObject.name;
		}
		else if(argType == typeof(Manipulator) || argType.IsSubclassOf(typeof(Manipulator)))
		{
			Manipulator manipulator = (Manipulator)arg;
			return manipulator.Id.ToString();
		}
		else if(argType == typeof(ItemImportUtil.RequestedItem))
		{
			ItemImportUtil.RequestedItem requestedItem = arg as ItemImportUtil.RequestedItem;
			// Joined with '-': identifier abc, quantity 2 and element id x1 become "abc-2-x1",
			// which ParseArgument splits back into three parts.
			return requestedItem.identifier + "-" + requestedItem.quantity + "-" + requestedItem.voElementId;
		}
		else if(argType.IsGenericType && argType.GetGenericTypeDefinition() == typeof(List<>))
		{
			// Elements are joined with ';' and the final separator trimmed: a List<int> of 1, 2, 3
			// becomes "1;2;3", and an empty list yields an empty string.
			var args = arg as System.Collections.IList;
			string str = string.Empty;
			foreach(var a in args)
			{
				str += ConvertToString(a) + ";";
			}
			return str.TrimEnd(';');
		}
		else
		{
			// The invariant culture keeps '.' as the decimal separator on any machine locale.
			return Convert.ToString(arg, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Reads one argument of valueType off the front of commandLine and returns the unread tail in
	/// remainingCommandLine, so SetCommand(string) calls it once per parameter. Vector3, Color and
	/// Quaternion are read as Type(v1, ...), recursing per float; every other type runs up to the
	/// next comma. On failure it returns false with value null.
	/// </summary>
	private bool ParseArgument(string commandLine, Type valueType, out object value, out string remainingCommandLine)
	{
		if(valueType == typeof(Vector3) || valueType == typeof(Color) || valueType == typeof(Quaternion))
		{
			//Very small and light parser that expects input of the type Value(v1, v2, ..., vN)

			//Search for the opening bracket
            int indexOpeningBracket = commandLine.IndexOf('(');
			string complexValueType = string.Empty; //Store the detected complex value type

			//We have found a complex value type
			if(indexOpeningBracket > 0)
			{
				//Isolate its type identifier
				complexValueType = commandLine.Substring(0, indexOpeningBracket).Trim();

				//Save the remaining command line
				if(indexOpeningBracket < commandLine.Length - 1)
				{
					// The text after '(' feeds the float reads; the simple-value Trim later strips
					// the closing ')'.
					remainingCommandLine = commandLine.Substring(indexOpeningBracket + 1);
				}
				else
				{
					remainingCommandLine = string.Empty;
				}

				// With "Vector3(1, 2, 3), 7": the name matches Vector3, the float reads take "1",
				// " 2" and " 3)", and remainingCommandLine is left as " 7" for the next parameter.
				if(complexValueType.Equals(valueType.Name))
				{
					//Now parse the arguments
					if(valueType == typeof(Vector3))
					{
						Vector3 v = Vector3.zero;
						object value1, value2, value3;
						// A literal null component is refused here although the float read itself
						// reports success.
						if(!ParseArgument(remainingCommandLine, typeof(float), out value1, out remainingCommandLine) || value1 == null) { value = null; return false; }
						v.x = (float)value1;
	
						if(!ParseArgument(remainingCommandLine, typeof(float), out value2, out remainingCommandLine) || value2 == null) { value = null; return false; }
						v.y = (float)value2;
	
						if(!ParseArgument(remainingCommandLine, typeof(float), out value3, out remainingCommandLine) || value3 == null) { value = null; return false; }
						v.z = (float)value3;

						value = v;
					}
					else if(valueType == typeof(Color))
					{
						Color c = Color.white;
						object redOut, greenOut, blueOut;
						if(!ParseArgument(remainingCommandLine, typeof(float), out redOut, out remainingCommandLine) || redOut == null) { value = null; return false; }
						c.r = (float)redOut;
						
						if(!ParseArgument(remainingCommandLine, typeof(float), out greenOut, out remainingCommandLine) || greenOut == null) { value = null; return false; }
						c.g = (float)greenOut;
						
						if(!ParseArgument(remainingCommandLine, typeof(float), out blueOut, out remainingCommandLine) || blueOut == null) { value = null; return false; }
						c.b = (float)blueOut;

						// Alpha never comes from the text; it is fixed at 1.
						c.a = 1.0f;

						value = c;
					}
					else if(valueType == typeof(Quaternion))
					{
						Quaternion q = Quaternion.identity;
						object v1, v2, v3, v4;
						if(!ParseArgument(remainingCommandLine, typeof(float), out v1, out remainingCommandLine) || v1 == null) { value = null; return false; }
						q.x = (float)v1;
	
						if(!ParseArgument(remainingCommandLine, typeof(float), out v2, out remainingCommandLine) || v2 == null) { value = null; return false; }
						q.y = (float)v2;
	
						if(!ParseArgument(remainingCommandLine, typeof(float), out v3, out remainingCommandLine) || v3 == null) { value = null; return false; }
						q.z = (float)v3;

						if(!ParseArgument(remainingCommandLine, typeof(float), out v4, out remainingCommandLine) || v4 == null) { value = null; return false; }
						q.w = (float)v4;

						value = q;
					}
					else
					{
						AppendToConsoleLog(ConsoleLine.MsgType.ERROR, "Missing complex value type handling : " + valueType.Name);
						value = null;
						return false;
					}

					return true;					
				}
				else
				{
					// On a type-name mismatch the input is returned unconsumed.
					AppendToConsoleLog(ConsoleLine.MsgType.ERROR,  "Expected value type : " + valueType.Name + ", got : " + complexValueType);
					value = null;
					remainingCommandLine = commandLine;
					return false;
				}
			}
			else
			{
				// Also reached when '(' is the first character, as an empty type name is refused.
				AppendToConsoleLog(ConsoleLine.MsgType.ERROR,  "Unable to find compound value type token : " + valueType);
				remainingCommandLine = commandLine;
				value = null;
				return false;
			}
		}
		else
		{
			//Parse of a primitive type argument out of a string, at the same time, find the remaining unparsed
			//command line so as to be able to parse multiple parameters.

			//Search for the next comma which comes at the end of a primitive type value
			int nextArgSeparatorIndex = commandLine.IndexOf(',');
			string simpleValueTypeStr = string.Empty;

			//We have not found a comma separator and suppose we are at the end of command line anyway
			if(nextArgSeparatorIndex > 0)
			{
				//Isolate the value string from the comma
				simpleValueTypeStr = commandLine.Substring(0, nextArgSeparatorIndex).Trim();
				
				//Save the remaining command line
				if(nextArgSeparatorIndex < commandLine.Length - 1)
				{
					// Text after the comma, leading space and all, becomes the next parameter's
					// input.
					remainingCommandLine = commandLine.Substring(nextArgSeparatorIndex + 1);
				}
				else
				{
					remainingCommandLine = string.Empty;
				}
			}
			else
			{
				// No comma, or one at index 0: the whole text is the value and nothing is left.
				simpleValueTypeStr = commandLine;
				remainingCommandLine = string.Empty;
			}
			
			//Remove any space or closing bracket at the beginning or end of the string
			simpleValueTypeStr = simpleValueTypeStr.Trim(new char[] { ' ', ')' });

			// Exceptions from the parses and lookups below, such as a missing node before
			// .Reference, are caught and become a false return with an ERROR console line.
			try
			{
				// The literal null gives a null value and a true return for any target type, so
				// callers needing a value must test it, as the Vector3, Color and Quaternion reads
				// do.
				if(simpleValueTypeStr.Equals("null"))
				{
					value = null;
				}
				else if(valueType == typeof(float))
				{
					// float and double use the invariant culture, matching what ConvertToString
					// writes.
					value = float.Parse(simpleValueTypeStr, CultureInfo.InvariantCulture);
				}
				else if(valueType == typeof(double))
				{
					value = double.Parse(simpleValueTypeStr, CultureInfo.InvariantCulture);
				}
				else if(valueType == typeof(int))
				{
					value = int.Parse(simpleValueTypeStr);
				}
				else if(valueType == typeof(bool))
				{
					value = bool.Parse(simpleValueTypeStr);
				}
				else if(valueType == typeof(string))
				{
					value = simpleValueTypeStr;
				}
                else if(valueType == typeof(AlignMode))
                {
	                // Enum.Parse throws for an unknown name, ending in the catch below; names
	                // match case-sensitively.
	                value = (AlignMode) Enum.Parse(typeof(AlignMode), simpleValueTypeStr);
			        if (value == null) {
				        Logger.LogError("Unable to parse Align mode : " + simpleValueTypeStr + "\n");
			        }
                }
                else if (valueType == typeof(DropSnapType))
                {
	                value = (DropSnapType) Enum.Parse(typeof(DropSnapType), simpleValueTypeStr);
			        if (value == null) {
				        Logger.LogError("Unable to parse Drop type : " + simpleValueTypeStr + "\n");
			        }
                }
                else if (valueType == typeof(ModeledPointOfSale.ModeledPosColor))
                {
	                value = (ModeledPointOfSale.ModeledPosColor) Enum.Parse(typeof(ModeledPointOfSale.ModeledPosColor), simpleValueTypeStr);
			        if (value == null) {
				        Logger.LogError("Unable to parse ModeledPosColor type : " + simpleValueTypeStr + "\n");
			        }
                }
                else if (valueType == typeof(ItemImportUtil.ImportOption))
                {
	                value = (ItemImportUtil.ImportOption) Enum.Parse(typeof(ItemImportUtil.ImportOption), simpleValueTypeStr);
			        if (value == null) {
				        Logger.LogError("Unable to parse ImportOption type : " + simpleValueTypeStr + "\n");
			        }
                }
                else if(valueType == typeof(Pickable))
				{
					// Ids resolve to live objects during parsing, so a replayed line targets
					// whatever holds that id now. An unknown id logs an error yet returns true
					// with value null.
					int id = int.Parse(simpleValueTypeStr);
					value = Pickable.Get(id);
					
					if(value == null)
					{
						Logger.LogError("Pickable with id : " + id + " is undefined! Parsed string : " + simpleValueTypeStr + "\n");
					}
				}
				else if(valueType == typeof(Node) || valueType.IsSubclassOf(typeof(Node)))
				{
					int nodeId = int.Parse(simpleValueTypeStr);
					value = SceneManager.GetInstance().GetNode(nodeId);
					
					if(value == null)
					{
						Logger.LogError("Item with id : " + nodeId + " is undefined! Parsed string : " + simpleValueTypeStr + "\n");
					}
				}
				else if(valueType == typeof(NodeReference))
				{
					int nodeId = int.Parse(simpleValueTypeStr);
					// The node is looked up first and then its Reference read, so an unknown id
					// throws here and the catch fails the parse.
					value = SceneManager.GetInstance().GetNode(nodeId).Reference;
					
					if(value == null)
					{
						Logger.LogError("NodeReference with id : " + nodeId + " is undefined! Parsed string : " + simpleValueTypeStr + "\n");
					}
				}
				else if(valueType == typeof(HUDRuler))
				{
					int id = int.Parse(simpleValueTypeStr);
					value = HUDRuler.GetRuler(id);
					
					if(value == null)
					{
						Logger.LogError("Ruler with id : " + id + " does not exists! Parsed string : " + simpleValueTypeStr + "\n");
					}
				}
				else if(valueType == typeof(HUDNoteV2) || valueType.IsSubclassOf(typeof(HUDNoteV2)))
				{
					value = null;
					// Notes are located by GameObject name, which is what ConvertToString writes
					// for them.
					GameObject foundGameObject = GameObject.Find(simpleValueTypeStr);
					if(foundGameObject != null)
					{
						value = foundGameObject.GetComponent<HUDNoteV2>();
					}

					if(value == null)
					{
						Logger.LogError("Note with name : " + simpleValueTypeStr + " does not exist!\n");
					}
				}
				else if(valueType == typeof(Manipulator) || valueType.IsSubclassOf(typeof(Manipulator)))
				{
					int id = int.Parse(simpleValueTypeStr);
					value = BaseManipulator.Get(id);
					
					if(value == null)
					{
						Logger.LogError("Manipulator with id : " + id + " is undefined! Parsed string : " + simpleValueTypeStr + "\n");
					}
				}
				else if(valueType == typeof(ItemImportUtil.RequestedItem))
				{
					value = null;
					// Expects identifier-quantity-id, as in "abc-2-x1"; a hyphen inside any part
					// breaks the split into three. Both failures here return false with no console
					// error.
					string[] subStrings = simpleValueTypeStr.Split('-');
					if(subStrings.Length != 3)
					{
						return false;
					}
					int quantity;
					if(!int.TryParse(subStrings[1], out quantity))
					{
						return false;
					}
					var requestedItem = new ItemImportUtil.RequestedItem(subStrings[0], quantity);
					requestedItem.voElementId = subStrings[2];
					value = requestedItem;
					return true;
				}
				else if(valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
				{
					value = null;
					// The list text already ends at the first comma, so elements must be
					// comma-free and separated by ';', as in "4;7;9" for a List<int>.
					string[] subStrings = simpleValueTypeStr.Split(';');
					var argType = valueType.GetGenericArguments()[0];
					// Creates an empty instance of the exact List<T> type requested.
					System.Collections.IList ilist = (System.Collections.IList)Activator.CreateInstance(valueType);
					foreach(string s in subStrings)
					{
						string tmp;
						object realValue;
						if(ParseArgument(s, argType, out realValue, out tmp))
						{
							// A parsed element already of the element type is added as is; others
							// go through Convert.ChangeType, which needs IConvertible and
							// otherwise throws into the catch. Elements whose parse fails are
							// skipped.
							ilist.Add(argType.IsInstanceOfType(realValue) ? realValue : Convert.ChangeType(realValue, argType));
						}
					}
					// Only a completely empty result fails the list.
					if(ilist.Count == 0)
					{
						return false;
					}
					value = ilist;
				}
				else if(valueType.IsEnum)
				{
					// Remaining enum types are parsed by name through the same call.
					value = Enum.Parse(valueType, simpleValueTypeStr);
				}
				else
				{
					// Unlisted parameter types fail with an ERROR line, after which
					// SetCommand(string) prints the usage.
					AppendToConsoleLog(ConsoleLine.MsgType.ERROR,  "Unsupported value type : " + valueType);
					value = null;
					return false;
				}
			}
			catch(Exception e)
			{
				// The parse error is written to the console, and the exception message and stack
				// separately to the log.
				AppendToConsoleLog(ConsoleLine.MsgType.ERROR,  "Error parsing simple type value : " + simpleValueTypeStr);
				Logger.LogError("\nException : " + e.Message + "\nStack :\n" + e.StackTrace);
				value = null;
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Replays a multi-line log, one command per line, through SetCommand(string). Trimming also
	/// removes a trailing '\r', and blank lines are skipped. After a line starts a wait, later
	/// lines of this call enter the text queue in order for Update.
	/// </summary>
	public void SetCommandLog(string commandLog)
	{
		string[] commandLines = commandLog.Split('\n');
		int len = commandLines.Length;
		for(int i = 0; i < len; ++i)
		{
			string cmd = commandLines[i].Trim();

			if(cmd.Length > 0)
			{
				// Tested per line, since the line before may have just started a wait.
				if(!m_waitForCommandEnd)
				{
					SetCommand(cmd);
				}
				else
				{
					m_commandLogWaitingQueue.Enqueue(cmd);
				}
			}
		}
	}

	/* Parse a command line from the console and set it accordingly.
	 */
	public void SetCommand(string commandLine)
	{
		// For a command with parameters (int, float) and the line "Name(5, 1.5)": '(' is at 4, the
		// name is "Name", the last ')' is at 11, and "5, 1.5" is parsed into 5, then 1.5.
		int firstArgsDefinition = commandLine.IndexOf('(');
		string commandName = string.Empty;
		
		//Check if the correct number of parameters have been set to the function
		//For example : BeginMacro(1);
		if(firstArgsDefinition  > 0)
		{
			commandName = commandLine.Substring(0, firstArgsDefinition ).Trim();
            
            // Undo and Redo become command objects for SetCommand(ICommand); any text within their
            // brackets is ignored.
            if(commandName.Equals(m_undoCommandName))
            {
            	ICommand undo = Activator.CreateInstance(typeof(UndoCommand)) as ICommand;
            	SetCommand(undo);
            }
            else if(commandName.Equals(m_redoCommandName))
            {
            	ICommand redo = Activator.CreateInstance(typeof(RedoCommand)) as ICommand;
            	SetCommand(redo);
            }
			else if(commandName.Equals(m_macroStartToken))
			{
				BeginMacroCommand();
			}
			else if(commandName.Equals(m_macroEndToken))
			{
				EndMacroCommand();
			}
			else if(m_registeredCommands.ContainsKey(commandName))
			{
				CommandDesc cmdDesc;
				// Parsing follows the parameter types only; the names feed the usage text.
				m_registeredCommands.TryGetValue(commandName, out cmdDesc);
				
				//It seems that we are missing some closing parenthesis
				int lastArgsDefinition = commandLine.LastIndexOf(')');
				// The last ')' is used so nested brackets like Vector3(...) remain inside the
				// argument text.
				if(lastArgsDefinition > 0)
				{
					object[] args = null;
					bool argsCountSatisfied = true;

					//Check if we have any argument
					//For example, BeginMacro will have no arguments
					int argsCountInLine = lastArgsDefinition - firstArgsDefinition;
					// A difference of 1 is "()" with nothing inside, so no argument is parsed.
					if(argsCountInLine > 1)
					{
						string withArgsCommandLine = commandLine.Substring(firstArgsDefinition + 1, lastArgsDefinition - firstArgsDefinition - 1).Trim();
						//We have everything to build an arguments instance
						if(withArgsCommandLine.Length > 0)
						{
							// ParseArgument runs once per declared parameter, each consuming from
							// the front. Too few values leave later reads with empty text, which
							// fails for numbers, ids and enums and shows usage; values past the
							// last parameter are never read.
							if(cmdDesc.parametersType != null && cmdDesc.parametersType.Length > 0)
							{
								// The &= below keeps parsing the remaining parameters after a
								// failure, so each failing one adds its own console error before
								// the usage line.
								args = new object[cmdDesc.parametersType.Length];

								int count = args.Length;
								for(int i = 0; i < count; ++i)
								{
									//Convert argument from args String to his corresponding type in parameter
									argsCountSatisfied &= ParseArgument(withArgsCommandLine, cmdDesc.parametersType[i], out args[i], out withArgsCommandLine);
								}
							}
							else
							{
								// Logged as an error, but args stays null and argsCountSatisfied
								// stays true, so the command is still created with no arguments.
								AppendToConsoleLog(ConsoleLine.MsgType.ERROR, "Command does not require any argument!\n");
							}
						}
					}
					
					if(argsCountSatisfied)
					{
						//if the command doesn't have parameters, create it with no arguments
						if(args == null || args.Length == 0)	
						{
							// A command needing parameters but given "()" only shows its usage and
							// is not created.
							if(cmdDesc.parametersType != null && cmdDesc.parametersType.Length > 0)
							{
								AppendToConsoleLog(ConsoleLine.MsgType.INFO, "Usage : " + cmdDesc.m_usage);
								return;
							}
						}

						// Null args pick the parameterless constructor for commands without
						// parameters.
						SetCommand(cmdDesc.commandType, args);
					}
					else
					{
						AppendToConsoleLog(ConsoleLine.MsgType.INFO, "Usage : " + cmdDesc.m_usage);
					}
				}
				else
				{
					// No ')' after the start of the line: an error followed by the usage text.
					AppendToConsoleLog(ConsoleLine.MsgType.ERROR, "Malformed command. Unable to find token \")\"\n");
					AppendToConsoleLog(ConsoleLine.MsgType.INFO, "Usage : " + cmdDesc.m_usage);
				}
			}
			else
			{
				// Unknown names reach the console as errors, not COMMAND entries, so the flush
				// cache never sees them.
				AppendToConsoleLog(ConsoleLine.MsgType.ERROR,  "Unknown command : \"" + commandName + "\"\n");
			}
		}
		else //Command line entered does not contain any arguments
		{
			// Without a '(' past the first character the text is a query: "help" lists all names,
			// and a known name shows its usage.
			if(commandLine.Equals("help"))
			{
				AppendToConsoleLog(ConsoleLine.MsgType.INFO, "List of available commands :");
				StringBuilder sb = new StringBuilder();

				bool firstCommand = true;
				foreach(string cmdName in m_registeredCommands.Keys)
				{
					if(!firstCommand)
					{
						sb.Append(", ");
					}
					else
					{
						firstCommand = false;
					}

					sb.Append(cmdName);

					// Wraps the list into console lines: once the text measured with the console
					// info style exceeds a width of 550, the line including the name that crossed
					// it is pushed and a new one begins.
					if(GUIManager.GetInstance().m_consoleInfoStyle.CalcSize(new GUIContent(sb.ToString())).x > 550.0f)
					{
						AppendToConsoleLog(ConsoleLine.MsgType.INFO, sb.ToString());	
						sb.Length = 0;
						firstCommand = true;
					}
				}

				if(sb.Length > 0)
				{
					AppendToConsoleLog(ConsoleLine.MsgType.INFO, sb.ToString());
				}
			}
			else
			{
				CommandDesc cmdDesc = null;
				// A bare command name shows its usage rather than running, even for commands
				// without parameters.
				if(m_registeredCommands.TryGetValue(commandLine, out cmdDesc))
				{
					AppendToConsoleLog(ConsoleLine.MsgType.INFO, "Usage : " + cmdDesc.m_usage);
				}
				else
				{
					AppendToConsoleLog(ConsoleLine.MsgType.ERROR, "Unknown command : \"" + commandLine + "\"\n");
				}
			}
		}
	}

	/// <summary>
	/// Sends one UndoCommand per entry counted on the undo stack before looping. Each passes
	/// through SetCommand(ICommand), so during a wait they queue and Update replays them in order.
	/// </summary>
	public void UndoAll()
	{
		if(m_blockCommandsAlteringScene)
		{
			Logger.Log("Block undo all command altering scene\n");
			return;
		}

		// Counted once up front, so the loop length ignores changes the undos make to the stack.
		int undoCount = m_invoker.GetUndoStack().Count;
		if(undoCount > 0)
		{
			for(int i = 0; i < undoCount; ++i)
			{
				ICommand undo = Activator.CreateInstance(typeof(UndoCommand)) as ICommand;
            	SetCommand(undo);
			}
		}
	}

	/// <summary>
	/// Refused outright while scene-altering commands are blocked, regardless of the command to
	/// undo. During a wait it becomes an UndoCommand sent through SetCommand, which queues it.
	/// </summary>
	public void Undo()
	{
		if(m_blockCommandsAlteringScene)
		{
			Logger.Log("Block undo command altering scene\n");
			return;
		}

		//If undo while waiting for the end of a command, queue it
		if(m_waitForCommandEnd)
		{
			ICommand undo = Activator.CreateInstance(typeof(UndoCommand)) as ICommand;
        	SetCommand(undo);
		}
		else
		{
			if(m_invoker.Undo())
			{
				// After a successful undo, the undone command is read from the top of the
				// invoker's redo stack.
				ICommand commandToUndo = m_invoker.GetRedoStack().Peek();
				if(IsCommandAltersScene(commandToUndo))
				{
					Logger.Log("Command altering scene : " + commandToUndo.GetName() + " Undo().\n", Logger.DebugMask.LORREDOR);
                    IsSceneAltered = true;
				}

				//If the last command undone is is of type ISynchronizedCommand then wait for its execution before
				//allowing any next undo
				if(commandToUndo is ISynchronizedCommand && !(commandToUndo as ISynchronizedCommand).IsDone())
				{
					// Only an unfinished synchronized command starts a wait here, while SetCommand
					// waits for any accepted one.
					m_waitForCommandEnd = true;
					m_waitingForTheEndCommand = commandToUndo as ISynchronizedCommand;
				}
				// The console and log cache record which command was undone, e.g. "Undo(Name)".
				AppendToConsoleLog(ConsoleLine.MsgType.COMMAND, "Undo(" + commandToUndo.GetName() + ")");
			}
		}
	}

	/// <summary>
	/// Mirrors Undo: refused while scene-altering commands are blocked, queued as a RedoCommand
	/// during a wait, otherwise reading the redone command from the top of the undo stack.
	/// </summary>
	public void Redo()
	{
		if(m_blockCommandsAlteringScene)
		{
			Logger.Log("Block redo command altering scene\n");
			return;
		}

		//If redo while waiting for the end of a command, queue it
		if(m_waitForCommandEnd)
		{
			ICommand redo = Activator.CreateInstance(typeof(RedoCommand)) as ICommand;
        	SetCommand(redo);
		}
		else
		{
			if(m_invoker.Redo())
			{
				ICommand commandToRedo = m_invoker.GetUndoStack().Peek();
				if(IsCommandAltersScene(commandToRedo))
				{
					Logger.Log("Command altering scene : " + commandToRedo.GetName() + " Redo().\n", Logger.DebugMask.LORREDOR);
                    IsSceneAltered = true;
				}

				//If the last command is of type ISynchronizedCommand then wait for its execution before
				//allowing any next undo
				if(commandToRedo is ISynchronizedCommand && !(commandToRedo as ISynchronizedCommand).IsDone())
				{
					m_waitForCommandEnd = true;
					m_waitingForTheEndCommand = commandToRedo as ISynchronizedCommand;
				}
				AppendToConsoleLog(ConsoleLine.MsgType.COMMAND, "Redo(" + commandToRedo.GetName() + ")");
			}
		}
	}

	public void PushUndoStack()
	{
		m_invoker.PushUndoStack();
	}

	public void PopUndoStack()
	{
		m_invoker.PopUndoStack();
	}

	/// <summary>
	/// Callbacks remain across waits; every wait that ends with both queues drained calls each of
	/// them once.
	/// </summary>
	public void AddOnSynchronizedCommandEndCallback(Action callback)
	{
		if(m_onSynchronizedCommandEndCallback == null)
		{
			m_onSynchronizedCommandEndCallback = callback;
		}
		else
		{
			m_onSynchronizedCommandEndCallback += callback;
		}
	}

	public void RemoveOnSynchronizedCommandEndCallback(Action callback)
	{
		if(m_onSynchronizedCommandEndCallback != null)
		{
			m_onSynchronizedCommandEndCallback -= callback;
		}
	}

	/// <summary>
	/// Fires after every command the invoker accepts, dispatched macros included.
	/// </summary>
	public void AddOnSetCommandCallback(Action callback)
	{
		if(m_onSetCommandCallback == null)
		{
			m_onSetCommandCallback = callback;
		}
		else
		{
			m_onSetCommandCallback += callback;
		}
	}

	public void RemoveOnSetCommandCallback(Action callback)
	{
		if(m_onSetCommandCallback != null)
		{
			m_onSetCommandCallback -= callback;
		}
	}

	/// <summary>
	/// Hands out the invoker's stack itself; UndoAll counts this stack.
	/// </summary>
	public LimitedStack<ICommand> GetUndoStack()
	{
		return m_invoker.GetUndoStack();
	}

	public LimitedStack<ICommand> GetRedoStack()
	{
		return m_invoker.GetRedoStack();
	}

	/* Main method : sets the commands currently being pressed */
	public void Update () 
	{
		// Each frame: close a finished wait and replay queued work, then handle undo and redo
		// input, flush the log cache on timeout, and poll watched commands. Queued text lines go
		// before queued command objects, and replay halts as soon as a replayed command starts a
		// new wait, leaving the rest for a later frame.
		if(m_waitForCommandEnd)
		{
			if(m_waitingForTheEndCommand.IsDone())
			{
				Logger.Log("#### Synchro command : " + m_waitingForTheEndCommand.GetName() + " is done!\n");

				// Cleared before replay so SetCommand dispatches what it dequeues instead of
				// queuing it again.
				m_waitForCommandEnd = false;
				m_waitingForTheEndCommand = null;

				//Empty the queue of waiting commands and execute them as soon as 
				//a command that waits for the end of other is encountered
				while(m_commandLogWaitingQueue.Count > 0)
				{
					SetCommand(m_commandLogWaitingQueue.Dequeue());

					//As soon as a command waiting for the end of another one is encountered, stop executing commands
					if(m_waitForCommandEnd)
					{
						break;
					}
				}

				// Command objects run only once every text line replayed without a new wait.
				if(!m_waitForCommandEnd)
				{
					while(m_inputCommandsWaitingQueue.Count > 0)
					{
						SetCommand(m_inputCommandsWaitingQueue.Dequeue());

						//As soon as a command waiting for the end of another one is encountered, stop executing commands
						if(m_waitForCommandEnd)
						{
							break;
						}
					}
				}
				

				// Reached without a new wait only after both loops emptied their queues; otherwise
				// callbacks hold until the next completed wait.
				if(!m_waitForCommandEnd)
				{
					if(m_onSynchronizedCommandEndCallback != null)
					{
						m_onSynchronizedCommandEndCallback();
					}
				}
			}
		}

		// Input calls Undo and Redo directly, so while blocked they return at once and during a
		// wait they queue.
		if(m_inputEventListener.GetInputEvent("undo"))
		{
			Undo();
		}

		if(m_inputEventListener.GetInputEvent("redo"))
		{
			Redo();
		}

		//Flush command log
		if(m_lastLoggedCommands.Count > 0 &&
			Time.time - m_lastCommandLogCacheFlushTime > m_commandLogCacheFlushPeriod)
		{
			// The last flush time stays 0 until the first flush, so pending entries are first sent
			// once Time.time passes m_commandLogCacheFlushPeriod.
			FlushCommandLog(false);
		}

		if(m_synchronizedCommandsToWatch.Count > 0)
		{
			// After a removal the index and count step back so the entry shifted into slot i is
			// still checked this frame; with [A, B] and A done, i returns to 0 and B is checked
			// next.
			int synchronizedCommandsToWatchCount = m_synchronizedCommandsToWatch.Count;
			for(int i = 0; i < synchronizedCommandsToWatchCount; ++i)
			{
				SynchronizedCommandToWatch cmd = m_synchronizedCommandsToWatch[i];
				if(cmd.command.IsDone())
				{
					if(cmd.onDoneCallback != null)
					{
						cmd.onDoneCallback();
					}
					
					m_synchronizedCommandsToWatch.Remove(cmd);
					--i;
					--synchronizedCommandsToWatchCount;
				}
			}
		}
	}

    #region PRIVATE_SINGLETON
    /// <summary>
    /// Assigned by the first Awake and read by GetInstance; nothing in this class resets it.
    /// </summary>
    private static CommandManager m_instance = null;
    #endregion

    /// <summary>
    /// Table entry for one command: its type, the parameter types and names of the constructor
    /// RegisterCommands picked, and a usage string built once here.
    /// </summary>
    private class CommandDesc
	{
		public Type commandType;
		public Type[] parametersType;
		public string[] parametersName;
		public string m_usage;
		public CommandDesc(string commandName, Type commandType, Type[] parametersType, string[] parametersName)
		{
			this.commandType = commandType;
			this.parametersType = parametersType;
			this.parametersName = parametersName;

			// For name Move with parameters (id : Int32, offset : Vector3) the usage is "Move( id
			// : Int32, offset : Vector3 )"; null names give "Move()".
			StringBuilder sb = new StringBuilder(commandName);
			if(parametersName != null)
			{
				sb.Append("( ");

				for(int i = 0; i < parametersName.Length; ++i)
				{
					sb.Append(parametersName[i]);
					sb.Append(" : ");
					sb.Append(parametersType[i].Name);
					if(i != parametersName.Length - 1)
					{
						sb.Append(", ");
					}
				}

				sb.Append(" )");
			}
			else
			{
				sb.Append("()");
			}

			m_usage = sb.ToString();
		}
	}

	/// <summary>
	/// One console history line; msgType decides whether AppendToConsoleLog also caches it or
	/// passes it to the error log.
	/// </summary>
	public class ConsoleLine
	{
		public enum MsgType
		{
			COMMAND,
			ERROR,
			INFO
		}
		public MsgType msgType;
		public string msg;
		public ConsoleLine(MsgType msgType, string msg)
		{
			this.msgType = msgType;
			this.msg = msg;
		}
	}
}
