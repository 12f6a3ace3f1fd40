// The start: does Unity's part for the game's scripts. It builds the boot scene and, when the
// scripts load "Main", that scene's root objects; it runs frames and feeds key presses and clicks
// read from standard input, one command a line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Cerulean.SpawnSystem;

public static class Player
{
	static readonly Dictionary<string, bool> flags = new Dictionary<string, bool>();

	public static int Main(string[] args)
	{
		Start(args);
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
			Console.Write(Command(line));
		if (!Engine.QuitRequested)
			Application.Quit();
		return 0;
	}

	/// <summary>Reads the command line and builds the boot scene.</summary>
	public static void Start(string[] args)
	{
		flags.Clear();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length)
				Application.persistentDataPath = System.IO.Path.GetFullPath(args[++i]);
			else if (args[i].StartsWith("--"))
				flags[args[i].Substring(2)] = true;
		}
		UnityEngine.SceneManagement.SceneManager.sceneBuilder = BuildScene;
		new GameObject("Camera").AddComponent<Camera>();
		new GameObject("PlatformScriptLoader").AddComponent<PlatformScriptLoader>();
	}

	static bool Flag(string name)
	{
		return flags.ContainsKey(name);
	}

	/// <summary>Builds the named scene's root objects, as the engine would load them.</summary>
	public static void BuildScene(string name)
	{
		if (name != "Main")
			return;
		GameObject camera = new GameObject("Main Camera");
		camera.transform.position = new Vector3(160, 90, -10);
		camera.AddComponent<Camera>();
		Child(camera, "SceneRoot");
		GameObject overlayRoot = Child(camera, "OverlayRoot");
		Child(overlayRoot, "TransitionOverlay").AddComponent<RagePixelSprite>();

		GameObject pools = new GameObject("SpawnPools");
		CeruleanSpawnPool pool = pools.AddComponent<CeruleanSpawnPool>();
		pool.poolId = "audio";
		pool.entryArray = new[] { new CeruleanSpawnPoolEntry { myPrefab = Resources.Load("Audio/falloffPrefab") as GameObject, prefabId = "falloffPrefab", generationLimit = 64 } };
		pools.AddComponent<CeruleanSpawnPoolOverlord>().masterPoolList.Add(pool);

		new GameObject("InputActionManager").AddComponent<InputActionManager>();
		new GameObject("ContainerObject").AddComponent<ContainerObject>().HighlightMaterial = new Material((Shader)null);

		SceneManager sceneManager = new GameObject("SceneManager").AddComponent<SceneManager>();
		sceneManager.TitleCardReadTime = 2f;
		sceneManager.TimeCardReadTime = 1.5f;
		sceneManager.WaitBeforeMenuTime = 0.5f;
		sceneManager.TransitionsFadeTime = 0.5f;
		sceneManager.TitleCardFadeTime = 1f;
		sceneManager.TimeCardFadeTime = 0.5f;
		sceneManager.profileBox = Child(overlayRoot, "ProfileBox").AddComponent<ProfileBox>();
		GameObject box = Child(sceneManager.profileBox.gameObject, "Box");
		box.SetActive(false);
		sceneManager.profileBox.box = box;
		sceneManager.profileBox.portrait = Child(box, "Portrait").AddComponent<RagePixelSprite>();
		sceneManager.profileBox.frame = Child(box, "Frame").AddComponent<RagePixelSprite>();
		sceneManager.profileBox.pattern = Child(box, "Pattern").AddComponent<RagePixelSprite>();
		sceneManager.profileBox.nameLabel = Child(box, "Name").AddComponent<RagePixelText>();

		Startup startup = new GameObject("Startup").AddComponent<Startup>();
		startup.Version = "1.0";
		startup.VersionValue = 1;
		startup.MaxDemoChapter = 1;
		startup.MaxBetaChapter = 2;
		startup.JpLocalization = Flag("jp");
		startup.Demo = Flag("demo");
		startup.Beta = Flag("beta");
		startup.ClearAll = Flag("clear");
		startup.WarpEnabled = Flag("warp");
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	/// <summary>Runs one command: a key name, click X Y, swipe X1 Y1 X2 Y2, wait S, screen, audio or listen ACTION. Returns what it prints.</summary>
	public static string Command(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return string.Empty;
		switch (words[0])
		{
			case "wait":
				Engine.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
				return string.Empty;
			case "screen":
				return Screen();
			case "click":
				Input.SetMousePosition(Point(words, 1));
				// The pointer reaches the spot a frame before the button goes down, as a hand moves a mouse.
				Engine.Step();
				Input.Click(0);
				Engine.Step();
				Engine.Run(0.1f);
				return string.Empty;
			case "swipe":
				// Press at the first point, move to the second and release, within the tap time: a swipe, which also means BACK.
				Input.SetMousePosition(Point(words, 1));
				Engine.Step();
				Input.SetMouseButton(0, true);
				Engine.Step();
				Input.SetMousePosition(Point(words, 3));
				Engine.Step();
				Input.SetMouseButton(0, false);
				Engine.Step();
				Engine.Run(0.1f);
				return string.Empty;
			case "listen":
				// What a rebinding screen does: the named action takes the next key pressed as a new binding.
				InControl.PlayerAction action = InputActionManager.singleton.bindings.Actions.FirstOrDefault(a => a.Name == words[1]);
				if (action == null)
					return "unknown command: " + line + "\n";
				action.ListenForBinding();
				return string.Empty;
			case "audio":
				return Audio();
		}
		KeyCode key;
		if (!Enum.TryParse(words[0], true, out key))
			return "unknown command: " + line + "\n";
		Input.PressKey(key);
		Engine.Step();
		// A person's key presses are some frames apart; the game ignores presses closer than that.
		Engine.Run(0.1f);
		return string.Empty;
	}

	static Vector3 Point(string[] words, int at)
	{
		return new Vector3(float.Parse(words[at]), float.Parse(words[at + 1]), 0);
	}

	/// <summary>What is heard: each playing audio channel with its clip and volume.</summary>
	public static string Audio()
	{
		StringBuilder text = new StringBuilder("--- audio\n");
		AudioManager.ClipObject[] channels = AudioManager.Instance.audioChannels;
		for (int i = 0; i < channels.Length; i++)
			if (channels[i] != null && channels[i].audio.isPlaying)
				text.AppendLine("channel " + i + ": " + channels[i].audio.clip.name + " volume " + channels[i].audio.volume.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + (channels[i].reserved ? " (reserved)" : ""));
		return text.ToString();
	}

	/// <summary>What is on screen, as text: the active menu, active texts and active sprites.</summary>
	public static string Screen()
	{
		StringBuilder text = new StringBuilder("--- screen\n");
		Menu menu = MenuManager.ActiveMenu();
		text.AppendLine("menu: " + (menu == null ? "(none)" : menu.name));
		if (menu is TextMenu && ((TextMenu)menu).HighlightedText() != string.Empty)
			text.AppendLine("highlighted: " + LanguageManager.Check(((TextMenu)menu).HighlightedText()).Split('|')[0]);
		foreach (RagePixelText t in UnityEngine.Object.FindObjectsOfType<RagePixelText>())
			if (t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.displayText))
				text.AppendLine("text " + t.name + ": " + t.displayText.Replace("\n", " / "));
		foreach (RagePixelSprite s in UnityEngine.Object.FindObjectsOfType<RagePixelSprite>())
			if (s.gameObject.activeInHierarchy && s.name != "TransitionOverlay" && !s.name.Contains("__Highlight"))
				text.AppendLine("sprite " + s.name + ": " + s.currentAnimation + (s.GetCurrentCellIndex() != 0 ? " frame " + s.GetCurrentCellIndex() : ""));
		return text.ToString();
	}
}
