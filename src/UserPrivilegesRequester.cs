/*
 * Fetches the user's access-control list and fills a supplied privileges object from the response;
 * Request stores a callback and starts the call, and the answer handler passes that object, or
 * null on failure, to it.
 */
using System;
using UnityEngine;

public class UserPrivilegesRequester : IUserPrivilegesRequester
{
  private readonly INetwork _network;
  private readonly API _api;
  private Action<IUserPrivileges> _onUserPrivilegesAvailable;
  private IUserPrivileges _userPrivileges;

  private UserPrivilegesRequester(INetwork network,
                                  API api,
                                  IUserPrivileges userPrivileges)
  {
    _network = network;
    _api = api;
    _userPrivileges = userPrivileges;
  }

  public void Request(Action<IUserPrivileges> onUserPrivilegesAvailable)
  {
    // Only one callback is held, so calling again before an answer arrives replaces it.
    _onUserPrivilegesAvailable = onUserPrivilegesAvailable ?? throw new ArgumentNullException(nameof(onUserPrivilegesAvailable));

    _network.SendRequestAsync(_api.Url + "/privates/user/acl", OnUserPrivilegesRequestAnswered);
  }

  private void OnUserPrivilegesRequestAnswered(IHttpResponse response)
  {
    // The local copy lets null signal failure while the field keeps the reused instance.
    IUserPrivileges userPrivileges = _userPrivileges;
    if (response.StatusDone)
    {
      try
      {
        _userPrivileges.Populate(response.Text);
      }
      catch (Exception e)
      {
        Logger.LogError($"User privileges deserialization failed: {e.Message}\nSerialized content: {response.Text}");
        userPrivileges = null;
      }
    }
    else
    {
      Logger.LogError($"Error requesting : {response.RequestURI}\n");
      userPrivileges = null;
    }

    if (userPrivileges != null)
    {
      Logger.Log("User Privileges successfully retrieved!");
    }

    // Runs on every answer, whether it succeeded or failed.
    _onUserPrivilegesAvailable(userPrivileges);
  }
}
