using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

// J10-J14: the terminal's puzzles, each opened by its tag from SunsetApartment/terminal and played by keys.
public class PuzzleTests
{
	static bool Wait(Func<bool> condition, float seconds = 10f) => Launch.RunUntil(condition, seconds);

	static string Var(string name) => (string)Memory.Get(name);

	// Picks a line of the dialog's menu by its label, as a player would: a moment after the menu shows.
	static void Choose(string label)
	{
		TextMenu menu = DialogManager.Instance.DialogMenu;
		Assert.True(Wait(() => MenuManager.ActiveMenu() == menu && menu.HighlightedText() != string.Empty));
		Keys("wait 0.5");
		for (int i = 0; i < 6 && !menu.HighlightedText().StartsWith(label); i++)
			Player.Command("UpArrow");
		for (int i = 0; i < 6 && !menu.HighlightedText().StartsWith(label); i++)
			Player.Command("DownArrow");
		Assert.StartsWith(label, menu.HighlightedText());
		Player.Command("Return");
		Assert.True(Wait(() => menu.HighlightedText() == string.Empty));
	}

	static T Open<T>(string program, bool launch = true) where T : Menu
	{
		if (launch)
			Launch.ToFirstSet(Launch.NewDataFolder());
		DialogManager.Instance.LoadDialog("SunsetApartment/terminal", "use");
		Choose(program);
		Advance();
		Assert.True(Wait(() => MenuManager.ActiveMenu() is T));
		return (T)MenuManager.ActiveMenu();
	}

	static ChaseWidget OpenChase(bool launch = true)
	{
		ChaseWidget chase = Open<ChaseWidget>("Taxi", launch);
		Assert.True(Wait(() => chase.takeInput && chase.currentLight.name == "Uptown"));
		return chase;
	}

	[Fact]
	public void ChaseIsWonByShuttingTheCabInAtItsStand()
	{
		ChaseWidget chase = OpenChase();
		// Shut Uptown's west and east lights: the cab drives back south to its stand; then shut the stand's light.
		Keys("UpArrow", "Return", "LeftArrow", "Return", "wait 1.2", "RightArrow", "Return");
		Assert.True(Wait(() => chase.takeInput && chase.currentLight == chase.startingLight));
		Keys("DownArrow", "Return", "Return");
		Assert.True(Wait(() => Var("$chase") == "won"));
		Assert.Null(GameObject.Find("ChaseWidget(Clone)"));
	}

	[Fact]
	public void ChaseEndsTrappedAwayFromTheStandOrEscapedThroughAnOpenEdge()
	{
		ChaseWidget chase = OpenChase();
		// Uptown's south and west shut: the cab goes east to the harbor, where both lights are shut.
		Keys("UpArrow", "Return", "Return", "wait 1.2", "LeftArrow", "Return");
		Assert.True(Wait(() => chase.takeInput && chase.currentLight.name == "Harbor"));
		Keys("RightArrow", "Return", "Return", "wait 1.2", "LeftArrow", "Return");
		Assert.True(Wait(() => Var("$chase") == "trapped"));
		Advance();
		chase = OpenChase(false);
		// A light switched twice in a turn counts for nothing; with west left open the cab takes the way out.
		Keys("UpArrow", "Return", "Return", "wait 1.2", "Return", "wait 1.2");
		Assert.Equal(0, chase.toggleCount);
		Assert.True(chase.takeInput);
		Keys("RightArrow", "Return", "wait 1.2", "DownArrow", "Return");
		Assert.True(Wait(() => Var("$chase") == "escaped"));
	}

	static string Shown(string node) => GameObject.Find(node).GetComponent<RagePixelSprite>().currentAnimation;

