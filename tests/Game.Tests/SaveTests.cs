using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

// J5: saves from the bed's <save> tag and the save screen (Menus/SlotPanel, LoadMenu), loading, continue, delete.
public class SaveTests
{
	/// <summary>Uses the bed in the first set and picks the choice at that index.</summary>
	internal static void Bed(int choice)
	{
		GameObject.Find("Bed").GetComponent<SetTag>().Trigger("use");
		Assert.True(Launch.RunUntil(() => DialogManager.Instance.DialogMenu.HighlightedText() != string.Empty, 10f));
		Engine.Run(0.5f);
		for (int i = 0; i < choice; i++)
			Keys("DownArrow");
		Keys("Return");
	}

	static LoadMenu Screen()
	{
		return GameObject.Find("SlotPanel(Clone)").GetComponent<LoadMenu>();
	}

	static string SlotName()
	{
		return Screen().slotDisplay.nameLabel.text;
	}

	[Fact]
	public void SavesInTwoSlotsAreListedLoadedAndContinuedInTheNextRun()
	{
		string data = Launch.NewDataFolder();
		Launch.ToFirstSet(data);
		Keys("Return");
		Bed(0);
		Assert.True(Says("Saved as Bedside."));
		Close();
		GameObject.Find("Window").GetComponent<SetTag>().Trigger("look");
		Assert.True(Launch.RunUntil(() => DialogManager.Instance.DialogMenu.HighlightedText().StartsWith("Open it"), 10f));
		Keys("Return");
		Assert.True(Says("lands on the desk."));
		Close();
		Memory.Set("$player_name", "Ace");

		// Pause, open the save screen, move to the empty slot 1 and save under a typed name.
		Keys("Escape");
		Assert.True(Active("PauseMenu"));
		Keys("DownArrow", "Return");
		Assert.True(Active("Top"));
		Keys("RightArrow", "DownArrow", "Return");
		Assert.True(Launch.RunUntil(() => GameObject.Find("Done") != null, 10f));
		Engine.Run(1.1f);
		Keys("N", "O", "T", "E", "LeftArrow", "Return");
		Assert.True(Launch.RunUntil(() => Memory.HasSave("Slot1") && SlotName() == "note", 10f));
		// Escape, the keyboard's back, leaves the save screen for the pause menu once the save is done.
		Engine.Run(0.5f);
		Keys("Escape");
		Assert.True(Active("PauseMenu"));
		Application.Quit();

		Launch.ToMainMenu(data);
		Keys("DownArrow", "DownArrow", "Return");
		Assert.True(Active("Top"));
		Assert.Equal("Bedside", SlotName());
		Assert.Equal("Prologue", Screen().slotDisplay.chapterLabel.text);
		Keys("RightArrow");
		Assert.Equal("note", SlotName());
		Keys("LeftArrow", "DownArrow", "Return");
		// Slot 0 comes back in its set and its dialog, from before the window was opened.
		Assert.True(Says("Saved as Bedside."));
		Assert.Equal("SunsetApartment", (string)Memory.Get("currentSet"));
		Assert.Null(GameObject.Find("Note"));

		Keys("Escape");
		Assert.True(Active("PauseMenu"));
		Keys(Enumerable.Repeat("DownArrow", 10).Concat(new[] { "Return" }).ToArray());
		Assert.True(Active("MainMenu"));
		Application.Quit();

		// Continue in the next run takes the most recent save, slot 1, with its story: the note on the desk, the name.
		Launch.ToMainMenu(data);
		Keys("Return");
		Assert.True(Launch.RunUntil(() => GameObject.Find("Note") != null, 15f));
		Assert.Equal("Ace", (string)Memory.Get("$player_name"));
	}

	[Fact]
	public void OnlySlotFilesCountAsSavesAndADeletedSlotLeavesNoGap()
	{
		string data = Launch.NewDataFolder();
		Launch.ToFirstSet(data);
		foreach (string save in new[] { "<save name=A slot=0>", "<save name=B slot=1>", "<save name=C slot=2>", "<auto-save>" })
		{
			SceneManager.Instance.ParseString(save);
			Engine.Run(1f);
		}
		// The auto-save and the main memory file are no slots.
		Assert.Equal(new[] { "Slot0.rom", "Slot1.rom", "Slot2.rom" }, Memory.SaveFiles());
		Assert.True(Memory.HasSave("AUTO_SAVE"));

		Launch.ToMainMenu(data);
		Keys("DownArrow", "DownArrow", "Return");
		Assert.True(Active("Top"));
		Keys("DownArrow", "DownArrow", "Return");
		Assert.True(Active("Menu"));
		Keys("Return");
		Assert.True(Launch.RunUntil(() => Memory.SaveFiles().Length == 2 && SlotName() == "B", 5f));
		Assert.Equal("C", SaveDisplayInfo.GetDisplayInfoForSlot(1).DescriptiveName);
		Memory.UpdateSaveLength();
		Assert.Equal(2, Memory.NumberOfSavedGames);
	}

