/*
 * Clears the server-side action log for the session's element: each of the two implementations
 * sends one asynchronous request and passes the response's StatusDone flag to the caller's
 * callback. V4 puts the element id inside a query parameter, while V5 puts it in the path and
 * sends a low-priority DELETE.
 */
using System;

public interface IActionLogClearer
{
	void ClearActionsLog(Action<bool> onActionsLogCleared);
}

public class ActionLogClearerV4 : IActionLogClearer
{
	/// <summary>
	/// Read once at construction, so later changes to the session's element id are not picked up.
	/// </summary>
	private readonly string _elementId;
	private readonly INetwork _network;
	private readonly API _api;

	private ActionLogClearerV4(INetwork network, API api, ISessionInfo sessionInfo)
	{
		_network = network;
		_api = api;
		_elementId = sessionInfo.ElementId;
	}

	public void ClearActionsLog(Action<bool> onActionsLogCleared)
	{
		// The callback is checked before any request is sent, so a missing callback throws at call
		// time rather than inside the response handler.
		if (onActionsLogCleared == null)
			throw new ArgumentNullException("onActionsLogCleared");

		_network.SendRequestAsync(_api.Url + "/data/guideline/clearactions?parameters=<id>" + _elementId + "</id>", r =>
		{
		    onActionsLogCleared(r.StatusDone);
		});
	}
}

public class ActionLogClearerV5 : IActionLogClearer
{
	private readonly string _elementId;
	private readonly INetwork _network;
	private readonly API _api;

	private ActionLogClearerV5(INetwork network, API api, ISessionInfo sessionInfo)
	{
		_network = network;
		_api = api;
		_elementId = sessionInfo.ElementId;
	}

	public void ClearActionsLog(Action<bool> onActionsLogCleared)
	{
		if (onActionsLogCleared == null)
			throw new ArgumentNullException("onActionsLogCleared");

		// The element id forms the final path segment.
		_network.SendRequestAsync(_api.Url + "/privates/logs/display3d/actionlogs/guideline/" + _elementId, r =>
		{
		    onActionsLogCleared(r.StatusDone);
		}, Priority.LOW, MethodType.DELETE);
	}
}
