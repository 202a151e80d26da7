/*
 * Fetches the current user's infos over the network and, when the answer arrives, fills the held
 * user-infos object in place. It then hands that object to the callback given to Request, or null
 * if the request or parsing failed.
 */
using System;

public class UserInfosRequester : IUserInfosRequester
{
    readonly INetwork _network;
    readonly API _api;
    
    Action<IUserInfos> _onUserInfosAvailable;
    IUserInfos _userInfos;

    UserInfosRequester(INetwork network, API api, IUserInfos userInfos)
    {
        _network = network;
        _api = api;
        _userInfos = userInfos;
    }

    public void Request(Action<IUserInfos> onUserInfosAvailable)
    {
        // Only one callback is kept: a second Request before the first answer replaces it, so
        // every later answer goes to the newest callback.
        _onUserInfosAvailable = onUserInfosAvailable ?? throw new System.ArgumentNullException("onUserInfosAvailable");

        _network.SendRequestAsync(_api.Url + "/privates/me", OnUserInfosRequestAnswered, Priority.HIGH);
    }

    void OnUserInfosRequestAnswered(IHttpResponse response)
    {
        // The held instance is returned, not a new one; setting this local to null is how failure
        // is signalled.
        IUserInfos userInfos = _userInfos;
        if (response.StatusDone)
        {
            try
            {
                _userInfos.Populate(response.Text);
            }
            catch (Exception e)
            {
                Logger.LogError($"User infos deserialization failed: {e.Message}\nSerialized content: {response.Text}");
                userInfos = null;
            }
        }
        else
        {
            Logger.LogError($"Error requesting : {response.RequestURI}\n");
            userInfos = null;
        }

        if (userInfos != null)
        {
            Logger.Log("User Infos successfully retrieved!");
        }

        // Runs on success and failure alike, so callers must handle a null argument.
        _onUserInfosAvailable(userInfos);
    }
}