	[Fact]
	public void MaintenanceTurnShowsTheDoorsFromMemoryThenTheDroneMoves()
	{
		Open<MaintenanceChase>("Maint");
		// Door states are kept in Memory by name or by number and shown as read back.
		Assert.Equal("open", Shown("NS Node [2, 2]"));
		Assert.Equal("closed", Shown("EW Node [0, 0]"));
		// A corridor leads the drone east from 0,0 to 2,0.
		Memory.Set("EW_0_0_State", MaintenanceChase.Node.State.open);
		Memory.Set("EW_1_0_State", "open");
		foreach (string door in new[] { "NS_0_0_State", "NS_1_0_State", "NS_2_0_State", "EW_2_0_State" })
			Memory.Set(door, MaintenanceChase.Node.State.closed);
		Keys("UpArrow", "Return", "RightArrow", "Return");
		Assert.True(Wait(() => Var("$mTurn") == "1", 15f));
		Assert.Equal(new[] { 2, 0 }, new[] { (int)Memory.Get("DekkerPositionX"), (int)Memory.Get("DekkerPositionY") });
		Advance();
		Assert.True(Wait(() => MenuManager.ActiveMenu() is MaintenanceChase));
		Assert.True(GameObject.Find("Hub [2, 0]").transform.Find("Enemy").gameObject.activeSelf);
	}

	[Fact]
	public void MaintenanceKeepsYourLastDoorOpenAndTheDroneBreaksThroughToCatchYou()
	{
		MaintenanceChase chase = Open<MaintenanceChase>("Maint");
		Keys("Return");
		Assert.True(Wait(() => Var("currNode") == "mBlocked"));
		Assert.Equal("open", Var("$NS_2_2_State"));
		Advance();
		// The drone waits at 2,4 with walls either side and a shut door below: it breaks it and reaches you.
		Memory.Set("DekkerPositionX", 2f);
		Memory.Set("DekkerPositionY", 4f);
		Memory.Set("EW_1_4_State", "blank");
		Memory.Set("EW_2_4_State", "blank");
		Memory.Set("NS_2_3_State", MaintenanceChase.Node.State.closed);
		Assert.True(Wait(() => MenuManager.ActiveMenu() == chase));
		Keys("UpArrow", "Return", "RightArrow", "Return");
		Assert.True(Wait(() => Var("currNode") == "mFront", 15f));
		Assert.Equal(MaintenanceChase.Node.State.destroyed, Memory.Get("NS_2_3_State").ToState());
		Advance();
		Assert.True(Wait(() => Var("$maintenance") == "caught"));
		Advance();
		// From the east, at your side, it blows the door between you and the door beyond you to the west.
		Open<MaintenanceChase>("Maint", false);
		Memory.Set("DekkerPositionX", 3f);
		Memory.Set("DekkerPositionY", 2f);
		foreach (string door in new[] { "EW_1_2_State", "EW_2_2_State", "EW_3_2_State" })
			Memory.Set(door, MaintenanceChase.Node.State.closed);
		Keys("UpArrow", "Return", "RightArrow", "Return");
		Assert.True(Wait(() => Var("currNode") == "mCaught", 15f));
		Assert.Equal(MaintenanceChase.Node.State.destroyed, Memory.Get("EW_2_2_State").ToState());
		Assert.Equal(MaintenanceChase.Node.State.destroyed, Memory.Get("EW_1_2_State").ToState());
	}

	// Moves the selection to glyph i (5 to a row) by arrow keys and toggles it.
	static void PickGlyph(GlyphWidget widget, int i)
	{
		if (widget.Selected == null)
			Player.Command("LeftArrow");
		int at = Array.IndexOf(widget.glyphChoices, widget.Selected.item.GetComponent<RagePixelSprite>());
		for (; at / 5 < i / 5; at += 5) Player.Command("DownArrow");
		for (; at / 5 > i / 5; at -= 5) Player.Command("UpArrow");
		for (; at < i; at++) Player.Command("RightArrow");
		for (; at > i; at--) Player.Command("LeftArrow");
		Player.Command("Return");
	}

	static int[] Pattern(GlyphWidget widget) => widget.glyphTargets.Select(t => t.GetCurrentCellIndex()).ToArray();

	[Fact]
	public void GlyphRoundsCountDownToVictoryWhenEachPatternIsMatched()
	{
		GlyphWidget widget = Open<GlyphWidget>("Glyphs");
		for (int round = 0; round < 2; round++)
		{
			Assert.True(Wait(() => MenuManager.ActiveMenu() == widget));
			Assert.Equal((2 - round).ToString(), Var("$glyphsLeft"));
			foreach (int glyph in Pattern(widget))
				PickGlyph(widget, glyph);
			Engine.Run(0.5f);
		}
		Assert.True(Wait(() => Var("$glyph") == "won"));
		Advance();
		Assert.True(Wait(() => MenuManager.ActiveMenu() == SceneManager.Instance.setMenu));
	}

