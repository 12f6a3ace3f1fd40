using UnityEngine;
using Xunit;

// What the tests do and read as a player would: key presses, the dialog's typed text, pages held for a
// key press, menus taking input. Shared by the job tests (using static Play).
public static class Play
{
	public static Typewriter Writer { get { return DialogManager.Instance.dialogTypewriter; } }

	/// <summary>Runs each Player command (a key, wait S, click X Y...) with a moment after it.</summary>
	public static void Keys(params string[] keys)
	{
		foreach (string key in keys)
		{
			Player.Command(key);
			Engine.Run(0.1f);
		}
	}

	/// <summary>Waits up to ten seconds for the dialog to have typed the text.</summary>
	public static bool Says(string text)
	{
		return Launch.RunUntil(() => Writer != null && Writer.portraitTextObject.displayText.Contains(text), 10f);
	}

	/// <summary>Past a page held for the player: once it is held, the press counts after half a second.</summary>
	public static void Advance()
	{
		Assert.True(Launch.RunUntil(() => Writer.holding, 10f));
		Engine.Run(0.6f);
		Player.Command("Return");
	}

	/// <summary>Presses Return until the held page is gone: the first press after a choice is ignored.</summary>
	public static void Close()
	{
		Launch.RunUntil(() => Writer.holding, 5f);
		for (int i = 0; i < 3 && Writer.holding; i++)
		{
			Keys("Return");
			Engine.Run(0.5f);
		}
	}

	/// <summary>Waits for the named menu to take the input, and for its first half second when it ignores input.</summary>
	public static bool Active(string menu)
	{
		bool active = Launch.RunUntil(() => MenuManager.ActiveMenu() != null && MenuManager.ActiveMenu().name == menu, 10f);
		Engine.Run(1f);
		return active;
	}
}
