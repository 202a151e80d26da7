/*
 * Holds the session settings shared by every project as an abstract base with protected setters.
 * Derived constructors fill the properties from their own input and then call CheckValidity, which
 * throws on the first missing required value. The most recently constructed session is also
 * published through the static Instance. Environment is derived lazily from ApiUrl on first read,
 * and IsV5 depends only on whether a derived class stored an API version string.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public enum Project
{
    SCREENSHOTER = 0,
    DISPLAY = 1,
    IW = 2,
    GALRIRIX = 3
}

public abstract class SessionInfo : ISessionInfo
{
    /// <summary>
    /// Overwritten by every constructor, so it refers to the last session built, assigned before
    /// the derived constructor body runs.
    /// </summary>
    public static SessionInfo Instance { get; private set; }

    public string UserLanguageString { get; protected set; } = string.Empty;

    public string ClientBaseUrl { get; protected set; }

    public string InstanceName { get; protected set; }

    public string UserEmail { get; protected set; }

    public string Pwd { get; protected set; }

    public string UsurpedUserEmail { get; protected set; }

    public bool UseLORREDORDisplay { get; protected set; }
    public bool ForceReadOnly { get; protected set; }

    public bool AutoSaveSourceV5 { get; protected set; }

    public string ApiUrl { get; protected set; }

    public Nullable<LORREDORUrlParser.EnvironmentType> Environment
    {
        get
        {
            // Only a non-null result is cached; while GetEnvironment returns null, each read
            // parses ApiUrl again.
            if (!_environment.HasValue) 
            {
                _environment = LORREDORUrlParser.GetEnvironment(ApiUrl);
            }
            return _environment;
        }
    }
    private Nullable<LORREDORUrlParser.EnvironmentType> _environment;

    public bool IsV5
    {
        // Any non-empty version string counts as v5; its actual value is never compared.
        get { return !string.IsNullOrEmpty(_apiVersion); }
    }

    protected string _apiVersion;

    public virtual string ElementId { get; protected set; }

    public bool GuidelineContext { get; protected set; }

    public Project Project { get; protected set; }

    protected SessionInfo(Project project)
    {
        Instance = this;
        Project = project;
    }

    /// <summary>
    /// Checks run in order, and ApiUrl is checked before Environment because Environment is parsed
    /// from ApiUrl. Each failure throws ArgumentNullException naming the missing property.
    /// </summary>
    protected virtual void CheckValidity()
    {
        if (string.IsNullOrEmpty(ElementId))
        {
            throw new ArgumentNullException("ElementId");
        }
        if (string.IsNullOrEmpty(ApiUrl))
        {
            throw new ArgumentNullException("ApiUrl");
        }
        if (string.IsNullOrEmpty(InstanceName))
        {
            throw new ArgumentNullException("InstanceName");
        }
        if (!Environment.HasValue)
        {
            throw new ArgumentNullException("Environment");
        }
    }

    public override string ToString()
    {
        return
            "\n" +
            "elementId : " + ElementId +
            "\nisGuideline : " + GuidelineContext.ToString() +
            "\nclientBaseUrl : " + ClientBaseUrl +
            "\ninstanceName : " + InstanceName +
            "\nisV5 : " + IsV5.ToString() +
            "\nForceReadOnly" + ForceReadOnly;
    }

    /// <summary>
    /// Replaces the language set at construction, for example the locale parameter of the display
    /// session.
    /// </summary>
    public void OverrideUserLanguage(string lng)
    {
        UserLanguageString = lng;
    }
}