	[Fact]
	public void GlyphWrongPickRepeatsTheRoundAndTheClockEndsThePuzzle()
	{
		GlyphWidget widget = Open<GlyphWidget>("Glyphs");
		Assert.Equal("20", widget.timerLabel.text);
		int[] pattern = Pattern(widget);
		RagePixelSprite target = widget.glyphTargets[0];
		foreach (int glyph in Enumerable.Range(0, 10).Where(g => !pattern.Contains(g)).Take(4))
			PickGlyph(widget, glyph);
		Assert.True(Wait(() => MenuManager.ActiveMenu() == widget && widget.glyphTargets[0] != target));
		Assert.Equal("2", Var("$glyphsLeft"));
		Assert.True(Wait(() => Var("$glyph") == "timeout", 25f));
		Assert.Equal("0", widget.timerLabel.text);
		Assert.False(widget.gameObject.activeSelf);
	}

	// Fires at a cell reached from the centre, where the grid puts the reticle each time it gets its focus back.
	static void Fire(ZapWidget grid, params string[] fromCentre)
	{
		Assert.True(Wait(() => MenuManager.ActiveMenu() == grid));
		Keys(fromCentre);
		Keys("Return", "wait 0.3");
	}

	[Fact]
	public void ZapGridIsClearedByZappingItsTargets()
	{
		ZapWidget grid = Open<ZapWidget>("Zap");
		Assert.True(Wait(() => TargetManager.Instance.targets.Count == 3));
		// The drone in the centre takes two hits; the sentry only while out of cover and unshielded.
		Fire(grid);
		Assert.True(Wait(() => Var("$zapLast") == "hit"));
		Fire(grid);
		Assert.True(Wait(() => Var("$zapLast") == "kill"));
		Assert.Null(GameObject.Find("Drone"));
		Target sentry = GameObject.Find("Sentry").GetComponent<Target>();
		Assert.True(Wait(() => sentry.InCover()));
		Assert.True(Wait(() => !sentry.InCover() && sentry.CurrentHitType() == TargetBehavior.HitType.KILL));
		Fire(grid, "UpArrow", "RightArrow");
		Assert.True(Wait(() => Var("$zap") == "cleared"));
		Assert.Null(GameObject.Find("ZapGrid(Clone)"));
		Assert.Empty(TargetManager.Instance.targets);
	}

	[Fact]
	public void ZapMissesCoverAndShieldsNeedsChargeExceptForFreeHitsAndTheSentryWearsYouDown()
	{
		ZapWidget grid = Open<ZapWidget>("Zap");
		Assert.True(Wait(() => TargetManager.Instance.targets.Count == 3));
		Target sentry = GameObject.Find("Sentry").GetComponent<Target>();
		Target drone = GameObject.Find("Drone").GetComponent<Target>();
		Assert.True(sentry.InCover());
		Fire(grid, "UpArrow", "RightArrow");
		Assert.True(Wait(() => sentry.CurrentHitType() == TargetBehavior.HitType.BLOCK));
		Fire(grid, "UpArrow", "RightArrow");
		Assert.Contains(sentry, TargetManager.Instance.targets);
		// A shot at nothing still costs charge; without charge only a free hit target is zapped, and it recharges.
		Fire(grid, "UpArrow");
		Assert.True(Wait(() => Var("$zapCharge") == "0"));
		Fire(grid);
		Assert.Equal(TargetBehavior.HitType.HIT, drone.CurrentHitType());
		Fire(grid, "DownArrow", "LeftArrow");
		Assert.True(Wait(() => Var("$zapLast") == "kill"));
		Assert.Equal("10", Var("$zapCharge"));
		Assert.Equal("4", Var("$zapShots"));
		// The sentry shoots at the end of its aim, once a round, until health runs out.
		Assert.True(Wait(() => Var("$zap") == "lost", 30f));
		Assert.Equal("0", Var("$zapHealth"));
		Assert.Null(GameObject.Find("ZapGrid(Clone)"));
	}

