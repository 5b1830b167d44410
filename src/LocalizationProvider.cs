/*
 * Loads a semicolon-separated localization table from Resources on first use and looks strings up
 * by key in the current language. The first row lists the language columns. Each further row maps
 * a key to one text per language. The current language is the system language if the table has a
 * column for it, otherwise English. Lookups fall back to English and then to the key itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public static class LocalizationProvider
{
    private const string PREFS_KEY = "@#Localization";
    public static Dictionary<string, Dictionary<string, string>> Localization { get; private set; }

    public static List<SystemLanguage> AvailableLanguages { get; private set; }
    public static SystemLanguage CurrentLanguage { get; private set; }

    private const string NO_SUCH_STR = "NO SUCH STRING PRESENTED";
    private const char SEPARATOR_CHAR = ';';
    private const string LOCALIZATION_FILE = "Localization";

    static LocalizationProvider()
    {
        Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

        Localization = new Dictionary<string, Dictionary<string, string>>();
        AvailableLanguages = new List<SystemLanguage>();

        // The static constructor runs on the first access to any member, so the table is parsed
        // before the first lookup.
        Init();
    }

    private static void Init()
    {
        var loc = Resources.Load<TextAsset>(LOCALIZATION_FILE);
        ParseLocalization(loc.text);
        // A system language with no column in the header falls back to English.
        CurrentLanguage = AvailableLanguages.Contains(Application.systemLanguage) ? Application.systemLanguage : SystemLanguage.English;
    }

    /// <summary>
    /// Unknown keys come back unchanged. If the current language has no entry or an empty one, the
    /// English entry is returned. This assumes every row has an English cell, or the indexer
    /// throws.
    /// </summary>
    public static string GetString(string key)
    {
        if (Localization == null)
        {
            return key;
        }

        if (!Localization.ContainsKey(key))
        {
            return key;
        }

        if (Localization[key].ContainsKey(CurrentLanguage.ToString()))
        {
            if (string.IsNullOrEmpty(Localization[key][CurrentLanguage.ToString()]))
            {
                return Localization[key][SystemLanguage.English.ToString()];
            }

            return Localization[key][CurrentLanguage.ToString()];
        }

        return Localization[key][SystemLanguage.English.ToString()];
    }

    public static string GetString(StringKey key)
    {
        return GetString(key.ToString());
    }

    public static string GetString(StringKey key, params object[] args)
    {
        // The localized string is used as a format pattern, so its {0}, {1} slots take args in
        // order.
        return string.Format(GetString(key.ToString()), args);
    }

    public static string GetStringWithKeys(string key, List<KeyValuePair<string, string>> localizationKeys)
    {
        var resultString = GetString(key);
        if (localizationKeys == null)
        {
            return resultString;
        }

        foreach (var lk in localizationKeys)
        {
            if (lk.Key.StartsWith("@", StringComparison.CurrentCultureIgnoreCase))
            {
                resultString = resultString.Replace(lk.Key, GetString(lk.Value));
            }
            else
            {
                resultString = resultString.Replace(lk.Key, lk.Value);
            }
        }

        return resultString;
    }

    /// <summary>
    /// Column 0 of every row is the key. Header cells 1 onward must parse as SystemLanguage names,
    /// or Enum.Parse throws. A row such as "Hello;Hi" under the header "Key;English" yields
    /// Localization["Hello"]["English"] = "Hi".
    /// </summary>
    private static void ParseLocalization(string text)
    {
        var lines = text.Split('\n');

        var firstLine = lines[0].Split(SEPARATOR_CHAR);
        for (var i = 1; i < firstLine.Length; i++)
        {
            var lang = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), firstLine[i]);
            AvailableLanguages.Add(lang);
        }

        Localization.Clear();

        for (var i = 1; i < lines.Length; i++)
        {
            // "&br" in a cell stands for a line break inside that text.
            var lineData = lines[i].Replace("&br", "\n").Split(SEPARATOR_CHAR);
            var key = lineData[0].Trim();
            var localizationItem = new Dictionary<string, string>();

            // A row shorter than the header simply has no entry for the missing languages.
            for (var j = 1; j < firstLine.Length && j < lineData.Length; j++)
            {
                if (string.IsNullOrEmpty(firstLine[j].Trim()))
                {
                    continue;
                }

                if (localizationItem.ContainsKey(firstLine[j].Trim()))
                {
                    Debug.LogError("localization dublication" + firstLine[j].Trim());
                    continue;
                }

                localizationItem.Add(firstLine[j].Trim(), lineData[j].Trim());
            }


            // When a key appears on several rows, only the first row is kept.
            if (!Localization.ContainsKey(key))
            {
                Localization.Add(key, localizationItem);
            }
        }
    }
}
