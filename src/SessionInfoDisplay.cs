/*
 * Builds a display session from one formatted string of name=value pairs separated by "|_|". The
 * constructor parses each pair into the inherited properties, then reconciles values by API mode:
 * v5 turns off the display flag, while pre-v5 drops auto-save and derives ApiUrl and InstanceName
 * from ClientBaseUrl. Validation runs last, adding checks for the client URL and the startup auth
 * value to the base checks.
 */
using JetBrains.Annotations;
using UnityEngine;

public sealed class SessionInfoDisplay : SessionInfo
{
    /// <summary>
    /// Filled from either the Cookie or the token parameter; if both appear, the later one wins.
    /// Validation requires it to be non-empty.
    /// </summary>
    public string StartupAuthKeyContent { get; private set; } = string.Empty;

    public SessionInfoDisplay([NotNull] string formattedSessionInfo) : base(Project.DISPLAY)
    {
        if (string.IsNullOrEmpty(formattedSessionInfo))
        {
            throw new System.ArgumentNullException("formattedSessionInfo");
        }

        formattedSessionInfo = formattedSessionInfo.TrimEnd('/');
        // Example: GuidelineId=3939|_|ClientBaseUrl=http://localhost/site/|_|instanceName=localhost_instance|_|apiVersion=v5|_|Cookie=<cookie>|_|UserAgent=LORREDOR-App 2.0.21 (WindowsEditor)
        string[] splitparams = formattedSessionInfo.Split(new string[] { "|_|" }, System.StringSplitOptions.None);
        foreach (string param in splitparams)
        {
            // Every segment must contain '='; with no '=' IndexOf returns -1 and Substring throws.
            // Splitting at the first '=' keeps later '=' in the value, e.g. "Cookie=a=b" gives
            // name "Cookie" and value "a=b".
            int iEqualityIndex = param.IndexOf('=');
            string paramName = param.Substring(0, iEqualityIndex);
            string paramValue = param.Substring(iEqualityIndex + 1);
            // Cookie and token values are masked as "***" in the log; all other values are logged
            // as given.
            bool isSecret = paramName.Equals("Cookie") || paramName.Equals("token");
            Logger.Log("paramName = " + paramName + "    paramValue = " + (isSecret ? "***" : paramValue) + "\n");
            if (paramName.Equals("Cookie"))
            {
                StartupAuthKeyContent = paramValue;
            }
            else if (paramName.Equals("token"))
            {
                StartupAuthKeyContent = paramValue;
            }
            else if (paramName.Equals("ClientBaseUrl"))
            {
                ClientBaseUrl = FixUrl(paramValue);
            }
            else if (paramName.Equals("instanceName"))
            {
                InstanceName = paramValue;
            }
            else if (paramName.Equals("UserAgent"))
            {
                UseLORREDORDisplay = paramValue.Contains("LORREDOR-Display");
            }
            else if (paramName.Equals("GuidelineId"))
            {
                // ElementId may be set only once, so GuidelineId and ItemId exclude each other,
                // and a repeated key with a non-empty first value also throws.
                if (!string.IsNullOrEmpty(ElementId))
                {
                    throw new System.ArgumentException("Both ItemId and GuidelineId found in parameters!");
                }
                ElementId = paramValue;
                GuidelineContext = true;
            }
            else if (paramName.Equals("ItemId"))
            {
                if (!string.IsNullOrEmpty(ElementId))
                {
                    throw new System.ArgumentException("Both ItemId and GuidelineId found in parameters!");
                }
                ElementId = paramValue;
            }
            else if (paramName.Equals("ReadOnly"))
            {
                // Case-insensitive: "True" or "TRUE" set the flag, and any other value clears it.
                ForceReadOnly = paramValue.ToLower().Equals("true");
            }
            else if (paramName.Equals("apiVersion"))
            {
                _apiVersion = paramValue;
            }
            else if (paramName.Equals("apiUrl"))
            {
                ApiUrl = FixUrl(paramValue);
            }
            else if (paramName.Equals("locale"))
            {
                UserLanguageString = paramValue;
            }
            else if (paramName.Equals("autoSaveSourceV5"))
            {
                AutoSaveSourceV5 = paramValue.ToLower().Equals("true");
            }
            else
            {
                // Unknown names are only logged, so parsing continues past them.
                Logger.LogError("Unknown Session info param : " + paramName + "\n");
            }
        }
        // Runs after all parameters, so these values override any given explicitly: pre-v5 ignores
        // the apiUrl and instanceName parameters.
        if (IsV5)
        {
            UseLORREDORDisplay = false;
        }
        else
        {
            AutoSaveSourceV5 = false;
            ApiUrl = ClientBaseUrl;
            InstanceName = LORREDORUrlParser.GetInstanceName(ClientBaseUrl);
        }
        CheckValidity();
    }

    private string FixUrl(string param)
    {
        return param.Replace("https//", "https://");
    }

    protected override void CheckValidity()
    {
        base.CheckValidity();
        // An empty ClientBaseUrl is allowed only with AutoSaveSourceV5, which after the
        // constructor can be true only in v5.
        if (string.IsNullOrEmpty(ClientBaseUrl) && !AutoSaveSourceV5)
        {
            throw new System.ArgumentNullException("ClientBaseUrl");
        }
        if (string.IsNullOrEmpty(StartupAuthKeyContent))
        {
            throw new System.ArgumentNullException("StartupAuthKeyContent");
        }
    }
}
