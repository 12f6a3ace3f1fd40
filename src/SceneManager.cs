/*
 * Runs the game's scene flow from one Unity component: it fades a full-screen overlay, clears and
 * loads prefabs under a root object, and plays pause, cutscene, title card, time card, map and set
 * loads as coroutines. LoadObjectToSceneRoot instantiates a Resources prefab and leaves it in
 * _loadedGo, which callers read right after yielding on it. BuildSetLists walks a loaded hierarchy
 * into name, action and sprite indexes that other methods query and that AudioManager and
 * AnimationManager receive. The coroutines order themselves through shared flags such as
 * playingTransition, advancingAct, PlayingCutscene and InputManager.Blocked, polling them each
 * frame. Game state lives in the Memory store, which setup text files fill through
 * Typewriter.ParseBlock.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using System.IO;
using System.Linq;

using System;
using System.Collections;
using System.Collections.Generic;

public class SceneManager : Manager
{
	/// <summary>
	/// True while ScrollSceneRoutine is draining _scrollQueue; ScrollScene starts a new routine
	/// only while this is false, so queued scrolls play one after another.
	/// </summary>
	private bool _scrolling = false;

	public const int TRANSITION_STEPS_PER_SECOND = 0;	// A value less than 1 uses the transition time instead

	/// <summary>
	/// One queued scroll request: the offset added to the set root's local position and the seconds
	/// ScrollSceneRoutine spends interpolating it.
	/// </summary>
	public struct ScrollObject
	{
		public Vector2 Scroll;
		public float Time;
	}

	private static SceneManager _instance;

	/// <summary>
	/// Manager.GetInstance fills _instance on demand; the setter is empty, so assigning Instance
	/// has no effect.
	/// </summary>
	public static SceneManager Instance { get { return Manager.GetInstance<SceneManager>(ref _instance); } private set { } }

	public GameObject rootObject;
	public GUIObjects guiObjects;
	public ProfileBox profileBox;
	public Sidebar sidebar;
	public SetMenu setMenu;
	public InventoryMenu inventoryMenu;
	public KeyboardMenu keyboard;
	public BetterKeyboardMenu JPKeyboard;
	public InventoryPopup inventoryPopup;
	public bool Paused;
	public ScreenShaker screenShaker;
	public bool advancingAct = false;

	public bool flipGUI;

	public bool Demo = false;
	public bool Beta = false;
	public bool CardSkip = false;
	public bool cutsceneSkipping = false;
	public bool ExpoDemo = false;
	public bool ExpoDemoQuitTab = false;
	public bool WarpEnabled = false;
	public bool WordwrapEnabled = false;

	public int VersionValue = 0;

	public MazeGenerator mg;
	public MapMazeWidget mazeMap;

	public int MaxDemoChapter;
	public int MaxBetaChapter;

	public bool playingTransition;
	public bool inOptions;
	public PanelMenu PauseMenu;
	public bool gameOver;
	public bool cutsceneInputBlock;

	/// <summary>
	/// Whether the GUI doors were already set to close when the pause began; UnPauseRoutine reopens
	/// them only when this is false, that is, only when the pause itself closed them.
	/// </summary>
	private bool _doorsClosedOnPause;
	private GameObject _setRoot;
	private RagePixelSprite _transitionOverlay;
	/// <summary>
	/// The GUI's text menu, taken from guiObjects on each set load; SetMenuText, AddMenuItem and
	/// GameplayMenuActive use it.
	/// </summary>
	private TextMenu _mainMenu;
	private TextMenu _dialogMenu;
	/// <summary>
	/// Most recent object instantiated by LoadObjectToSceneRoot; callers read it right after
	/// yielding on that coroutine, before another load replaces it.
	/// </summary>
	private GameObject _loadedGo;

	/// <summary>
	/// Maps a GameObject name to every indexed object with that name, because names can repeat in a
	/// hierarchy; filled by BuildSetListsRecurse and emptied by ClearSetLists.
	/// </summary>
	private Dictionary<string, List<GameObject>> objectList;
	private List<RagePixelSprite> spriteList;
	/// <summary>
	/// Maps each action key found in a SetTag's ActionList to the active objects carrying it, plus
	/// the extra "ALL_ACTIONS" key built in BuildSetListsRecurse.
	/// </summary>
	private Dictionary<string, List<GameObject>> actionLists;

	public float TitleCardReadTime;
	public float TimeCardReadTime;
	public float WaitBeforeMenuTime;
	public float TransitionsFadeTime;
	public float TitleCardFadeTime;
	public float TimeCardFadeTime;

	public SonyPSNDataSystem PSNDataSystem;

	/// <summary>
	/// Set by SendInput on a confirming press while the skip prompt is up; RunCutscene polls it
	/// each frame and ends the cutscene loop when it is set.
	/// </summary>
	private bool _killCutscene;

	public static float SecondsBeforePSNDataSystemTimeout;

	public int waitAudio = -1;

	/// <summary>
	/// FIFO of pending animated scrolls, consumed in order by ScrollSceneRoutine.
	/// </summary>
	private readonly Queue<ScrollObject> _scrollQueue = new Queue<ScrollObject>();

	/// <summary>
	/// Frame number of the last GameplayMenuActive call that got past the once-per-frame check;
	/// starts at -1 so the first call always passes.
	/// </summary>
	private int _lastFrameRequestPause = -1;
	
	public GlyphWidget gw
	{
		// Searches the whole scene on every read; nothing is cached.
		get { return FindObjectOfType<GlyphWidget>(); }
	}
	
	public static int Act
	{
		// The chapter is kept in Memory as a float under "$chapter", so the getter casts back to
		// int and the setter widens to float.
		get { return (int)Memory.Get("$chapter", 0f); }
		set { Memory.Set("$chapter", (float)value); }
	}

	public SetTag[] Arrows
	{
		// Returns an empty array while no GUI is loaded, so callers can iterate without a null
		// check.
		get { return guiObjects == null ? new SetTag[0] : guiObjects.arrows; }
		private set { Debug.LogException (new System.InvalidOperationException ("Cannot set Arrows. (" + value + ")")); }
	}

	public string LastActiveObjectString = string.Empty;
	public string VersionString = string.Empty;

	/// <summary>
	/// Outside options it copies Screen.fullScreen into "windowed" each frame; inside options it
	/// compares the stored flag to Screen.fullScreen and, on a mismatch, switches resolution, so a
	/// stored true asks for full screen.
	/// </summary>
	void Update()
	{
		if (!inOptions)
		{
			Memory.Set("windowed", Screen.fullScreen);
		}
		else
		{
			bool currWindowed = (bool)Memory.Get("windowed", "[Memory Value Not Defined]");
			if (currWindowed != Screen.fullScreen)
			{
				if (currWindowed)
				{
					// True picks the last entry of Screen.resolutions and full screen; false picks
					// the middle entry windowed. With seven resolutions these are indexes 6 and 3.
					Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length - 1].width, Screen.resolutions[Screen.resolutions.Length - 1].height, true);
				}
				else
				{
					Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length / 2].width, Screen.resolutions[Screen.resolutions.Length / 2].height, false);		
				}
			}
		}
	}

	/// <summary>
	/// Refreshes runInBackground from Memory, records the active-object string into Memory, flushes
	/// Memory only when no cutscene or transition is running, and, unless running in background,
	/// freezes time on pause and restores it on resume.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		Application.runInBackground = (bool)Memory.Get("runInBackground", "[Memory Value Not Defined]");

		// prep for save state
		GetActiveObjectString();
		
		if (!PlayingCutscene && !playingTransition)
		{
			// FlushToStorage returns an enumerator; a single MoveNext runs it only up to its first
			// yield, not to completion.
			Memory.FlushToStorage().MoveNext();
		}
		
		if (!Application.runInBackground)
		{
			// reset the timeScale
			if (pauseStatus)
			{
				Time.timeScale = 0;
			}
			else
			{
				Time.timeScale = 1;
			}
		}
	}

	/// <summary>
	/// Mirrors OnApplicationPause for focus: losing focus sets timeScale to 0 and regaining it sets
	/// 1, unless runInBackground is on.
	/// </summary>
	void OnApplicationFocus(bool focusStatus)
	{
		Application.runInBackground = (bool)Memory.Get("runInBackground", "[Memory Value Not Defined]");
		
		if (!Application.runInBackground)
		{
			// reset the timeScale
			if (focusStatus)
			{
				Time.timeScale = 1;
			}
			else
			{
				Time.timeScale = 0;
			}
		}
	}

	void OnApplicationQuit()
	{
		// Nothing is saved on quit while a cutscene or transition is playing.
		if (!PlayingCutscene && !playingTransition)
		{
			if (Memory.ShouldRestore)
			{
				// Restoring happens before the active-object string is captured and the flush
				// runs, so the flushed state is the restored one.
				Memory.UnlockAndRestore();
			}
			
			// prep for save state
			GetActiveObjectString();


			// make sure not to overwrite story-based options @ next game load!
			Memory.FlushToStorage(true).MoveNext();
		}
	}

	/// <summary>
	/// Returns the list stored in objectList itself, or null for an unknown name; ClearSetLists
	/// drops these lists from the dictionary, and a rebuild creates new ones.
	/// </summary>
	public List<GameObject> GetObject(string name)
	{
		if (objectList.ContainsKey(name))
		{
			return objectList[name];
		}
		
		return null;
	}
	
	public void SendInput(InputEvent inputEvent)
	{
		// During a cutscene with input not blocked, the first back, pause, tap or select starts
		// QuitCutscene, which shows the skip prompt; a later press skips, but only after the timer
		// has fallen below 2.8, so presses in the prompt's first 0.2 seconds are ignored.
		if (!cutsceneInputBlock && PlayingCutscene && (inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.PAUSE) || inputEvent.HasFlag(InputFlag.TAP) || inputEvent.HasFlag(InputFlag.SELECT)))
		{
			if (!quitCutscene)
			{
				StartCoroutine(QuitCutscene());
			}
			else if (quitCutsceneTimer < 2.8f)
			{
				_killCutscene = true;
			}
		}
	}

	/// <summary>
	/// Seconds the skip prompt stays up; QuitCutscene counts it down by frame time and puts it back
	/// to 3 when the prompt ends.
	/// </summary>
	private float quitCutsceneTimer = 3f;
	/// <summary>
	/// Sets quitCutscene so SendInput treats the next press as a confirmation, shows the
	/// "quitCutscene" object if the index has one, waits, then clears the flag and hides the
	/// object.
	/// </summary>
	private IEnumerator QuitCutscene()
	{
		quitCutscene = true;
		
		if (objectList.ContainsKey("quitCutscene"))
		{
			SetObjectActive("quitCutscene", true);
		}
		
		// The prompt ends when its three seconds run out, when a skip is confirmed, or when the
		// cutscene finishes by itself.
		while (quitCutsceneTimer > 0 && !_killCutscene && PlayingCutscene)
		{
			quitCutsceneTimer -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		quitCutsceneTimer = 3f;
		
		quitCutscene = false;
		
		if (objectList.ContainsKey("quitCutscene"))
		{
			SetObjectActive("quitCutscene", false);
		}
	}
	
	/// <summary>
	/// Adds a ScreenShaker on first use, then calls Setup on every call, because _setRoot changes
	/// with each set load.
	/// </summary>
	public ScreenShaker GetScreenShaker()
	{
		if (screenShaker == null)
		{
			screenShaker = gameObject.AddComponent<ScreenShaker>();
		}
		
		screenShaker.Setup(rootObject, _setRoot);
		
		return screenShaker;
	}
	
	public void PauseGame()
	{
		// Starts a pause only while no pause menu is assigned.
		if (PauseMenu == null)
		{
			StartCoroutine(PauseRoutine());
		}
	}
	
	/// <summary>
	/// With no set loaded it returns the last cached string; otherwise it rebuilds it from the set
	/// root and stores it in Memory under "LAST_ACTIVE_OBJECT_STRING".
	/// </summary>
	public string GetActiveObjectString()
	{
		// game object list
		if (_setRoot == null)
		{
			return LastActiveObjectString;
		}

		LastActiveObjectString = RecurseGetActiveObjectString (_setRoot, true);

		Memory.Set("LAST_ACTIVE_OBJECT_STRING", LastActiveObjectString);

		return LastActiveObjectString;
	}

	/// <summary>
	/// Builds a depth-first, comma-separated list of active object names, parent before children;
	/// an inactive object adds nothing, nor do any of its descendants. A root "Room" with active
	/// child "Door" and inactive child "Lamp" holding "Bulb" gives "Room,Door".
	/// </summary>
	private string RecurseGetActiveObjectString(GameObject obj, bool first = false)
	{

		string newString = string.Empty;
		if (obj.activeInHierarchy)
		{
			if (first)
			{
				newString = obj.name;
			}
			else
			{
				newString = ("," + obj.name);
			}

			foreach (Transform child in obj.transform)
			{
				newString += RecurseGetActiveObjectString(child.gameObject);
			}
		}

		return newString;
	}

	/// <summary>
	/// Scans every loaded object in the scene, not only the set, and keeps those active in the
	/// hierarchy; names can repeat in the result.
	/// </summary>
	public List<string> GetActiveObjects()
	{
		List<string> daList = new List<string>();
		GameObject[] daObjects = GameObject.FindObjectsOfType<GameObject>();
		foreach (GameObject go in daObjects)
		{
			if (go.activeInHierarchy)
			{
				daList.Add(go.name);
			}
		}
		return daList;
	}

	public void SplashIntro()
	{
		StartCoroutine(SplashIntroRoutine());
	}
	IEnumerator SplashIntroRoutine()
	{
		// SFX volume is forced to 1 for the intro and restored from this saved value before moving
		// on to the start screen.
		float tempVolume = AudioManager.Instance.SFXVolume;
		AudioManager.Instance.SFXVolume = 1f;
		yield return StartCoroutine(LoadObjectToSceneRoot("brivebex"));
		AudioManager.Instance.PlaySound("BrivebexLogoNoise");
		yield return new WaitForSeconds(0.1f);
		RagePixelSprite logo = _loadedGo.GetComponent<RagePixelSprite>();
		logo.PlayNamedAnimation("start");
		logo.gameObject.transform.position += new Vector3(133.05f, 33.95f, 0);
		// Waits for the logo's "start" animation to end, then two more seconds before the fade.
		while (logo.isPlaying())
		{
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForSeconds(2f);
		AudioManager.Instance.SFXVolume = tempVolume;
		FadeToStartScreen();
	}
	
	/// <summary>
	/// The start menu is loaded with no theme, input unblocked afterwards, the scene cleared and
	/// titlescreen true, which skips the Memory flush in LoadMainMenuRoutine and makes the fade-in
	/// four times longer.
	/// </summary>
	public void FadeToStartScreen()
	{
		AudioManager.Instance.StopMusic(false);
		FadeToMainMenu(LanguageManager.Localization == LocalizationCode.JP ? "JPStartMenu" : "StartMenu", false, true, true, true);
	}
	
	/// <summary>
	/// Marks paused, hides the dialog menu and blocks input, pauses voice, closes the doors unless
	/// they were already closing and waits for them plus half a second, loads the localized pause
	/// menu, opens the doors, runs the menu and unblocks input only once the menu reports it has
	/// run.
	/// </summary>
	private IEnumerator PauseRoutine()
	{
		Paused = true;
		guiObjects.dialogMenu.gameObject.SetActive(false);
		InputManager.Blocked = true;
		yield return new WaitForEndOfFrame();
		AudioManager.Instance.PauseVO();
		if (guiObjects != null)
		{
			_doorsClosedOnPause = guiObjects.doors.shouldClose;
			if (!_doorsClosedOnPause)
			{
				guiObjects.doors.Close (false);
				yield return new WaitForEndOfFrame();
				while (guiObjects.doors.Moving)
				{
					yield return new WaitForEndOfFrame();
				}
				yield return new WaitForSeconds(0.5f);
			}
		}
		if (LanguageManager.Localization == LocalizationCode.JP) 
		{
			yield return StartCoroutine(LoadObjectToSceneRoot("Menus/JPPauseMenu"));
		}
		else 
		{
			yield return StartCoroutine(LoadObjectToSceneRoot("Menus/PauseMenu"));	
		}
		PauseMenu = _loadedGo.GetComponent<PanelMenu>();
		if (guiObjects != null)
		{
			// Shifts the pause menu by the same GUI offset that LoadSetRoutine adds to the set
			// root.
			PauseMenu.transform.localPosition += new Vector3(guiObjects.offset.x, guiObjects.offset.y, 0);
			guiObjects.doors.Open (false);
			yield return new WaitForEndOfFrame();
			while (guiObjects.doors.Moving)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		PauseMenu.Run();
		// inOptions switches Update from recording the full-screen state to applying the stored
		// one while the pause menu is up.
		inOptions = true;
		while (!PauseMenu.ran)
		{
			yield return new WaitForEndOfFrame();
		}
		InputManager.Blocked = false;

	}
	
	public void UnpauseGame()
	{
		if (PauseMenu != null)
		{
			StartCoroutine(UnPauseRoutine());
		}
		else 
		{
			// With no pause menu there is nothing to tear down, so only the flag is cleared.
			Paused = false;
		}
	}
	
	/// <summary>
	/// Reverses PauseRoutine: closes the doors, pops and destroys the pause menu, reopens the doors
	/// after half a second only if the pause closed them, resumes voice, shows the dialog menu, and
	/// clears Paused and inOptions last.
	/// </summary>
	private IEnumerator UnPauseRoutine()
	{
		InputManager.Blocked = true;
		yield return new WaitForEndOfFrame();
		if (guiObjects != null)
		{
			guiObjects.doors.Close(false);
			yield return new WaitForEndOfFrame();
			while (guiObjects.doors.Moving)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		MenuManager.PopMenuIf(PauseMenu);
		if (PauseMenu != null)
		{
			Destroy(PauseMenu.gameObject);
		}
		if (guiObjects != null && !_doorsClosedOnPause)
		{
			yield return new WaitForSeconds(0.5f);
			guiObjects.doors.Open(false);
			yield return new WaitForEndOfFrame();
			while (guiObjects.doors.Moving)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		AudioManager.Instance.UnPauseVO();
		guiObjects.dialogMenu.gameObject.SetActive(true);
		InputManager.Blocked = false;
		Paused = false;
		inOptions = false;

	}
		
	protected override void Init()
	{
		// Setup waits in a coroutine because the camera's first child, used as rootObject, may not
		// exist yet.
		StartCoroutine(InitWhenReady());
	}

	/// <summary>
	/// Polls each frame until the main camera has a child, which becomes the parent for all loaded
	/// content. The three indexes are created only here, so GetObject, GetObjectsForAction and
	/// BuildSetLists must not run before this finishes.
	/// </summary>
	IEnumerator InitWhenReady()
	{	
		while (Camera.main.transform.childCount == 0)
		{
			yield return new WaitForEndOfFrame();
		}
		rootObject = Camera.main.transform.GetChild(0).gameObject;

		actionLists = new Dictionary<string, List<GameObject>>();
		objectList = new Dictionary<string, List<GameObject>>();
		spriteList = new List<RagePixelSprite>();

		// The overlay tinted by FadeOverlay sits at OverlayRoot/TransitionOverlay under the main
		// camera.
		_transitionOverlay = Camera.main.transform.FindChild("OverlayRoot").FindChild("TransitionOverlay").GetComponent<RagePixelSprite>();
		
		flipGUI = (bool)Memory.Get("flipGUI", "[Memory Value Not Defined]");
	}

	public void FadeToSplashIntro()
	{
		StartCoroutine(FadeToSplashIntroRoutine());
	}
	
	/// <summary>
	/// Stops audio coroutines and music and blocks input, fades to black, clears audio and the
	/// scene, fades back in, then starts the splash; input stays blocked until the start-screen
	/// fade that the splash ends with.
	/// </summary>
	public IEnumerator FadeToSplashIntroRoutine()
	{
		AudioManager.Instance.StopAllCoroutines();
		AudioManager.Instance.StopMusic(false);
		
		InputManager.Blocked = true;

		yield return StartCoroutine(FadeOverlay(TransitionsFadeTime));

		AudioManager.Instance.Clear();
		ClearSceneRootObjects();

		yield return StartCoroutine(FadeOverlay(TransitionsFadeTime, true));

		SplashIntro();
	}

	public void FadeToMainMenu(string menu = "MainMenu", bool playTheme = true, bool unblock = true, bool clear = true, bool titlescreen = false)
	{
		StartCoroutine(FadeToMainMenuRoutine(menu, playTheme, unblock, clear, titlescreen));
	}

	/// <summary>
	/// Blocks input and stops any cutscene skipping, fades out, optionally clears, starts the menu
	/// load, waits, fades in, resets the set menu's active region, then sets input blocking from
	/// unblock.
	/// </summary>
	public IEnumerator FadeToMainMenuRoutine(string menu, bool playTheme, bool unblock, bool clear, bool titlescreen)
	{
		InputManager.Blocked = true;

		cutsceneSkipping = false;

		yield return StartCoroutine(FadeOverlay(TransitionsFadeTime));
		
		if (clear)
		{
			ClearSceneRootObjects();
		}
		
		// LoadMainMenu runs as its own coroutine and is not awaited, so the menu loads while this
		// routine waits WaitBeforeMenuTime and fades in.
		LoadMainMenu(menu, playTheme, clear, titlescreen);
		
		yield return new WaitForSeconds(WaitBeforeMenuTime);
		
		// A title-screen fade-in lasts four times TransitionsFadeTime; with 0.5 seconds it takes
		// 2.
		yield return StartCoroutine(FadeOverlay(titlescreen ? TransitionsFadeTime * 4f : TransitionsFadeTime, true));
		
		if (setMenu != null)
		{
			setMenu.activeRegion = null;
		}

		// With unblock false, input stays blocked after the menu appears.
		InputManager.Blocked = !unblock;
		
		Paused = false;
	}
	
	public void SaveGame(SaveSlotType slotType, string saveDescriptiveName = "", Action finalizeCall = null, int saveSlot = -1)
	{
		// Standard saves display the descriptive name; every other slot type displays its file
		// name.
		string saveFilename = SaveFormat.GetNameForType(slotType, saveSlot);
		string saveText = slotType == SaveSlotType.STANDARD ? saveDescriptiveName : saveFilename;
		StartCoroutine (SaveGameRoutine (saveFilename, saveText, finalizeCall, saveSlot));
	}

	/// <summary>
	/// Waits half a second, then steps Memory.SaveGame by hand, one MoveNext per frame; Unity does
	/// not interpret the values that enumerator yields, so each of its steps takes one frame.
	/// finalizeCall runs after the last step.
	/// </summary>
	private static IEnumerator SaveGameRoutine(string saveFilename, string saveDisplayName, Action finalizeCall, int slotNum)
	{
		yield return new WaitForSeconds(0.5f);

		IEnumerator memSaveRoutine = Memory.SaveGame (saveFilename, saveDisplayName, slotNum);

		while (memSaveRoutine.MoveNext())
		{
			yield return new WaitForEndOfFrame();
		}

		if (finalizeCall != null)
		{
			finalizeCall();
		}
	}
	
	public void LoadGame(SaveSlotType slotType, int saveSlot = -1, Action betaDemoErrorCall = null, Action finalizeCall = null)
	{
		StartCoroutine(LoadGameRoutine(slotType, saveSlot, betaDemoErrorCall, finalizeCall));
	}

	/// <summary>
	/// Steps Memory.LoadGame one MoveNext per frame like SaveGameRoutine; finalizeCall is handed to
	/// Memory.LoadGame and is also invoked here after the enumerator ends.
	/// </summary>
	private static IEnumerator LoadGameRoutine(SaveSlotType slotType, int saveSlot, Action betaDemoErrorCall, Action finalizeCall)
	{
		IEnumerator memLoadRoutine = Memory.LoadGame (slotType, saveSlot, betaDemoErrorCall, finalizeCall, false);

		while (memLoadRoutine.MoveNext())
		{
			yield return new WaitForEndOfFrame();
		}

		if (finalizeCall != null)
		{
			finalizeCall();
		}
	}
	
	public void LoadMainMenu(string menu, bool playTheme, bool clear, bool fromTitlescreen)
	{
		// A null or empty name picks the main menu for the current language.
		if (string.IsNullOrEmpty(menu))
		{
			menu = LanguageManager.Localization == LocalizationCode.JP ? "JPMainMenu" : "MainMenu";
		}
				
		StartCoroutine(LoadMainMenuRoutine(menu, playTheme, clear, fromTitlescreen));
	}

	/// <summary>
	/// Flushes Memory unless coming from the title screen, optionally clears, resets audio and the
	/// music and pause blocks, plays the theme if asked, runs a pending unlock, loads the menu
	/// prefab, then writes the build flags before indexing it.
	/// </summary>
	private IEnumerator LoadMainMenuRoutine(string menu, bool playTheme, bool clear, bool fromTitlescreen)
	{
		if (!fromTitlescreen) 
		{
			Memory.FlushToStorage().MoveNext();
		}

		if (clear)
		{
			ClearSceneRootObjects();
		}

		AudioManager.Instance.Clear();
		
		Memory.Set("$block_music", false);
		Memory.Set("$block_pause", false);
		
		if (playTheme)
		{
			// play title screen Theme here
			AudioManager.Instance.playMusic("2064", 0.8f, 1f, false, false, true, true, false);
		}

		// "$block_unlock" is a one-shot: it is cleared before UnlockAndRestore runs.
		if ((bool) Memory.Get ("$block_unlock", false)) 
		{
			Memory.Set("$block_unlock", false);
			Memory.UnlockAndRestore ();
		}

		yield return StartCoroutine(LoadObjectToSceneRoot("Menus/" + menu));

		Memory.Set("$demo", Demo);
		Memory.Set("$beta", Beta);
		Memory.Set("$expodemo", ExpoDemo);
		Memory.Set("$warp_enabled", WarpEnabled);
		Memory.Set ("$use_warp", false);
		// The menu's conditional parts (its warp button) follow the flags just set.
		BuildSetLists(_loadedGo);
	}
	
	/// <summary>
	/// Blocks input and zeroes the navigation scroll bounds; an animated scroll is queued, while an
	/// instant one moves the set root at once and runs the same follow-up steps the routine runs
	/// after each scroll.
	/// </summary>
	public void ScrollScene(Vector2 scroll, bool instant = false, float time = 1)
	{
		InputManager.Blocked = true;

		// reset navigation values
		guiObjects.navigation.SetScrollValues(0,0,0,0);
		
		if (!instant)
		{
			ScrollObject newScroll = new ScrollObject();
			newScroll.Scroll = scroll;
			newScroll.Time = time;
			
			_scrollQueue.Enqueue(newScroll);
			
			// A routine already running will dequeue the new entry itself, so only one routine
			// runs at a time.
			if (!_scrolling)
			{
				StartCoroutine(ScrollSceneRoutine());
			}
		}
		else
		{
			_setRoot.transform.position += new Vector3(scroll.x, scroll.y);
			
			InputManager.Blocked = false;
			
			SetScrollMemory();
			RefreshSetMenu();
			
			CheckScrollComplete();
			CheckScrollValues();
		}
	}

	/// <summary>
	/// Triggers "scrollComplete" only on tagged objects inside the set menu's active region.
	/// </summary>
	private void CheckScrollComplete()
	{
		List<GameObject> localList = GetObjectsForAction("scrollComplete");
		foreach (GameObject go in localList)
		{
			if (setMenu.InActiveRegion(go))
			{
				go.GetComponent<SetTag>().Trigger("scrollComplete");
			}
		}
	}

	/// <summary>
	/// Unless "scrollMemoryLocked" is set, stores the set root's position relative to the GUI
	/// offset. With local position (130, 40) and offset (10, 40) it stores currX 120 and currY 0. A
	/// zero offset only sets "scrollSet" false, leaving the other keys as they were.
	/// </summary>
	private void SetScrollMemory()
	{
		if (!(bool)Memory.Get("scrollMemoryLocked", "[Memory Value Not Defined]"))
		{
			if (_setRoot.transform.localPosition.x - guiObjects.offset.x != 0 || _setRoot.transform.localPosition.y - guiObjects.offset.y != 0)
			{
				Memory.Set("scrollSet", true);
				Memory.Set("$scrollSet", true);
				Memory.Set("currX", _setRoot.transform.localPosition.x - guiObjects.offset.x);
				Memory.Set("currY", _setRoot.transform.localPosition.y - guiObjects.offset.y);
				Memory.Set("$currX", _setRoot.transform.localPosition.x - guiObjects.offset.x);
				Memory.Set("$currY", _setRoot.transform.localPosition.y - guiObjects.offset.y);
			}
			else
			{
				Memory.Set("scrollSet", false);
			}
		}
	}

	/// <summary>
	/// For each queued entry, interpolates linearly from the current local position to the target
	/// over the entry's time, one step per frame, then snaps to the exact target and refreshes
	/// scroll memory, indexes and scroll triggers.
	/// </summary>
	private IEnumerator ScrollSceneRoutine()
	{
		_scrolling = true;
		while (_scrollQueue.Count > 0)
		{
			ScrollObject so = _scrollQueue.Dequeue();
			Vector3 currPos = _setRoot.transform.localPosition;
			Vector3 newPos = currPos + new Vector3(so.Scroll.x, so.Scroll.y);
			float bucket = 0;
			// A time of zero or less skips the loop and jumps straight to the target, so the
			// division below never sees zero.
			while (bucket < so.Time)
			{
				// Clamping makes the last step land exactly on so.Time, giving a ratio of 1.
				bucket = Mathf.Clamp(bucket + Time.deltaTime, 0, so.Time);

				Vector3 targetVector = Vector3.Lerp(currPos, newPos, bucket / so.Time);
				// The (int) casts truncate toward zero: moving x from 0 to -100 over one second
				// gives -33 at a third of a second, not -34.
				targetVector = new Vector3((int)targetVector.x, (int)targetVector.y, (int)targetVector.z);

				_setRoot.transform.localPosition = targetVector;
				
				yield return new WaitForEndOfFrame();
			}

			// final
			_setRoot.transform.localPosition = newPos;
			
			SetScrollMemory();
			// Rebuilds the indexes after every queued scroll, passing fromScroll to the set menu's
			// reload.
			RefreshSetMenu(true);
			CheckScrollComplete();
			CheckScrollValues();
		}
		
		// Input is released only after the whole queue has drained.
		InputManager.Blocked = false;
		
		_scrolling = false;
	}
	
	/// <summary>
	/// Destroy is deferred to the end of the frame, so destroyed children remain under rootObject
	/// during the current frame. A SetMenu created by SetMenuMode is parented to rootObject and is
	/// destroyed here too.
	/// </summary>
	protected void ClearSceneRootObjects()
	{
		AudioManager.Instance.Clear();
		AnimationManager.Instance.Clear ();
		foreach (Transform child in rootObject.transform)
		{
			Destroy(child.gameObject);
		}
	}
	
	public void LoadMap()
	{
		// The map is disabled in the expo demo; otherwise input is blocked until LoadMapRoutine
		// ends.
		if (ExpoDemo)
		{
			return;
		}
		
		InputManager.Blocked = true;
		
		StartCoroutine(LoadMapRoutine());
	}
	
	public void LoadWarp()
	{
		StartCoroutine(LoadWarpRoutine());
	}

	public void FadeOutAndInForMainMenu()
	{
		StartCoroutine(FadeOutAndIn());

		IEnumerator FadeOutAndIn()
		{
			yield return StartCoroutine(FadeOverlay(TransitionsFadeTime));
			yield return StartCoroutine(FadeOverlay(TransitionsFadeTime, true));
		}
	}

	/// <summary>
	/// Sets the overlay's black alpha each frame, rising from 0 to 1 when fading out or falling
	/// from 1 to 0 when fading in, then sets the exact end value. With a time of 0.5 and 0.2
	/// elapsed, alpha is 0.4 going out and 0.6 coming in. A time of zero or less goes straight to
	/// the end value; without an overlay nothing happens.
	/// </summary>
	private IEnumerator FadeOverlay(float transitionTime, bool fadeIn = false)
	{
		int steps = 0;

		if (_transitionOverlay != null)
		{
			float bucket = 0;
			while (bucket < transitionTime)
			{
				float timeVal = bucket / transitionTime;
				if (steps > 0)
				{
					// When steps is positive, alpha moves in steps: with 4 steps, 0.6 becomes
					// (int)2.4 / 4 = 0.5.
					timeVal = (int)(timeVal * steps) / (float)steps;
				}

				if (fadeIn)
				{
					timeVal = 1 - timeVal;
				}

				_transitionOverlay.SetTintColor(new Color(0, 0, 0, timeVal));

				yield return new WaitForEndOfFrame();

				bucket += Time.deltaTime;
			}
			_transitionOverlay.SetTintColor(new Color(0, 0, 0, fadeIn ? 0 : 1));
		}
	}

	public void LoadTitleCardThenSet(string set, string music = null, float musicVolume = 0f)
	{
		// Passes no title card, so the routine picks one from the current Act.
		StartCoroutine(LoadTitleCardThenSetRoutine(set, music, musicVolume, null));
	}


	/// <summary>
	/// Waits for other transitions, then holds playingTransition and blocks input, waits out any
	/// act advance, records the set change in Memory, fades out over four card fade times, stops
	/// the music and clears the scene, shows the card with its jingle, waits for jingle and card,
	/// then starts the set load.
	/// </summary>
	IEnumerator LoadTitleCardThenSetRoutine(string set, string music = null, float musicVolume = 0, string titleCard = null)
	{

		while (playingTransition)
		{
			yield return new WaitForEndOfFrame();
		}

		playingTransition = true;
		InputManager.Blocked = true;

		while (advancingAct)
		{
			yield return new WaitForEndOfFrame();
		}

		// Clears the per-set profile, music, node and dialog keys, as LoadSetRoutine does.
		Memory.Set("lastSet", (string)Memory.Get("currentSet", "[Memory Value Not Defined]"));
		Memory.Set("currentSet", set);
		Memory.Set("currProfile", string.Empty);
		Memory.Set("currMusic", string.Empty);
		Memory.Set("currNode", string.Empty);
		Memory.Set("currDialog", string.Empty);
		
		if (titleCard == null)
		{
			titleCard = Utils.ActNameFromInt (Act);
		}
		
		yield return StartCoroutine(FadeOverlay(4 * TitleCardFadeTime));
		AudioManager.Instance.FadeOutAllAudio(1f);
		
		AudioManager.Instance.playMusic(null, 1f, 1f, false, false, false, false, false);
		
		// Added delay to allow instruments to fade out completely.
		yield return new WaitForSeconds(1.5f);
		
		ClearSceneRootObjects();
		
		yield return StartCoroutine(LoadObjectToSceneRoot("TitleCards/" + titleCard));
		GameObject card = _loadedGo;
		TitleCard cardComponent = _loadedGo.GetComponent<TitleCard>();
		BuildSetLists(card);
		yield return new WaitForSeconds(WaitBeforeMenuTime);
		
		string clipName = "Transition Jingle";
		float clipDelay = 0;
		// A card with its own clip replaces the default jingle and supplies its delay.
		if (cardComponent != null && cardComponent.clip != null)
		{
			clipName = cardComponent.clip.name;
			clipDelay = cardComponent.clipDelay;
		}
		
		// The jingle plays at volume 1 without music and at 0 when music is given.
		int loadClip = AudioManager.Instance.PlaySound(clipName, (music == null ? 1f : 0), delay: clipDelay);
		
		if (music != null)
		{
			AudioManager.Instance.playMusic(music, musicVolume, 1f, false, false, false, true, true);
		}
		
		yield return StartCoroutine(FadeOverlay(4 * TitleCardFadeTime, true));
		
		if (setMenu != null)
		{
			setMenu.activeRegion = null;
		}
		
		while (AudioManager.Instance.clipIsPlaying(loadClip))
		{
			yield return 0;
		}
		if (cardComponent != null)
		{
			while (!cardComponent.Finished)
			{
				yield return 0;
			}
		}
		yield return new WaitForSeconds(WaitBeforeMenuTime);

		// The set load is not awaited. It first yields because playingTransition is still true;
		// for Acts 0 and 8 the time card below claims playingTransition again within the same
		// frame, so the set loads only after the time card ends.
		StartCoroutine(LoadSetRoutine (set, false, true, null, null, 0, 0, string.Empty, string.Empty, string.Empty, true));

		playingTransition = false;

		if (Act == 0)
		{
			yield return StartCoroutine(ShowTimeCardRoutine("20_sunset_night"));
		} 
		else if  (Act == 8)
		{
			yield return StartCoroutine(ShowTimeCardRoutine("christmasday"));			
		}
	}
	
	/// <summary>
	/// Turns warp on, points currentSet at SunsetApartment, loads default options only when no
	/// chapter is stored, loads the date, shows the map, then plays title music.
	/// </summary>
	public IEnumerator LoadWarpRoutine()
	{
		InputManager.Blocked = true;
		Memory.Set("$use_warp", true);
		Memory.Set("currentSet", "SunsetApartment");
		
		if (Memory.Get("$chapter", "[Memory Value Not Defined]") == Memory.UNDEFINED)
		{
			yield return StartCoroutine(LoadDefaultOptions());
		}
		
		yield return StartCoroutine(LoadDate());
		
		yield return StartCoroutine(LoadMapRoutine());
		AudioManager.Instance.playMusic("TitleScreen", 0.8f, 1f, false, false, true, false, false);
	}

	/// <summary>
	/// Fades out, clears, loads the localized overworld map, indexes it, builds the map, fades in,
	/// and releases the input that LoadMap blocked.
	/// </summary>
	public IEnumerator LoadMapRoutine()
	{
		yield return StartCoroutine(FadeOverlay(TransitionsFadeTime));
		
		ClearSceneRootObjects();
		
		yield return StartCoroutine(LoadObjectToSceneRoot(LanguageManager.Localization == LocalizationCode.JP ? "JPOverworldMap" : "OverworldMap"));
		GameObject map = _loadedGo;
		BuildSetLists(map);
		map.GetComponent<MapMenu>().BuildMap(true);
		
		yield return StartCoroutine(FadeOverlay(TransitionsFadeTime, true));
		
		InputManager.Blocked = false;
	}

	public void SetHighlightColor(Color color)
	{
		setMenu.highlightColor = color;
	}
	
	public void SetMenuText(string text)
	{
		// The text is applied at the end of the current frame, not at once.
		StartCoroutine(SetMenuTextNextFrame(text));
	}

	public void AddMenuItem(string text)
	{
		// Appends the item on a new line to the menu's current text, or uses it alone when the
		// menu is empty.
		if (!string.IsNullOrEmpty(_mainMenu.textOptions))
		{
			StartCoroutine(SetMenuTextNextFrame(_mainMenu.textOptions + "\n" + text));
		}
		else 
		{
			StartCoroutine(SetMenuTextNextFrame(text));	
		}
	}
	
	private IEnumerator SetMenuTextNextFrame(string text)
	{
		yield return new WaitForEndOfFrame();
		_mainMenu.SetMenuText(text);
	}
	
	public void SetDefaultMenuText()
	{
		// The map entry is included only when "$show_rom" is true; the items and menu entries
		// always are. The markup in these strings is read by the text menu.
		SetMenuText(((bool)Memory.Get("$show_rom", "[Memory Value Not Defined]") ? "@MAP@" +
		            "<playSound name=PhonePickup persist><sendMessage target=SceneManager message=LoadMap>" +
		            "\n" : string.Empty) + "@ITEMS@<sendMessage target=SceneManager message=LoadInventory><deselect>\n" +
		            "@MENU@<pause>");
		Memory.Set("currTextMenu", string.Empty);
		setMenu.interactions = new string[] {"look", "item", "use", "talk"};
	}

	/// <summary>
	/// Clears dialog text if a GUI exists, clears menus and, unless told not to, scene locals,
	/// resets "scrollSet" and marks the game started before the coroutine runs.
	/// </summary>
	public void LoadSet(string set, bool fromTitleCard = false, bool clearLocals = true, System.Action onTransition = null, System.Action onComplete = null, float x = 0, float y = 0, string setupPath = "", string setupNode = "", string additionalSetup = "", bool skipFadeOut = false)
	{
		if (guiObjects != null)
		{
			DialogManager.Instance.dialogTypewriter.ClearText();
		}
		
		MenuManager.ClearMenus();
		if (clearLocals)
		{
			Memory.ClearSceneLocals();
		}
		Memory.Set("scrollSet", false);
		Memory.Set ("started_game", true);
		StartCoroutine(LoadSetRoutine(set, fromTitleCard, clearLocals, onTransition, onComplete, x, y, setupPath, setupNode, additionalSetup, skipFadeOut));
	}

	/// <summary>
	/// Waits for transitions and act advances, blocks input, fades out unless skipped, clears
	/// audio, scene and indexes, loads the GUI and the set, records the set in Memory, wires the
	/// set and text menus, runs the set's setup file, calls onTransition, flushes, fades in, then
	/// calls onComplete or unblocks input.
	/// </summary>
	IEnumerator LoadSetRoutine(string set, bool titleCardFade = false, bool clearLocals = true, System.Action onTransition = null, System.Action onComplete = null, float x = 0, float y = 0, string setupPath = "", string setupNode = "", string additionalSetup = "", bool skipFadeOut = false)
	{
		while (playingTransition)
		{
			yield return new WaitForEndOfFrame();
		}

		while (advancingAct)
		{
			yield return new WaitForEndOfFrame();
		}

		InputManager.Blocked = true;

		if (!skipFadeOut)
		{
			yield return StartCoroutine(FadeOverlay(titleCardFade ? TitleCardFadeTime : TransitionsFadeTime));
		}

		AudioManager.Instance.Clear();
		ClearSceneRootObjects();
		
		ClearSetLists();
		
		Paused = false;
		
		DialogManager.Instance.ClearAssetCache();
		
		// Re-read so the GUI side matches the current option.
		flipGUI = (bool)Memory.Get("flipGUI", "[Memory Value Not Defined]");

		if (LanguageManager.Localization == LocalizationCode.JP) 
		{
			yield return StartCoroutine(LoadObjectToSceneRoot(flipGUI ? "GUIs/JPGUIRight" : "GUIs/JPGUILeft"));
		}
		else 
		{
			yield return StartCoroutine(LoadObjectToSceneRoot(flipGUI ? "GUIs/DefaultGUIRight" : "GUIs/DefaultGUILeft"));
		}

		GameObject gui = _loadedGo;
		// guiObjects is replaced on every set load, and the cached GUI references below are
		// refreshed from it.
		guiObjects = gui.GetComponent<GUIObjects>();

		_mainMenu = guiObjects.textMenu;
		profileBox = guiObjects.profileBox;
		keyboard = guiObjects.keyboard;
		JPKeyboard = guiObjects.JPKeyboard;
		sidebar = guiObjects.sidebar;
		inventoryPopup = guiObjects.inventoryPopup;
		inventoryMenu = guiObjects.inventoryMenu;
		
		TargetManager.Instance.Clear(false);
		
		yield return StartCoroutine(LoadObjectToSceneRoot("Sets/" + set));
		
		_setRoot = _loadedGo;
		
		// The set root is placed at (x, y) plus the GUI offset; only a nonzero (x, y) is recorded
		// through SetScrollMemory.
		_setRoot.transform.position += new Vector3(x + guiObjects.offset.x, y + guiObjects.offset.y);
		if (x != 0 || y != 0)
		{
			SetScrollMemory();
		}
		
		Memory.Set("lastSet", (string)Memory.Get("currentSet", "[Memory Value Not Defined]"));
		Memory.Set("currentSet", set);
		Memory.Set("$currentSet", set);
		Memory.Set("currProfile", string.Empty);
		Memory.Set("currMusic", string.Empty);
		Memory.Set("currNode", string.Empty);
		Memory.Set("currDialog", string.Empty);
		AnimationManager.Instance.Clear ();
		
		// If ClearSceneRootObjects destroyed a SetMenu made by SetMenuMode, this call creates a
		// new one before setMenu is used below.
		SetMenuMode(string.Empty, false);
		setMenu.ClearLinks();
		setMenu.activeRegion = guiObjects.activeRegion;
		setMenu.confirmSound = "text";
		setMenu.toggleSound = "toggle";
		
		// With the default layout, right or down from the set menu moves to the text menu and left
		// or up moves back; flipGUI mirrors both pairs.
		setMenu.LinkMenu(_mainMenu, flipGUI ? InputFlag.LEFT : InputFlag.RIGHT);
		setMenu.LinkMenu(_mainMenu, flipGUI ? InputFlag.UP : InputFlag.DOWN);
		
		_mainMenu.LinkMenu(setMenu, flipGUI ? InputFlag.RIGHT : InputFlag.LEFT);
		_mainMenu.LinkMenu(setMenu, flipGUI ? InputFlag.DOWN : InputFlag.UP);
		
		setMenu.highlightColor = Color.white;
		
		BuildSetLists(_setRoot);
		
		setMenu.useInteractionMenu = true;

		// Runs again after the indexes are built, so the set menu is rebuilt from the new set's
		// tags.
		SetMenuMode(string.Empty, false);
		SetDefaultMenuText();
		
		CheckScrollValues();

		// Each set's setup file is looked up per language under Dialogs.
		string dialogFileName = "Dialogs/" + LanguageManager.LocalizationString + "/" + set + "/setup";
		ResourceRequest taRequest = Resources.LoadAsync<TextAsset>(dialogFileName);

		while (!taRequest.isDone)
		{	
			yield return new WaitForEndOfFrame();
		}

		TextAsset ta = taRequest.asset as TextAsset;

		if (ta != null)
		{

			Tale setupTale = Tale.ParseTaleFile(ta.text);
			TalePointer setupTalePointer = setupTale.CreatePointer("Root");
			// The Root passage's logic plus additionalSetup is parsed through a Typewriter on this
			// object, which is added if missing and kept.
			string toParse = setupTalePointer.GetCurrentPassage().RunLogic() + additionalSetup;
			
			Typewriter temp = gameObject.GetComponent<Typewriter>();
			if (temp == null)
			{
				temp = gameObject.AddComponent<Typewriter>();
			}
			temp.ParseBlock(toParse);
		
			if (setupTalePointer.ContainsNode("Setup"))
			{
				DialogManager.Instance.LoadDialog(set + "/setup", "Setup", clearLocals, null, true);
				
				bool setupFinished = false;
				// Replaces any earlier finish callback on the dialog typewriter and waits for it
				// before continuing.
				DialogManager.Instance.dialogTypewriter.onFinishCallback = () => {setupFinished = true;};
				while (!setupFinished)
				{
					yield return new WaitForEndOfFrame();
				}
			}
		
			// The set's Descriptive node runs only when setupPath or setupNode is empty; both must
			// be non-empty to use the given dialog instead.
			if (string.IsNullOrEmpty(setupPath) || string.IsNullOrEmpty(setupNode))
			{
				if (setupTalePointer.ContainsNode("Descriptive"))
				{
					DialogManager.Instance.LoadDialog(set + "/setup", "Descriptive", clearLocals, null, true);
				}
			}
			else 
			{
				DialogManager.Instance.LoadDialog(setupPath, setupNode, clearLocals, null, true);
			}
		}
		
		if (onTransition != null)
		{
			onTransition();
		}
		
		yield return new WaitForSeconds(0.2f);
		// Flushes only the first step of the Memory save, after a 0.2-second wait.
		Memory.FlushToStorage().MoveNext();
		
		yield return StartCoroutine(FadeOverlay(titleCardFade ? TitleCardFadeTime : TransitionsFadeTime, true));
		
		// When onComplete is given, this routine leaves input blocked and onComplete takes over.
		if (onComplete != null)
		{
			onComplete();
		}
		else
		{
			InputManager.Blocked = false;
		}
		
		Paused = false;
	}
	
	public void LoadInventory()
	{
		// Menu sounds are reset each time before the inventory is created.
		inventoryMenu.confirmSound = "text";
		inventoryMenu.toggleSound = "toggle";
		inventoryMenu.Create();
	}

	public void LoadInventoryWithSetTag(SetTag setTag)
	{
		inventoryMenu.confirmSound = "text";
		inventoryMenu.toggleSound = "toggle";
		inventoryMenu.Create(setTag);
	}
	
	/// <summary>
	/// Normalizes backslashes, loads the prefab asynchronously, instantiates it, strips "(Clone)"
	/// from its name, offsets it by the root's position and parents it under the root. A path with
	/// no GameObject asset leaves prefab null, and Unity's Instantiate throws on null.
	/// </summary>
	public IEnumerator LoadObjectToSceneRoot(string path)
	{
		path = path.Replace("\\", "/");
		ResourceRequest request = Resources.LoadAsync<GameObject>(path);
		while (!request.isDone)
		{
			yield return new WaitForEndOfFrame();
		}
		
		GameObject prefab = request.asset as GameObject;
		
		_loadedGo = Instantiate(prefab) as GameObject;
		_loadedGo.name = _loadedGo.name.Replace("(Clone)", string.Empty);
		_loadedGo.transform.position += rootObject.transform.position;
		_loadedGo.transform.parent = rootObject.transform;
		// Floor rounds negatives down: a local position of (12.7, -3.2, 0) becomes (12, -4, 0).
		_loadedGo.transform.localPosition = new Vector3(Mathf.Floor(_loadedGo.transform.localPosition.x), Mathf.Floor(_loadedGo.transform.localPosition.y), Mathf.Floor(_loadedGo.transform.localPosition.z));
	}
	
	/// <summary>
	/// Empties the three indexes; every full rebuild (RebuildSetLists, LoadSetRoutine, RunCutscene)
	/// calls this before BuildSetLists, since BuildSetLists only adds.
	/// </summary>
	private void ClearSetLists()
	{
		objectList.Clear();
		actionLists.Clear();
		spriteList.Clear();
	}
	
	/// <summary>
	/// Records the root's name in activeObjects, sets "PREVIEW_FROM_MENU" in Memory around the walk
	/// when fromMenu is true, and then passes the sprite list and name index to AnimationManager
	/// and AudioManager.
	/// </summary>
	public void BuildSetLists(GameObject root, bool fromMenu = false, List<string> activeObjects = null)
	{
		if (activeObjects != null && !activeObjects.Contains(root.name))
		{
			activeObjects.Add(root.name);
		}
		
		if (fromMenu)
		{
			Memory.Set("PREVIEW_FROM_MENU", true, false, false);
		}
		
		BuildSetListsRecurse(root, fromMenu, activeObjects);
		
		if (fromMenu)
		{
			Memory.Set("PREVIEW_FROM_MENU", false, false, false);
		}
		
		AnimationManager.Instance.SetSprites(spriteList);
		AudioManager.Instance.SetObjects(objectList);
	}
	
	/// <summary>
	/// Given activeObjects, an object is active only if its name is listed, overridden by any
	/// "PREVIEW_FROM_MENU" conditional's result; otherwise each SetOnConditional checks itself.
	/// Children are handled before their parent is indexed.
	/// </summary>
	private void BuildSetListsRecurse(GameObject root, bool fromMenu = false, List<string> activeObjects = null)
	{
		if (null == root)
		{
			return;
		}
		
		if (activeObjects != null)
		{
			root.gameObject.SetActive(activeObjects.Contains(root.name));

			SetOnConditional[] localSOC = root.GetComponents<SetOnConditional>();
			foreach (SetOnConditional soc in localSOC)
			{
				foreach (SetOnConditional.ConditionalItem ci in soc.Conditionals)
				{
					if (ci.variable.Equals("PREVIEW_FROM_MENU"))
					{
						root.gameObject.SetActive(ci.EvaluatesTo());
					}
				}
			}
		}
		else
		{
			SetOnConditional[] localSOC = root.GetComponents<SetOnConditional>();
			foreach (SetOnConditional s in localSOC)
			{
				s.Check();
			}
		}

		foreach (Transform child in root.transform)
		{
			
			BuildSetListsRecurse(child.gameObject, fromMenu, activeObjects);
			
			if (fromMenu)
			{
				// Preview copies are renamed after their own subtree is walked; "Door" becomes
				// "Door(PREVIEW_FROM_MENU)", and nothing from a preview walk enters the indexes.
				child.gameObject.name += "(PREVIEW_FROM_MENU)";
			}
		}
		
		if (fromMenu)
		{
			return;
		}
		
		if (!objectList.ContainsKey(root.name))
		{
			objectList.Add(root.name, new List<GameObject>());
		}
		objectList[root.name].Add(root);
		
		RagePixelSprite spriteComponent = root.GetComponent<RagePixelSprite>();
		if (spriteComponent != null)
		{
			spriteList.Add(spriteComponent);
		}
		
		SetTag tagComponent = root.GetComponent<SetTag>();
		// Only tags active in the hierarchy enter actionLists; inactive tagged objects are still
		// in objectList.
		if (tagComponent != null && root.activeInHierarchy)
		{
			foreach (string key in tagComponent.ActionList.Keys)
			{
				if (!actionLists.ContainsKey(key))
				{
					actionLists.Add(key, new List<GameObject>());
				}
				actionLists[key].Add(root);
			}
			if (!actionLists.ContainsKey("ALL_ACTIONS"))
			{
				actionLists.Add("ALL_ACTIONS", new List<GameObject>());
			}

			// A tag joins ALL_ACTIONS if it has more than one action or none of the three passive
			// ones. {"look"} joins, {"automatic"} does not, {"automatic", "look"} does, and an
			// empty ActionList also joins.
			if (tagComponent.ActionList.Keys.Count > 1 ||
				(!tagComponent.ActionList.ContainsKey("scrollComplete") &&
				 !tagComponent.ActionList.ContainsKey("automatic") &&
				 !tagComponent.ActionList.ContainsKey("setScrolling"))
				)
			{
				actionLists["ALL_ACTIONS"].Add(root);
			}
			
			if (!fromMenu)
			{
				tagComponent.CheckAutomatic();
			}
		}
	}
	
	/// <summary>
	/// Applies every "setScrolling" tag's scroll bounds, with no active-region filter, unlike
	/// CheckScrollComplete.
	/// </summary>
	private void CheckScrollValues()
	{
		// check for setScrolling
		List<GameObject> localList = GetObjectsForAction("setScrolling");
		foreach (GameObject go in localList)
		{
			go.GetComponent<SetTag>().SetScroll();
		}
	}
	
	/// <summary>
	/// Empties and rebuilds the indexes from the set root, then reloads the set menu with the
	/// scroll flag.
	/// </summary>
	private void RebuildSetLists(bool fromScroll = false)
	{

		ClearSetLists();
		
		BuildSetLists(_setRoot);

		setMenu.Reload (fromScroll);
	}
	
	public void PushSetMenu()
	{
		SetMenuMode(string.Empty, false);
	}
	
	/// <summary>
	/// Returns one entry per indexed object with the name, null where an object has no sprite, or
	/// null for an unknown name.
	/// </summary>
	private List<RagePixelSprite> GetSpriteObject(string name)
	{
		if (objectList.ContainsKey(name))
		{
			List<RagePixelSprite> returnList = new List<RagePixelSprite>();
			List<GameObject> localList = objectList[name];
			foreach (GameObject go in localList)
			{
				returnList.Add(go.GetComponent<RagePixelSprite>());
			}
			return returnList;
		}
		
		return null;
	}
	
	/// <summary>
	/// An unknown action gives a new empty list, so callers can iterate without a null check; a
	/// known one returns the stored list.
	/// </summary>
	public List<GameObject> GetObjectsForAction(string action)
	{
		if (actionLists.ContainsKey(action))
		{
			return actionLists[action];
		}
		
		return new List<GameObject>();
	}

	public void LoadDialog(string dialogFileName, string node, string prepend = null, bool pushMenu = true, bool noUpdate = false, bool rollover = false)
	{
		DialogManager dm = DialogManager.Instance;

		// Always passes true as the third argument.
		dm.LoadDialog(dialogFileName, node, true, prepend, pushMenu, noUpdate, rollover);
	}

	/// <summary>
	/// Clears the inventory unless coming from it and keeps the current highlight colour, white
	/// when no set menu exists yet, with showInfo off.
	/// </summary>
	public bool SetMenuMode(string tag, bool fromInventory = false, bool push = true, bool useInteractionMenu = false)
	{
		if (!fromInventory)
		{
			inventoryMenu.Clear();
		}
		
		return SetMenuMode(tag, setMenu == null ? Color.white : setMenu.highlightColor, false, push, useInteractionMenu);
	}
	
	public void NewGame()
	{
		if (ExpoDemo)
		{
			StartCoroutine(ExpoDemoRoutine());
		}
		else
		{
			StartCoroutine(NewGameRoutine());
		}
	}

	public void ENNewGame()
	{
		// The EN and JP entries set the language first and then follow NewGame.
		LanguageManager.Localization = LocalizationCode.EN;
		if (ExpoDemo)
		{
			StartCoroutine(ExpoDemoRoutine());
		}
		else
		{
			StartCoroutine(NewGameRoutine());
		}
	}

	public void JPNewGame()
	{
		LanguageManager.Localization = LocalizationCode.JP;
		if (ExpoDemo)
		{
			StartCoroutine(ExpoDemoRoutine());
		}
		else
		{
			StartCoroutine(NewGameRoutine());
		}
	}
	
	/// <summary>
	/// Clears Memory, loads the act-2 options, plays the opening cutscene and loads Genus directly
	/// with no title card, marking the game started only after the set load returns.
	/// </summary>
	private IEnumerator ExpoDemoRoutine()
	{
		InputManager.Blocked = true;
		
		Memory.ClearAll(false);
		Memory.Set("$expodemo", ExpoDemo, false, false);
		yield return StartCoroutine(LoadExpoDemoOptions(2));
		Memory.Set("currentSet", "Genus");
		yield return StartCoroutine(RunCutscene("opening"));

		yield return StartCoroutine(LoadSetRoutine("Genus"));
		
		Memory.Set ("started_game", true);
	}
	
	/// <summary>
	/// Clears Memory, loads default options and the date, plays the opening cutscene, then the
	/// title card. Its set load is not awaited, so the flags below are written before the set has
	/// finished loading.
	/// </summary>
	private IEnumerator NewGameRoutine()
	{
		
		InputManager.Blocked = true;
		
		Memory.ClearAll(false);
		
		yield return StartCoroutine(LoadDefaultOptions());
		
		yield return StartCoroutine(LoadDate());
		
		Memory.Set("currentSet", "SunsetApartment");
		
		Memory.Set("completed_demo", false);
		
		yield return StartCoroutine(RunCutscene("opening"));

		yield return StartCoroutine(LoadTitleCardThenSetRoutine("SunsetApartment"));
		Memory.Set ("started_game", true);
		Memory.Set("$achPersist_ironman_failed", false);
	}

	public void StartEX()
	{
		InputManager.Blocked = true;
		StartCoroutine(ExRoutine());
	}

	/// <summary>
	/// Loads defaults if no game was started, advances acts until Act reaches 6 (from Act 3 that is
	/// three advances), loads the Endless setup and the date, reloads the option files when the
	/// stored version is older or the language changed, then shows the Endless title card.
	/// </summary>
	private IEnumerator ExRoutine()
	{
		Memory.Set ("$use_warp", false);
		if (!(bool)Memory.Get ("started_game", "[Memory Value Not Defined]"))
		{
			yield return StartCoroutine(LoadDefaultOptions());	
		}
		while (Act < 6)
		{
			yield return StartCoroutine(AdvanceActRoutine());
		}
		yield return StartCoroutine(LoadAndParse("Setup/default", "Endless"));
		yield return StartCoroutine(LoadDate());
		if((int)Memory.Get("version", "[Memory Value Not Defined]") < SceneManager.Instance.VersionValue || (bool)Memory.Get("changedLanguage",false))
		{
			Memory.Set("changedLanguage",false);
			// update true skips the default file, and act -1 reloads the six other option files
			// and the version.
			yield return StartCoroutine(LoadDefaultOptions(-1, true));
		}
		Memory.Set("currentSet", "SunsetApartment");
		yield return StartCoroutine(LoadTitleCardThenSetRoutine("SunsetApartment", null, 0f, "Endless"));
		Memory.Set ("started_game", true);
	}
	
	public void StartCreditsEXSkip()
	{
		InputManager.Blocked = true;
		cutsceneSkipping = false;
		StartCoroutine(CreditsEXSkip());
	}
	
	/// <summary>
	/// Advances one act, then shows the Endless title card for SunsetApartment.
	/// </summary>
	private IEnumerator CreditsEXSkip()
	{
		yield return StartCoroutine(AdvanceActRoutine());
		Memory.Set("currentSet", "SunsetApartment");
		yield return StartCoroutine(LoadTitleCardThenSetRoutine("SunsetApartment", null, 0f, "Endless"));
	}
	
	/// <summary>
	/// True while QuitCutscene's prompt is running.
	/// </summary>
	private bool quitCutscene;
	/// <summary>
	/// True from the cutscene dialog's start until its finish callback or a confirmed skip.
	/// </summary>
	public bool PlayingCutscene { get; private set; }
	public void LaunchCutscene(string cutscenePath, Action callback = null)
	{
		StartCoroutine(LaunchCutsceneRoutine(cutscenePath, callback));
	}
	private IEnumerator LaunchCutsceneRoutine(string cutscenePath, Action callback)
	{	
		yield return StartCoroutine(RunCutscene(cutscenePath));

		if (callback != null)
		{
			callback();
		}
	}
	
	/// <summary>
	/// A game-over cutscene unblocks input and clears gameOver; otherwise input is blocked. Then it
	/// fades, clears everything, loads the cutscene's reference prefab and objects, the cutscene
	/// GUI and setup, fades in and plays the dialog until it ends or is skipped.
	/// </summary>
	private IEnumerator RunCutscene(string cutscenePath)
	{
		if (!gameOver)
		{
			InputManager.Blocked = true;
		}
		else
		{
			InputManager.Blocked = false;
			gameOver = false;
		}
		yield return StartCoroutine(FadeOverlay(TitleCardFadeTime));
		
		ClearSceneRootObjects();
		ClearSetLists();
		AudioManager.Instance.Clear();
		Memory.Set("$block_music", false);
		AudioManager.Instance.StopMusic(false);
		
		yield return StartCoroutine(LoadObjectToSceneRoot("Cutscenes/" + cutscenePath + "/reference"));
		CutsceneReference reference = _loadedGo.GetComponent<CutsceneReference>();
		foreach(GameObject obj in reference.cutsceneObjects)
		{
			string path = "Cutscenes/" + cutscenePath + "/" + obj.name;
			yield return StartCoroutine(LoadObjectToSceneRoot(path));
			// Each object named in the reference prefab loads from the same folder and starts
			// inactive.
			_loadedGo.SetActive(false);
		}
		
		yield return StartCoroutine(LoadObjectToSceneRoot(LanguageManager.Localization == LocalizationCode.JP ? "GUIs/JPCutsceneGUI" : "GUIs/CutsceneGUI"));
		DialogManager.Instance.ClearAssetCache();
		
		// Indexes all of rootObject, so the inactive cutscene objects are in objectList and
		// reachable by SetObjectActive, though their tags stay out of actionLists.
		BuildSetLists(rootObject);
		yield return StartCoroutine(LoadAndParse("Cutscenes/" + cutscenePath, "setup"));
		
		yield return StartCoroutine(FadeOverlay(TransitionsFadeTime, true));
		
		_killCutscene = false;
		PlayingCutscene = true;
		DialogManager.Instance.dialogTypewriter.onFinishCallback = new Action(() => { PlayingCutscene = false;});
		DialogManager.Instance.LoadDialog("Cutscenes/" + cutscenePath, null, true, null, true, true);
		while (PlayingCutscene) 
		{	
			// A confirmed skip ends the loop in the same frame, with no further yield.
			if (_killCutscene)
			{
				PlayingCutscene = false;
				_killCutscene = false;
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}
		
		
	}

	public void SetupWarp()
	{
		// Both coroutines start in the same frame; LoadWarp does not wait for the options load.
		Memory.ClearAll (false);
		StartCoroutine(LoadDefaultOptions());
		LoadWarp();
	}

	/// <summary>
	/// Loads the given act's section of the default file unless updating, then the option files
	/// plus the expo-demo file, and stores the version.
	/// </summary>
	public IEnumerator LoadExpoDemoOptions(int act = -1, bool update = false)
	{
		if (!update)
		{
			yield return StartCoroutine(LoadAndParse("Setup/default", Utils.ActNameFromInt(act)));
		}

		yield return StartCoroutine(LoadAndParse("Setup/var", "setup"));
		yield return StartCoroutine(LoadAndParse("Setup/animations", "setup"));
		yield return StartCoroutine(LoadAndParse("Setup/sounds", "setup"));
		yield return StartCoroutine(LoadAndParse("Setup/speech", "setup"));
		yield return StartCoroutine(LoadAndParse("Setup/text", "setup"));
		yield return StartCoroutine(LoadAndParse("Setup/objects", "setup"));
		yield return StartCoroutine(LoadAndParse("Setup/expodemo", "setup"));
		Memory.Set("version", (float)VersionValue, false, false);
	}
	
	/// <summary>
	/// Act -1 loads the default file's "setup" section plus six option files and the version; a
	/// specific act loads only that act's section. update skips the default file, so
	/// LoadDefaultOptions(3, true) does nothing.
	/// </summary>
	public IEnumerator LoadDefaultOptions(int act = -1, bool update = false)
	{
		if (!update)
		{
			yield return StartCoroutine(LoadAndParse("Setup/default", act == -1 ? "setup" : Utils.ActNameFromInt(act)));
		}
		
		if (act == -1)
		{
			yield return StartCoroutine(LoadAndParse("Setup/var", "setup"));
			yield return StartCoroutine(LoadAndParse("Setup/animations", "setup"));
			yield return StartCoroutine(LoadAndParse("Setup/sounds", "setup"));
			yield return StartCoroutine(LoadAndParse("Setup/speech", "setup"));
			yield return StartCoroutine(LoadAndParse("Setup/text", "setup"));
			yield return StartCoroutine(LoadAndParse("Setup/objects", "setup"));
			Memory.Set("version", (float)VersionValue, false, false);
		}
	}

	public IEnumerator LoadDate()
	{
		yield return StartCoroutine(LoadAndParse("Setup/date", "date"));
	}

	public void ParseString(string toParse)
	{
		// Unlike LoadAndParse, keeps the Typewriter it adds.
		Typewriter temp = gameObject.GetComponent<Typewriter>();
		if (temp == null)
		{
			temp = gameObject.AddComponent<Typewriter>();
		}
		temp.ParseBlock(toParse);
	}
	
	/// <summary>
	/// Prefixes "Dialogs/&lt;language&gt;/"; a missing file or passage does nothing. The Typewriter
	/// is destroyed afterwards, even one that ParseString or LoadSetRoutine added earlier.
	/// </summary>
	private IEnumerator LoadAndParse(string dialogFileName, string setupNode = "setup")
	{
		dialogFileName = "Dialogs/" + LanguageManager.LocalizationString + "/" + dialogFileName;
		ResourceRequest taRequest = Resources.LoadAsync<TextAsset>(dialogFileName);
		while (!taRequest.isDone)
		{	
			yield return new WaitForEndOfFrame();
		}
		TextAsset ta = taRequest.asset as TextAsset;
		if (ta != null)
		{
			Tale setupTale = Tale.ParseTaleFile(ta.text);
			if (setupTale.HasPassage(setupNode))
			{
				TalePointer setupTalePointer = setupTale.CreatePointer(setupNode);
				string toParse = setupTalePointer.GetCurrentPassage().RunLogic();
				
				Typewriter temp = gameObject.GetComponent<Typewriter>();
				if (null == temp)
				{
					temp = gameObject.AddComponent<Typewriter>();
				}
				temp.ParseBlock(toParse);
				Destroy(temp);
			}
		}
	}

	public void Continue()
	{
		// Starts a new game when none was started or no save file exists; otherwise loads the most
		// recent standard slot.
		if (!(bool)Memory.Get("started_game", "[Memory Value Not Defined]") || Memory.SaveFiles().Length == 0)
		{
			NewGame();
		}
		else
		{
			Debug.Log("----- Loading the Saved Continue");
			LoadGame (SaveSlotType.STANDARD, Memory.GetMostRecentSaveSlot());
		}
	}
	
	/// <summary>
	/// A SetMenu created here is parented to rootObject, so ClearSceneRootObjects destroys it and
	/// the next call creates another, since Unity's null check counts a destroyed object as null.
	/// useInteractionMenu is applied only at creation.
	/// </summary>
	public bool SetMenuMode(string tag, Color color, bool showInfo = false, bool push = true, bool useInteractionMenu = false)
	{
		if (setMenu == null)
		{
			setMenu = new GameObject("SetMenu", new System.Type[]{ typeof(SetMenu) }).GetComponent<SetMenu>();
			setMenu.useInteractionMenu = useInteractionMenu;
			setMenu.rollover = true;
			setMenu.transform.parent = rootObject.transform;
		}
		setMenu.showInfo = showInfo;
		setMenu.highlightColor = color;
		
		return setMenu.BuildSetMenu(tag, push);
	}

	/// <summary>
	/// Sets the navigation scroll bounds, then fully rebuilds the indexes and set menu.
	/// </summary>
	public void SetScrolling(float left, float right, float up, float down)
	{
		guiObjects.navigation.SetScrollValues(left, right, up, down);
		
		RefreshSetMenu();
	}

	public void CheckNavigationForInput(InputEvent inputEvent)
	{
		guiObjects.navigation.CheckInput(inputEvent);
	}
	
	public void AdvanceAct()
	{
		StartCoroutine(AdvanceActRoutine());
	}

	/// <summary>
	/// Waits for transitions, raises advancingAct so routines that poll it wait, increments Act and
	/// caps it at 8 when the new act's name is "MAX", loads that act's options, lowers the flag,
	/// then sets the ironman flag for acts past 6 unless it has failed.
	/// </summary>
	private IEnumerator AdvanceActRoutine()
	{
		while (playingTransition)
		{
			yield return new WaitForEndOfFrame();
		}

		advancingAct = true;

		Act++;
		if (Utils.ActNameFromInt(Act).Equals("MAX"))
		{
			Act = 8;
		}
		yield return StartCoroutine(LoadDefaultOptions(Act));
		advancingAct = false;
		
		Memory.Set("$ach_ironman", Act > 6 && !(bool)Memory.Get("$achPersist_ironman_failed", "[Memory Value Not Defined]"));
	}
	
	public void SetObjectActive(string objectName, bool active, bool refresh = false, bool noChildren = false, bool onlySelf = false)
	{
		// The dictionary indexer throws for a name not in the index.
		List<GameObject> objects = objectList[objectName];
		
		foreach (GameObject go in objects)
		{
			// Skips null or destroyed entries and objects whose parent is inactive.
			if (go != null && go.transform.parent.gameObject.activeInHierarchy)
			{	
				if (!onlySelf)
				{
					SetObjectRecurse(go, active);
				}
				else
				{
					go.gameObject.SetActive(active);
				}
				if (noChildren)
				{
					foreach (Transform child in go.transform)
					{
						child.gameObject.SetActive(false);
					}
				}
				// Rebuilds once per matching object, not once per call; the loop keeps going over
				// the old list, since the rebuild stores new lists in the index.
				if (refresh)
				{
					RefreshSetMenu();
				}
			}
		}
	}
	
	/// <summary>
	/// Handles children before the parent, and switches Collider and CursorCollider along with
	/// active state.
	/// </summary>
	public void SetObjectRecurse(GameObject root, bool active)
	{
		foreach (Transform child in root.transform)
		{
			SetObjectRecurse(child.gameObject, active);
		}
		
		root.SetActive(active);
		
		if (root.GetComponent<Collider>() != null)
		{
			root.GetComponent<Collider>().enabled = active;
		}
		if (root.GetComponent<CursorCollider>() != null)
		{
			root.GetComponent<CursorCollider>().SetActive(active);
		}
	}
	
	/// <summary>
	/// A pause request is PAUSE without BACK. After the once-per-frame check it returns false when
	/// no GUI is loaded, pause is blocked, the inventory is showing, the pause menu or keyboard is
	/// active, or the set menu is active on D-pad without a pause request; Glyph menus give true;
	/// otherwise true only for the main, dialog or set menu, no menu, or a Chase menu.
	/// </summary>
	public bool GameplayMenuActive(InputEvent inputEvent = null)
	{
		bool pauseRequest = false;
		if (inputEvent != null)
		{
			pauseRequest = inputEvent.HasFlag(InputFlag.PAUSE) && !inputEvent.HasFlag(InputFlag.BACK);
		}
		
		// only allow once per frame
		if (Time.frameCount == _lastFrameRequestPause)
		{
			return false;
		}
		// The frame is recorded even when the result turns out false, so any second call in the
		// same frame returns false.
		_lastFrameRequestPause = Time.frameCount;
		
		if (null == guiObjects || (bool)Memory.Get("$block_pause", "[Memory Value Not Defined]") || inventoryMenu.isVisible)
		{
			return false;
		}
		Menu menu = MenuManager.ActiveMenu();
		// && binds tighter than ||, so the three conditions are separate alternatives.
		if (null != menu && menu.name.Equals("PauseMenu") || (menu == setMenu && InputManager.Instance.DPad && !pauseRequest) || null != keyboard && keyboard.active)
		{
			return false;
		}
		if (null != menu && menu.name.Contains("Glyph"))
		{
			return true;
		}
		return (menu == _mainMenu ||
			menu == DialogManager.Instance.DialogMenu ||
			menu == setMenu ||
			menu == null ||
			menu.name.Contains("Chase"));
	}
	
	public void RefreshSetMenu(bool fromScroll = false)
	{
		RebuildSetLists(fromScroll);
	}
	
	public void ShowTimeCard(string timeCard)
	{
		StartCoroutine(ShowTimeCardRoutine(timeCard));
	}

	/// <summary>
	/// Does nothing for an empty name. Otherwise it waits for and claims playingTransition, blocks
	/// input, fades out, hides the root's children instead of destroying them, shows the localized
	/// date card and its named animation, waits the read time, fades out, removes the card, shows
	/// the children again and unblocks.
	/// </summary>
	public IEnumerator ShowTimeCardRoutine(string timeCard)
	{
		if (string.IsNullOrEmpty(timeCard))
		{
			yield break;
		}
		
		while (playingTransition)
		{
			yield return new WaitForEndOfFrame();
		}

		playingTransition = true;
		InputManager.Blocked = true;

		while (advancingAct)
		{
			yield return new WaitForEndOfFrame();
		}

		yield return StartCoroutine(FadeOverlay(TimeCardFadeTime));

		// Hack: prevents unnecessary fade.
		if ((int)Memory.Get("$chapter", "[Memory Value Not Defined]") != 6)
		{
			AudioManager.Instance.FadeOutAllAudio(TimeCardFadeTime);
		}
		
		foreach (Transform child in rootObject.transform)
		{
			child.gameObject.SetActive(false);
		}

		Debug.Log("LANGUAGE: " + LanguageManager.Localization);

		yield return StartCoroutine (LoadObjectToSceneRoot (LanguageManager.Localization == LocalizationCode.JP ? "TitleCards/dateTimeJP" : "TitleCards/dateTime"));
		RagePixelSprite cardSprite = _loadedGo.GetComponentInChildren<RagePixelSprite>();
		BuildSetLists(_loadedGo);
		
		yield return new WaitForSeconds(TimeCardFadeTime);
		
		_transitionOverlay.SetTintColor(Color.clear);
		
		// The weather sound plays for chapters below 6 or above 7.
		if ((int)Memory.Get("$chapter", "[Memory Value Not Defined]") < 6 || (int)Memory.Get("$chapter", "[Memory Value Not Defined]") > 7)
		{
			AudioManager.Instance.PlaySound("WeatherCards");
		}
		
		yield return StartCoroutine(FadeOverlay(TimeCardFadeTime, true));
		
		if (null != cardSprite)
		{
			cardSprite.PlayNamedAnimation(timeCard);
			while (cardSprite.isPlaying())
			{
				yield return new WaitForEndOfFrame();
			}
		}
		
		yield return new WaitForSeconds(TimeCardReadTime);
		
		yield return StartCoroutine(FadeOverlay(TimeCardFadeTime));
		
		// DestroyImmediate removes the card at once, so the loop below reactivates only the
		// children that were hidden.
		DestroyImmediate(_loadedGo);
		
		foreach (Transform child in rootObject.transform)
		{
			child.gameObject.SetActive(true);
		}
		
		InputManager.Blocked = false;
		playingTransition = false;
	}
}
