/*
 * Runs once at launch as a coroutine. It restores the configuration, settles the demo and beta
 * flags, records the date and launch count, sets the language, copies its inspector settings onto
 * SceneManager and AudioManager, and can wipe saves. It then waits for the platform script to load
 * before starting the splash intro, so everything set here is in place first.
 */
using UnityEngine;
using System.Collections;
using System;

public class Startup : MonoBehaviour 
{
	public string Version;
    public int VersionValue;
    public int MaxDemoChapter;
    public int MaxBetaChapter;
    public bool ClearAll;
    public bool GoToWarp;
	public bool SkipLogo;
    public bool Demo;
    public bool Beta;
    public bool ExpoDemo;
    public bool ExpoDemoQuitTab;
    public bool JpLocalization;
    public bool WarpEnabled;
    public bool VoiceOverEnabled;

	// Use this for initialization
	IEnumerator Start () 
	{
        Memory.RestoreConfiguration();
        Configuration.UpdateManagers(Configuration.Get(Configuration.MUSIC_UNLOCKS), Configuration.Get(Configuration.ACH_PERSIST));

        Cursor.visible = false;
        Memory.Set("windowed",Screen.fullScreen);
        // Demo takes priority over Beta, and an unlocked full game in memory turns Demo off.
        if (Demo)
            Beta = false;
        if ((bool)Memory.Get("FULL_GAME_UNLOCK", false))
            Demo = false;

        Utils.SetUpPlatform();
        DateTime date = DateTime.Today;
        Memory.Set("$currMonth", date.Month.ToString(), false, false);
        Memory.Set("$currDay", date.Day.ToString(), false, false);
        // A launch count below 1 marks a first launch and applies the default configuration; the
        // count is then stored, incremented, as a float.
        if ((int)Memory.Get ("launch_count", "[Memory Value Not Defined]") < 1)  // first launch
            Configuration.Current.SetDefaults();
        Memory.Set("launch_count", (float)((int)Memory.Get ("launch_count", "[Memory Value Not Defined]") +1), false, false);
        // Set after the first-launch defaults, which would otherwise put the language back to EN.
        LanguageManager.Localization = (JpLocalization) ? LocalizationCode.JP : LocalizationCode.EN;
        Debug.Log("LANGUAGE: " + LanguageManager.Localization);
		SceneManager.Instance.LastActiveObjectString = (string)Memory.Get ("LAST_ACTIVE_OBJECT_STRING", "[Memory Value Not Defined]");
		SceneManager.Instance.Beta = Beta;
		SceneManager.Instance.Demo = Demo;
		SceneManager.Instance.ExpoDemo = ExpoDemo;
		SceneManager.Instance.ExpoDemoQuitTab = ExpoDemoQuitTab;
		SceneManager.Instance.MaxDemoChapter = MaxDemoChapter;
		SceneManager.Instance.MaxBetaChapter = MaxBetaChapter;
		SceneManager.Instance.VersionString = Version;
		SceneManager.Instance.VersionValue = VersionValue;
        SceneManager.Instance.WarpEnabled = WarpEnabled;
        
        AudioManager.Instance.VOEnabled = VoiceOverEnabled;

        // Both languages get text speed 2.0; only JPversion differs.
        if (LanguageManager.Localization == LocalizationCode.JP)
        {
            Memory.Set("textSpeed", "2.0", false, false);
            Memory.Set("JPversion", true, true, false);
            Debug.Log("JP VERSION :: textSpeed = " + (string)Memory.Get("textSpeed", "[Memory Value Not Defined]") + "  --- JPversion = " + (string)Memory.Get("JPversion", "[Memory Value Not Defined]"));
        }
        else
        {
            Memory.Set("textSpeed", "2.0", false, false);
            Memory.Set("JPversion", false, true, false);
            Debug.Log("EN VERSION :: textSpeed = " + (string)Memory.Get("textSpeed", "[Memory Value Not Defined]") + "  --- JPversion = " + (string)Memory.Get("JPversion", "[Memory Value Not Defined]"));
        }

        if (Memory.SaveFiles().Length > 0)
			Memory.Set ("started_game", true, false, false);
        // Runs after all the settings above are written, and wipes memory and the stored save data
        // on desktop.
        if(ClearAll) {
            Memory.ClearAll(true);
            Memory.DeleteStoredSlotsDesktop();
            Memory.DeleteMainMemoryDesktop();
        }

		// Polls once per fixed update until PlatformScriptLoader reports that it has loaded.
		while (!PlatformScriptLoader.PlatformScriptLoaded)
			yield return new WaitForFixedUpdate();
		
		SceneManager.Instance.SplashIntro();
	}
	
	
	
}
