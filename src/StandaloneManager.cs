/*
 * In a built player, reads command-line options, applies the proxy settings to the injected
 * IHttpProxy and passes the session name to GuidelineManager. Init must have run before Start,
 * which dereferences the proxy. Missing arguments set a flag instead of notifying directly, and
 * Update turns that flag into a single warning.
 */
using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class StandaloneManager : MonoBehaviour
{
    private bool          _argumentsError;
    private string        _session   = string.Empty;
    private IHttpProxy    _httpProxy;

    /// <summary>
    /// Called by Zenject through method injection; UsedImplicitly tells code analysis that it has
    /// no direct caller.
    /// </summary>
    [Inject, UsedImplicitly] private void Init(IHttpProxy httpProxy)
    {
        _httpProxy = httpProxy;
    }

    private void Start()
    {
        // Editor runs skip parsing entirely, so no error flag is ever set there.
        if (Application.isEditor) return;

        var args = System.Environment.GetCommandLineArgs();
        // args[0] is the program path, so a single element means no options were passed.
        if (args.Length <= 1)
        {
            Debug.LogError("No command line arguments supplied!");
            _argumentsError = true;
            return;
        }

        // Each flag takes the next element as its value. That value is still visited but matches
        // no flag, and a repeated flag overwrites the earlier value.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].Equals("-session") && i + 1 < args.Length && args[i + 1] != null)
            {
                string sessionName = args[i + 1];
                _session = sessionName;
                Debug.Log("Session from args: " + sessionName);
            }
            if (args[i].Equals("-proxy") && i + 1 < args.Length && args[i + 1] != null)
            {
                string proxyMode = args[i + 1];

                // Any value other than manual or system, including a misspelling, selects AUTO.
                switch (proxyMode)
                {
                    case "manual":
                        _httpProxy.Mode = ProxyMode.MANUAL;
                        break;

                    case "system":
                        _httpProxy.Mode = ProxyMode.SYSTEM;
                        break;

                    default:
                        _httpProxy.Mode = ProxyMode.AUTO;
                        break;
                }
                Debug.Log("HttpProxy mode from args: " + proxyMode);
            }
            if (args[i].Equals("-url") && i + 1 < args.Length && args[i + 1] != null)
            {
                string proxyUrl = args[i + 1];
                if (!string.IsNullOrEmpty(proxyUrl)
                    && !proxyUrl.StartsWith("http://"))
                {
                    proxyUrl = "http://" + proxyUrl;
                }
                _httpProxy.Url = proxyUrl;
                Debug.Log("HttpProxy URL from args: " + proxyUrl);
            }
            if (args[i].Equals("-username") && i + 1 < args.Length && args[i + 1] != null)
            {
                string proxyUserName = args[i + 1];
                _httpProxy.Username = proxyUserName;
                Debug.Log("HttpProxy username from args: " + proxyUserName);
            }
            if (args[i].Equals("-password") && i + 1 < args.Length && args[i + 1] != null)
            {
                // Unlike the other options, the password is not written to the log.
                string proxyPassword = args[i + 1];
                _httpProxy.Password = proxyPassword;
            }
            if (args[i].Equals("-domain") && i + 1 < args.Length && args[i + 1] != null)
            {
                string proxyDomain = args[i + 1];
                _httpProxy.Domain = proxyDomain;
                Debug.Log("HttpProxy domain from args: " + proxyDomain);
            }
        }

        // A missing session only counts as an error when a GuidelineManager exists.
        if (GuidelineManager.GetInstance() != null && _session == string.Empty)
        {
            Debug.Log("Missing session argument!");
            _argumentsError = true;
            return;
        }

        SetupSession();
    }

    private void SetupSession()
    {
        try
        {
            GuidelineManager.GetInstance().SetClientSessionInfo(_session);
        }
        catch(System.Net.WebException e)
        {
            Debug.LogWarning(e.Message);
            NotificationFactory
                .NotificationController
                ?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "Browser session expired. Please close the application, log in and try again."));
        }
    }

    private void Update()
    {
        // The flag is cleared after one attempt, so the warning appears at most once. If
        // NotificationController is null on that frame, nothing is shown and the flag is still
        // reset.
        if(_argumentsError)
        {
            NotificationFactory
                .NotificationController
                ?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "Display 3D has to be launched via the \"Edit guideline\" button on the website!"));
            _argumentsError = false;
        }
    }
}
