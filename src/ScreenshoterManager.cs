/*
 * Runs one screenshot, thumbnail, blueprint, export or guideline job from a JSON file. Outside the
 * editor the job and output paths come from the command line; in the editor they come from a
 * button on screen. The file is deserialized into a job model and session info, and the tool logs
 * in; OnAuthenticationDone then creates the managers and StartLoading places the current item in
 * the scene. OnSceneLoaded or OnItemLoadedCallback sets m_isSceneLoaded, and Update then starts
 * PrepareShooting once, which builds the job object for the job type. Each job reports to
 * OnScreenshotDone, which moves to the next settings entry or logs out, appends the exit status to
 * exitCode.txt and, outside the editor, kills the process.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Fake;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Resources;
using LORREDOR.Screenshoter;
using LORREDOR.Screenshoter.Job;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

[AddComponentMenu("Screenshoter/Managers/Screenshoter manager")]
public class ScreenshoterManager : Display3DManager
{
	/// <summary>
	/// Prefab name passed to InstantiateManager when no HUDStarItemIconsController instance exists
	/// yet.
	/// </summary>
	public string m_itemIconsControllerName = "ItemIconsController";
	/// <summary>
	/// Copied into AssetManager by InstantiateManagers, after the base managers exist.
	/// </summary>
	public int m_maxLoadedItemsAtOncePerFrame = 32;

	/// <summary>
	/// Makes Update start PrepareShooting only once per loaded item; ResetScene clears it for the
	/// next item.
	/// </summary>
	private bool m_preparedShooting;
	/// <summary>
	/// These statistics are refreshed once per second by UpdateGUI and only read by OnGUI.
	/// </summary>
	private int m_resourcesToLoadCount;
	private int m_itemsToLoadCount;
	private int m_currentItemCount;
	private float m_itemLoadingSpeed;
	/// <summary>
	/// Tick count of the previous UpdateGUI sample; it is zero before the first sample, so the
	/// first speed value is not a real rate.
	/// </summary>
	private long m_lastUpdateGUItime;
	/// <summary>
	/// Shown in the status bar; ParseJobOutputPath sets it from the output directory.
	/// </summary>
	private string m_jobId = "";
	public bool m_debugMode = true;
	private int m_currentRetryIndex = 1;
	/// <summary>
	/// The first instance to run Start keeps this; any later instance destroys itself.
	/// </summary>
	private static ScreenshoterManager m_instance;

	/// <summary>
	/// Job dispatched from json config
	/// </summary>
	private IJobModel m_jobModel;
	/// <summary>
	/// Holds the item list and CurrentItemIndex; OnScreenshotDone advances the index after each
	/// shot.
	/// </summary>
	private IJobSettings m_currentSettings;
	private SessionInfoFromJobFactory _sessionInfoFactory;
	/// <summary>
	/// Picks the composite thumbnail job in PrepareShooting; ResetScene sets it back to false for
	/// each new item.
	/// </summary>
	private bool m_isCompositeItem;
	/// <summary>
	/// Set only on the composite thumbnail path, from the session's instance name.
	/// </summary>
	private bool m_isTelrenoContext;

	private Item m_currentItem;
	/// <summary>
	/// Created by StartScreenshoterCountdown; UpdateCountdown forwards network timeout changes to
	/// it.
	/// </summary>
	public CountdownHandler ForceQuitCountdown { get; private set; }
	private JobUISettings _jobUISettings;
	/// <summary>
	/// Expected to end in a separator, since file names such as exitCode.txt are appended to it
	/// directly.
	/// </summary>
	private string m_outputPath;
	private int m_imageWidth;
	private int m_imageHeight;
	private int m_imagePPI;
	private string m_exitCodeReportPath;
	private string m_jobConfigPath;
	/// <summary>
	/// Job file used only by the editor button in OnGUI.
	/// </summary>
	[SerializeField, FilePathProperty("json")] private string _editorJobFilePath;
	/// <summary>
	/// Set when the scene or the single item has finished loading; Update waits for it before
	/// shooting.
	/// </summary>
	private bool m_isSceneLoaded;

	/// <summary>
	/// Passed to CountdownHandler.Start as the job timeout for the whole run.
	/// </summary>
	public const int JOB_TIMEOUT_DEFAULT_VALUE = 300;
	/// <summary>
	/// Counts OnScreenshotDone calls that reported success; for thumbnail jobs it decides the final
	/// exit status.
	/// </summary>
	private int _successfulJobItems = 0;

	/// <summary>
	/// Returns null until some instance has run Start.
	/// </summary>
	public static ScreenshoterManager GetInstance()
	{
		return m_instance;
	}

	/// <summary>
	/// Reads through m_jobModel, which is null until LoadJsonConfig succeeds.
	/// </summary>
	public JobType JobType
	{
		get { return m_jobModel.Type; }
	}

	public string OutputPath
	{
		get { return m_outputPath; }
	}

	public bool IsTelrenoContext
	{
		get { return m_isTelrenoContext; }
	}

	public bool IsCompositeItem
	{
		set { this.m_isCompositeItem = value; }
		get { return this.m_isCompositeItem; }
	}

	public Item CurrentItem
	{
		get { return m_currentItem; }
	}

	public JobUISettings UISettings
	{
		get { return _jobUISettings; }
	}

	public bool UseHDRaycaster
	{
		get { return m_jobModel.UseHDRaycaster; }
	}

	/// <summary>
	/// Returns the trimmed-free content of scrpwd.txt in the data folder, or null if the file is
	/// missing or cannot be read. OnGUI calls it on every GUI event in the editor.
	/// </summary>
	private string GetPassword()
	{
		try
		{
			if (File.Exists(Application.dataPath + "/scrpwd.txt"))
			{
				return File.ReadAllText(Application.dataPath + "/scrpwd.txt");
			}
		}
		catch (Exception e)
		{
			Logger.LogError(e.Message);
		}

		return null;
	}

	/// <summary>
	/// Zenject calls this at injection, before Start, so the factory is ready for LoadJsonConfig.
	/// </summary>
	[Inject]
	[UsedImplicitly]
	private void Init(SessionInfoFromJobFactory sessionInfoFactory)
	{
		_sessionInfoFactory = sessionInfoFactory;
	}
		
	private void Start()
	{
		if(m_instance != null)
		{
			Logger.LogError("ScreenshoterManager manager must be a singleton!\n");
			Destroy(this);
			return;
		}

		m_instance = this;

		// Keeps the status-bar counters up to date for the life of the component.
		StartCoroutine(UpdateGUI());

		// Removed again in QuitApp.
		_network.UpdateCountdownCallback += UpdateCountdown;
			
		_network.SetCommonHeaders("Unity", "1");
		_network.SetCommonHeaders("X-LORREDOR-APPLICATION", "DISPLAY SCREENSHOTER 3D");
		_network.SetCommonHeaders("X-LORREDOR-APPLICATION-VERSION", AppVersion.Instance.ToString());

		// Check if the app is being run in editor or in build environment
		if (!Application.isEditor)
		{
			// Load the command line arguments
			string[] args = Environment.GetCommandLineArgs();

			//parse the job path and output dir.
			try
			{
				ParseArguments(args);
			}
			catch (ArgumentException e)
			{
				Logger.LogError(e.Message);
				// Outside the editor QuitApp kills the process, so the steps below do not run
				// after bad arguments.
				QuitApp(false);
			}

			// The countdown starts before the config loads and before login, so a hang in any
			// later step still ends the run.
			StartScreenshoterCountdown();

			// Any failure here is logged inside LoadJsonConfig and ends the run through QuitApp.
			LoadJsonConfig(m_jobConfigPath);

			try
			{
				// On success OnAuthenticationDone continues the chain; a thrown exception quits
				// with failure.
				_authentication.Value.LogIn(_sessionInfo.InstanceName, "screenshotter@company.example", _sessionInfo.Pwd, OnAuthenticationDone, _sessionInfo.UserEmail);
			}
			catch (Exception e)
			{
				Logger.LogError(e.Message + "\n" + e.StackTrace);
				QuitApp(false);
			}
		}
	}

	/// <summary>
	/// QuitApp runs only from the logout callback, so the exit code is written after the logout
	/// finishes.
	/// </summary>
	public void LogOutAndQuit(bool everythingOk)
	{
		_authentication.Value.LogOut(() =>
		{
			QuitApp(everythingOk);
		});
	}

	private void UpdateCountdown(int timeout, string message)
	{
		ForceQuitCountdown.Update(timeout, message);
	}

	/// <summary>
	/// Installs the key bindings before creating the managers. StartLoading relies on SceneManager,
	/// so it starts only after InstantiateManagers has run.
	/// </summary>
	private void OnAuthenticationDone(string keyContent)
	{
		var authenticationKey = _authKeyFactory.Value.Create(keyContent);
		InstallDelayedAuthKeyInstanceBinding(_sessionInfo.IsV5, authenticationKey);
		InstantiateManagers();
		StartCoroutine(StartLoading());
	}

	/// <summary>
	/// Polls each frame, because the load callbacks only set a flag; the shooting coroutine starts
	/// from here.
	/// </summary>
	private void Update()
	{
		if (!m_preparedShooting && SceneManager.GetInstance() != null && m_isSceneLoaded)
		{
			m_preparedShooting = true;
			StartCoroutine(PrepareShooting());
		}
	}

	private IEnumerator UpdateGUI()
	{
		while(true)
		{
			if (SceneManager.GetInstance() != null)
			{
				m_resourcesToLoadCount = _network.Priority1RequestsToSendCount;

				int toLoadCount = SceneManager.GetInstance().NodesToLoadCount;
				// Ticks/10000 gives whole milliseconds and /1000f gives seconds. Example: 120
				// pending nodes last sample, 80 now, 1 s elapsed gives Floor(40 / 1.0) = 40
				// items/s.
				m_itemLoadingSpeed = Mathf.Floor(((m_itemsToLoadCount - toLoadCount) / ((DateTime.UtcNow.Ticks - m_lastUpdateGUItime) / 10000 / 1000f)));
				m_itemsToLoadCount = toLoadCount;

				m_currentItemCount = 0;
				// The counter is reset first because GetItemsCountRecursive adds into the ref
				// value.
				SceneManager.GetInstance().GetRootNode().GetItemsCountRecursive(ref m_currentItemCount, false, false, false);

				m_lastUpdateGUItime = DateTime.UtcNow.Ticks;
			}

			yield return new WaitForSeconds(1);
		}
	}

	private void OnGUI()
	{
		if (Application.isEditor)
		{
			GUILayout.BeginArea(new Rect(0, 0, 400, 400));
			GUILayout.BeginVertical();

			// Shows, in order of priority: a missing password, a missing job file, or the button
			// that starts the job.
			if (string.IsNullOrEmpty(GetPassword()))
			{
				GUIStyle style = new GUIStyle(GUI.skin.box);
				style.normal.textColor = Color.red;
				GUILayout.Label("Could not retrieve screenshotter password!", style);
			}
			else if (!File.Exists(_editorJobFilePath))
			{
				GUIStyle style = new GUIStyle(GUI.skin.box);
				style.normal.textColor = Color.red;
				GUILayout.Label("Job file does not exist", style);
			}
			else if (GUILayout.Button("Take Screenshot!"))
			{
				// Output goes to the job file's folder, with a trailing separator and backslashes,
				// which matches the command-line form.
				m_outputPath = Path.GetDirectoryName(_editorJobFilePath) + "/";
				m_outputPath = m_outputPath.Replace('/', '\\');
				m_exitCodeReportPath = m_outputPath + "exitCode.txt";

				StartScreenshoterCountdown();

				LoadJsonConfig(_editorJobFilePath);

				try
				{
					_authentication.Value.LogIn(_sessionInfo.InstanceName, "screenshotter@company.example", _sessionInfo.Pwd, OnAuthenticationDone, _sessionInfo.UserEmail);
				}
				catch (Exception e)
				{
					// Unlike Start, a login failure here is only logged and the editor stays open.
					Logger.LogError(e.Message + "\n" + e.StackTrace);
				}
			}

			GUILayout.EndVertical();
			GUILayout.EndArea();
		}


		// Status bar, 700 px wide, pinned to the top-right corner, drawn in builds as well as the
		// editor.
		GUI.Box(new Rect(Screen.width - 700, 0, 700, 50), string.Empty);

		GUILayout.BeginArea(new Rect(Screen.width - 680, 0, 680, 50));
		GUILayout.BeginVertical();

		GUILayout.Label(Application.productName + " v. " + AppVersion.Instance + "\tJob: " + m_jobId);
		GUILayout.Label("[Resources to load: " + m_resourcesToLoadCount + "]    [Items  to load: " + m_itemsToLoadCount + "  total: " + m_currentItemCount + "  load speed: " + m_itemLoadingSpeed + " items/s]");

		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	private void OnSceneLoaded(bool success)
	{
		// Turns off sleep on focus loss so loading and rendering go on when the window is in the
		// background.
		_applicationFocusController.EnableSleepWhenFocusLost = false;

		if (success)
		{
			m_isSceneLoaded = true;
		}
		else
		{
			// A failed scene load ends this item the same way as a failed shot.
			OnScreenshotDone(false, "Scene loading error");
		}
	}

	/// <summary>
	/// Waits for the end of the frame and for the HUD to report ready. It enables image effects
	/// only for jobs that don't use the HD raycaster and aren't Blueprint, Collada or Thumbnails.
	/// Then it builds the job for the type. The job is not stored here; it reports back through
	/// OnScreenshotDone.
	/// </summary>
	private IEnumerator PrepareShooting()
	{
		Logger.Log("RENDERING_" + m_jobModel.Type.ToString() + " for id = " + m_currentSettings.CurrentItem.Id + "\n");
		yield return new WaitForEndOfFrame();

		while(!HUDNoteV2Manager.Instance.ReadyForShooting)
		{
			yield return new WaitForEndOfFrame();
		}

		Logger.Log("PrepareShooting batch mode : " + m_jobModel.Type.ToString() + "\n");

		var scriptReference = FindObjectOfType<PostProcessingSwitch>();

		if (scriptReference != null)
		{
			if (!m_jobModel.UseHDRaycaster && m_jobModel.Type != JobType.Blueprint && m_jobModel.Type != JobType.Collada && m_jobModel.Type != JobType.Thumbnails)
			{
				scriptReference.imageFxActivated = true;
			}
		}
		else
		{
			Logger.LogWarning("Looking for PostProcessingSwitch script in the scene but couldn't find it.");
		}

		if(m_jobModel.Type == JobType.Thumbnails) //Thumbnails generator
		{
			// Root bounds are recomputed before the thumbnail job is constructed.
			SceneManager.GetInstance().GetRootNode().UpdateBoundsFull();
			if (m_isCompositeItem)
			{
				m_isTelrenoContext = _sessionInfo.InstanceName.Contains("telreno");
				new CompositeThumbnailsScreenshoterJob(m_currentSettings, OnScreenshotDone);
			}
			else new ThumbnailsScreenshoterJob(m_currentSettings, OnScreenshotDone);
		}
		else if(m_jobModel.Type == JobType.Screenshot)
		{
			// The as-cast yields null if the settings are of another class.
			new ScreenshotScreenshoterJob(m_currentSettings as ScreenshotSettings, _jobUISettings, OnScreenshotDone);
		}
		else if(m_jobModel.Type == JobType.Blueprint)
		{
			new BlueprintScreenshoterJob(m_currentSettings, _jobUISettings, OnScreenshotDone);
		}
		else if (m_jobModel.Type == JobType.Collada)
		{
			new Export3DScreenshoterJob(m_currentSettings, OnScreenshotDone);
		}
		else if (m_jobModel.Type == JobType.GuidelineDocument)
		{
			new GuidelineDocumentJob(m_currentSettings as GuidelineDocumentSettings, OnScreenshotDone);
		}
	}

	/// <summary>
	/// Despite the name, the callback runs at the end of the current frame, after rendering,
	/// through WaitForEndOfFrame.
	/// </summary>
	public void CallOnNextFrame(Action callback)
	{
		StartCoroutine(CallOnNextFrameCoRoutine(callback));
	}

	private IEnumerator CallOnNextFrameCoRoutine(Action callback)
	{
		yield return new WaitForEndOfFrame();
		callback();
	}


	/// <summary>
	/// Only thumbnail jobs carry on after a failed item; every other type stops at the first
	/// failure.
	/// </summary>
	private bool IgnoreSingleJobItemFail => m_currentSettings is ThumbnailSettings;

	/// <summary>
 	/// This callback is called at the end of each job execution
 	/// </summary>
 	/// <param name="everythingOK"> true if the job was successfully completed </param>
 	/// <param name="message">log message associated with the result of job execution</param>
 	private void OnScreenshotDone(bool everythingOK, string message = null)
	{
		// Example with items [A, A, B]. After A at index 0, index 1 has the same id, so
		// PrepareShooting reshoots with no reload. Index 2 is B, so the scene is reset and
		// reloaded. After B, the item is null or has an empty id, so control falls through to
		// logout.
		if (message != null)
		{
			if (!everythingOK)
			{
				Logger.LogError(message);
			}
			else
			{
				Logger.Log(message);
			}
		}

		if (everythingOK)
			_successfulJobItems++;

		//CASE a screenshot failed : we stop the job execution ONLY IF the job is not planned to be a multi-items thumbnail generation
		bool shouldContinueJob = everythingOK || IgnoreSingleJobItemFail;

		if (shouldContinueJob)
		{
			#region Successive screenshots case

			// Read before the increment so the next entry can be compared with the one just shot.
			String prevItemId = m_currentSettings.CurrentItem.Id;
			m_currentSettings.CurrentItemIndex++;

			// A null entry or an empty id marks the end of the item list.
			if(m_currentSettings.CurrentItem != null && !String.IsNullOrEmpty(m_currentSettings.CurrentItem.Id))
			{
				//same item case angle-wise
				if(m_currentSettings.CurrentItem.Id == prevItemId)
				{
					StartCoroutine(PrepareShooting());
				}
				//next item case
				else
				{
					ResetScene();
					StartCoroutine(StartLoading());
				}

				// Returning here keeps the run alive; only the end of the list or a stopping
				// failure reaches the logout below.
				return;
			}

			#endregion
		}


		if (IgnoreSingleJobItemFail)
		{
			// A thumbnail run counts as successful if at least one item succeeded, even if others
			// failed.
			shouldContinueJob = _successfulJobItems > 0;
		}

		LogOutAndQuit(shouldContinueJob);
 	}

	/// <summary>
	/// Logs the result, then appends it to the exit-code file.
	/// </summary>
	private void UpdateExitStatus(bool everythingOK)
	{
		if (everythingOK)
		{
			Logger.Log("DONE: successful items " + _successfulJobItems + " out of " + m_currentSettings.ItemsCount);
		}
		else
		{
			Logger.LogError("Quit with error(s)");
		}

		UpdateExitCode(everythingOK);
	}

	private void QuitApp(bool everythingOK)
	{
		UpdateExitStatus(everythingOK);

		_network.UpdateCountdownCallback -= UpdateCountdown;

		if (!Application.isEditor)
		{
			// Ends the process at once instead of going through the normal application quit; in
			// the editor nothing is killed.
			Process process = Process.GetCurrentProcess();
			process.Kill();
		}
	}

	private void OnApplicationQuit()
	{
		// Any quit outside the editor that reaches this callback is reported as a failure.
		if (!Application.isEditor)
		{
			Logger.LogError("CLOSING SCREENSHOTER MANUALLY");
			UpdateExitStatus(false);
		}
	}

	protected override void InstantiateManagers()
	{
		base.InstantiateManagers();
		AssetManager.GetInstance().m_maxLoadedItemsAtOncePerFrame = m_maxLoadedItemsAtOncePerFrame;

		if (HUDStarItemIconsController.Instance == null)
		{
			InstantiateManager(m_itemIconsControllerName);
		}
	}

	/// <summary>
	/// takes a path to a Json file and deserializes it to the job
	/// </summary>
	/// <param name="jobPath"> path of json file</param>
	private JobModel DeserializeJob(string jobPath)
	{
		// Both exceptions are caught by LoadJsonConfig, which turns them into a failed exit.
		if (!File.Exists(jobPath))
		{
			throw new Exception("No json file at : " + jobPath + "\n");
		}

		var jobJson = File.ReadAllText(jobPath);
		var job = JsonConvert.DeserializeObject<JobModel>(jobJson);

		// JsonConvert can return null instead of throwing, for example for an empty file or the
		// literal null.
		if (job == null)
		{
			throw new Exception("Couldn't deserialize correctly job json: \n" + jobJson);
		}

		return job;
	}

	/// <summary>
	/// Callback called if screenshoter countdown hasn't been stopped 
	/// </summary>
	/// <param name="message">associated log message</param>
	private void ScreenshotJobTimeoutOver(string message)
	{
		// Reached only if the countdown was not stopped; the run logs out and exits as failed.
		Logger.LogError("QUIT : job timeout !\n" + message);
		LogOutAndQuit(false);
	}

	private void StartScreenshoterCountdown()
	{
		try
		{
			// A new handler is created on each call, including each press of the editor button.
			ForceQuitCountdown = new CountdownHandler();
			ForceQuitCountdown.Start(JOB_TIMEOUT_DEFAULT_VALUE, ScreenshotJobTimeoutOver);
		}
		catch (Exception e)
		{
			Logger.LogError("Job timeout error : " + e.Message);
		}
	}

	/// <summary>
	/// initializes screenshoter context from a json path.
	/// </summary>
	/// <param name="jsonConfigPath">json path</param>
	private void LoadJsonConfig(string jsonConfigPath)
	{
		try
		{
			// The session info needs the job model and the password, and the API URL must be set
			// before the delayed bindings are installed.
			m_jobModel = DeserializeJob(jsonConfigPath);

			_sessionInfo = _sessionInfoFactory.Create(m_jobModel, GetPassword());

			_api.Url = _sessionInfo.ApiUrl;

			InstallDelayedBindings(_sessionInfo);

			m_currentSettings = m_jobModel.CurrentSettings;

			_jobUISettings = m_jobModel.UISettings;

			// A job with no first item is rejected here, before login, because every later step
			// reads CurrentItem.
			if(m_currentSettings.CurrentItem == null)
			{
				throw new Exception("No item in job");
			}
		}
		catch (Exception e)
		{
			Logger.LogError("LoadJsonConfig Exception : " + e.Message + "\nStack :\n" + e);
			Logger.LogError("Issue found while loading json config, killing current process");
			QuitApp(false);
		}
	}

	private void ResetScene()
	{
		// Removes every node under the root so the next item loads into an empty scene.
		foreach(Node item in SceneManager.GetInstance().GetRootNode().AllChildrenCopy)
		{
			item.DestroyRecursively(false);
		}

		// StartLoading registers this callback again, so it is removed first to keep one
		// registration per item.
		SceneManager.GetInstance().RemoveOnSceneItemsLoadedCallback(OnSceneLoaded);
		m_isCompositeItem = false;
		m_preparedShooting = false;
		m_isSceneLoaded = false;
	}
		
	private IEnumerator StartLoading()
	{
		// Waits until the end of the frame before touching SceneManager and adding the load
		// callback.
		yield return new WaitForEndOfFrame();

		SceneManager.GetInstance().AddOnSceneItemsLoadedCallback(OnSceneLoaded);

		string toLog;

		// Guideline sessions load a whole scene and finish through OnSceneLoaded. Other sessions
		// create one dummy item that finishes through OnItemLoadedCallback.
		if(_sessionInfo.GuidelineContext)
		{
			toLog = "LOADING_SCENE " + _sessionInfo.ElementId + "\n";
			SceneManager.GetInstance().GetGuideline(_sessionInfo.ElementId);
		}
		else
		{
			GameObject go = new GameObject("dummy");
			// The placeholder sits at the root's origin with no rotation.
			go.transform.parent = SceneManager.GetInstance().GetRootNode().Transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			var itemManager = go.AddComponent<DummyLibItem>();
			var dummyItemModel = new DummyLibItemModel();

			// Check if the current job is Model3d job
			var model3DSetting = m_jobModel.CurrentSettings.CurrentItem as ThumbnailSettings.Model3d;

			if(model3DSetting != null)
			{
				dummyItemModel.ExternalId = "-1"; // -1 is used to identify the fake (non-existing) model 
				dummyItemModel.LibEntry =
					new LibEntry(new Model3DShootCatalogItem(dummyItemModel.ExternalId, model3DSetting));
				toLog = "LOADING_MODEL3D " + _sessionInfo.ElementId + "\n";
			}
			else
			{
            // For catalogue items the external id is the session's element id, which the item then
            // loads.
            dummyItemModel.ExternalId = _sessionInfo.ElementId;
				toLog = "LOADING_ITEM " + _sessionInfo.ElementId + "\n";
			}

			itemManager.Init(-1, dummyItemModel);

			itemManager.AddOnLoadedCallback(OnItemLoadedCallback);
		}

		Logger.Log(toLog);
	}

	private void OnItemLoadedCallback(ItemLoadInfo itemLoadInfo)
	{
		// A null or already-destroyed item fails only this item; OnScreenshotDone decides whether
		// the run goes on.
		m_currentItem = itemLoadInfo.loadedItem;

		if (m_currentItem == null || m_currentItem.IsAboutToBeDestroyed)
		{
			var message = "Item " + _sessionInfo.ElementId + " could not be loaded for screenshot";
			OnScreenshotDone(false, message);
		}
		else
		{		
			m_isSceneLoaded = true;
		}
	}
		
	/// <summary>
	/// sets the jsonPath path from the batch argument list variable
	/// </summary>
	/// <param name="jobPath"> job path given in batch arg </param>
	private void ParseJobConfigPath(string jobPath)
	{
		// The path is trimmed of surrounding whitespace; an empty value throws, and Start turns
		// that into a failed exit.
		if (!string.IsNullOrEmpty(jobPath))
		{
			this.m_jobConfigPath = jobPath.Trim();
			Logger.Log("Job path : " + m_jobConfigPath);
		}
		else
		{
			throw new ArgumentException("Undefined json jobPath.\nUsage : $screenshoter.exe -outputPath [outputPath] -job [pathToConfig] \n");
		}
	}

	/// <summary>
	/// sets the output path from the batch argument list variable
	/// </summary>
	/// <param name="outputPath"> output path given in batch arg</param>
	private void ParseJobOutputPath(string outputPath)
	{
		if (!string.IsNullOrEmpty(outputPath))
		{
			m_outputPath = outputPath;
			m_exitCodeReportPath = outputPath + "exitCode.txt";

			//extracting id = pre-last piece from the path
			char[] dirSeparators = {'\\', '/'};
			// Example: "C:\jobs\42\" trims to "C:\jobs\42"; the last separator is at index 7, and
			// Substring on the untrimmed path gives "\42\" as the job id.
			int lastSepIndex = outputPath.TrimEnd(dirSeparators).LastIndexOfAny(dirSeparators);
			this.m_jobId = lastSepIndex >= 0 ? outputPath.Substring(lastSepIndex) : outputPath;
		}
		else
		{
			throw new ArgumentException("Undefined output path. \nUsage : $screenshoter.exe -outputPath [outputPath] -job [pathToConfig] \n");
		}
	}

	/// <summary>
	/// setups paths given args
	/// </summary>
	/// <param name="args">args in batch or command prompt</param>
	private void ParseArguments(string[] args)
	{
		// args[0] is the executable, so at least one more entry is required. Expected form: exe
		// -outputPath D:\out\ -job D:\out\job.json.
		if (args.Length <= 1)
		{
			throw new ArgumentException("No arguments supplied. \nUsage : $screenshoter.exe -outputPath [outputPath] -job [pathToConfig] \n");
		}

		int index = 1;

		bool jobFound = false;
		bool outputPathFound = false;

		// Loop over to retrieve all the arguments dynamically
		while(index < args.Length)
		{
			if (args[index].Equals("-job"))
			{
				// The flag's value is the next argument, so index moves past it here and again at
				// the end of the loop.
				index++;
				ParseJobConfigPath(args[index]);
				jobFound = true;
			}
			else if (args[index].Equals("-outputPath"))
			{
				index++;
				ParseJobOutputPath(args[index]);
				outputPathFound = true;
			}
			else if(args[index].Equals("-logFile")) //logs are handled on the powershell side. argument to ignore.
			{
				// Skips the log file value, which is not used here.
				index++;
			}
			else
			{
				// Unknown arguments are only warned about, so extra flags do not stop the run.
				Logger.LogWarning("Unrecognized argument : " + args[index] + "\n");
			}

			index++;
		}

		// Both -job and -outputPath are required, in any order; if one is given twice, the later
		// value wins.
		if (!jobFound || !outputPathFound)
		{
			throw new ArgumentException("Argument is missing ! \nUsage : $screenshoter.exe -outputPath [outputPath] -job [pathToConfig] \n");
		}
	}

	/// <summary>
	/// file which response to "isScreenshotOK?" question PowerShell.
	/// Writes on the file on a new line with exit code appended at the end
	/// </summary>
	/// <param name="exitCode">everything OK or not</param>
	private void UpdateExitCode(bool exitCode)
	{
		// Writes nothing when no output path was parsed, for example when argument parsing fails.
		if (string.IsNullOrEmpty(m_exitCodeReportPath))
		{
			Logger.LogError("Exit code report path is undefined, exit code not written");
			return;
		}

		// Opens in append mode, so each exit adds a line rather than replacing the file; the line
		// is "True" or "False" from bool.ToString.
		using (StreamWriter w = new StreamWriter(m_exitCodeReportPath, true, Encoding.Default, 32))
		{
			w.WriteLine(exitCode);
		}
	}

}
