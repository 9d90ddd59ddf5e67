using System.Collections.Generic;
using LocalizationDict;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Serves the game's texts in the language Main.GetApplicationSystemLanguage picks. The texts are
/// read once from Resources/Localization/&lt;lang&gt; (version and a key/value dict) into a
/// LocalizationLibrary; English is used when there is no file for the language.
/// </summary>
public class LocaleManager
{
    public const string LOCALE_PATH = "Localization/";
    public const string FALLBACK_LANGUAGE = "en";

    private static LocaleManager _instance;
    public static LocaleManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LocaleManager();
                _instance.Load(Main.GetApplicationSystemLanguage());
            }
            return _instance;
        }
    }

    private LocalizationLibrary library;

    public void Load(string language)
    {
        TextAsset asset = Resources.Load<TextAsset>(LOCALE_PATH + language);
        if (asset == null)
        {
            Debug.LogWarning("No texts for language " + language);
            asset = Resources.Load<TextAsset>(LOCALE_PATH + FALLBACK_LANGUAGE);
        }

        library = new LocalizationLibrary();
        if (asset != null)
        {
            JObject source = JObject.Parse(asset.text);
            library.version = (int)source["version"];
            foreach (var pair in (JObject)source["dict"])
                library.dict.Set(pair.Key, (string)pair.Value);
        }
        library.Init();
    }

    /// <summary>
    /// A key without a text comes back as the key itself, so a missing text shows up on screen.
    /// macros, if given, are replaced as in ReplaceMacrosItem.
    /// </summary>
    public string GetItem(string key, params object[] macros)
    {
        string value = library.dict.GetValue(key);
        if (value == null)
        {
            Debug.LogWarning("No text for key " + key);
            value = key;
        }
        return macros == null ? value : ReplaceMacrosItem(value, macros);
    }

    /// <summary>
    /// macros holds pairs: the macro as it stands in the text, then its value.
    /// </summary>
    public string ReplaceMacrosItem(string text, params object[] macros)
    {
        if (text == null)
            return string.Empty;
        for (int i = 0; i + 1 < macros.Length; i += 2)
            text = text.Replace(System.Convert.ToString(macros[i]), System.Convert.ToString(macros[i + 1]) ?? string.Empty);
        return text;
    }
}