	static readonly string[] Ways = { "North", "South", "East", "West" };
	static readonly int[] StepX = { 0, 0, 1, -1 }, StepY = { 1, -1, 0, 0 };

	static bool Passage(string maze, int x, int y, int way) => (bool)Memory.Get("$" + maze + "_" + x + "_" + y + "_" + Ways[way].ToUpper());

	// The ways to take from 0,0 to every cell, following the maze's variables.
	static string[,] Routes(string maze, int width, int height)
	{
		string[,] route = new string[width, height];
		route[0, 0] = "";
		Queue<int> cells = new Queue<int>(new[] { 0 });
		while (cells.Count > 0)
		{
			int x = cells.Peek() % width, y = cells.Dequeue() / width;
			for (int way = 0; way < 4; way++)
			{
				int nx = x + StepX[way], ny = y + StepY[way];
				if (Passage(maze, x, y, way) && route[nx, ny] == null)
				{
					route[nx, ny] = route[x, y] + way;
					cells.Enqueue(nx + ny * width);
				}
			}
		}
		return route;
	}

	[Fact]
	public void MazeIsWalkedByItsVariablesToTheFinishWithTheMapShowingWhereYouFace()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		DialogManager.Instance.LoadDialog("SunsetApartment/terminal", "use");
		Choose("Tunnels");
		Advance();
		string[,] routes = Routes("tunnel", 5, 5);
		string route = routes.Cast<string>().Where((r, i) => (bool)Memory.Get("$tunnel_" + i / 5 + "_" + i % 5 + "_FINISH")).Single();
		int first = route[0] - '0';
		Choose(Ways[first]);
		// The map marks the current cell, facing the way just walked, draws the walls and the exit; a click puts it away.
		Choose("Map");
		Assert.True(Wait(() => MenuManager.ActiveMenu() == SceneManager.Instance.mazeMap));
		GameObject marker = GameObject.Find("Location");
		Assert.Equal(Ways[first].ToUpper(), marker.GetComponent<RagePixelSprite>().currentAnimation);
		Assert.Equal(new Vector3(-32 + 13 * StepX[first], -32 + 13 * StepY[first], 0), marker.transform.parent.localPosition);
		foreach (Beta.MazeMapCell cell in SceneManager.Instance.mazeMap.GetComponentsInChildren<Beta.MazeMapCell>())
		{
			int x = ((int)cell.transform.localPosition.x + 32) / 13, y = ((int)cell.transform.localPosition.y + 32) / 13;
			Assert.Equal(Enumerable.Range(0, 4).Select(way => !Passage("tunnel", x, y, way)), new[] { cell.north, cell.south, cell.east, cell.west }.Select(wall => wall.activeSelf));
			Assert.Equal((bool)Memory.Get("$tunnel_" + x + "_" + y + "_FINISH"), cell.exit.activeSelf);
		}
		Assert.True(Wait(() => DialogManager.Instance.DialogMenu.GetComponent<RagePixelText>().text != string.Empty));
		Keys("click 1 1");
		foreach (char way in route.Substring(1))
			Choose(Ways[way - '0']);
		Assert.True(Wait(() => Var("$maze") == "out"));
	}

	[Fact]
	public void MazeTagBuildsAPerfectMazeWithEveryCellReachableAndOneFinish()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		SceneManager.Instance.ParseString("<maze name=grid width=4 height=3>");
		Assert.All(Routes("grid", 4, 3).Cast<string>(), Assert.NotNull);
		int passages = 0, finishes = 0;
		for (int x = 0; x < 4; x++)
			for (int y = 0; y < 3; y++)
			{
				finishes += (bool)Memory.Get("$grid_" + x + "_" + y + "_FINISH") ? 1 : 0;
				for (int way = 0; way < 4; way++)
				{
					int nx = x + StepX[way], ny = y + StepY[way];
					bool inside = nx >= 0 && nx < 4 && ny >= 0 && ny < 3;
					Assert.True(!Passage("grid", x, y, way) || inside && Passage("grid", nx, ny, way ^ 1));
					passages += Passage("grid", x, y, way) ? 1 : 0;
				}
			}
		Assert.Equal(1, finishes);
		Assert.Equal(2 * (12 - 1), passages);
	}
}
