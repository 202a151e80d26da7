/*
 * Declares the read-only session settings that a session source exposes: connection URLs, user
 * credentials, API mode flags, the element being edited, the project and the parsed environment.
 */
using System;
using JetBrains.Annotations;

public interface ISessionInfo
{
    string ClientBaseUrl { get; }

    string InstanceName { get; }

    string UserLanguageString { get; }

    string UserEmail { get; }

    string Pwd { get; }

    string UsurpedUserEmail { get; }

    bool UseLORREDORDisplay { get; }

    /// <summary>
    /// ApiUrl and Environment may be null; Environment is the only nullable value type here.
    /// </summary>
    [CanBeNull]
    string ApiUrl { get; }

    bool IsV5 { get; }

    bool ForceReadOnly { get; }

    bool AutoSaveSourceV5 { get; }

    [CanBeNull]
    string ElementId { get; }

    bool GuidelineContext { get; }

    Project Project { get; }

    [CanBeNull]
    [ItemCanBeNull]
    Nullable<LORREDORUrlParser.EnvironmentType> Environment { get; }
}
