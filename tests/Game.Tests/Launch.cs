using System;
using System.IO;
using UnityEngine;

// Starts the game the way the Player does, on a fresh engine and a data folder of the test's own.
public static class Launch
{
	public static string NewDataFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	public static void Start(string dataFolder, params string[] flags)
	{
		Engine.Reset();
		// A new process starts with empty memory and the default configuration.
		Memory.DoNotClearTheseVariables.Clear();
		Memory.ClearAll(true);
		Input.SetMousePosition(Vector3.zero);
		string[] args = new string[flags.Length + 2];
		args[0] = "--data";
		args[1] = dataFolder;
		flags.CopyTo(args, 2);
		Player.Start(args);
	}

	/// <summary>Launches and presses through the start menu to the main menu.</summary>
	public static void ToMainMenu(string dataFolder, params string[] flags)
	{
		Start(dataFolder, flags);
		Engine.Run(18f);
		Player.Command("Return");
		Engine.Run(5f);
	}

	/// <summary>Runs frames until the condition holds or the time is up; tells which.</summary>
	public static bool RunUntil(Func<bool> condition, float maxSeconds)
	{
		for (float t = 0; t < maxSeconds; t += Engine.FrameTime)
		{
			if (condition())
				return true;
			Engine.Step();
		}
		return condition();
	}

	/// <summary>Launches, starts a new game from the main menu and waits in the first set until its description is typed.</summary>
	public static void ToFirstSet(string dataFolder, params string[] flags)
	{
		ToMainMenu(dataFolder, flags);
		Player.Command("DownArrow");
		Player.Command("Return");
		Engine.Run(32f);
	}
}
