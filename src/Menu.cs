/*
 * Base class for a menu that registers itself with MenuManager on Awake, starts disabled and waits
 * for the manager's stack to enable it. Up and down input move a highlighted row bounded by
 * maxIndex, and select copies that row into selectedIndex. Running past an edge, or input with
 * neither up nor down, is handed to CheckMenuLinks, which can pop this menu and push a linked one
 * on the next frame. The protected methods taking a TagCheckResult read string fields from
 * Fields.Evaluated and flags from Fields.Components, and forward them to scene, audio, dialog,
 * inventory, animation and memory managers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public abstract class Menu : InputHandler {
	[Serializable]
	public class MenuLink {
		public Menu menu;
		public InputFlag inputDirection;
		
		public MenuLink(Menu _menu, InputFlag _inputDir) {
			menu = _menu;
			inputDirection = _inputDir;
		}
	}

	/// <summary>
	/// selectedIndex changes only on select, while highlightedIndex follows up and down navigation.
	/// </summary>
	protected int selectedIndex;
    protected int highlightedIndex;
	
	public bool ignoreConfirmSound = true;
	protected bool highlight = true;
	
	public bool registeredAsMenu;
	public bool dominantLink;
	
	public string confirmSound;
	public string toggleSound;
	
	/// <summary>
	/// Number of rows; while it is zero, HandleInput ignores all input, including links.
	/// </summary>
	protected int maxIndex = 0;
	
	public bool wrap = false;
	
	public bool pushOnAwake;
	
	/// <summary>
	/// Links set in the inspector; BuildLinkages copies them into linkages, and after that linkages
	/// is the list that is read and changed.
	/// </summary>
	public MenuLink[] linkedMenus;
	protected List<MenuLink> linkages;
	
	protected Menu() {
		
	}
	
	/// <summary>
	/// Enabling also turns highlight back on, and disabling leaves it as it was. Either way
	/// UpdateMenu runs so a subclass can redraw.
	/// </summary>
	public override bool Enabled {
		get { return base.Enabled; }
		set { if (value == true) {
				highlight = value;
			}
			base.Enabled = value;
			UpdateMenu();
		}
	}
	
	public List<MenuLink> Linkages {
		get { return linkages; }
		set { linkages = value; }
	}
	
    public virtual void UpdateMenu()
    {

    }

	public virtual bool CanPush() {
		return true;
	}
	
	/// <summary>
	/// Returns true only when a link was taken. Links are tried in list order, and the first one
	/// matching the event's direction whose menu accepts CanPush decides the result: a false from
	/// one of the type checks below ends the search without trying later links.
	/// </summary>
	public virtual bool CheckMenuLinks(InputEvent inputEvent) {
		if (linkages == null) {
			return false;
		}
		
		foreach (MenuLink link in linkages) {
			if (inputEvent.HasFlag(link.inputDirection) && (link.menu != null) && link.menu.CanPush()) {
				
				// Exact type comparison, so subclasses of SetMenu or InventoryMenu skip these
				// checks. A SetMenu that holds this menu gets a chance to refuse the return.
				if (link.menu.GetType() == typeof(SetMenu)) {
					SetMenu setMenu = link.menu as SetMenu;
					if (setMenu.ContainsMenu(this) && !setMenu.ReturnFromMenu(this, link.inputDirection)) {
						return false;
					}
				}
				else if (link.menu.GetType() == typeof(InventoryMenu)) {
					if (!(link.menu as InventoryMenu).isVisible) {
						return false;
					}
				}
				
				
				// This menu is popped only if it is on top of the stack, and is otherwise just
				// disabled. The linked menu is pushed after the current frame ends.
				MenuManager.PopMenuIf(this);
				MenuManager.PushMenuNextFrame(link.menu);
				AudioManager.Instance.PlaySound(toggleSound);
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Registration already disables the menu; setting Enabled again also runs UpdateMenu. Linkages
	/// are built here only if an earlier LinkMenu call has not already created them.
	/// </summary>
	public override void Awake() {
		base.Awake();
		MenuManager.RegisterMenu(this);
		Enabled = false;
		
		if (linkages == null) {
			BuildLinkages();
		}
	}

	/// <summary>
	/// Appends the inspector links to linkages. The pushOnAwake push is scheduled here, and only
	/// when linkedMenus is non-null.
	/// </summary>
	void BuildLinkages() {
		if (linkages == null) {
			linkages = new List<MenuLink>();
		}
		
		if (linkedMenus != null) {
			foreach (MenuLink m in linkedMenus) {
				linkages.Add(m);
			}
			
			if (pushOnAwake) {
				MenuManager.PushMenuNextFrame(this);
			}
		}
	}
	
	/// <summary>
	/// Clearing the flag makes OnDestroy skip unregistering while the application quits.
	/// </summary>
	void OnApplicationQuit() {
		registeredAsMenu = false;
	}
	
	protected override void OnDestroy() {
		base.OnDestroy();
		if (registeredAsMenu) {
			MenuManager.UnregisterMenu(this);
		}
		base.OnDestroy();
	}
	
	/// <summary>
	/// Builds linkages from linkedMenus first if needed, so runtime links come after the inspector
	/// ones. Duplicate links are not checked for.
	/// </summary>
	public void LinkMenu(Menu menu, InputFlag inputDir) {
		if (linkages == null) {
			BuildLinkages();
		}
		
		linkages.Add(new MenuLink(menu, inputDir));
	}
	
	/// <summary>
	/// Leaves linkages null, so the next LinkMenu rebuilds it from linkedMenus.
	/// </summary>
	public void ClearLinks() {
		linkages.Clear();
		linkages = null;
	}

	public bool HasEnabledLink() {
		if (linkages != null) {
			foreach (MenuLink link in linkages) {
				if ((link.menu != null) && link.menu.Enabled) {
					return true;
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// Removes every link to the given menu; i steps back after each removal because the next entry
	/// has shifted into slot i.
	/// </summary>
	public void UnlinkMenu(Menu menu) {
		if (linkages != null) {
			for (int i = 0; i < linkages.Count; i++) {
				if (linkages[i].menu == menu) {
					linkages.Remove(linkages[i]);
					i--;
				}
			}
		}
	}

	/// <summary>
	/// Bit mask of the input kinds this menu handles.
	/// </summary>
	protected override int InputFlags() {
		return (int)(InputFlag.SELECT | InputFlag.UP | InputFlag.DOWN | InputFlag.LEFT | InputFlag.RIGHT | InputFlag.LEFT_SHOULDER | InputFlag.RIGHT_SHOULDER);
    }
	
    public override void HandleInput(InputEvent inputEvent)
    {
        if (maxIndex == 0)
        {
            return;
        }
        
        highlight = true;

        bool shouldPlaySound = false;

        if (inputEvent.HasFlag(InputFlag.UP)) {
            highlightedIndex--;
            shouldPlaySound = true;
        }
        
        if (inputEvent.HasFlag(InputFlag.DOWN)) {
            highlightedIndex++;
            shouldPlaySound = true;
        }

        // Example with maxIndex 3: up at row 0 gives -1, which wraps to 2 or clamps to 0; down at
        // row 2 gives 3, which wraps to 0 or clamps to 2.
        int newIndex = wrap ? (highlightedIndex + maxIndex) % maxIndex : Mathf.Clamp(highlightedIndex, 0, maxIndex - 1);

        // The wrapped or clamped index differs only when the step ran past an edge; that case and
        // input without up or down go to CheckMenuLinks, so pressing past the edge can move to a
        // linked menu. A normal in-range step plays the toggle sound instead.
        if (highlightedIndex != newIndex || !shouldPlaySound) {
            highlightedIndex = newIndex;
			this.CheckMenuLinks(inputEvent);
        }
        else {
            AudioManager.Instance.PlaySound("toggle");
        }
        
        // Select commits the highlighted row after any navigation in the same event has been
        // applied.
        if (inputEvent.HasFlag(InputFlag.SELECT)) {
            selectedIndex = highlightedIndex;
        }
        UpdateMenu();
    }

    /// <summary>
    /// NameToMenu yields null for an unknown name, and GoToMenu then does nothing because it only
    /// acts on registered menus.
    /// </summary>
    protected void Go(string targetMenu)
    {
        MenuManager.GoToMenu(MenuManager.NameToMenu(targetMenu));
    }

	/// <summary>
	/// Does nothing unless this menu is on top of the stack.
	/// </summary>
	protected void Pop(TagCheckResult result) {
		if (MenuManager.ActiveMenu() == this) {
			MenuManager.PopMenu();
		}
	}
	
	protected void Remove(TagCheckResult result) {
		GameObject.Destroy(this.gameObject);
	}
	
	/// <summary>
	/// Needs a "path" field naming a prefab under Resources; without it nothing happens.
	/// </summary>
	protected void LoadObjectAtPath(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		
		if (fields.Evaluated.ContainsKey("path")) {
			GameObject.Instantiate(Resources.Load(fields.Evaluated["path"]) as GameObject);
		}
	}
	
	/// <summary>
	/// Needs both "target" and "message"; "messageString" is passed as the single argument when
	/// present. The target is looked up by GameObject name.
	/// </summary>
	protected void SendMessageToTarget(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		if (fields.Evaluated.ContainsKey("target")) {
			string name = fields.Evaluated["target"];
			if (fields.Evaluated.ContainsKey("message")) {
				string message = fields.Evaluated["message"];
				if (fields.Evaluated.ContainsKey("messageString") ) {
					GameObject.Find(name).SendMessage(message, fields.Evaluated["messageString"]);
				}
				else {
					GameObject.Find(name).SendMessage(message);
				}
			}
		}
	}
	
	/// <summary>
	/// The new menu is offset by the position of this menu's parent, reparented under that parent,
	/// and pushed after the frame ends.
	/// </summary>
	protected void LoadAndPushMenu(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		
		if (fields.Evaluated.ContainsKey("path")) {
			UpdateMenu();
			Menu menu = GameObject.Instantiate(Resources.Load(fields.Evaluated["path"]) as GameObject).GetComponent<Menu>();
			menu.transform.position += transform.parent.position;
			menu.transform.parent = transform.parent;
			MenuManager.PushMenuNextFrame(menu);
		}
	}
	
	/// <summary>
	/// Requires a "setMode" field, whose comma-separated names are split and the first used as the
	/// mode. The "inv" component forces a reload and clears the typewriter text first. If the mode
	/// change returns false, the dialog is finished and, unless the field is a pair of quote
	/// characters, each name that exists as a node of the "default" dialog is loaded in order.
	/// </summary>
	protected void SetMode(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		string[] names = fields.Evaluated["setMode"].Split(new char[] {','});
		bool forceReload = fields.Components.Contains("inv");

		if (forceReload) {
			DialogManager.Instance.dialogTypewriter.ClearText();
		}

		if (!SceneManager.Instance.SetMenuMode(names[0], forceReload, true)) {
			DialogManager.Instance.finishedDialog(false, true);
			if (!fields.Evaluated["setMode"].Equals("\"\"")) {
				for (int i = 0; i < names.Length; i++) {
					if (DialogManager.Instance.CheckDialog("default", names[i])) {
						LoadDialogFromMenu("default", names[i]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Overridable hook through which SetMode and LoadDialog load dialog.
	/// </summary>
	protected virtual void LoadDialogFromMenu(string path, string node) {
		SceneManager.Instance.LoadDialog(path, node);
	}
	
	protected void LoadDialog(TagCheckResult result) {
		// Reads the fields straight from the tag string rather than from result.Fields; node stays
		// null when absent.
		TagFieldResult fields = result.CheckedTag.GetFieldsFromTag(result.TagString);
		
		if (fields.Evaluated.ContainsKey("path")) {
			string node = null;
			if (fields.Evaluated.ContainsKey("node")) {
				node = fields.Evaluated["node"];
			}
			
			LoadDialogFromMenu(fields.Evaluated["path"], node);
		}
	}
	
	/// <summary>
	/// The act always advances; a "set" field also loads that set after a title card.
	/// </summary>
	protected void AdvanceAct(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		SceneManager.Instance.AdvanceAct();
		
		if (fields.Evaluated.ContainsKey("set")) {
			SceneManager.Instance.LoadTitleCardThenSet(fields.Evaluated["set"]);
		}
	}
	
	/// <summary>
	/// The card is shown before loading, and the set load is told whether one was shown. Loading
	/// clears locals.
	/// </summary>
	protected void LoadSet(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		bool showedTitleCard = false;
		if (fields.Evaluated.ContainsKey("cardName")) {
			SceneManager.Instance.ShowTimeCard(result.Fields.Evaluated["cardName"]);
			showedTitleCard = true;
		}
		
		if (fields.Evaluated.ContainsKey("path")) {
			SceneManager.Instance.LoadSet(fields.Evaluated["path"], fromTitleCard: showedTitleCard, clearLocals: true);
		}
	}
	
	/// <summary>
	/// Only "name" is required. Numbers are parsed with the invariant culture, and a field that
	/// fails to parse becomes 0 because TryParse writes 0 on failure, so an unparsable volume gives
	/// 0 rather than the default 1.
	/// </summary>
	protected void PlaySound(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		
		if (fields.Evaluated.ContainsKey("name")) {
			string name = fields.Evaluated["name"];
			
			string target3d = string.Empty;
			float volume = 1f;
			float delay = 0;
			float duration = 0;
			bool random = false;
			float randomMin = 0;
			float randomMax = 0;
			float doppler = 0;
            float fadeInTime = -1;

			bool loop = false;
			bool persist = false;
			
			if (fields.Evaluated.ContainsKey("target3d")) {
				target3d = fields.Evaluated["target3d"];
			}
			
			if (fields.Evaluated.ContainsKey("volume")) {
				float.TryParse(fields.Evaluated["volume"], NumberStyles.Number, CultureInfo.InvariantCulture, out volume);
			}
			
			if (fields.Evaluated.ContainsKey("duration")) {
				float.TryParse(fields.Evaluated["duration"], NumberStyles.Number, CultureInfo.InvariantCulture, out duration);
			}
			
			if (fields.Evaluated.ContainsKey("delay")) {
				float.TryParse(fields.Evaluated["delay"], NumberStyles.Number, CultureInfo.InvariantCulture, out delay);
			}
			
			if (fields.Evaluated.ContainsKey("doppler")) {
				float.TryParse(fields.Evaluated["doppler"], NumberStyles.Number, CultureInfo.InvariantCulture, out doppler);
			}
			
			// "1,3" gives randomMin 1 and randomMax 3; a single "3" leaves randomMin at 0 and sets
			// randomMax to 3. Values after the second are ignored.
			if (fields.Evaluated.ContainsKey("random")) {
				random = true;
				string[] values = fields.Evaluated["random"].Trim().Split(new char[] {','});
				if (values.Length > 1) {
					float.TryParse(values[0], NumberStyles.Number, CultureInfo.InvariantCulture, out randomMin);
					float.TryParse(values[1], NumberStyles.Number, CultureInfo.InvariantCulture, out randomMax);
				}
				else {
					float.TryParse(values[0], NumberStyles.Number, CultureInfo.InvariantCulture, out randomMax);
				}
			}

            // The "duck" field feeds fadeInTime, which stays -1 when absent.
            if (fields.Evaluated.ContainsKey("duck"))
            {
                float.TryParse(fields.Evaluated["duck"], NumberStyles.Number, CultureInfo.InvariantCulture, out fadeInTime);
            }

            if (fields.Components.Contains("loop"))
            {
                loop = true;
            }

            if (fields.Components.Contains("persist"))
            {
                persist = true;
            }
			
			AudioManager.Instance.PlaySound(name, volume, loop, duration, delay, random, randomMin, randomMax, target3d, doppler, fadeInTime, persist);
		}
	}

	protected void SetVariable(TagCheckResult result) {
		TagFieldResult fields = result.Fields;

		// Every evaluated field becomes a memory variable under its own key.
		foreach (string key in fields.Evaluated.Keys) {
			Memory.Set(key, fields.Evaluated[key]);
		}
	}

	/// <summary>
	/// "id" is required; message and clip stay null when absent.
	/// </summary>
	protected void AddInventory(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		
		if (fields.Evaluated.ContainsKey("id")) {
			string message = null;
			string clip = null;
			if (fields.Evaluated.ContainsKey("clip")) {
				clip = fields.Evaluated["clip"];
			}
			if (fields.Evaluated.ContainsKey("message")) {
				message = fields.Evaluated["message"];
			}
			
			SceneManager.Instance.inventoryPopup.AddItem(fields.Evaluated["id"], message, clip);
		}
	}

	/// <summary>
	/// Needs both "target" and "name"; "duration", "random" and "audioClip" are read the same way
	/// as in PlaySound.
	/// </summary>
	protected void PlayAnimation(TagCheckResult result) {
		TagFieldResult fields = result.Fields;

		if (fields.Evaluated.ContainsKey("target") && fields.Evaluated.ContainsKey("name")) {
			string target = fields.Evaluated["target"];
			string name = fields.Evaluated["name"];
			float duration = 0f;
			bool random = false;
			float randomMin = 0f;
			float randomMax = 0f;
			string audioClip = null;

			if (fields.Evaluated.ContainsKey("duration")) {
				float.TryParse(fields.Evaluated["duration"], NumberStyles.Number, CultureInfo.InvariantCulture, out duration);
			}
			if (fields.Evaluated.ContainsKey("random")) {
				random = true;
				string[] values = fields.Evaluated["random"].Trim().Split(new char[] {','});
				if (values.Length > 1) {
					float.TryParse(values[0], NumberStyles.Number, CultureInfo.InvariantCulture, out randomMin);
					float.TryParse(values[1], NumberStyles.Number, CultureInfo.InvariantCulture, out randomMax);
				}
				else {
					float.TryParse(values[0], NumberStyles.Number, CultureInfo.InvariantCulture, out randomMax);
				}
			}
			if (fields.Evaluated.ContainsKey("audioClip")) {
				audioClip = fields.Evaluated["audioClip"];
			}

			
			// The first component found in this order picks the mode; with none of them, -1 is
			// passed instead of an enum value.
			RagePixelSprite.AnimationMode? mode = null;
			if (fields.Components.Contains("loop")) {
				mode = RagePixelSprite.AnimationMode.Loop;
			}
			else if (fields.Components.Contains("reverseLoop")) {
				mode = RagePixelSprite.AnimationMode.LoopReverse;
			}
			else if (fields.Components.Contains("pingPong")) {
				mode = RagePixelSprite.AnimationMode.PingPong;
			}
			else if (fields.Components.Contains("once")) {
				mode = RagePixelSprite.AnimationMode.PlayOnce;
			}
			else if (fields.Components.Contains("reverse")) {
				mode = RagePixelSprite.AnimationMode.PlayOnceReverse;
			}


			AnimationManager.Instance.NewAnimation(target, name, duration, random, randomMin, randomMax, audioClip, (mode == null ? -1 : (int)mode), fields.Components.Contains("sync"), fields.Components.Contains("add"));
		}
	}

	/// <summary>
	/// Pauses only if the game is not already paused.
	/// </summary>
	protected void Pause(TagCheckResult result) {
		if (!SceneManager.Instance.Paused)
			SceneManager.Instance.PauseGame();
	}

	protected void PlayMusic(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		float volume = 1;
		
		if (fields.Evaluated.ContainsKey("volume")) {
			float.TryParse(fields.Evaluated["volume"], NumberStyles.Number, CultureInfo.InvariantCulture, out volume);
		}
		
		// The name and volume are stored in memory after playback starts, so the current track can
		// be read back later.
		if (fields.Evaluated.ContainsKey("name")) {
			AudioManager.Instance.playMusic(fields.Evaluated["name"], volume);
			Memory.Set("currMusic", fields.Evaluated["name"]);
			Memory.Set("currMusicVolume", volume);
		}
	}
	
	protected void RemoveInventory(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		
		if (fields.Evaluated.ContainsKey("id")) {
			string message = null;
			string clip = null;
			if (fields.Evaluated.ContainsKey("clip")) {
				clip = fields.Evaluated["clip"];
			}
			if (fields.Evaluated.ContainsKey("message")) {
				message = fields.Evaluated["message"];
			}
			SceneManager.Instance.inventoryPopup.RemoveItem(fields.Evaluated["id"], message, clip);
		}
	}

	/// <summary>
	/// Requires a "setDrink" field; a value that does not parse as an integer selects drink 0.
	/// </summary>
	protected void SetDrink(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		int drinkID = 0;

		int.TryParse(fields.Evaluated["setDrink"], NumberStyles.Number, CultureInfo.InvariantCulture, out drinkID);
		DrinkManager.Instance.SetDrink(drinkID);
	}
	
	/// <summary>
	/// Called by MenuManager when this menu leaves the top of the stack or arrives there.
	/// </summary>
	public virtual void OnPop() {}
	public virtual void OnPush() {}
}
