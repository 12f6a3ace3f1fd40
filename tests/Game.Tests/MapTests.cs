/*
 * Radio opens the first set's radio dialog and picks a line by its index; MapTests uses it to
 * reach the map option, then travels through the map to the other set. The tests also start the
 * map from the main menu's warp button and check that the expo demo keeps the map and the warp and
 * EX buttons away. Each test starts on a new data folder.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The Radio in the first set: a choice menu for the map, a cutscene, the next act, the players and a shake.
public static class Radio
{
	public static void Tune(int line)
	{
		GameObject.Find("Radio").GetComponent<SetTag>().Trigger("use");
		// The DownArrow presses only count from the first line once the menu shows "Map channel"
		// highlighted; index 0 picks that first line.
		Assert.True(Launch.RunUntil(() => DialogManager.Instance.DialogMenu.HighlightedText().StartsWith("Map channel"), 10f));
		for (int i = 0; i < line; i++)
			Player.Command("DownArrow");
		Player.Command("Return");
	}
}

// J15: the map option, travel to the other set, warp.
public class MapTests
{
	static TextMenu SetTextMenu { get { return SceneManager.Instance.guiObjects.textMenu; } }

	[Fact]
	public void TheRadioOpensTheMapOptionAndTheMapTravelsToTheOtherSet()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Assert.DoesNotContain("@MAP@", SetTextMenu.textOptions);
		Radio.Tune(0);
		Assert.True(Launch.RunUntil(() => SetTextMenu.textOptions.StartsWith("@MAP@"), 5f));

		Player.Command("Return");
		// The set text menu is pushed back so the next Return goes to it; its first option is the
		// @MAP@ one.
		MenuManager.PushMenu(SetTextMenu);
		Engine.Run(0.5f);
		Player.Command("Return");
		Assert.True(Launch.RunUntil(() => GameObject.Find("OverworldMap") != null, 5f));
		Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu().name == "Menu", 5f));
		// Each option line is cut at its first '<', so "Neon Street<...>" compares as "Neon
		// Street".
		Assert.Equal(new[] { "Sunset Apartment", "Neon Street" }, GameObject.Find("OverworldMap").GetComponent<MapMenu>().menu.textOptions.Split('\n').Select(l => l.Split('<')[0]));

		Engine.Run(0.5f);
		// One DownArrow from the first entry picks Neon Street; its arrival shows the Sign and
		// sets currentSet to NeonStreet.
		Player.Command("DownArrow");
		Player.Command("Return");
		Assert.True(Launch.RunUntil(() => GameObject.Find("Sign") != null, 10f));
		Assert.Null(GameObject.Find("OverworldMap"));
		Assert.Equal("NeonStreet", (string)Memory.Get("currentSet"));
	}

	[Fact]
	public void WarpStartsFromTheMainMenuAndOpensTheMap()
	{
		// The mouse is parked in the top right corner, away from the menu, before the launch and
		// again after the click.
		Input.SetMousePosition(new Vector3(Screen.width - 1, Screen.height - 1, 0));
		Launch.ToMainMenu(Launch.NewDataFolder(), "--warp");
		BoxCollider2D box = GameObject.Find("Warp").GetComponent<BoxCollider2D>();
		Vector3 point = Camera.main.WorldToScreenPoint(box.transform.position);
		// The click goes to the Warp button's centre, turned from world to screen pixels and cut
		// to whole numbers.
		Player.Command("click " + (int)point.x + " " + (int)point.y);
		Input.SetMousePosition(new Vector3(Screen.width - 1, Screen.height - 1, 0));
		Assert.True(Launch.RunUntil(() => GameObject.Find("OverworldMap") != null, 5f));
		Assert.True((bool)Memory.Get("$use_warp"));
		Assert.Equal("SunsetApartment", (string)Memory.Get("currentSet"));
	}

	[Fact]
	public void TheExpoDemoBlocksTheMapAndTheMainMenuOffersNoWarpOrEX()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		// ExpoDemo is switched on only after the set is reached; LoadMap then leaves the apartment
		// in place and input unblocked.
		SceneManager.Instance.ExpoDemo = true;
		SceneManager.Instance.LoadMap();
		Engine.Run(3f);
		Assert.Null(GameObject.Find("OverworldMap"));
		Assert.NotNull(GameObject.Find("SunsetApartment"));
		Assert.False(InputManager.Blocked);

		SceneManager.Instance.FadeToMainMenu();
		Assert.True(Launch.RunUntil(() => GameObject.Find("MainMenu") != null, 10f));
		Engine.Run(1f);
		Assert.Null(GameObject.Find("Warp"));
		Assert.Null(GameObject.Find("EXButton"));
	}
}
