/*
 * Saves a scene once an injected scene-loaded callback reports success, then quits with exit code
 * 0 after a successful save or 1 if loading or saving fails. Outside the editor, any other quit
 * request kills the process instead.
 */
using System;
using UnityEngine;

public class SceneAutoSaver
{
	private readonly Action _saveSceneAction;
	/// <summary>
	/// Set before quitting so WantsToQuit lets the requested quit through.
	/// </summary>
	private bool _exitCodeCorrectlySet = false;

	/// <summary>
	/// Stays -1 until a load or save result is known.
	/// </summary>
	public int ExitCode { get; private set; } = -1;


	public SceneAutoSaver(Action<Action<bool>> addOnSceneLoadedCallback, Action saveScene, Action<Action<bool>> addOnSaveCompleteCallback)
	{
		if (addOnSceneLoadedCallback is null)
		{
			throw new ArgumentNullException(nameof(addOnSceneLoadedCallback));
		}

		_saveSceneAction = saveScene ?? throw new ArgumentNullException(nameof(saveScene));

		addOnSceneLoadedCallback(OnSceneLoaded);
		addOnSaveCompleteCallback?.Invoke(OnSaveComplete);

		Application.wantsToQuit += WantsToQuit;
	}

	private void OnSceneLoaded(bool success)
	{
		if (success)
		{
			_saveSceneAction();
		}
		else
		{
			OnSaveComplete(false);
		}
	}

	private void OnSaveComplete(bool success)
	{
		int exitCode = success ? 0 : 1;
		_exitCodeCorrectlySet = true;
		Application.Quit(exitCode);
		ExitCode = exitCode;
	}

	private bool WantsToQuit()
	{
		if (!Application.isEditor && !_exitCodeCorrectlySet)
		{
			_exitCodeCorrectlySet = true;
			System.Diagnostics.Process.GetCurrentProcess().Kill();
			return false;
		}

		return true;
	}
}
