/*
 * Runs the demo with an in-game store that answers unpaid unless InAppStore.Paid is set, and
 * checks the purchase and unlock tags against the demo flags. An unpaid purchase leaves the demo
 * on and keeps saves past the demo's last chapter from loading. A paid one ends the demo for this
 * launch and for the next one on the same folder.
 */
using System;
using UnityEngine;
using Xunit;

// J25: IAPManager, the unlock tags, FULL_GAME_UNLOCK; the store answers unpaid, so the demo limits stay.
public class PurchaseTests
{
	[Fact]
	public void PurchaseTagInTheDemoIsAnsweredUnpaidAndTheDemoLimitsStay()
	{
		string data = Launch.NewDataFolder();
		Launch.ToMainMenu(data, "--demo");
		SceneManager.Instance.ParseString("<purchase>");
		// One frame is enough for the store's answer to land in Memory.
		Engine.Step();
		Assert.True((bool)Memory.Get("iap_fail"));
		// The default false lets an absent FULL_GAME_UNLOCK read as not unlocked.
		Assert.False((bool)Memory.Get("FULL_GAME_UNLOCK", false));
		Assert.True(SceneManager.Instance.Demo);
		Assert.True((bool)Memory.Get("$demo"));

		// A save past the demo's last chapter does not load.
		SceneManager.Act = SceneManager.Instance.MaxDemoChapter + 1;
		Memory.Set("currentSet", "SunsetApartment");
		SceneManager.Instance.StartCoroutine(Memory.SaveGame("Slot0", "past the demo", 0));
		Engine.Step();
		bool loadError = false;
		SceneManager.Instance.LoadGame(SaveSlotType.STANDARD, 0, () => loadError = true);
		Engine.Run(2f);
		Assert.True(loadError);
		Assert.True((bool)Memory.Get("$completed_demo"));
		Assert.Equal("MainMenu", MenuManager.ActiveMenu().name);
	}

	[Fact]
	public void FailedPurchaseFromTheUnlockOptionRunsTheFailureScriptAndLeavesTheDemoOn()
	{
		Launch.ToMainMenu(Launch.NewDataFolder(), "--demo");
		Memory.Set("$on_iap_failure", "<set $bought=no>");
		GameObject go = new GameObject("UnlockMenu");
		go.AddComponent<RagePixelText>().text = "BUY<unlock>";
		TextMenu menu = go.AddComponent<TextMenu>();
		// Pushing the menu gives it the input, so Return picks BUY and runs its unlock tag.
		MenuManager.PushMenu(menu);
		Engine.Run(1f);
		Player.Command("Return");
		Engine.Run(0.5f);
		Assert.Equal("no", (string)Memory.Get("$bought"));
		Assert.True(SceneManager.Instance.Demo);
		Assert.False((bool)Memory.Get("FULL_GAME_UNLOCK", false));
	}

	[Fact]
	public void PaidStoreUnlocksTheFullGameForThisAndTheNextLaunch()
	{
		string data = Launch.NewDataFolder();
		Launch.ToMainMenu(data, "--demo");
		InAppStore.Paid = true;
		try
		{
			SceneManager.Instance.ParseString("<purchase>");
			Engine.Step();
		}
		finally
		{
			// Reset in finally so later tests always meet the unpaid store.
			InAppStore.Paid = false;
		}
		Assert.True((bool)Memory.Get("$UNLOCK"));
		Assert.False(SceneManager.Instance.Demo);
		Assert.False((bool)Memory.Get("$demo"));
		Application.Quit();

		// --demo is passed again, but the unlock stored in the folder keeps the demo off.
		Launch.ToMainMenu(data, "--demo");
		Assert.False(SceneManager.Instance.Demo);
	}
}
