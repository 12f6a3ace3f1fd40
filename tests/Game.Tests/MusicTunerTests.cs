using UnityEngine;
using Xunit;

// J18: the music player lists the unlocked tracks and plays the chosen one; back closes it and unpauses.
public class MusicTunerTests
{
	[Fact]
	public void TheMusicPlayerPlaysAnUnlockedTrackAndBackClosesIt()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Player.Command("listen Back");
		Player.Command("Backspace");
		Radio.Tune(4);
		Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() is MusicTuner, 5f));
		MusicTuner tuner = (MusicTuner)MenuManager.ActiveMenu();
		Assert.True(SceneManager.Instance.Paused);
		// Heard so far: the start menu's TitleTheme and the main menu's 2064; TitleScreen is never listed.
		Assert.Equal("TitleTheme", tuner.trackLabel.text);
		Player.Command("DownArrow");
		Assert.Equal("2064", tuner.trackLabel.text);
		Player.Command("Return");
		Assert.True(Launch.RunUntil(() => Player.Audio().Contains(": 2064 volume"), 1f));
		Player.Command("DownArrow");
		Assert.Equal("TitleTheme", tuner.trackLabel.text);

		Player.Command("Backspace");
		Assert.False(SceneManager.Instance.Paused);
		Assert.False(MenuManager.ActiveMenu() is MusicTuner);
		Assert.True(tuner == null);
	}

	[Fact]
	public void TheSoundPlayerListsEverySoundEffect()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Radio.Tune(5);
		Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() is MusicTuner, 5f));
		MusicTuner tuner = (MusicTuner)MenuManager.ActiveMenu();
		Assert.Equal(Resources.LoadAll<AudioClip>("Audio/SFX")[0].name, tuner.trackLabel.text);
		Player.Command("Return");
		Assert.Contains(": " + tuner.trackLabel.text + " volume", Player.Audio());
	}
}
