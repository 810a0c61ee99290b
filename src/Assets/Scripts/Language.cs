/*
 * Singleton that maps menu keys to localized strings. Language names and codes map to index 0 for
 * German or 1 for English. LoadLanguage reads a text file, either from Resources by name or from
 * the directory given to Initialize by index. It pairs each line with the key at the same position
 * in the fixed key array. GetString folds keys containing back, music or sound into those keys,
 * and returns an empty string for unknown keys or before anything is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class Language
{
    private static Language instance;
    private readonly string[] keys = { "normal", "dark", "endless", "shop", "options", "highscores", "credits", "quit", "back", "music", "sound", "upgradeone", "upgradetwo", "upgradethree" };
    private readonly Dictionary<string, int> languages;
    private readonly Action<string> log;
    private string path;
    private Dictionary<string, string> strings;

    private Language(Action<string> log = null)
    {
        this.log = log;
        languages = new Dictionary<string, int>();
        languages.Add("de", 0);
        languages.Add("german", 0);
        languages.Add("en", 1);
        languages.Add("english", 1);
    }

    /// <summary>
    /// The log delegate is taken only on the first call; later calls return the existing instance
    /// and ignore their argument.
    /// </summary>
    public static Language GetInstance(Action<string> log = null)
    {
        return instance ?? (instance = new Language(log));
    }

    public void Initialize(string path)
    {
        this.path = path;
    }

    /// <summary>
    /// Case-insensitive lookup; an unknown name throws KeyNotFoundException from the dictionary
    /// indexer.
    /// </summary>
    public int GetLanguageIndex(string lang)
    {
        lang = lang.ToLower();
        return languages[lang];
    }

    public void LoadLanguage(string lang)
    {
        strings = new Dictionary<string, string>();
        var textAssetLang = Resources.Load<TextAsset>("lang/" + lang);
        string language = textAssetLang.text;
        string[] lines = language.Split('\n');

        // Line i is stored under keys[i], so the file's lines must follow the order of the key
        // array, with no more lines than its 14 keys.
        for (int i = 0; i < lines.Length; i++)
        {
            strings.Add(keys[i], lines[i]);
        }
    }

    public void LoadLanguage(int index)
    {
        var file = string.Empty;
        // Any index other than 0 or 1 leaves file empty, so File.Exists is asked about path alone
        // and the not-found branch logs.
        if (index == 0)
        {
            file = "/de.txt";
        }
        else if (index == 1)
        {
            file = "/en.txt";
        }

        if (File.Exists(path + file))
        {
            Log("loading language from " + path + file);
            strings = new Dictionary<string, string>();
            using (var fs = new FileStream(path + file, FileMode.Open))
            {
                using (var sr = new StreamReader(fs))
                {
                    string result = sr.ReadToEnd();
                    string[] lines = result.Split('\n');

                    for (int i = 0; i < lines.Length; i++)
                    {
                        strings.Add(keys[i], lines[i]);
                    }
                }
            }
        }
        else
        {
            Log("language file not found @ " + path + file);
        }
    }

    public string GetString(string key)
    {
        // Keys are matched by substring, so a key such as "backButton" or "musicVolume" resolves
        // to back or music; the branch order decides when several match.
        if (key.Contains("back"))
        {
            key = "back";
        }
        else if (key.Contains("music"))
        {
            key = "music";
        }
        else if (key.Contains("sound"))
        {
            key = "sound";
        }

        var result = string.Empty;
        if (strings != null &&
            strings.ContainsKey(key))
        {
            result = strings[key];
        }

        return result;
    }
    private void Log(object message)
    {
        if (log != null && message != null)
        {
            log(message.ToString());
        }
    }

    /// <summary>
    /// Returns the first name with that index; dictionary enumeration order is not guaranteed, so
    /// index 0 may yield "de" or "german", and an unknown index yields null.
    /// </summary>
    public string GetLanguageString(int index)
    {
        return (from l in languages
                where l.Value == index
                select l.Key).FirstOrDefault();
    }

}
