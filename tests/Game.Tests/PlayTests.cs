using UnityEngine;
using Xunit;

// J3 dialog and tags, J4 sets and interaction, J17 the act's title card: the new-game path.
public class PlayTests
{
	static Typewriter Writer { get { return DialogManager.Instance.dialogTypewriter; } }

	[Fact]
	public void NewGameShowsTheActTitleCardThenHandsOnToTheSet()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		Player.Command("DownArrow");
		Player.Command("Return");
		Assert.True(Launch.RunUntil(() => GameObject.Find("Prologue") != null, 20f));
		Assert.Null(GameObject.Find("SunsetApartment"));
		Assert.True(Launch.RunUntil(() => GameObject.Find("SunsetApartment") != null, 20f));
		Assert.Null(GameObject.Find("Prologue"));
		Assert.Equal("SunsetApartment", (string)Memory.Get("currentSet"));
	}

	[Fact]
	public void LoadSetBuildsItsListsAndAnObjectOpensItsDialog()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Assert.Contains(GameObject.Find("Window"), SceneManager.Instance.GetObjectsForAction("look"));
		Assert.Null(GameObject.Find("Note"));

		GameObject.Find("Window").GetComponent<SetTag>().Trigger("look");
		Assert.True(Launch.RunUntil(() => Writer.portraitTextObject.displayText.Contains("Rain streaks the glass."), 5f));

		// The note's conditional follows its variable when the set is loaded again.
		Memory.Set("$window_open", true);
		SceneManager.Instance.LoadSet("SunsetApartment");
		Assert.True(Launch.RunUntil(() => GameObject.Find("Note") != null, 10f));
	}

	[Fact]
	public void ADialogRunsItsTagsAndItsChoiceAsTyped()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		DialogManager.Instance.LoadDialog("SunsetApartment/window", "look");
		Assert.True(Launch.RunUntil(() => DialogManager.Instance.DialogMenu.HighlightedText().StartsWith("Open it"), 10f));
		Assert.Equal("Rookie", SceneManager.Instance.profileBox.nameLabel.text);

		Player.Command("Return");
		Assert.True(Launch.RunUntil(() => Writer.portraitTextObject.displayText.Contains("lands on the desk."), 10f));
		Assert.True((bool)Memory.Get("$window_open"));
		Assert.NotNull(GameObject.Find("Note"));

		DialogManager.Instance.LoadDialog("SunsetApartment/window", "look");
		Assert.True(Launch.RunUntil(() => Writer.portraitTextObject.displayText.Contains("The window is open."), 10f));
	}

	[Fact]
	public void AnUnknownTagIsTypedAsTextAndAMissingDialogLoadsNothing()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		DialogManager.Instance.PrintText("Odd <bogus> words<set $after=yes>");
		Assert.True(Launch.RunUntil(() => (string)Memory.Get("$after") == "yes", 5f));
		Assert.Contains("<bogus>", Writer.portraitTextObject.text);

		DialogManager.Instance.LoadDialog("SunsetApartment/missing", "look");
		Assert.Equal(string.Empty, (string)Memory.Get("currDialog"));
		Assert.Equal(string.Empty, (string)Memory.Get("currNode"));
	}
}
