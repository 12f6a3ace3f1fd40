/*
 * Keeps game settings in one lazily built dictionary from string to string, filled with defaults
 * on first access. Callers read through Get and Contains. UpdateVariable writes a value, raises
 * HasChanged and saves at once through Memory. Deserialize swaps in a loaded dictionary, and Clear
 * goes back to the defaults. MemoryStructure gives out the live dictionary and clears HasChanged.
 * UpdateManagers copies the comma-separated musicUnlocks and achPersist lists, plus platform and
 * build flags, into Memory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Configuration {
    public const string MUSIC_UNLOCKS = "musicUnlocks";

    public const string ACH_PERSIST = "achPersist";

    private const char DELIMITER = ',';

    /// <summary>
    /// Null until the first read of Current, which creates it and loads the defaults.
    /// </summary>
    public static Configuration _instance;

    /// <summary>
    /// Every value is text, so numbers and booleans are stored through ToString or as literal
    /// "true"/"false", and readers must parse them.
    /// </summary>
    public Dictionary<string, string> _configurationDictionary;

    public static Configuration Current {
        get {
            // First access anywhere builds the instance; there is no lock around this check.
            if (_instance == null)
            {
                _instance = new Configuration();
                _instance.SetDefaults();
            }
            return _instance;
        }
        private set {
        }
    }

    /// <summary>
    /// Set by UpdateVariable; cleared by reading MemoryStructure and by Deserialize.
    /// </summary>
    public static bool HasChanged {
        get;
        private set;
    }

    /// <summary>
    /// Builds a new dictionary and swaps it in whole, so any key not listed here is gone
    /// afterwards; Add throws on a repeated key, so each key may appear once.
    /// </summary>
    public void SetDefaults() {
        DateTime now = DateTime.Today;
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("launch_count", 0.ToString());
        dictionary.Add("started_game", "false");
        dictionary.Add("version", Memory.UNDEFINED.ToString());
        dictionary.Add("$PLATFORM", Memory.UNDEFINED.ToString());
        dictionary.Add("FULL_GAME_UNLOCK", Memory.UNDEFINED.ToString());
        dictionary.Add("iapBuild", Memory.UNDEFINED.ToString());
        dictionary.Add("$beta", "false");
        dictionary.Add("$demo", "false");
        dictionary.Add("$expodemo", "false");
        dictionary.Add("completed_demo", "false");
        // Day and month come from the local date at the moment the defaults are built.
        dictionary.Add("$currDay", now.Day.ToString());
        dictionary.Add("$currMonth", now.Month.ToString());
        dictionary.Add("musicVolume", 1.ToString());
        dictionary.Add("sfxVolume", 1.ToString());
        dictionary.Add("voVolume", 1.ToString());
        dictionary.Add("$voEnabled", "true");
        // Starts empty; UpdateManagers splits this value on commas.
        dictionary.Add("musicUnlocks", string.Empty);
        dictionary.Add("textAdvance", "false");
        dictionary.Add("textSpeed", 2.ToString());
        dictionary.Add("JPversion", "false");
        dictionary.Add(LanguageManager.LANGUAGE_NAME, LocalizationCode.EN.ToString());
        dictionary.Add("changedLanguage", "false");
        dictionary.Add("screenShake", 1.ToString());
        dictionary.Add("screenShakeEnabled", "true");
        dictionary.Add("rumble", "true");
        dictionary.Add("windowed", Screen.fullScreen ? "true" : "false");
        dictionary.Add("flipGUI", "false");
        dictionary.Add("virtualCursor", "true");
        dictionary.Add("runInBackground", "true");
        dictionary.Add("achPersist", string.Empty);
        _configurationDictionary = dictionary;
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, and clears HasChanged, so reading it counts as
    /// taking the pending changes.
    /// </summary>
    internal static Dictionary<string, string> MemoryStructure {
        get {
            HasChanged = false;
            return Configuration.Current._configurationDictionary;
        }
        private set {
            Configuration.Current._configurationDictionary = value;
        }
    }

    internal static bool Contains(string key) {
        return Configuration.Current._configurationDictionary.ContainsKey(key);
    }

    /// <summary>
    /// The indexer adds a missing key or overwrites an existing one, and every call triggers a
    /// desktop save.
    /// </summary>
    internal static void UpdateVariable(string key, string value) {
        HasChanged = true;
        Configuration.Current._configurationDictionary[key] = value;
        Memory.SaveConfigurationDesktop();
    }

    /// <summary>
    /// Reads the lists already stored in the dictionary, so the configuration must be loaded first.
    /// </summary>
    internal static void UpdateManagers(string musicUnlocks, string achPersist) {
        Utils.SetUpPlatform();
        // Example: "a,b" gives a and b, each set to 1. An empty value splits into one empty
        // string, so Memory.Set still runs once with an empty name.
        string[] unlockedMusic = Configuration.Current._configurationDictionary["musicUnlocks"].Split(new char[]
        {
            DELIMITER
        });

        for (int i = 0; i < unlockedMusic.Length; i++) {
            string vName = unlockedMusic[i];
            Memory.Set(vName, 1f, false, false);
        }
        // The persisted names below are written after RestoreAchievementValues has run.
        AchievementManager.Instance.RestoreAchievementValues();
        string[] persistedAchievements = Configuration.Current._configurationDictionary["achPersist"].Split(new char[]
		{
			DELIMITER
		});

        for (int j = 0; j < persistedAchievements.Length; j++) {
            string vName = persistedAchievements[j];
            Memory.Set(vName, true, false, false);
        }
        if (SceneManager.Instance.Demo)
        {
            SceneManager.Instance.Beta = false;
            Memory.Set("$demo", true, false, false);
        }
        else
        {
            Memory.Set("$demo", true, false, false);
        }
		
        // Beta is stored as lowercase text ("true"/"false"), the same form as the string defaults.
        Memory.Set("$beta", SceneManager.Instance.Beta.ToString().ToLower(), false, false);
        if (SceneManager.Instance.ExpoDemo)
        {
            Memory.Set("$expodemo", true, false, false);
        }
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException for an unknown key; call Contains first when the key
    /// may be absent.
    /// </summary>
    internal static string Get(string key)
    {
        return Configuration.Current._configurationDictionary[key];
    }

    /// <summary>
    /// The cast throws InvalidCastException unless the object is a Dictionary&lt;string,
    /// string&gt;. The loaded dictionary replaces the defaults entirely, so any key it lacks makes
    /// Get throw.
    /// </summary>
    internal static void Deserialize(object deserializedConfig) {
        HasChanged = false;
        Configuration.Current._configurationDictionary = (Dictionary<string, string>)deserializedConfig;
    }

    /// <summary>
    /// Empties the current dictionary before SetDefaults swaps in a new one, so a reference taken
    /// earlier from MemoryStructure is left empty.
    /// </summary>
    public static void Clear() {
        Configuration.Current._configurationDictionary.Clear();
        Configuration.Current.SetDefaults();
    }
}
