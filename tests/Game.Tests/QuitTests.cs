/*
 * Drives the game through key presses and the bed's choice menu to test its quit and game-over
 * endings. The quit test sets $mood to calm, takes a lock, then sets it to angry. After the quit,
 * it reads the main memory file back with BinaryFormatter to check that the value from before the
 * lock was stored.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;
using static Play;

// J26: the bed's <quit> and <gameOver> tags; quitting flushes memory (unlocked to its locked state) to storage.
public class QuitTests
{
	[Fact]
	public void TheQuitTagFlushesMemoryAsItWasBeforeALockToStorage()
	{
		string data = Launch.NewDataFolder();
		Launch.ToFirstSet(data);
		Keys("Return");
		// $mood is calm when the lock is taken and angry after it, so the stored value shows which
		// side of the lock was written.
		SceneManager.Instance.ParseString("<set $mood=calm><lock><set $mood=angry>");
		// Bed presses DownArrow this many times, so 3 picks the fourth choice and 2 picks the
		// third.
		SaveTests.Bed(3);
		Assert.True(Says("You turn in for the night."));
		Close();
		Assert.True(Launch.RunUntil(() => Engine.QuitRequested, 5f));

		Dictionary<string, string> stored;
		using (FileStream file = File.OpenRead(Path.Combine(data, SaveFormat.MAIN_MEMORY_NAME)))
#pragma warning disable SYSLIB0011
			stored = (Dictionary<string, string>)new BinaryFormatter().Deserialize(file);
#pragma warning restore SYSLIB0011
		Assert.Equal("SunsetApartment", stored["currentSet"]);
		Assert.Equal("calm", stored["$mood"]);
		Assert.False(Memory.ShouldRestore);
		Assert.True(File.Exists(Path.Combine(data, SaveFormat.CONFIGURATION_NAME)));
	}

	[Fact]
	public void GameOverShowsItsScreenThenTheMainMenu()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Keys("Return");
		SaveTests.Bed(2);
		Assert.True(Says("never get up."));
		Close();
		Assert.True(Says("GAME OVER"));
		Close();
		Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() != null && MenuManager.ActiveMenu().name == "MainMenu", 20f));
	}
}
