/*
 * Save and load panel that lists save slots and lets the player load, save, overwrite or delete
 * them. Run records the panel position, resets Memory.SaveSlot to 0, loads the error popup prefab
 * once, and calls Create. Create builds the top slot selector and the bottom action list for the
 * current slot, fills the slot display, and installs the bottom menu's selection handler. That
 * handler goes to loading, to the overwrite warning and then the keyboard, or to the delete
 * warning. Each of these paths ends by calling Create again and pushing topMenu, so the panel is
 * redrawn after every action.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class LoadMenu : Panel
{
    #region Variables

    /// <summary>
    /// The name length limits passed to the keyboard also bound the loop that adds "!" to duplicate
    /// names, in RunSaveKeyboard.
    /// </summary>
    private const int CHARACTERS_IN_SAVE_UI = 16;
    private const int CHARACTERS_IN_SAVE_UI_JP = 10;
    public TextMenu topMenu;
	public TextMenu bottomMenu;

	public int menuPage = 0;

	public RagePixelSprite loadingSprite;
	/// <summary>
	/// These are static so that the static BetaDemoErrorAction delegate can reach them. Both are
	/// set in Run.
	/// </summary>
	static GameObject _currLoadingObject;
	static GameObject _loadingErrorPopup;

	public GameObject markerRoot;

	//Menus
	public KeyboardMenu keyboard;
	public BetterKeyboardMenu JPKeyboard;

    //Standard load
    public GameObject standard;

    //Warning
    public GameObject warning;
    public GameObject overwrite;
    public GameObject delete;
    public TextMenu warningMenu;

    //Mobile Save
    public bool MobileSaveButtons = false;
    public GameObject EXButton;
    public GameObject DisabledButton;
    public GameObject NewGameButton;
    public GameObject UpButton;
    public GameObject DownButton;

	public bool IsSaving = false;

	public SlotDisplay slotDisplay;
	public Vector3 displayOffset = Vector3.zero;

    #endregion
    #region Debug Actions

	/// <summary>
	/// Hides the current loading sprite and spawns the LoadError prefab at the last Run position,
	/// offset by (46, 69, -10). It relies on Run having already set _loadingErrorPopup and
	/// lastPosition.
	/// </summary>
	public static System.Action BetaDemoErrorAction = delegate()
	{
		if (_currLoadingObject != null)
		{
			_currLoadingObject.SetActive(false);
		}

		GameObject errorPopup = GameObject.Instantiate(_loadingErrorPopup);

		errorPopup.transform.position = LoadMenu.lastPosition + new Vector3(46, 69, -10);
		errorPopup.transform.localPosition = errorPopup.transform.localPosition.SnapToInt();
	};

    #endregion

	public static Vector3 lastPosition;
	public string loadMenu = "";
	public override void Run()
	{
		lastPosition = transform.position;

		// Every time the panel opens, it starts on slot 0.
		Memory.SaveSlot = 0;
		if (null == _loadingErrorPopup) 
		{
			_loadingErrorPopup = Resources.Load("Menus/LoadError") as GameObject;
		}
		_currLoadingObject = loadingSprite.gameObject;
		Create();
		singleton = this;
		base.Run();
	}

	public static LoadMenu singleton;
	public override void OnPop()
	{
		singleton = null;
		base.OnPop();	
	}
	
	public void Create()
	{
		// The files are defragmented and the save length updated before SaveFiles is counted, so
		// loadCount matches the slots that Create displays.
		Memory.DefragmentSaveFiles();
        standard.SetActive(true);

		//Invisible Sprite
		loadingSprite.gameObject.SetActive(false);

		//Save Slot Display
		foreach (Transform child in slotDisplay.setDisplay.transform)
		{
			Destroy(child.gameObject);
		}

        Memory.UpdateSaveLength();
        int loadCount = Memory.SaveFiles().Length;
        int upperBound = loadCount;

        // When no object named MainMenu exists and there are fewer than 8 saves, one extra empty
        // slot is offered for a new save. For example, 3 saves give selectable slots 0..3 in game,
        // but only 0..2 from the main menu.
        if (GameObject.Find("MainMenu") == null && upperBound < 8)
        {
            upperBound++;
        }

		// Only the empty loadMenu value has its own case; any other value falls through to it
		// through default.
		switch(loadMenu)
		{
            default:
		    case "":
				// Both the leftRight tag and the slider tag bind saveSlot across upperBound slots,
				// numbered 0 to upperBound-1, and name this GameObject as their update target.
				topMenu.SetMenuText("   @CHOOSESLOT@  " +
				"<leftRight variable=saveSlot range=" + 0 + "," + (upperBound - 1) + " rounding=1 increment=1 updateTarget=" + gameObject.name + ">" +
					"<slider checkMemory noInvisible increment=1 min=" + 0 + " segments=" + upperBound + " string=\"„ \" selected=\"Œ \" variable=saveSlot updateTarget=" + gameObject.name + " padding=2 radio closeColor=250,147,253 openColor=255,255,255>"
				);
				break;
		}
		//------------------
		string keysMenuText = string.Empty;

        Memory.UpdateSaveLength();
        // Slot indices below loadCount hold an existing save. Any higher index is the extra empty
        // slot.
        if (Memory.SaveSlot < loadCount)
		{
			keysMenuText += "@LOAD@<loadSave slot=" + (-1) + "><deselect>\n" +
				"@DELETE@<delete><deselect>\n";
			if (GameObject.Find("MainMenu") == null)
			{
				keysMenuText += "@SAVE@<save slot=\"" + Memory.SaveSlot + "\"><deselect>\n";
			}

			SaveDisplayInfo mem_slot = SaveDisplayInfo.GetDisplayInfoForSlot(Memory.SaveSlot);
			if (mem_slot != null)
			{
				string dateText = string.Empty;
				slotDisplay.nameLabel.SetText(mem_slot.DescriptiveName);
				
				if(slotDisplay.dateLabel != null)
				{
					// The date is written as month.day.year%100 | hour:minute. Minutes under 10
					// get a leading zero, so minute 5 shows as "05".
					dateText = mem_slot.Date.Month + "." + mem_slot.Date.Day + "." + mem_slot.Date.Year % 100 + " | " + mem_slot.Date.Hour + ":" + (mem_slot.Date.Minute < 10 ? "0" + mem_slot.Date.Minute : "" + mem_slot.Date.Minute);
					// The label is moved right by its old width, then left by its new width after
					// SetText. This keeps its right end in place as the text length changes.
					slotDisplay.dateLabel.transform.localPosition += slotDisplay.dateLabel.GetComponent<Renderer>().bounds.extents.x * (Vector3.right * 2.0f);
					slotDisplay.dateLabel.SetText(dateText);
					slotDisplay.dateLabel.transform.localPosition += slotDisplay.dateLabel.GetComponent<Renderer>().bounds.extents.x * (Vector3.left * 2.0f);
				}

				// The act is taken from the chapter text. Prologue gives 0, Epilogue gives 7 and
				// Endless gives 8. Otherwise the first run of digits is used, so "Chapter 3" gives
				// 3.
				int saveAct = -1;
				if (mem_slot.Chapter.Contains("Prologue"))
				{
					saveAct = 0;
				}
				else if (mem_slot.Chapter.Contains("Epilogue"))
				{
					saveAct = 7;
				}
				else if (mem_slot.Chapter.Contains("Endless"))
				{
					saveAct = 8;
				}
				else
				{
					saveAct = Convert.ToInt32(Regex.Match(mem_slot.Chapter, @"\d+").Value);
				}
				slotDisplay.chapterLabel.SetText(Utils.SaveFileActName(saveAct));
				if (slotDisplay.setDisplay != null)
				{
					// The saved set name must match the name of a child of markerRoot. That
					// child's MapMarker supplies the prefab and the offset for the preview.
					Transform setMarker = markerRoot.transform.FindChild(mem_slot.Set);

					if (setMarker != null)
					{
						MapMarker marker = setMarker.gameObject.GetComponent<MapMarker>();

						if(marker != null)
						{
							GameObject setDisplay = GameObject.Instantiate(marker.set);
							setDisplay.transform.parent = slotDisplay.setDisplay.transform;
                            setDisplay.transform.localPosition = displayOffset + marker.displayOffset - Vector3.forward * 40f;
							slotDisplay.setDisplay.GetComponent<ClippingWidget>().ApplyClipping();

							// SceneManager.Act is switched to the saved act only while
							// BuildSetLists builds the preview, then restored, so the live act is
							// left unchanged.
							int actTemp = SceneManager.Act;
							SceneManager.Act = saveAct;
							SceneManager.Instance.BuildSetLists(setDisplay, true, mem_slot.ActiveObjects);
							SceneManager.Act = actTemp;
						}
					}
				}
			}
			else
			{
				if(slotDisplay.dateLabel != null)
				{
					slotDisplay.dateLabel.transform.localPosition += slotDisplay.dateLabel.GetComponent<Renderer>().bounds.extents.x * (Vector3.right * 2.0f);
					slotDisplay.dateLabel.SetText("Legacy");
					slotDisplay.dateLabel.transform.localPosition += slotDisplay.dateLabel.GetComponent<Renderer>().bounds.extents.x * (Vector3.left * 2.0f);
					slotDisplay.chapterLabel.SetText(string.Empty);
				}
			}
		}
		else
		{
			loadingSprite.gameObject.SetActive(true);
			slotDisplay.chapterLabel.SetText("Slot Empty");
			if(slotDisplay.dateLabel != null)
			{
				slotDisplay.dateLabel.transform.localPosition += slotDisplay.dateLabel.GetComponent<Renderer>().bounds.extents.x * (Vector3.right * 2.0f);
				slotDisplay.dateLabel.SetText("");
				slotDisplay.nameLabel.SetText(string.Empty);
			}

			if (GameObject.Find("MainMenu") == null)
			{
				keysMenuText += "@SAVE@<save slot=\"" + Memory.SaveSlot + "\"><deselect>\n";
			}
			else
			{
				// From the main menu, an empty slot offers no actions. The empty text is also
				// passed as SetMenuText's fourth argument.
				keysMenuText = string.Empty;
			}

		}
		bottomMenu.noDelay = true;
        bottomMenu.SetMenuText(keysMenuText, null,
            false,
            string.IsNullOrEmpty(keysMenuText)
		);
		bottomMenu.OnSelection = delegate(string selection)
		{
			// canExit is cleared here and turned back on by the delayed CanExit call that the
			// following Create schedules.
			this.canExit = false;

			string dataSlotName = string.Empty;
			int currentSlot = Memory.SaveSlot;
			// dataSlotName stays empty for the empty slot. A non-empty name sends a save through
			// the overwrite warning first.
			if (Memory.SaveFiles().Length > currentSlot)
			{
				SaveDisplayInfo displayInfo = SaveDisplayInfo.GetDisplayInfoForSlot(currentSlot);

				if (displayInfo == null)
				{
					dataSlotName = "Error Naming Data Slot " + currentSlot;
				}
				else
				{
					dataSlotName = displayInfo.DescriptiveName;
				}
			}

			// Loading only clears the preview, blocks input and shows the loading sprite here.
			// "<loadSave" does not contain "<save", so the save branch below does not also run.
			if (selection.Contains("<loadSave") && loadingSprite != null)	//Loads a game for sure.
			{
				foreach (Transform child in slotDisplay.setDisplay.transform)
				{
					Destroy(child.gameObject);
				}

                InputManager.Blocked = true;

				loadingSprite.gameObject.SetActive(true);
			}
			if (selection.Contains("<save"))
			{
				string currentName = string.Empty;
				string keyboardPrompt = "<color=255,255,128>" + LanguageManager.ReplaceKey("@SAVE_GAME_AS@") + ":</color> ";
                this.standard.SetActive(false);
				if(!string.IsNullOrEmpty(dataSlotName))
				{
					currentName = dataSlotName;
					this.RunSaveWarning(keyboardPrompt, currentName, currentSlot, dataSlotName);
				}
				else
				{
					this.RunSaveKeyboard(keyboardPrompt, currentName, currentSlot);
				}
			}
			else if (selection.Contains("<delete>"))
			{
                this.standard.SetActive(false);
				this.RunDeleteWarning(currentSlot);
			}
		};
		// Input stays blocked while IsSaving is true.
		if (!IsSaving)
		{
			InputManager.Blocked = false;
		}
		Invoke("CanExit", 0.1f);
	}

	void CanExit()
	{
		canExit = true;
	}

	/// <summary>
	/// Both branches differ only in the length limit and the keyboard layout, and both use
	/// SceneManager.Instance.JPKeyboard. A non-empty name first deletes the save named entry. While
	/// the name is taken, "!" is appended, but only while it is at most the limit long. So "Home"
	/// becomes "Home!", and a 16-character duplicate becomes 17 characters and stops. The handler
	/// removes itself after running, so it fires once per keyboard session.
	/// </summary>
	void RunSaveKeyboard(string prompt, string entry, int slot, string existingName = "")
	{
        if (LanguageManager.Localization == LocalizationCode.JP)
        {
            BetterKeyboardMenu.BetterKeyboardStringEvent keyDeleg = null;
            keyDeleg = delegate(string saveName)
            {
                if (!string.IsNullOrEmpty(saveName))
                {
                    Memory.DeleteDesktop(entry);

                    saveName = saveName.Trim();
                    while (Memory.HasSave(saveName) && saveName.Length <= CHARACTERS_IN_SAVE_UI_JP)
                    {
                        saveName += "!";
                    }

                    if (null != loadingSprite)
                    {
                        loadingSprite.gameObject.SetActive(true);
                    }
                    SceneManager.Instance.SaveGame(SaveSlotType.STANDARD, saveName, Create, slot);
                }
                else
                {
                    Create();
                }

                MenuManager.PushMenuNextFrame(this.topMenu);
                BetterKeyboardMenu.KeyboardCompleted -= keyDeleg;
            };
            BetterKeyboardMenu.KeyboardCompleted += keyDeleg;
            SceneManager.Instance.JPKeyboard.Create(CHARACTERS_IN_SAVE_UI_JP, prompt, "japanese", false);
        }
        else
        {
            BetterKeyboardMenu.BetterKeyboardStringEvent keyDeleg = null;
            keyDeleg = delegate(string saveName)
			{
				if (!string.IsNullOrEmpty(saveName))
				{
					Memory.DeleteDesktop(entry);

					saveName = saveName.Trim();
					while (Memory.HasSave(saveName) && saveName.Length <= CHARACTERS_IN_SAVE_UI)
					{
						saveName += "!";
					}

					if (null != loadingSprite)
					{
						loadingSprite.gameObject.SetActive(true);
					}
					SceneManager.Instance.SaveGame(SaveSlotType.STANDARD, saveName, Create, slot);
				}
				else
				{
					Create();
				}

				MenuManager.PushMenuNextFrame(this.topMenu);
				BetterKeyboardMenu.KeyboardCompleted -= keyDeleg;
			};
			BetterKeyboardMenu.KeyboardCompleted += keyDeleg;
			SceneManager.Instance.JPKeyboard.Create(CHARACTERS_IN_SAVE_UI, prompt, "english", false);
        }
	}

	void RunDeleteWarning(int slot)
	{
		// The current menu is popped before the warning menu is pushed on the next frame.
		MenuManager.PopMenu();

		warning.SetActive(true);
		delete.SetActive(true);
		overwrite.SetActive(false);

        warningMenu.UpdateCreationTime();

        if (LanguageManager.Localization == LocalizationCode.JP)
        {
            warningMenu.SetMenuText("はい\nいいえ");
        }
        else
        {
            warningMenu.SetMenuText("YES\nNO");
        }
		warningMenu.OnSelection = delegate(string selection)
		{
			warningMenu.ClearSelection();
			warningMenu.OnSelection = null;

			this.warning.SetActive(false);
			this.warningMenu.Enabled = false;

			// Deletion happens only on YES under EN or はい under JP. Create then runs either way.
			if ((LanguageManager.Localization == LocalizationCode.JP && selection.Contains("はい")) || (LanguageManager.Localization == LocalizationCode.EN && selection.Contains("YES")))
			{
				Memory.DeleteDesktop(SaveFormat.GetNameForType(SaveSlotType.STANDARD, slot));
			}

			Create();
			MenuManager.PushMenuNextFrame(this.topMenu);
		};

        MenuManager.PushMenuNextFrame(warningMenu);
	}
	void RunSaveWarning(string prompt, string entry, int slot, string existingName = "")
	{
		// Works like RunDeleteWarning, but shows the overwrite art. YES goes on to the save
		// keyboard with the same prompt, entry and slot, while NO redraws the panel.
		MenuManager.PopMenu();

		warning.SetActive(true);
		delete.SetActive(false);
		overwrite.SetActive(true);

        warningMenu.UpdateCreationTime();
        warningMenu.UpdateCreationTime();
        if (LanguageManager.Localization == LocalizationCode.JP)
        {
            warningMenu.SetMenuText("はい\nいいえ");
        }
        else
        {
            warningMenu.SetMenuText("YES\nNO");
        }
		warningMenu.OnSelection = delegate(string selection)
		{
			warningMenu.ClearSelection();
			warningMenu.OnSelection = null;
			warningMenu.Enabled = false;

			this.warning.SetActive(false);

			if ((LanguageManager.Localization == LocalizationCode.JP && selection.Contains("はい")) || (LanguageManager.Localization == LocalizationCode.EN && selection.Contains("YES")))
			{
				this.RunSaveKeyboard(prompt, entry, slot, existingName);
			}
			else
			{
				this.Create();
				MenuManager.PushMenuNextFrame(this.topMenu);
			}
		};
		MenuManager.PushMenuNextFrame(warningMenu);
	}

    /// <summary>
    /// Create reads Memory.SaveSlot again, so the preview and actions follow the newly selected
    /// slot.
    /// </summary>
    void UpdateVariables()
	{
		AudioManager.Instance.PlaySound("switch", 0.8f);
		Create();
	}

	public override void Trigger()
	{
		// bottomMenu takes on all of topMenu's outside links, and then the two menus are linked to
		// each other by UP and DOWN.
		foreach (MenuLink ml in topMenu.Linkages)
		{
			bottomMenu.LinkMenu(ml.menu, ml.inputDirection);
		}

		bottomMenu.LinkMenu(topMenu, InputFlag.UP);
		topMenu.LinkMenu(bottomMenu, InputFlag.DOWN);
	}

    #region Sub-Classes
	/// <summary>
	/// dateLabel is optional, since Create null-checks it. setDisplay is the parent of the set
	/// preview instances that Create destroys and rebuilds.
	/// </summary>
	[Serializable]
	public class SlotDisplay
	{
		public RagePixelText nameLabel;
		public RagePixelText chapterLabel;
		public RagePixelText dateLabel;
		public GameObject setDisplay;
	}
    #endregion
}
