/*
 * Shows the items the player holds as a grid of sprites that can be navigated and picked as a set
 * menu. Item definitions come from a tab-separated, localized text asset and are loaded once into
 * a static list and an ID map. An item is listed when Memory holds true for its id and, if an
 * interactive object is given, when that object's ActionList contains the item's action. Create
 * filters the items, lays out their sprites, shows them and builds menu entries with cursor
 * handlers and directional links. Picking an entry either passes its action to onSelect, or opens
 * the item's menu and runs the tags in the reply, or shows the inventory again; exiting goes
 * through onExited or Complete.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class InventoryMenu : SetMenu
{
	/// <summary>
	/// Static and shared by every instance, filled by BuildInventoryList. The ID map holds the same
	/// item objects.
	/// </summary>
	public static List<InventoryItem> inventoryItems;
	public static Dictionary<string,InventoryItem> inventoryByID;
	/// <summary>
	/// Items that are held and allowed for the current Create call; their sprites are the objects
	/// the menu entries point to.
	/// </summary>
	private List<InventoryItem> activeItems;
	private GameObject baseInventoryItem;
	private SetMenuItem lastPrinted;
	public bool killOnReturn;
	/// <summary>
	/// Cleared on every SetVisible and set again only at end of frame by DelayInput, so the input
	/// that opened or reshowed the menu is not handled a second time.
	/// </summary>
	private bool takeInput;
	/// <summary>
	/// Tags recognised in replies from an item's menu, each naming a method of this class, e.g.
	/// "kill" runs Kill.
	/// </summary>
	private List<Tag> tags = new List<Tag> ();
	private SetTag interactiveObject;
	/// <summary>
	/// Background panels chosen by activeItems.Count / 11: 0 to 10 items use panel 0, and 11 to 21
	/// items use panel 1.
	/// </summary>
	public CursorCollider[] backing;
	/// <summary>
	/// Links each menu entry to the item it stands for. Clear empties it and BuildSetMenu fills it.
	/// </summary>
	private Dictionary<SetMenuItem, InventoryItem> menuDictionary = new Dictionary<SetMenuItem, InventoryItem> ();
	/// <summary>
	/// Each of these callbacks runs at most once and is set to null after it runs.
	/// </summary>
	public Action<string> onSelect;
	public Action onExited;
	public static InventoryMenu singleton;

	public bool isVisible;

	protected override int InputFlags ()
	{
		return base.InputFlags () | (int)InputFlag.BACK_NO_KB | (int)InputFlag.BACK;
	}

	void Start ()
	{
		baseInventoryItem = Resources.Load ("InventoryItem") as GameObject;

		// Definitions load only if no instance or lookup has loaded them yet.
		if (inventoryItems == null) {			
			BuildInventoryList ();
		}

		tags.Add (new Tag ("setMode", "SetMode", null, "CheckTagStringWithParameters"));
		tags.Add (new Tag ("loadDialog", "LoadDialog", null, "CheckTagStringWithParameters"));
		tags.Add (new Tag ("loadSet", "LoadSet", null, "CheckTagStringWithParameters"));
		tags.Add (new Tag ("addToInventory", "AddToInventory", null, "CheckTagStringWithParameters"));
		tags.Add (new Tag ("set", "SetVariable", null, "CheckTagStringWithParameters"));
		tags.Add (new Tag ("kill", "Kill", null, "CheckTagString"));		
		singleton = this;
	}

	/// <summary>
	/// Loads the definitions on first use and updates the item's sprite from Memory before
	/// returning it. An unknown id gives null.
	/// </summary>
	public static InventoryItem GetInventoryItemByID (string id)
	{
		if (inventoryItems == null) {			
			BuildInventoryList ();
		}
		if (inventoryByID.ContainsKey (id)) {
			inventoryByID [id].UpdateSprite ();
			return inventoryByID [id];
		}
		return null;
	}

	/// <summary>
	/// For each item, compares the first whitespace-separated word of its action with action, and
	/// requires Memory to hold the item id with a value other than the placeholder default or
	/// "false". inventoryItems must already be built.
	/// </summary>
	public static bool HasInventoryForAction (string action)
	{
		foreach (InventoryItem item in inventoryItems) {
			string act = String.Empty;
			Regex rx = new Regex ("\\s");
			string[] actions = rx.Split (item.action);
			if (actions.Length > 0) {
				act = actions [0];
			} else {
				act = item.action;
			}
			string mem = Memory.Get (item.id, "[Memory Value Not Defined]").ToString ();
			if (string.Compare (act, action) == 0 && mem != "[Memory Value Not Defined]" && mem != "false") {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Each non-empty line holds tab-separated id, sprite, name and menu, plus an optional action.
	/// Without a fifth column the sprite name becomes the action, and only its first word is kept.
	/// A duplicate id makes Dictionary.Add throw, and a line with fewer than four fields throws
	/// when indexed.
	/// </summary>
	public static void BuildInventoryList ()
	{
		inventoryItems = new List<InventoryItem> ();
		inventoryByID = new Dictionary<string, InventoryItem> ();
	
		TextAsset asset = Resources.Load ("Dialogs/" + LanguageManager.LocalizationString + "/data/inventory") as TextAsset;
		string[] lines = asset.text.Split (new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);
		Regex rx = new Regex ("\\s");	
		foreach (string line in lines) {
			string[] data = line.Split (new char[]{'\t'});
			InventoryItem item = new InventoryItem (data [0], data [1], data [2], data [3]);
			inventoryItems.Add (item);
			inventoryByID.Add (item.id, item);
			item.action = data.Length > 4 ? data [4] : data [1];
			string[] actions = rx.Split (item.action);
			if (actions.Length > 0) {
				item.action = actions [0];
			}
		}
	}

	/// <summary>
	/// Destroys the sprite objects of all items only once activeItems exists, then resets the
	/// selection, the entry map and the active list. It returns early while no definitions are
	/// loaded.
	/// </summary>
	public void Clear ()
	{
		if (inventoryItems == null) {
			return;
		}
		if (activeItems != null) {
			foreach (InventoryItem item in inventoryItems) {
				if (item.sprite != null) {
					GameObject.Destroy (item.sprite.gameObject);
				}
			}
		}
		selected = null;
		menuDictionary.Clear ();
		menuItems.Clear ();		
		activeItems = new List<InventoryItem> ();	
	}

	public void Refresh ()
	{
		Clear ();
		for (int i = 0; i < activeItems.Count; i++) {
			GameObject go = activeItems [i].BuildSpriteObject (baseInventoryItem);
			go.transform.parent = transform;
			go.transform.localPosition = new Vector3 (i * 20f, 0, 0f);
		}
		BuildSetMenu (null, true);
	}

	/// <summary>
	/// With a setTag, only held items whose action appears in its ActionList are shown; with null,
	/// every held item is shown. The Memory value for an item id is cast to bool.
	/// </summary>
	public void Create (SetTag setTag = null)
	{
		interactiveObject = setTag;
		Clear ();	

		foreach (InventoryItem item in inventoryItems) {
			
			if ((bool)Memory.Get (item.id, false)) {
				if (interactiveObject == null || interactiveObject.ActionList.ContainsKey (item.action)) {
					activeItems.Add (item);
				}
			}		
		}
    
		for (int i = 0; i < activeItems.Count; i++) {
			GameObject go = activeItems [i].BuildSpriteObject (baseInventoryItem);
			go.transform.parent = transform;
			// Ten items per row, 20 units apart, with each new row 20 units lower; index 13 goes
			// to (60, -20).
			go.transform.localPosition = new Vector3 ((i % 10) * 20f, (i / 10) * -20f, 0f);
		}
		SetVisible (true);
		BuildSetMenu (null, true);
	}

	/// <summary>
	/// Every child object follows visible, but all backing panels are switched off first and only
	/// the panel for the current count is then set to visible.
	/// </summary>
	public void SetVisible (bool visible)
	{
		foreach (InventoryItem item in activeItems) {
			item.sprite.gameObject.SetActive (visible);
		}
		foreach (Transform t in transform) {
			t.gameObject.SetActive (visible);
		}

		foreach (CursorCollider go in backing) {
			go.gameObject.SetActive (false);
		}
		backing [activeItems.Count / 11].gameObject.SetActive (visible);

		isVisible = visible;
		takeInput = false;
		StartCoroutine (DelayInput ());
	}

	private IEnumerator DelayInput ()
	{
		yield return new WaitForEndOfFrame ();
		takeInput = isVisible;
	}

	/// <summary>
	/// tag is not used here. Entries are built only for item sprites that lie in the active region.
	/// Returns false when none qualify, and pushes the menu next frame when push is true.
	/// </summary>
	public override bool BuildSetMenu (string tag, bool push)
	{
		foreach (InventoryItem item in activeItems) {
			GameObject obj = item.sprite.transform.gameObject;
			if (obj == null) {
				continue;
			}
			
			if (!InActiveRegion (obj)) {
				continue;
			}
		
			SetMenuItem mi = new SetMenuItem ();
			menuDictionary.Add (mi, item);
			mi.item = obj;
			CursorCollider c = obj.GetComponent<CursorCollider> ();
			// The collider is added only once. A tall sprite, whose height exceeds its width by
			// more than 2, is widened by one unit, and the half-unit offset keeps its left edge in
			// place.
			if (c == null) {
				BoxCollider2D box = obj.AddComponent<BoxCollider2D> ();
				if (box.size.y - box.size.x > 2) {
					box.size += new Vector2 (1, 0);
					box.offset += new Vector2 (.5f, 0);
				}
				c = obj.AddComponent<CursorCollider> ();
				c.Colliders.Add (box);
			}
			// When entries overlap, the current selection is kept if its z is lower and the cursor
			// is still over it; otherwise the hovered entry becomes selected.
			c.OnMouseEnter = (GameObject enteredObject) => {

				if (Enabled || HasEnabledLink ()) {
								
					foreach (SetMenuItem test in menuItems) {
										
						if (test.item == enteredObject) {							
							if (selected != null && test != null) {
								if (selected.item.transform.position.z < test.item.transform.position.z 
															&& selected.item.GetComponent<CursorCollider> ().HasMouseOver ()) {
									break;
								}
							}
							selected = test;
							HighlightSelection (true);
							break;
						} 
					}
				}
			};
			// When the cursor leaves the selected entry, the selection moves to whichever entry is
			// still under the cursor with the smallest local z, if there is one.
			c.OnMouseExit = (GameObject exitedObject) => {
				if (selected != null) {
					selected.triggered = false;		
					if (selected.item == exitedObject && Enabled) {
						selected = null;
						foreach (SpriteHighlight highlight in highlights) {
							highlight.Clear ();
						}
						float dist = float.MaxValue;
						foreach (SetMenuItem test in menuItems) {
							if (test.item.GetComponent<CursorCollider> ()) {
								if (test.item.GetComponent<CursorCollider> ().HasMouseOver ()) {								
									if (dist > test.item.transform.localPosition.z) {
										dist = test.item.transform.localPosition.z;
										selected = test;
									}
								}							
							}							
						}
						if (selected != null) {
							HighlightSelection (true);
						}
					}
				}
			};
						
			// A click triggers only the current selection. An entry already triggered fires again
			// only when there is no typewriter, or when the typewriter has stopped typing and its
			// text is blank.
			c.OnMouseClick = (GameObject clickedObject) => {
				if (selected == null) {
					return;
				}
				if (clickedObject == selected.item) {		
					if (Enabled || HasEnabledLink ()) {
						if (!selected.triggered || null == DialogManager.Instance.dialogTypewriter || (!DialogManager.Instance.dialogTypewriter.typing && DialogManager.Instance.dialogTypewriter.Text.Trim ().Length == 0)) {
							TriggerSelected ();
							if (DialogManager.Instance.dialogTypewriter != null) {
								DialogManager.Instance.dialogTypewriter.ignoreNextSet = false;
							}
						}
					}
				}
				
			};
			menuItems.Add (mi);
		}
	
		// Links are first taken from the real positions. A missing direction is tried again with
		// the reference point 10000 units away on that axis, which wraps around the grid: with no
		// right neighbour, the leftmost entry is chosen, favouring the same row.
		for (int i = 0; i < menuItems.Count; i++) {
			SetMenuItem item = menuItems [i];
			Neighbors n = GetNeighbors (item, 0, 0);
			item.right = n.right;
			item.left = n.left;
			item.down = n.down;
			item.up = n.up;
			if (item.up == null) {
				item.up = GetNeighbors (item, 0, -1).up;
			}
			if (item.down == null) {
				item.down = GetNeighbors (item, 0, 1).down;
			}
			if (item.right == null) {
				item.right = GetNeighbors (item, -1, 0).right;
			}
			if (item.left == null) {
				item.left = GetNeighbors (item, 1, 0).left;			
			}
			item.neighbors = "U: " + ((item.up == null) ? " " : item.up.item.name) + ", D: " + ((item.down == null) ? " " : item.down.item.name) + ", L: " + ((item.left == null) ? " " : item.left.item.name) + ", R: " + ((item.right == null) ? " " : item.right.item.name) + ", ";
		}
		
		if (menuItems.Count == 0) {
			return false;
		}
		if (push) {
			MenuManager.PushMenuNextFrame (this);  
		}
		
		return true;
	}

	private struct Neighbors
	{
		public SetMenuItem right;
		public SetMenuItem left;
		public SetMenuItem up;
		public SetMenuItem down;
	}

	/// <summary>
	/// Scores every other entry by its offset from item, or from a point 10000 units away on an
	/// overridden axis. An entry in the same row or column scores by its distance along that axis
	/// only; other entries score by squared distance. The sign of x decides right or left, the sign
	/// of y decides up or down, and the lowest score wins. For up, ties go to the later entry.
	/// </summary>
	private Neighbors GetNeighbors (SetMenuItem item, int xOverride = 0, int yOverride = 0)
	{
		float minLeft = float.MaxValue;
		float minRight = float.MaxValue;
		float minUp = float.MaxValue;
		float minDown = float.MaxValue;
		Vector3 itemPos = item.item.transform.position;
		Neighbors neighbors = new Neighbors ();
		neighbors.down = neighbors.left = neighbors.right = neighbors.up = null;
		foreach (SetMenuItem test in menuItems) {
			if (test == item) {
				continue;
			}
			
			Vector3 testPos = test.item.transform.position;
			float x = testPos.x - ((xOverride != 0) ? Mathf.Sign (xOverride) * 10000f : itemPos.x);
			float y = testPos.y - ((yOverride != 0) ? Mathf.Sign (yOverride) * 10000f : itemPos.y);
			float dist = x * x + y * y;
			
			// An entry whose x and y offsets are equal is skipped unless its name is one character
			// long.
			if (x == y && test.item.name.Length != 1) {
				continue;
			}
			// excempt left / right / up / down keys from distance calculations (get the selected key out)
			if (testPos.y == itemPos.y && xOverride == 0) {
				y = 0;
				dist = Mathf.Abs (x);
			}
			if (testPos.x == itemPos.x && yOverride == 0) {
				x = 0;
				dist = Mathf.Abs (y);
			}
			
			if (x > 0) {
				if (dist < minRight) {
					minRight = dist;
					neighbors.right = test;
				}
			} else {
				if (x != 0) {
					if (dist < minLeft) {
						minLeft = dist;
						neighbors.left = test;
					}
				}
			}
			if (y > 0) {
				if (dist <= minUp) {								
					minUp = dist;
					neighbors.up = test;
				} 
			} else {
				if (y != 0) {
					if (dist < minDown) {
						minDown = dist;
						neighbors.down = test;
					}
				}
			}
			
		}
		return neighbors;
	}

	public override int GetInputFlags ()
	{
		return base.GetInputFlags () | (int)InputFlag.SPECIAL;
	}

	public override void HandleInput (InputEvent inputEvent)
	{	
		if (!Enabled || !takeInput) {
			return;
		}
		// Exits on back, or on a tap that is not a select and falls outside the current backing
		// panel. A set onExited runs once in place of Complete.
		if (inputEvent.HasFlag (InputFlag.BACK) || inputEvent.HasFlag (InputFlag.BACK_NO_KB) || 
		(inputEvent.HasFlag (InputFlag.TAP) && !inputEvent.HasFlag (InputFlag.SELECT) && !backing [activeItems.Count / 11].HasMouseOver ())) {
			if (onExited != null) {
				onExited ();
				onExited = null;
			} else {
				Complete ();
			}
			return;
		}
		base.HandleInput (inputEvent);
	}

	public override void OnPush ()
	{
		base.OnPush ();
		// With highlighting on, the first entry becomes selected if nothing is selected yet.
		if (highlightSelection && menuItems.Count > 0) {
			if(selected == null) {
				selected = menuItems[0];
			}
			HighlightSelection (false);
		}
	}

	/// <summary>
	/// Does nothing while hidden or during the input delay. With no onSelect and no item menu, it
	/// only shows the inventory again.
	/// </summary>
	public override void TriggerSelected ()
	{
		if (!isVisible || !takeInput) {
			return;
		}
		if (onSelect != null) {
			onSelect (menuDictionary [selected].action);
			onSelect = null;
		} else if (menuDictionary [selected].menu != null) {
			takeInput = false;

			string itemMenu = menuDictionary [selected].menu;			
			DialogManager.Instance.DialogMenu.UpdateCreationTime ();
			// Each "\\n" in the menu text becomes a newline. Every tag in the reply is cut out and
			// opened or closed against this menu until no '<' remains. An unrecognised tag stops
			// the loop and shows the inventory again, and so does a reply with no tag.
			DialogManager.Instance.showMenu (itemMenu.Replace ("\\n", "\n"), delegate(string selection) {
				if (selection.IndexOf ('<') != -1) {					
					do {
					int searchIdx = 0;
					// Drops the text before the next '<' so that the tag check starts at index 0.
					selection = Utils.FastSubstring (selection, selection.IndexOf ('<'));
					TagCheckResult tagResult;
					if (Tag.CheckTags (tags, ref searchIdx, selection, out tagResult)) {						
						selection = selection.Replace (tagResult.TagString, string.Empty);						
						switch (tagResult.Response) {
						case TagResponse.VALID:
							tagResult.CheckedTag.Open (this, tagResult);
							break;
						case TagResponse.VALID_END:
							tagResult.CheckedTag.Close (this);							
							break;
						}
					} else {							
						selection = null;
						SetVisible (true);
					}
						} while (!(selection == null || selection.IndexOf ('<') == -1));
				} else {
					SetVisible (true);
				}
			}, false);
		} else {
			SetVisible (true);
		}

	}

	/// <summary>
	/// When the dialog finishes, a Kill tag seen in the menu reply ends the inventory through
	/// onExited or Complete; otherwise the inventory is shown and pushed again.
	/// </summary>
	protected override void LoadDialogFromMenu (string path, string node)
	{
		DialogManager.Instance.dialogTypewriter.onFinishCallback = () => {
			if (killOnReturn) {
				killOnReturn = false;				
				if (onExited != null) {
					onExited ();
				} else {
					Complete ();					
				}
			} else {
				SetVisible (true);
				MenuManager.PushMenuNextFrame (this);
			}
		};
		SceneManager.Instance.LoadDialog (path, node, null, true, true, false);
		MenuManager.PushMenuNextFrame (DialogManager.Instance.DialogMenu);
	}

	/// <summary>
	/// One item definition. sprite and tag belong to the object made by BuildSpriteObject and are
	/// replaced on each build.
	/// </summary>
	public class InventoryItem
	{
		public string id;
		public string spriteName;
		public string currSprite;
		public string itemName;
		public RagePixelSprite sprite;
		public SetTag tag;
		public string menu;
		public string action;

		public InventoryItem (string _id, string _sprite, string _name, string _menu = null, string frame = null)
		{
			id = _id;
			spriteName = _sprite;
			currSprite = spriteName;
			itemName = _name;
			menu = _menu;
		}

		/// <summary>
		/// A sprite name starting with "$" is looked up in Memory. A value of the form "name,anim"
		/// sets the sprite from the first part and plays the animation named by the second.
		/// </summary>
		public GameObject BuildSpriteObject (GameObject baseObject)
		{			
			GameObject go = (GameObject)GameObject.Instantiate (baseObject);
			sprite = go.GetComponent<RagePixelSprite> ();
			
			currSprite = spriteName;
			if (currSprite.StartsWith ("$")) {
				currSprite = (string)Memory.Get (currSprite, "[Memory Value Not Defined]");					
			}
			if (currSprite.Contains (",")) {
				string[] data = currSprite.Split (new char[] {','});
				sprite.SetSprite (data [0]);
				sprite.PlayNamedAnimation (data [1]);
			} else {
				sprite.SetSprite (currSprite);
			}
			tag = go.AddComponent<SetTag> ();
			return go;
		}
		
		/// <summary>
		/// Resolves the sprite the same way as BuildSpriteObject, but changes only an already built
		/// sprite.
		/// </summary>
		public void UpdateSprite ()
		{
			currSprite = spriteName;
			if (currSprite.StartsWith ("$")) {
				currSprite = (string)Memory.Get (currSprite, "[Memory Value Not Defined]");					
			}
			if (currSprite.Contains (",")) {
				string[] data = currSprite.Split (new char[] {','});
				if (sprite != null) {
					sprite.SetSprite (data [0]);
					sprite.PlayNamedAnimation (data [1]);
				}
			} else if (sprite != null) {
				sprite.SetSprite (currSprite);
			}
		}


	}

	#region Dialog Manager Callback Methods
	/// <summary>
	/// Only sets the flag; the finish callback in LoadDialogFromMenu acts on it.
	/// </summary>
	protected void Kill (TagCheckResult result)
	{
		killOnReturn = true;
	}
	#endregion

	#region Void 

	public override void HighlightSelection (bool playSound)
	{
		base.HighlightSelection (playSound);
		StartCoroutine (PrintSelectedNextFrame ());
	}

	/// <summary>
	/// At end of frame, loads the detail dialog only when the selection has changed since the last
	/// load, using the item's sprite name with "$" removed as the node.
	/// </summary>
	IEnumerator PrintSelectedNextFrame ()
	{
		yield return new WaitForEndOfFrame ();
		if (Enabled && selected != null && lastPrinted != selected && isVisible) {								
			lastPrinted = selected;
			SceneManager.Instance.LoadDialog ("detail/inventory", menuDictionary [selected].spriteName.Replace ("$", string.Empty), string.Empty, false, false, true);
		}

	}

	IEnumerator SetVisibleNextFrame (bool visible)
	{
		yield return new WaitForEndOfFrame ();
		SetVisible (visible);
	}

	/// <summary>
	/// Hides the inventory and pops the menu one frame later. The text is cleared at once unless
	/// clearText is false.
	/// </summary>
	public void Complete (bool clearText = true)
	{		
		StartCoroutine (SetVisibleNextFrame (false));
		if (clearText) {
			DialogManager.Instance.dialogTypewriter.ClearText (false);
		}
		
		StartCoroutine (PopNextFrame ());
	}

	IEnumerator PopNextFrame ()
	{
		yield return new WaitForEndOfFrame ();		
		MenuManager.PopMenuIf (this);
	}
	#endregion


}
