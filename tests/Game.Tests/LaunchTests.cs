/*
 * Launches the game from a cold start on its own data folder and checks what a launch leaves
 * behind: a launch counter, memory written out when the platform pauses the game, and a start menu
 * even without the setup resources. Relaunches reuse the same folder, and Launch.Start empties
 * memory first, so any value seen after a relaunch must have been read back from that folder.
 */
using System.IO;
using UnityEngine;
using Xunit;

// J1: Startup, PlatformScriptLoader, SceneManager splash -> start menu -> main menu.
public class LaunchTests
{
	[Fact]
	public void LaunchReachesTheMainMenuAndCountsLaunches()
	{
		string data = Launch.NewDataFolder();
		Launch.ToMainMenu(data);
		Assert.Equal("MainMenu", MenuManager.ActiveMenu().name);
		Assert.Contains("NEW GAME", Player.Screen());
		// A fresh folder has no stored count, so the first launch gives 1.
		Assert.Equal(1, (int)Memory.Get("launch_count"));
		Application.Quit();

		// Same folder, and memory is cleared by the relaunch, so a count of 2 can only come from
		// the stored value.
		Launch.ToMainMenu(data);
		Assert.Equal("MainMenu", MenuManager.ActiveMenu().name);
		Assert.Equal(2, (int)Memory.Get("launch_count"));
	}

	[Fact]
	public void APauseFromThePlatformFlushesMemoryToStorage()
	{
		string data = Launch.NewDataFolder();
		Launch.ToFirstSet(data);
		SceneManager.Instance.ParseString("<set $mood=calm>");
		// The platform suspends the game: the engine sends OnApplicationPause(true); the process may then be ended unseen.
		SceneManager.Instance.gameObject.SendMessage("OnApplicationPause", true);
		// The file named by SaveFormat.MAIN_MEMORY_NAME inside the data folder must already hold
		// the value set just before the pause.
		Assert.Contains("calm", File.ReadAllText(Path.Combine(data, SaveFormat.MAIN_MEMORY_NAME)));
	}

	[Fact]
	public void LaunchWithoutSetupScriptsStillReachesTheStartMenu()
	{
		string resources = Resources.RootPath;
		string copy = Launch.NewDataFolder();
		foreach (string file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
		{
			string relative = Path.GetRelativePath(resources, file);
			// Any relative path containing "Setup", as a folder or a file name, is left out of the
			// copy.
			if (relative.Contains("Setup"))
				continue;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(copy, relative)));
			File.Copy(file, Path.Combine(copy, relative));
		}
		try
		{
			Resources.RootPath = copy;
			// The copy stands in as the resource root, and the game's data goes to a second new
			// folder.
			Launch.Start(Launch.NewDataFolder());
			Engine.Run(18f);
			Assert.Equal("StartMenu", MenuManager.ActiveMenu().name);
		}
		finally
		{
			// Restored in finally so a failed assertion cannot leave later tests reading the
			// trimmed copy.
			Resources.RootPath = resources;
		}
	}
}