	[Fact]
	public void WithoutSavesTheMostRecentSlotIsTheFirstAndTheSlotButtonsScrollTheSlotsAndTheirMovingPreview()
	{
		string data = Launch.NewDataFolder();
		Launch.ToFirstSet(data);
		Assert.Equal(Memory.SLOT_MINIMUM, Memory.GetMostRecentSaveSlot());
		foreach (string save in new[] { "<save name=A slot=0>", "<save name=B slot=1>" })
		{
			SceneManager.Instance.ParseString(save);
			Engine.Run(1f);
		}

		// The mobile save screen is this panel under its own name, with buttons that scroll the slots.
		Launch.ToMainMenu(data);
		Keys("DownArrow", "DownArrow", "Return");
		Assert.True(Active("Top"));
		LoadMenu panel = Screen();
		panel.gameObject.name = "SlotPanelMobile(Clone)";
		SingleButton up = new GameObject("Up").AddComponent<SingleButton>();
		up.triggerScript = "<scrollSlotUp>";
		SingleButton down = new GameObject("Down").AddComponent<SingleButton>();
		down.triggerScript = "<scrollSlotDown>";
		Engine.Run(0.1f);
		up.HandleInput(new InputEvent((int)InputFlag.SELECT));
		Assert.Equal("B", panel.slotDisplay.nameLabel.text);
		down.HandleInput(new InputEvent((int)InputFlag.SELECT));
		Assert.Equal("A", panel.slotDisplay.nameLabel.text);

		// Moving the set preview clips its sprites again, each material in place of the one before.
		Engine.Run(0.1f);
		Renderer preview = panel.slotDisplay.setDisplay.GetComponentInChildren<RagePixelSprite>().GetComponent<Renderer>();
		Material clipped = preview.material;
		panel.slotDisplay.setDisplay.transform.position += Vector3.right;
		Engine.Run(0.1f);
		Assert.True(clipped == null);
	}

	[Fact]
	public void LoadsWithoutASaveOrPastTheDemoKeepMemoryAndContinueWithoutSavesStartsANewGame()
	{
		string data = Launch.NewDataFolder();
		Launch.ToFirstSet(data);
		Memory.Set("$kept", "yes");
		GameObject set = GameObject.Find("SunsetApartment");
		SceneManager.Instance.LoadGame(SaveSlotType.STANDARD, 5);
		Assert.True(Launch.RunUntil(() => GameObject.Find("SunsetApartment") != null && GameObject.Find("SunsetApartment") != set, 10f));
		Assert.Equal("yes", (string)Memory.Get("$kept"));

		SceneManager.Act = 2;
		SceneManager.Instance.ParseString("<save name=Late slot=0>");
		Engine.Run(1f);
		Launch.ToMainMenu(data, "--demo");
		Keys("DownArrow", "DownArrow", "Return");
		Assert.True(Active("Top"));
		Keys("DownArrow", "Return");
		Assert.True(Launch.RunUntil(() => GameObject.Find("LoadError(Clone)") != null, 5f));
		Assert.Null(GameObject.Find("SunsetApartment"));

		// The game was started but nothing saved: continue starts a new game.
		Memory.DeleteDesktop("Slot0");
		Launch.ToMainMenu(data);
		Assert.True((bool)Memory.Get("started_game"));
		Keys("Return");
		Assert.True(Launch.RunUntil(() => GameObject.Find("Prologue") != null, 40f));
	}

	[Fact]
	public void TheContinueTagWithNoSetEverSavedStartsANewGame()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		SetTag door = new GameObject("Door").AddComponent<SetTag>();
		door.ActionList.Add("use", new[] { "<continue>" });
		door.Trigger("use");
		Assert.True(Launch.RunUntil(() => GameObject.Find("Prologue") != null, 40f));
	}

	[Fact]
	public void DialogLocalsClearOnANewDialogAndSceneLocalsOnANewSet()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Memory.Set("%visited", "yes");
		Memory.Set("#asked", "yes");
		DialogManager.Instance.LoadDialog("SunsetApartment/desk", "look");
		Assert.Equal(string.Empty, (string)Memory.Get("#asked"));
		Assert.Equal("yes", (string)Memory.Get("%visited"));
		SceneManager.Instance.LoadSet("SunsetApartment");
		Assert.Equal(string.Empty, (string)Memory.Get("%visited"));
	}
}
