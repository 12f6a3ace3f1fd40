/*
 * Checks that achievement variables set by tags reach AchievementService and, through the
 * configuration, survive a restart: Application.Quit, then Launch.ToMainMenu again on the same
 * data folder.
 */
using UnityEngine;
using Xunit;

// J24: AchievementManager, $ach variables kept in the configuration, reportAch.
public class AchievementTests
{
	[Fact]
	public void AchievementSetByATagIsReportedAndSurvivesARestart()
	{
		// Unlocked is static, so it is emptied first, and reports from other tests don't count.
		AchievementService.Unlocked.Clear();
		string data = Launch.NewDataFolder();
		Launch.ToMainMenu(data);
		SceneManager.Instance.ParseString("<set $ach_leadOn=true><set $achPersist_metBoss=true>");
		// Only the $ach_ variable is reported; the $achPersist_ one is stored but not reported.
		Assert.Equal(new[] { "leadOn" }, AchievementService.Unlocked);

		// reportAch reports every achievement seen so far again on the next frame.
		AchievementService.Unlocked.Clear();
		SceneManager.Instance.ParseString("<reportAch>");
		Engine.Step();
		Assert.Equal(new[] { "leadOn" }, AchievementService.Unlocked);
		Application.Quit();

		Launch.ToMainMenu(data);
		Assert.True((bool)Memory.Get("$ach_leadOn"));
		Assert.True((bool)Memory.Get("$achPersist_metBoss"));
	}

	[Fact]
	public void PersistedVariableSetBackToFalseLeavesTheListAndIsNotRestored()
	{
		string data = Launch.NewDataFolder();
		Launch.ToMainMenu(data);
		SceneManager.Instance.ParseString("<set $achPersist_metBoss=true><set $achPersist_sawEnding=true>");
		SceneManager.Instance.ParseString("<set $achPersist_metBoss=false>");
		string[] persisted = ((string)Memory.Get(Configuration.ACH_PERSIST)).Split(',');
		// ACH_PERSIST holds a comma-separated list of names. Setting one back to false takes it
		// out, so the next launch leaves that variable undefined.
		Assert.DoesNotContain("$achPersist_metBoss", persisted);
		Assert.Contains("$achPersist_sawEnding", persisted);
		Application.Quit();

		Launch.ToMainMenu(data);
		Assert.True(Memory.IsUndefined("$achPersist_metBoss"));
		Assert.True((bool)Memory.Get("$achPersist_sawEnding"));
	}
}
