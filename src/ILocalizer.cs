/*
 * Declares the two supported languages and the contract for loading localized texts
 * asynchronously, translating text keys and formatting dates or Unix timestamps per language.
 */
using System;
using System.Collections.Generic;

public enum Language
{
    en_US,
    fr_FR
}

public interface ILocalizer
{
    Language Language { get; }
    void LoadLocalize(string language, Dictionary<string, Dictionary<string, string>> locales, string userMesureUnit);
    void AddLocalizedTextsAvailableListener(Action callback);
    string Localize(string key);
    string Localize(DateTime date, bool includeTime = false);
    string UnixTimeStampToLocalizedDate(double timestamp);
}
