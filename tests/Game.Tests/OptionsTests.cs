/*
 * Plays the pause menu by keys through the Play helpers and reads the result from its text and
 * from Memory. The first test changes the music volume, the screen mode and the GUI side, then
 * relaunches on the same folder to see them kept. The others check the Japanese launch, the switch
 * to English, and how LanguageManager.Check falls back on unknown keys and languages.
 */
using UnityEngine;
using Xunit;
using static Play;

// J6 pause menu and options, J7 language: Menus/PauseMenu (JPPauseMenu), the language sheet and the jp dialogs.
public class OptionsTests
{
	static string PauseText()
	{
		// The pause menu's whole text, with its lines joined by "\n".
		return SceneManager.Instance.PauseMenu.GetComponent<RagePixelText>().displayText;
	}

	static void Pause()
	{
		Keys("Escape");
		Assert.True(Active("PauseMenu"));
		Assert.True(SceneManager.Instance.Paused);
	}

	static void Down(int times)
	{
		for (int i = 0; i < times; i++)
			Keys("DownArrow");
	}

	[Fact]
	public void PauseMenuOptionsChangeTheConfigurationAndStaySetAfterARestart()
	{
		string data = Launch.NewDataFolder();
		Launch.ToFirstSet(data);
		Keys("Return");
		Pause();
		// Three DownArrows reach the music line, and LeftArrow lowers the volume to 0.75.
		Down(3);
		Keys("LeftArrow");
		Assert.Equal(0.75f, AudioManager.Instance.MusicVolume);
		Assert.Contains("MUSIC ####-", PauseText());
		bool fullScreen = Screen.fullScreen;
		Down(4);
		Keys("Return", "DownArrow", "Return");
		Engine.Run(0.5f);
		// Only the change is checked, so the test passes whatever screen mode it started in.
		Assert.Equal(!fullScreen, Screen.fullScreen);
		Assert.True((bool)Memory.Get("flipGUI"));
		// A swipe is BACK: the pause menu's exit unpauses.
		Player.Command("swipe 700 300 100 300");
		Assert.True(Launch.RunUntil(() => !SceneManager.Instance.Paused && SceneManager.Instance.PauseMenu == null, 10f));
		Application.Quit();

		Launch.ToMainMenu(data);
		// After the relaunch, musicVolume can only hold 0.75 if it was read back from the data
		// folder.
		Assert.Equal(0.75f, (float)Memory.Get("musicVolume"));
		Keys("DownArrow", "Return");
		// New game; with flipGUI set, the set should bring up DefaultGUIRight.
		Assert.True(Launch.RunUntil(() => GameObject.Find("DefaultGUIRight") != null, 40f));
	}

	[Fact]
	public void TheJapaneseLaunchAndTheLanguageOptionSwitchTheTextsDialogsAndPrefabs()
	{
		Launch.ToFirstSet(Launch.NewDataFolder(), "--jp");
		Assert.NotNull(GameObject.Find("JPGUILeft"));
		Assert.True(Says("やっと家に帰ってきた。"));
		Keys("Return");
		Pause();
		Assert.StartsWith("つづける / セーブ & ロード", PauseText().Replace("\n", " / "));

		// The language option moves to the sheet's next column, English, and the dialog folder follows.
		Down(9);
		Keys("Return");
		Assert.Equal(LocalizationCode.EN, LanguageManager.Localization);
		Assert.Contains("LANGUAGE en", PauseText());
		// Back up nine lines to the first option, whose Return ends the pause.
		for (int i = 0; i < 9; i++)
			Keys("UpArrow");
		Keys("Return");
		Assert.True(Launch.RunUntil(() => !SceneManager.Instance.Paused, 10f));
		GameObject.Find("Window").GetComponent<SetTag>().Trigger("look");
		Assert.True(Says("Rain streaks the glass."));
	}

	[Fact]
	public void AnUndefinedKeyStaysAsWrittenAndALanguageWithoutAColumnTakesTheFirst()
	{
		Launch.Start(Launch.NewDataFolder());
		Memory.Set(LanguageManager.LANGUAGE_NAME, "jp");
		// A known key is replaced and an undefined one keeps its @ markers.
		Assert.Equal("おわる @NO_SUCH_KEY@", LanguageManager.Check("@QUIT@ @NO_SUCH_KEY@"));
		Memory.Set(LanguageManager.LANGUAGE_NAME, "es");
		// "es" has no column of its own, so the first column's text, QUIT, is used.
		Assert.Equal("QUIT", LanguageManager.Check("@QUIT@"));
	}
}
