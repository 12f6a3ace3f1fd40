/*
 * Walks the new-game path and the dialog system through the Launch and Play helpers: the title
 * cards before the set and between acts, loading a set and its objects, highlight scripts on a
 * built object, and dialog tags, choices and text parsing. Each test starts on a new data folder
 * and mostly waits with RunUntil, so a missing result fails by timeout rather than hanging.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static Play;

// J3 dialog and tags, J4 sets and interaction, J17 the acts' title cards: the new-game path.
public class PlayTests
{
	[Fact]
	public void NewGameAndTheNextActShowTheirTitleCardsThenHandOnToTheSet()
	{
		Launch.ToMainMenu(Launch.NewDataFolder());
		Player.Command("DownArrow");
		Player.Command("Return");
		// The Prologue card shows while the set is absent, and the set shows only after the card
		// is gone.
		Assert.True(Launch.RunUntil(() => GameObject.Find("Prologue") != null, 20f));
		Assert.Null(GameObject.Find("SunsetApartment"));
		Assert.True(Launch.RunUntil(() => GameObject.Find("SunsetApartment") != null, 20f));
		Assert.Null(GameObject.Find("Prologue"));
		Assert.Equal("SunsetApartment", (string)Memory.Get("currentSet"));

		// The radio's next act from act 1: the second act's card, then the set again.
		Engine.Run(11f);
		// Act is forced to 1 so that the radio's third line moves on to act 2.
		SceneManager.Act = 1;
		Radio.Tune(2);
		Advance();
		Assert.True(Launch.RunUntil(() => GameObject.Find("Chapter 2") != null, 10f));
		Assert.Equal(2, SceneManager.Act);
		// Both must hold at once: the set is back and the Chapter 2 card is gone.
		Assert.True(Launch.RunUntil(() => GameObject.Find("SunsetApartment") != null && GameObject.Find("Chapter 2") == null, 20f));
	}

	[Fact]
	public void LoadSetBuildsItsListsAndAnObjectOpensItsDialog()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Assert.Contains(GameObject.Find("Window"), SceneManager.Instance.GetObjectsForAction("look"));
		// The Note's conditional is false on the first load, so it is absent.
		Assert.Null(GameObject.Find("Note"));

		GameObject.Find("Window").GetComponent<SetTag>().Trigger("look");
		Assert.True(Says("Rain streaks the glass."));

		// The note's conditional follows its variable when the set is loaded again.
		Memory.Set("$window_open", true);
		// The set is reloaded so its conditionals are read again with $window_open now true.
		SceneManager.Instance.LoadSet("SunsetApartment");
		Assert.True(Launch.RunUntil(() => GameObject.Find("Note") != null, 10f));
	}

	[Fact]
	public void AnObjectsHighlightScriptsAndATextMenuItLeadsBackDown()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Keys("Return");
		// A sign above the desk that hosts a text menu, with a highlight Action and both highlight script fields.
		GameObject sign = new GameObject("Sign");
		// The object stays inactive while its components and fields are set, and is only activated
		// once everything is in place.
		sign.SetActive(false);
		sign.transform.parent = GameObject.Find("SunsetApartment").transform;
		sign.transform.localPosition = new Vector3(110, 80, 0);
		SetTag tag = sign.AddComponent<SetTag>();
		// After highlighting, $lit reads yes rather than glow, so the Action's value is the one
		// that remains.
		tag.UserActions = new[] { new SetTag.Action { tag = "highlight", actions = new[] { "<set $lit=yes>" } } };
		tag.highlightScript = "<set $lit=glow>";
		tag.unhighlightScript = "<set $unlit=yes>";
		BoxCollider2D box = sign.AddComponent<BoxCollider2D>();
		box.size = new Vector2(16, 16);
		// The CursorCollider's box lets the pointer find the sign.
		sign.AddComponent<CursorCollider>().Colliders.Add(box);
		sign.AddComponent<RagePixelText>();
		sign.AddComponent<TextMenu>();
		sign.SetActive(true);
		sign.GetComponent<TextMenu>().SetMenuText("Read");
		// The set menu is rebuilt so the new sign is one of its items.
		SceneManager.Instance.RefreshSetMenu();
		Engine.Run(1f);

		// Pointing at the sign runs its highlight Action and hands the input to its text menu; down leads to the desk,
		// and the sign's unhighlight script runs.
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(sign.transform.position));
		Assert.True(Active("Sign"));
		Assert.Equal("yes", (string)Memory.Get("$lit"));
		Keys("DownArrow");
		Assert.True(Active("SetMenu"));
		// The sign sits above the desk, so DownArrow lands on the desk's entry.
		Assert.Equal("Desk", SceneManager.Instance.setMenu.Selected.item.name);
		Assert.Equal("yes", (string)Memory.Get("$unlit"));
	}

	[Fact]
	public void ADialogRunsItsTagsAndItsChoiceAsTyped()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		// The window's look node is loaded straight by path, and its first choice is "Open it".
		DialogManager.Instance.LoadDialog("SunsetApartment/window", "look");
		Assert.True(Launch.RunUntil(() => DialogManager.Instance.DialogMenu.HighlightedText().StartsWith("Open it"), 10f));
		Assert.Equal("Rookie", SceneManager.Instance.profileBox.nameLabel.text);

		// Picking "Open it" sets $window_open and makes the Note appear without a reload.
		Player.Command("Return");
		Assert.True(Says("lands on the desk."));
		Assert.True((bool)Memory.Get("$window_open"));
		Assert.NotNull(GameObject.Find("Note"));

		DialogManager.Instance.LoadDialog("SunsetApartment/window", "look");
		// The same node now gives different text because $window_open is set.
		Assert.True(Says("The window is open."));
	}

	[Fact]
	public void UpOnTheFirstChoiceUnderALabelStaysThere()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		string chosen = null;
		// The label line is a heading and cannot be selected, so the highlight starts on Home.
		DialogManager.Instance.showMenu("<label>Where to?\nHome\nAway", selection => chosen = selection);
		TextMenu menu = DialogManager.Instance.DialogMenu;
		Assert.True(Launch.RunUntil(() => menu.HighlightedText() == "Home", 10f));
		// UpArrow does not climb onto the label.
		Keys("UpArrow");
		Assert.Equal("Home", menu.HighlightedText());
		Keys("Return");
		Assert.Equal("Home", chosen);
	}

	[Fact]
	public void AnUnknownTagIsTypedAsTextAndAMissingDialogLoadsNothing()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		DialogManager.Instance.PrintText("Odd <bogus> words<set $after=yes>");
		Assert.True(Launch.RunUntil(() => (string)Memory.Get("$after") == "yes", 5f));
		// The unknown tag stays in the raw text, and the set tag after it still runs.
		Assert.Contains("<bogus>", Writer.portraitTextObject.text);

		DialogManager.Instance.LoadDialog("SunsetApartment/missing", "look");
		// The missing dialog leaves both currDialog and currNode empty.
		Assert.Equal(string.Empty, (string)Memory.Get("currDialog"));
		Assert.Equal(string.Empty, (string)Memory.Get("currNode"));
	}

	[Fact]
	public void CycleAndSequenceBlocksStayApartAndATagAfterAStrayBracketRuns()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		// Each cycle block advances on its own at each call: a/c, then b/d, then back to a/c.
		foreach (string expected in new[] { "a and c", "b and d", "a and c" })
		{
			string text = "<cycle>[a][b]</cycle> and <cycle>[c][d]</cycle>";
			DialogManager.Instance.ParseCycleString(ref text);
			Assert.Equal(expected, text);
		}
		// A sequence block stops on its last item, so the third call repeats y and q.
		foreach (string expected in new[] { "x then p", "y then q", "y then q" })
		{
			string text = "<sequence>[x][y]</sequence> then <sequence>[p][q]</sequence>";
			DialogManager.Instance.ParseSequenceString(ref text);
			Assert.Equal(expected, text);
		}

		DialogManager.Instance.PrintText("1 < 2<set $after=yes>");
		Assert.True(Launch.RunUntil(() => (string)Memory.Get("$after") == "yes", 5f));
		// A '<' followed by a space is typed as text, while the set tag that follows it runs and
		// is not shown.
		Assert.Equal("1 < 2", Writer.portraitTextObject.displayText);
	}

	[Fact]
	public void WordWrapBreaksALineWithoutSpaces()
	{
		Launch.ToFirstSet(Launch.NewDataFolder(), "--jp");
		SceneManager.Instance.WordwrapEnabled = true;
		Writer.AutowrapText = true;
		Memory.Set("$holiday", true);
		// The set's description is one line of text without spaces; the wrap runs before it is shown, bounded here.
		Task show = Task.Run(() => DialogManager.Instance.LoadDialog("SunsetApartment/setup", "Descriptive"));
		// Wait returns false after twenty seconds, so a wrap that never finishes fails the
		// assertion instead of blocking the test.
		Assert.True(show.Wait(TimeSpan.FromSeconds(20)));
		Assert.True(Says("ている。"));
		Assert.Contains("やっと家に帰ってきた。", Writer.portraitTextObject.displayText);
		// The newline shows that the spaceless line was broken.
		Assert.Contains("\n", Writer.portraitTextObject.displayText);
	}
}
