using System;

/// <summary>
/// Handles requests made to the API for obtention of <see cref="ILocales"/>.
/// </summary>
public interface ILocalesRequester
{
    /// <summary>
    /// Requests serialized locales client data to be transformed to <see cref="ILocales"/>.
    /// </summary>
    /// <param name="onLocalesAvailable">Event called when the requested data has been parsed.</param>
    void Request(Action<ILocales> onLocalesAvailable);
}
