using UnityEngine;
using Xunit;
using static Play;

// J9: the <keyboard> and <jpKeyboard> tags open the name-entry keyboard (BetterKeyboardMenu); typed keys
// or the arrows and Return build the name, done stores it and the dialog prints it back.
// Dialogs: Dialogs/en/SunsetApartment/bar.txt, nodes sign (English, up to 8) and signjp (hiragana, up to 6).
public class KeyboardTests
{
	static void Open(string node)
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Keys("Return", "wait 1");
		DialogManager.Instance.LoadDialog("SunsetApartment/bar", node);
		// Keys pressed in the keyboard's first second are ignored.
		Assert.True(Launch.RunUntil(() => GameObject.Find("Done") != null || GameObject.Find("おわり") != null, 10f));
		Engine.Run(1.1f);
	}

	static string Entered()
	{
		return GameObject.Find("User Entered Text").GetComponent<RagePixelText>().displayText;
	}

	[Fact]
	public void TheKeyboardTagTakesATypedNameAndTheDialogPrintsIt()
	{
		Open("sign");
		Keys("R", "O", "O", "K", "Space", "I");
		Assert.Equal("Name:rook i", Entered());
		// From the first key, left wraps round to Done.
		Keys("LeftArrow", "Return");
		Assert.True(Says("Signed: rook i."));
		Assert.Equal("rook i", (string)Memory.Get("$player_name"));
		Assert.Null(GameObject.Find("Done"));
	}

	[Fact]
	public void TheJapaneseKeyboardTakesKanaPickedWithTheArrows()
	{
		Open("signjp");
		Keys("Return", "RightArrow", "Return");
		Assert.Equal("なまえ:あい", Entered());
		// Left from the first column wraps round to おわり (done).
		Keys("LeftArrow", "LeftArrow", "Return");
		Assert.True(Says("Signed: あい."));
		Assert.Equal("あい", (string)Memory.Get("$jp_name"));
	}

	[Fact]
	public void DeleteStopsAtThePromptAndTypingStopsAtTheLimit()
	{
		Open("sign");
		Keys("Backspace");
		Assert.Equal("Name:", Entered());
		Keys("A", "B", "C", "D", "E", "F", "G", "H", "I");
		Assert.Equal("Name:abcdefgh", Entered());
		Assert.Equal("8/8", GameObject.Find("Typed Character Count").GetComponent<RagePixelText>().displayText);
		Keys("Backspace", "LeftArrow", "Return");
		Assert.True(Says("Signed: abcdefg."));
	}

	[Fact]
	public void TheLastColumnSwitchesFromHiraganaToKatakanaToLettersAndBack()
	{
		Open("signjp");
		// Left from あ to おわり, down past けす to カナ; each page leaves the next page's key highlighted.
		Keys("LeftArrow", "DownArrow", "DownArrow", "Return");
		Assert.NotNull(GameObject.Find("ア"));
		Assert.Null(GameObject.Find("あ"));
		Keys("Return", "K");
		Assert.Null(GameObject.Find("ア"));
		Assert.Equal("なまえ:k", Entered());
		Keys("Return");
		Assert.NotNull(GameObject.Find("あ"));
	}

	[Fact]
	public void TheVoicingMarkVoicesTheKanaLeftAfterADelete()
	{
		Open("signjp");
		// か under あ, then き; delete き, then up and left past あ and おわり to ゛.
		Keys("DownArrow", "Return", "RightArrow", "Return", "Backspace", "UpArrow", "LeftArrow", "LeftArrow", "LeftArrow", "Return");
		Assert.Equal("なまえ:が", Entered());
		Keys("RightArrow", "Return");
		Assert.True(Says("Signed: が."));
	}

	[Fact]
	public void TheEnglishSavesKeyboardSwitchesCaseAndStaysEnglish()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Keys("Return", "wait 1");
		// As in a dialog: the dialog menu takes the keys the keyboard does not.
		MenuManager.PushMenu(DialogManager.Instance.DialogMenu);
		DialogManager.Instance.PrintText("<jpKeyboard savesEN output=$save_name maxLength=8 prompt=Name:>Saved as <$save_name>.");
		Assert.True(Launch.RunUntil(() => GameObject.Find("Done") != null, 10f));
		Engine.Run(1.1f);
		// Left from A to Done, down past Delete to lower.
		Keys("LeftArrow", "DownArrow", "DownArrow", "Return");
		Assert.NotNull(GameObject.Find("z"));
		Assert.NotNull(GameObject.Find("Done"));
		Assert.Null(GameObject.Find("おわり"));
		// UPPER is highlighted after the switch.
		Keys("K", "Return");
		Assert.Equal("Name:k", Entered());
		Assert.NotNull(GameObject.Find("Z"));
		Assert.NotNull(GameObject.Find("Done"));
		Keys("UpArrow", "UpArrow", "Return");
		Assert.True(Says("Saved as k."));
	}

	[Fact]
	public void BackWhileTypingOnTheComputerKeyboardCancelsOnce()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Keys("Return", "wait 1");
		KeyboardMenu keyboard = SceneManager.Instance.keyboard;
		int completed = 0;
		keyboard.canCancel = true;
		keyboard.onComplete = input => completed++;
		keyboard.Create();
		Keys("wait 1", "B", "E", "swipe 700 300 100 300", "wait 1");
		Assert.Equal(1, completed);
	}

	[Fact]
	public void TypingOnTheJapaneseKeyboardKeepsTheKanaKey()
	{
		Launch.ToFirstSet(Launch.NewDataFolder(), "--jp");
		Keys("Return", "wait 1");
		KeyboardMenu keyboard = SceneManager.Instance.keyboard;
		keyboard.style = KeyboardMenu.ShiftStyle.ALL;
		keyboard.Create();
		Keys("wait 1", "Return");
		Assert.Contains("あ", keyboard.textField.displayText);
		Assert.NotNull(GameObject.Find("かな"));
		Assert.Null(GameObject.Find("shift"));
	}
}
