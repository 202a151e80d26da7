/*
 * Sends user-activity events as JSON POST requests. The constructor stores its collaborators and
 * publishes the instance in the static Instance field. Initialize must succeed, in a release build
 * and with a non-empty user id, before Log does anything. Log maps a key to an action string
 * through the registry, serializes an Activity holding the user id and action, and sends it at low
 * priority, reporting the outcome through Logger.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ActivityLogger : IActivityLogger
{
	public static ActivityLogger Instance;
	private const string TENANT_UUID = "YOUR_PLANHAT_TENANT_UUID";

	private readonly INetwork _network;
	private readonly ISerializer _serializer;
	private readonly IEncoding _encoding;
	private readonly IAppVersion _appVersion;
	private readonly IActionRegistry _actionRegistry;
	private IHttpHeaders _additionalHeaders;
	private readonly IHttpHeadersFactory _headersFactory;
	private string _userId;

	/// <summary>
	/// Starts true so Log does nothing until Initialize succeeds; non-release builds never clear
	/// it.
	/// </summary>
	private bool _blockLogSending = true;

	private ActivityLogger(INetwork network,
		                   ISerializer serializer,
		                   IEncoding encoding,
						   IHttpHeadersFactory headersFactory,
						   IAppVersion appVersion,
						   IActionRegistry actionRegistry)
	{
		_network = network;
		_serializer = serializer;
		_encoding = encoding;
		_headersFactory = headersFactory;
		_appVersion = appVersion;
		_actionRegistry = actionRegistry;
		Instance = this;
	}

	public void Initialize(string userId)
	{
		// Non-release builds return here, leaving sending blocked with no user id or headers set.
		if (!_appVersion.IsReleaseBuild()) return;

		if (string.IsNullOrEmpty(userId))
		{
			Logger.LogError("Cannot initialize ActivityLogger, user id is null or empty");
			return;
		}

		_userId = userId;
		
		_additionalHeaders = _headersFactory.Create(new Dictionary<string, List<string>>
		{
			{"Content-Type", new List<string> {"application/json"}}
		});

		// Cleared only after the user id and headers are set, so Log never sends without them.
		_blockLogSending = false;
	}

	/// <summary>
	/// Log user activity through planhat api
	/// </summary>
	/// <param name="key">the key of the action in the registry</param>
	public void Log(string key, bool logErrorIfKeyNotFound = true)
	{
		if (_blockLogSending) return;

		if (string.IsNullOrEmpty(key))
		{
			Logger.LogError("The key of the action is null or empty");
			return;
		}
		
		if (!_actionRegistry.TryGetAction(key, out string action))
		{
			// With logErrorIfKeyNotFound false, a missing key returns silently.
			if(logErrorIfKeyNotFound)
				Logger.LogError($"The action with the key \"{key}\" could not be found.");
			return;
		}

		try
		{
			var activity = new Activity(_userId, action);
			var json = _serializer.Serialize(activity, renewJsonSerializerSettings: false);

			// The base URL comes from the LORREDOR_ANALYTICS_URL environment variable when set,
			// otherwise the built-in address, with the tenant id appended as the last path
			// segment.
			_network.SendRequestAsync(
				$"{System.Environment.GetEnvironmentVariable("LORREDOR_ANALYTICS_URL") ?? "https://analytics.planhat.com/analytics"}/{TENANT_UUID}",
				result =>
				{
					if (result.StatusDone)
						Logger.Log(
							$"activity with action \"{action}\" sent");
					else
						Logger.LogError("failed to send activity with action : " + action);
				},
				Priority.LOW, MethodType.POST,
				_encoding.GetUTF8Bytes(json), additionalHeaders: _additionalHeaders);
		}
		catch (Exception e)
		{
			// Catches exceptions thrown while building or starting the request; failed responses
			// are reported by the callback instead.
			Logger.LogError($"Could not send activity with action \"{action}\" to planhat. \n" + e);
		}
	}
}
