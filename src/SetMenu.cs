/*
 * Builds a navigable menu from the clickable objects in the current scene, then drives their
 * selection, highlighting and triggering. BuildSetMenu collects the objects for a tag plus the
 * active arrows, wraps each in a SetMenuItem and wires cursor callbacks onto its CursorCollider.
 * It then computes up, down, left and right neighbours from positions, applies manual links from
 * SetTag and sorts the items left to right. Pointer callbacks and HandleInput both write Selected
 * and then call HighlightSelection, which compares the new item with lastSelected to decide on
 * unhighlight actions and toggle sounds. TriggerSelected fires the object's action or opens the
 * interaction menu, and Reload rebuilds after a scene change while keeping the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A Menu whose entries are scene objects rather than text lines, with focus moved by pointer,
/// d-pad, shoulder buttons or links to neighbouring menus.
/// </summary>
public class SetMenu : Menu {

	[Serializable]
	public class SetMenuItem {
		public GameObject item;
		/// <summary>
		/// Readable summary in the form "U: a, D: b, L: c, R: d, ", written after the manual links
		/// are applied, with a blank for each missing link.
		/// </summary>
		public string neighbors;
		public SetMenuItem left;
		public SetMenuItem right;
		public SetMenuItem up;
		public SetMenuItem down;
		/// <summary>
		/// Set by TriggerSelected and cleared on pointer exit, on a move to a new item and when
		/// menus close; a click on an item that is already triggered fires it again only once the
		/// dialog typewriter has stopped and is empty.
		/// </summary>
		public bool triggered = false;
	}

	/// <summary>
	/// Compares world x only, and a null entry or item compares equal to anything, so items with
	/// the same x may swap order between sorts.
	/// </summary>
	protected class SetMenuSorter : IComparer<SetMenuItem> {
		// Sorts the SetMenu by horizontal position

		public int Compare(SetMenuItem a, SetMenuItem b) {
			if (a == null || b == null || null == a.item || null == b.item) {
				return 0;
			}
			Vector3 p = a.item.transform.position;
			return p.x.CompareTo(b.item.transform.position.x);
		}
	}

	/// <summary>
	/// Its transform position is the lower-left corner of the region that InActiveRegion tests, and
	/// its size is the extent; when it is null, every object counts as inside.
	/// </summary>
	public BoxCollider2D activeRegion;

	public bool highlightSelection = true;
	public bool showInfo = true;
	public bool useInteractionMenu;

	// The menu
	protected List<SetMenuItem> menuItems;
	public Dictionary<string, string> tagStrings = new Dictionary<string, string>();
	protected SetMenuItem selected;
	/// <summary>
	/// HighlightSelection copies selected into this on every call, so between calls it holds the
	/// item that was highlighted last.
	/// </summary>
	protected SetMenuItem lastSelected; // used for dpad - sometimes we want to ignore selected and use last selected

	public SetMenuItem Selected {
		get {
			return selected;
		}
		set {
			selected = value;
		}
	}

	// Current tag
	public string currentTag;

	/// <summary>
	/// Pool of SpriteHighlight children, one per highlighted sprite; it only grows through
	/// AddHighlight and is cleared rather than shrunk.
	/// </summary>
	protected List<SpriteHighlight> highlights;
	public Color highlightColor = Color.white;
	public bool highlightText = false;

	public InteractionMenu interactionMenu;

	public string[] interactions;
	/// <summary>
	/// Also passed to InteractionMenu.Launch, and decides whether every cursor collider is
	/// refreshed when the interaction menu exits.
	/// </summary>
	public bool dpad = false; //whether the item has been selected using the dpad

	/// <summary>
	/// When true, the highlighted or hovered item's descriptive name, or its object name, is
	/// printed as grey rollover text.
	/// </summary>
	public bool rollover = false;

	/// <summary>
	/// Creates the first highlight child and an empty item list before base.Awake, so both exist
	/// before any build or highlight call.
	/// </summary>
	public override void Awake() {
		AddHighlight();

		menuItems = new List<SetMenuItem>();

		base.Awake();

	}

	public override bool Enabled {
		get {
			return base.Enabled;
		}
		set {
			base.Enabled = value;
			// Switching the menu on with rollover enabled clears any leftover rollover text by
			// printing an empty name.
			if (rollover && value) {
				SetRollover(string.Empty);
			}
		}
	}



	protected virtual void SetRollover(string item) {
		// A name starting with "<$" is read as a Memory key: every angle bracket is stripped, the
		// value is looked up and its quotes are removed, so "<$hero>" reads key "$hero". Printing
		// happens only when a typewriter exists, the scene is not paused, the typewriter accepts
		// rollovers and no inventory is visible.
		if (item.StartsWith("<$")) {
			item = ((string)Memory.Get(item.Replace("<", string.Empty).Replace(">", string.Empty).Trim(), Memory.UNDEFINED_STRING)).Replace("\"", string.Empty);
		}
		if (DialogManager.Instance.dialogTypewriter != null && 
		    !SceneManager.Instance.Paused && DialogManager.Instance.dialogTypewriter.CanDisplayRollover()) {
			if (SceneManager.Instance.inventoryMenu == null || !SceneManager.Instance.inventoryMenu.isVisible) {
				DialogManager.Instance.PrintText("<color=128,128,128><cap>" + item + "</color>",true,true);
			}
		}
	}

	/// <summary>
	/// Adds one child named "__Highlight" that carries a SpriteHighlight; HighlightSelection skips
	/// sprites whose names contain "__Highlight", so highlights never outline each other.
	/// </summary>
	private void AddHighlight() {
		if (highlights == null) {
			highlights = new List<SpriteHighlight>();
		}

		GameObject go = new GameObject("__Highlight", new System.Type[] { typeof(SpriteHighlight) });
		SpriteHighlight h = go.GetComponent<SpriteHighlight>();

		h.transform.parent = base.transform;
		highlights.Add(h);
	}

	// When changing scenes
	public void Reload(bool fromScroll = false) {
		// Figure out our selected item
		SetMenuItem lastSelected = Selected;

		// If we lost the selected item, set it to null
		if (Selected != null && null == Selected.item && !fromScroll) {
			// The local copy above still holds the lost item, so the neighbour mapping below can
			// use its old links.
			Selected = null;
		}

		// Rebuild the set menu
		BuildSetMenu(currentTag, false);

		// After a scroll the selection jumps to an edge: an old item at x -3 picks the rightmost
		// visible item through the reverse search, an old item at x 2 picks the leftmost, and with
		// no old item the leftmost is chosen.
		if (fromScroll && menuItems.Count != 0) {
			// If we've scrolled, give preference to the item that was already at the left or right edge
			if (null != lastSelected && null != lastSelected.item) {
				if (lastSelected.item.transform.position.x < 0) {
					Selected = GetFirstVisible(true);
				} else {
					Selected = GetFirstVisible(false);
				}
			} else { // start left
				Selected = GetFirstVisible();
			}
		} else if (InputManager.Instance.DPad && null != lastSelected) {
			// The stale links are used only when the old object is no longer in the rebuilt list;
			// the first non-null link of right, left, up and down is looked up by GameObject, and
			// the result is null if that neighbour has gone too.
			if (null == SetMenuItemFromGameObject(lastSelected.item)) {
				// If the item we were on is gone, map to a neighbor
				if (null != lastSelected.right) {
					selected = SetMenuItemFromGameObject(lastSelected.right.item);
				} else if (null != lastSelected.left) {
					selected = SetMenuItemFromGameObject(lastSelected.left.item);
				} else if (null != lastSelected.up) {
					selected = SetMenuItemFromGameObject(lastSelected.up.item);
				} else if (null != lastSelected.down) {
					selected = SetMenuItemFromGameObject(lastSelected.down.item);
				}
			}
		}
		// Redraws silently, and only while this menu is the active one, so a rebuild in the
		// background draws no highlights.
		if (InputManager.Instance.DPad && MenuManager.ActiveMenu() == this) {
			HighlightSelection(false);
		}
	}

	/// <summary>
	/// Linear search by GameObject reference; a destroyed object or one that is not in this menu
	/// gives null.
	/// </summary>
	public SetMenuItem SetMenuItemFromGameObject(GameObject obj) {
		foreach (SetMenuItem item in menuItems) {
			if (item.item == obj) {
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// The list is always cleared first, so a build that returns false still drops the old items;
	/// false means nothing usable was found and nothing was pushed, which never happens in
	/// interaction mode.
	/// </summary>
	public virtual bool BuildSetMenu(string tag, bool push = true) {
		currentTag = tag;
		menuItems.Clear();

		List<GameObject> actionObjects;
		// In interaction mode every actionable object is collected, because the action is chosen
		// later from the menu; otherwise only objects for the given tag are collected.
		if (useInteractionMenu) {
			actionObjects = SceneManager.Instance.GetObjectsForAction("ALL_ACTIONS");
		} else {
			actionObjects = SceneManager.Instance.GetObjectsForAction(tag);
		}

		// Add arrows (their tags get added upon instantiation)
		foreach (SetTag arrowTag in SceneManager.Instance.Arrows) {
			if (null == arrowTag) {
				continue;
			}
			if (arrowTag.gameObject.activeInHierarchy) {
				// Active arrows are appended to the found objects, and arrow entries that are null
				// are skipped.
				actionObjects.Add(arrowTag.gameObject);
			}
		}

		// If there's nothing to build, abort and don't push
		if (actionObjects.Count == 0 && !useInteractionMenu) {
			return false;
		}

		// Look for menu items in those objects and add them to our list
		foreach (GameObject obj in actionObjects) {

			// Skip null or inactive objects
			if (null == obj || !InActiveRegion(obj)) {
				// Objects outside the active region are dropped here, so neighbours are only
				// computed among items that are in the region at build time.
				continue;
			}

			SetMenuItem setMenuItem = new SetMenuItem();
			setMenuItem.item = obj;

			// Some menu items already have colliders from the art
			CursorCollider cursorCollider = obj.GetComponent<CursorCollider>();
			// An object without a CursorCollider gets a new BoxCollider2D and CursorCollider;
			// later builds find that CursorCollider and reuse it instead of adding more.
			if (null == cursorCollider) {
				BoxCollider2D boxCollider = obj.AddComponent<BoxCollider2D>();
				cursorCollider = obj.AddComponent<CursorCollider>();
				cursorCollider.Colliders.Add(boxCollider);
			}

			// Otherwise we don't check for collision reentry
			cursorCollider.TriggerOnHold = true;

			// Pointer hits are limited to the same region that filters the items.
			cursorCollider.ActiveRegion = activeRegion;

			// The callbacks are assigned, not added, on every build, so an object never runs
			// handlers from an earlier build twice.
			cursorCollider.OnMouseEnter = delegate(GameObject enteredObject) {
				OnSelect(enteredObject);
			};

			// If the cursor leaves the previously-selected item, clear the selection if that item does not contain it (otherwise ignore)
			// (otherwise it could be a drag from previous selection, which should be retained)
			cursorCollider.OnMouseExit = delegate(GameObject exitedObject) {
				if (null != Selected) {
					// Any exit while something is selected clears its triggered flag and marks the
					// focus as pointer-driven, even when a different object was left.
					Selected.triggered = false;
					dpad = false;
					if (Selected.item == exitedObject) {
						if (Enabled || HasEnabledLink()) {
							Selected = null;
							// Clearing the highlights first means that nothing stays lit if no
							// item is under the cursor any more.
							HighlightSelection(true);
							// Look for the menu item with the foremost Z position that still has the cursor over it
							float z = float.MaxValue;
							// Among the items still under the cursor, the one with the smallest
							// local z wins: with overlapping items at z 2 and z -1, the item at -1
							// becomes selected.
							foreach (SetMenuItem item in menuItems) {
								if (item.item.GetComponent<CursorCollider>() && item.item.GetComponent<CursorCollider>().HasMouseOver()) {
									if (z > item.item.transform.localPosition.z) {
										z = item.item.transform.localPosition.z;
										Selected = item;
									}
								}
							}
							if (null != Selected) {
								if (rollover) {
									SetTag selectedTag = selected.item.GetComponent<SetTag>();
									if (selectedTag != null) {
										SetRollover(!string.IsNullOrEmpty(selectedTag.descriptiveName) ? selectedTag.descriptiveName : Selected.item.name);
									}
								}
								HighlightSelection(true);
							}
							else if (rollover) {
								SetRollover(string.Empty);
							}
						}
					}
				}
			};

			cursorCollider.OnMouseClick = delegate(GameObject clickedObject) {
				OnSelect(clickedObject);
				// The click first selects the object, then fires only if the click landed on the
				// item that is now selected.
				if (null != Selected && null != Selected.item && clickedObject == Selected.item) {
					if (Enabled || HasEnabledLink()) {
						if (!Selected.triggered || null == DialogManager.Instance.dialogTypewriter || (!DialogManager.Instance.dialogTypewriter.typing && DialogManager.Instance.dialogTypewriter.Text.Trim().Length == 0)) {
							TriggerSelected();
							if (null != DialogManager.Instance.dialogTypewriter) {
								DialogManager.Instance.dialogTypewriter.ignoreNextSet = false;
							}
						}
					}
				}
			};
			menuItems.Add(setMenuItem);
		}

		// For this object, find its horizontal and vertical neighbors
		foreach (SetMenuItem setMenuItem in menuItems) {
			// The neighbour search compares every pair of items; each direction keeps the smallest
			// positive distance measured along its own axis.
			float bestLeft = float.MaxValue;
			float bestRight = float.MaxValue;
			float bestUp = float.MaxValue;
			float bestDown = float.MaxValue;

			// Get the object's position (used for determining neighbors)
			Vector3 pos = setMenuItem.item.transform.position;
			if (setMenuItem.item.GetComponent<Renderer>() != null) {
				// When a Renderer exists, its bounds centre is used instead of the pivot, so large
				// sprites are judged by their visual middle.
				pos = setMenuItem.item.GetComponent<Renderer>().bounds.center; // (center of the renderer)
			}

			// Compare to every other object
			foreach (SetMenuItem testItem in menuItems) {
				// Skip self and objects with the same position
				if (testItem == setMenuItem || testItem.item == setMenuItem.item) {
					// Two entries that wrap the same object are skipped, so an item never links to
					// itself.
					continue;
				}

				// Get the test object's position
				Vector3 testPos = testItem.item.transform.position;
				if (testItem.item.GetComponent<Renderer>() != null) {
					testPos = testItem.item.GetComponent<Renderer>().bounds.center; // (center of the renderer)
				}
					
				// Find the horizontal and vertical deltas
				float deltaX = testPos.x - pos.x;
				float deltaY = testPos.y - pos.y;

				// Near-diagonal neighbours count for both axes: for a delta of (30, 25) the sides
				// differ by 5, which is under 10, so the item is a candidate to the right and
				// upward; for (30, 5) it is only a candidate to the right.
				bool equalish = Mathf.Abs(Mathf.Abs(deltaX) - Mathf.Abs(deltaY)) < 10; // handle nearly equal sides

				bool xLarger = Mathf.Abs(deltaX) > Mathf.Abs(deltaY);
				bool yLarger = Mathf.Abs(deltaX) < Mathf.Abs(deltaY);

				// check horizontally (if the Y is larger, we don't do X checks - the X is no longer a candidate)
				if (xLarger || equalish) {
					// If the neighbor is to the right
					if (deltaX > 0) {
						// Is it the closest right neighbor?
						if (deltaX < bestRight) {
							bestRight = deltaX;
							setMenuItem.right = testItem;
						}
					} else {  // If the neighbor is to the left
						// Is it the closest left neighbor?
						if (-deltaX < bestLeft) {
							// A deltaX of 0 lands in this branch, so an item at the same x and
							// within 10 units vertically becomes the left link at distance 0.
							bestLeft = -deltaX;
							setMenuItem.left = testItem;
						}
					}
				}

				// check vertically (if the X is larger, we don't do Y checks - the Y is no longer a candidate)
				if (yLarger || equalish) {
					// If the neighbor is above
					if (deltaY > 0) {
						// Is it the closest up neighbor?
						if (deltaY < bestUp) {
							bestUp = deltaY;
							setMenuItem.up = testItem;
						}
					} else { // If the neighbor is below
						// Is it the closest down neighbor?
						if (-deltaY < bestDown) {
							// Likewise, a deltaY of 0 lands here, so an item at the same height
							// can become the down link at distance 0.
							bestDown = -deltaY;
							setMenuItem.down = testItem;
						}
					}
				}

			}

			// Manual links from the SetTag override the computed ones. Each list is walked in
			// order, and the first entry that is in this menu wins: with [absent A, present B] the
			// link is B. With noLinkIfBlank set, each absent entry writes null before the walk
			// moves on, so a list whose entries are all absent leaves no link at all.
			SetTag itemTag = setMenuItem.item.GetComponent<SetTag>();
			foreach (SetTag upNeighbor in itemTag.manualMenu.up) {
				if (MenuItemFromTag(upNeighbor) != null || itemTag.manualMenu.noLinkIfBlank) {
					SetMenu.SetMenuItem itemFromTag = MenuItemFromTag(upNeighbor);
					if (itemFromTag != null || itemTag.manualMenu.noLinkIfBlank) {
						setMenuItem.up = itemFromTag;
						if (itemFromTag != null) {
							break;
						}
					}
				}
			}
			foreach (SetTag downNeighbor in itemTag.manualMenu.down) {
				if (MenuItemFromTag(downNeighbor) != null || itemTag.manualMenu.noLinkIfBlank) {
					SetMenu.SetMenuItem itemFromTag = MenuItemFromTag(downNeighbor);
					if (itemFromTag != null || itemTag.manualMenu.noLinkIfBlank)
					{
						setMenuItem.down = itemFromTag;
						if (itemFromTag != null)
						{
							break;
						}
					}
				}
			}
			foreach (SetTag leftNeighbor in itemTag.manualMenu.left) {
				if (MenuItemFromTag(leftNeighbor) != null || itemTag.manualMenu.noLinkIfBlank) {
					SetMenu.SetMenuItem itemFromTag = MenuItemFromTag(leftNeighbor);
					if (itemFromTag != null || itemTag.manualMenu.noLinkIfBlank) {
						setMenuItem.left = itemFromTag;
						if (itemFromTag != null) {
							break;
						}
					}
				}
			}
			foreach (SetTag rightNeighbor in itemTag.manualMenu.right) {
				if (MenuItemFromTag(rightNeighbor) != null || itemTag.manualMenu.noLinkIfBlank) {
					SetMenu.SetMenuItem itemFromTag = MenuItemFromTag(rightNeighbor);
					if (itemFromTag != null || itemTag.manualMenu.noLinkIfBlank) {
						setMenuItem.right = itemFromTag;
						if (itemFromTag != null) {
							break;
						}
					}
				}
			}
			// The fallback to the scene's navigation controls applies only when a manual list
			// named something but no link resulted; an empty list never triggers it, and a
			// navigation control outside this menu still gives null.
			if (itemTag.manualMenu.linkNavigationIfBlank) {
				if (setMenuItem.right == null && itemTag.manualMenu.right.Length != 0) {
					setMenuItem.right = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.right);
				}
				if (setMenuItem.left == null && itemTag.manualMenu.left.Length != 0) {
					setMenuItem.left = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.left);
				}
				if (setMenuItem.up == null && itemTag.manualMenu.up.Length != 0) {
					setMenuItem.up = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.up);
				}
				if (setMenuItem.down == null && itemTag.manualMenu.down.Length != 0) {
					setMenuItem.down = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.down);
				}
			}


			// Record results
			setMenuItem.neighbors = "U: " + (setMenuItem.up == null ? " " : setMenuItem.up.item.name)
					+ ", D: " + (setMenuItem.down == null ? " " : setMenuItem.down.item.name)
					+ ", L: " + (setMenuItem.left == null ? " " : setMenuItem.left.item.name)
					+ ", R: " + (setMenuItem.right == null ? " " : setMenuItem.right.item.name) + ", ";
		}
		// Sorting happens after linking, so the links do not depend on order; the left-to-right
		// order is what shoulder buttons, GetFirstVisible and the flipGUI edge choices rely on.
		menuItems.Sort(new SetMenuSorter());

		// If there's still nothing to build, abort and don't push
		if (menuItems.Count == 0 && !useInteractionMenu) {
			return false;
		}

		// If we have a selected item, find it again
		if (null != Selected) {
			// The items are new objects after a rebuild, so the old selection is matched by its
			// GameObject; if no match is found, Selected stays null.
			GameObject selectedGO = Selected.item;
			Selected = null;

			foreach (SetMenuItem item in menuItems) {
				if (item.item == selectedGO) {
					Selected = item;
					break;
				}
			}
		}

		// If push == false, this will be handled externally
		if (push) {
			MenuManager.PushMenuNextFrame(this);
		}

		// Might as well set up the highlighted item
		if (InputManager.Instance.DPad && push) {

			if (Selected == null && menuItems.Count != 0) {
				// With a gamepad and no surviving selection, the rightmost visible item is chosen
				// when the GUI is flipped, otherwise the leftmost.
				Selected = GetFirstVisible(SceneManager.Instance.flipGUI);
			}

			HighlightSelection(false);
		}
		return true;
	}

	// If an object is selected in the set menu
	protected void OnSelect(GameObject selectedObject) {
		// Pointer selection also works while this menu is disabled, as long as a linked menu is
		// enabled; in that case this menu is pushed next frame.
		if (Enabled || HasEnabledLink()) {
			// If this menu wasn't previously enabled, push it
			if (!Enabled) {
				MenuManager.PushMenuNextFrame(this);
			}

			// Since the mouse entered an item, the item wasn't highlighted through the dpad
			dpad = false;

			foreach (SetMenuItem item in menuItems) {
				if (item.item == selectedObject) {

					// Fix trailing back: If there is already a selected menu item, and the *currently selected* item does not have the cursor over it, bail
					// This is important when we are dragging our finger over several menu items
					if (null != Selected && null != item && null != Selected.item) {
						// The current selection is kept when it lies at a smaller z than the newly
						// entered item and the cursor is still on it: with the selection at z 1
						// and a new item at z 3, dragging onto the new item changes nothing.
						if (Selected.item.transform.position.z < item.item.transform.position.z && Selected.item.GetComponent<CursorCollider>().HasMouseOver()) {
							break;
						}
					}

					Selected = item;
					HighlightSelection();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Matches the tag's GameObject against the items; a null tag, or a tag on an object that is
	/// not in this menu, gives null, which the manual-link code treats as a blank.
	/// </summary>
	protected SetMenuItem MenuItemFromTag(SetTag tag) {
		if (tag == null) {
			return null;
		}
		foreach (SetMenuItem item in menuItems) {
			if (item.item.gameObject == tag.gameObject) {
				return item;
			}
		}
		return null;
	}

	// Receive input
	public override int GetInputFlags() {
		return InputFlags();
	}
	protected override int InputFlags() {
		return (int)(InputFlag.SELECT | InputFlag.UP | InputFlag.DOWN | InputFlag.LEFT | InputFlag.RIGHT
			| InputFlag.BACK | InputFlag.LEFT_SHOULDER | InputFlag.RIGHT_SHOULDER
			| InputFlag.LEFT_TRIGGER_HOLD | InputFlag.RIGHT_TRIGGER_HOLD | InputFlag.BACK_NO_KB);
	}

	// Check if a game object is in the active region
	public bool InActiveRegion(GameObject go) {

		// If we have an active region, and this object is not set to be always active, check it
		if (null != activeRegion && null != go && !go.GetComponent<SetTag>().alwaysActive) {
			// Check if the game object is in our box collider
			Vector3 delta = go.transform.position - activeRegion.transform.position;
			// The region spans the box size measured from its transform position, not from its
			// offset: with the corner at (0, 0) and a size of (100, 50), an object at (120, 10) is
			// outside, while (100, 50) is inside because the edges are inclusive. A null object, a
			// null region and an object tagged alwaysActive all pass.
			if (delta.x < 0 || delta.x > activeRegion.size.x || delta.y < 0 || delta.y > activeRegion.size.y) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Walks the sorted list from the left, or from the right when reverse is set, and returns the
	/// first item inside the region, or null when none is inside.
	/// </summary>
	public SetMenuItem GetFirstVisible(bool reverse = false) {
		SetMenuItem result = null;
		if (reverse) {
			for (int i = menuItems.Count - 1; i >= 0; i--) {
				if (InActiveRegion(menuItems[i].item)) {
					result = menuItems[i];
					break;
				}
			}
		} else {
			for (int i = 0; i < menuItems.Count; i++) {
				if (InActiveRegion(menuItems[i].item)) {
					result = menuItems[i];
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Position in the x-sorted list, or -1 when nothing is selected or the selection is not in the
	/// list.
	/// </summary>
	private int GetSelectedIndex() {
		if (null != selected) {
			return menuItems.IndexOf(selected);
		}
		return -1;
	}

	// Handle input
	public override void HandleInput(InputEvent inputEvent) {

		// Only process input if we are enabled
		if (!Enabled) {
			return;
		}

		// Allow going back in an interaction menu via back/circle button
		if (useInteractionMenu) {
			// Back behaves like pressing toward the linked menu on the outer side of the GUI,
			// right when flipped and left otherwise; the event is always consumed, and the
			// selection is cleared only if a link was followed.
			if (inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB)) {
				if (SceneManager.Instance.flipGUI) {
					// Same as for the options menu, navigate right
					if (CheckMenuLinks(new InputEvent((int)InputFlag.RIGHT))) {
						Selected = null;
					}
				} else {
					// Navigate left
					if (CheckMenuLinks(new InputEvent((int)InputFlag.LEFT))) {
						Selected = null;
					}
				}
				return;
			}
		}

		// If we pressed a shoulder button, forward to the Navigation class
		if (inputEvent.HasFlag(InputFlag.RIGHT_TRIGGER_HOLD) || inputEvent.HasFlag(InputFlag.LEFT_TRIGGER_HOLD)) {
			// Trigger holds go to scene navigation and are not also treated as moves.
			SceneManager.Instance.CheckNavigationForInput(inputEvent);
			return;
		}

		SetMenuItem prevSelected = Selected;
		if (Selected != null) {
			if (inputEvent.HasFlag(InputFlag.SELECT)) {
				dpad = true;
				// Select fires the item when there is no typewriter, when it only shows rollover
				// text, or when it has finished and is empty, so pressing select during dialog
				// does not fire the item again.
				if (null == DialogManager.Instance.dialogTypewriter || DialogManager.Instance.dialogTypewriter.isRollover || (!DialogManager.Instance.dialogTypewriter.typing && DialogManager.Instance.dialogTypewriter.Text.Trim().Length == 0)) {
					TriggerSelected();
				}
			}

			// Dpad
			if (inputEvent.HasFlag(InputFlag.LEFT)) {
				// A missing link in the pressed direction leaves Selected null; the block below
				// then tries a linked menu or restores the previous item.
				Selected = Selected.left;
				dpad = true;
			}
			if (inputEvent.HasFlag(InputFlag.RIGHT)) {
				Selected = Selected.right;
				dpad = true;
			}
			if (inputEvent.HasFlag(InputFlag.UP)) {
				Selected = Selected.up;
				dpad = true;
			}
			if (inputEvent.HasFlag(InputFlag.DOWN)) {
				Selected = Selected.down;
				dpad = true;
			}

			// Shoulders cycle through all objects

			// Faster scroll with shoulder buttons
			if (inputEvent.HasFlag(InputFlag.LEFT_SHOULDER)) {
				// Shoulders step through the x-sorted list, so the left shoulder on index 0 leaves
				// nothing selected and falls through to the menu links, just like running off an
				// edge with the d-pad.
				int index = GetSelectedIndex();
				if (index != -1) {
					index--;
					if (index >= 0) {
						Selected = menuItems[index];
					} else {
						Selected = null;
					}
				} else {
					Selected = null;
				}
				dpad = true;
			}
			if (inputEvent.HasFlag(InputFlag.RIGHT_SHOULDER)) {
				int index = GetSelectedIndex();
				if (index != -1) {
					index++;
					if (index < menuItems.Count) {
						Selected = menuItems[index];
					} else {
						Selected = null;
					}
				} else {
					Selected = null;
				}
				dpad = true;
			}

		}
		// If we didn't have any objects selected
		else if (menuItems.Count > 0 && InputManager.Instance.DPad) {
			// With nothing selected, a gamepad press only picks the edge item, the last when
			// flipped and the first otherwise, and does not also move or fire.
			Selected = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
		}

		// If we still don't have anything selected, see if there are menu links
		if (Selected == null) {
			// If no menu link takes the input, the previous item is restored, or the edge item
			// when there was none, so d-pad focus never drops off an edge; both paths highlight
			// without a sound.
			if (!CheckMenuLinks(inputEvent)) {
				if (null == prevSelected) {
					if (menuItems.Count == 0) {
						return;
					}
					prevSelected = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
				}
				Selected = prevSelected;
				HighlightSelection(false);
			} else {
				HighlightSelection(false);
			}
		} else if (Selected != prevSelected) { // If our selected item changed
			// A move to a new item resets its triggered flag, so select can fire it right away,
			// and plays the toggle sound.
			Selected.triggered = false;
			HighlightSelection();
		}

	}

	// Find a menu object in the linked menus
	public bool ContainsMenu(Menu menu) {
		// True when the menu's own GameObject is one of this menu's items, for example a TextMenu
		// that sits in the scene.
		foreach (SetMenuItem item in menuItems) {
			if (item.item == menu.gameObject) {
				return true;
			}
		}
		return false;
	}

	// Select the gameobject that links to the given menu from the correct direction (assuming we flipped the GUI if necessary)
	public virtual bool ReturnFromMenu(Menu menu, InputFlag inputDir) {
		// Focus moves from the item that hosts the returning menu to its neighbour in inputDir,
		// and the result tells the caller whether anything took focus.
		foreach (SetMenuItem item in menuItems) {
			if (item.item == menu.gameObject) {
				switch (inputDir) {
					case InputFlag.LEFT:
						if (null != item.left) {
							Selected = item.left;
						}
						break;

					case InputFlag.RIGHT:
						if (null != item.right) {
							Selected = item.right;
						}
						break;

					case InputFlag.DOWN:
						if (null != item.down) {
							Selected = item.down;
						}
						break;

					case InputFlag.UP:
						if (null != item.up) {
							Selected = item.up;
						}
						break;
				}

				// If we didn't find an actual link from the expected direction, see if a link exists in the expected direction
				if (Selected == item) {
					if (CheckMenuLinks(new InputEvent((int)inputDir))) {
						return true;
					}
					return false;
				}

				HighlightSelection();
				return true;
			}
		}
		return false;
	}
		
	public virtual void HighlightSelection(bool playSound = true) {

		// In interaction mode, the item that lost focus receives its "unhighlight" action first;
		// playToggle is computed before lastSelected is overwritten, which happens even when the
		// new selection is null.
		if (null != lastSelected && lastSelected != selected && useInteractionMenu && null != lastSelected.item) {
			SetTag tag = lastSelected.item.GetComponent<SetTag>();
			if (tag.ActionList.ContainsKey("unhighlight")) {
				tag.Trigger("unhighlight");
			}
		}
		bool playToggle = (lastSelected != selected);

		lastSelected = selected;
		// Every pooled highlight is cleared before drawing, so a null selection simply leaves
		// nothing lit.
		foreach (SpriteHighlight highlightItem in highlights) {
			highlightItem.Clear();
		}

		if (Selected == null) {
			return;
		}
		if (null == Selected.item) {
			return;
		}

		if (null != Selected.item) {
			if (rollover && useInteractionMenu) {
				SetTag tag = Selected.item.GetComponent<SetTag>();
				SetRollover(!string.IsNullOrEmpty(tag.descriptiveName) ? tag.descriptiveName : Selected.item.name);
				if (tag.ActionList.ContainsKey("highlight") && playSound) {
					tag.Trigger("highlight");
				}
			}

			if (playSound && playToggle) {
				AudioManager.Instance.PlaySound(toggleSound);
			}

			// If we have a textmenu in our enabled set menu item, and its enabled or visible, enable, push and link it
			if (Selected.item.GetComponent<TextMenu>() != null) {

				TextMenu textMenu = Selected.item.GetComponent<TextMenu>();

				textMenu.LinkMenu(this, InputFlag.LEFT);
				textMenu.LinkMenu(this, InputFlag.RIGHT);
				textMenu.LinkMenu(this, InputFlag.UP);
				textMenu.LinkMenu(this, InputFlag.DOWN);

				MenuManager.PushMenuNextFrame(textMenu);
				Enabled = true;

				return;
			}

			// combineHighlights makes all sprites share one z reference, and noChildHighlights
			// limits the highlight to the item's own sprite; without a SetTag, child sprites are
			// highlighted with no z offset.
			bool mergeTransforms = false;
			bool mergeRenderers = true;

			if (null != Selected.item.GetComponent<SetTag>()) {
				mergeTransforms = Selected.item.GetComponent<SetTag>().combineHighlights;
				mergeRenderers = !(Selected.item.GetComponent<SetTag>().noChildHighlights);
			}
				
			List<RagePixelSprite> renderers = new List<RagePixelSprite>();
			if (mergeRenderers) {
				RagePixelSprite[] rends = Selected.item.GetComponentsInChildren<RagePixelSprite>();
				foreach (RagePixelSprite rend in rends) {
					// Highlight helpers and text sprites are left out, so they are not outlined
					// themselves.
					if (!rend.gameObject.name.Contains("__Highlight") && !rend.GetComponent<RagePixelText>()) {
						renderers.Add(rend);
					}
				}
			} else if (null != Selected.item.GetComponent<RagePixelSprite>()) {
				renderers.Add(Selected.item.GetComponent<RagePixelSprite>());
			}

			if (renderers.Count != 0) {
				float minz = float.MinValue;
				if (mergeTransforms) { // if we are merging the renderers, find the max z offset of our renderers first, then use it as the offset for all
					foreach (RagePixelSprite r in renderers) {
						if (r.transform.position.z > minz) {
							minz = r.transform.position.z;
						}
					}
				} else { // otherwise start with z offset = 0
					minz = 0f;
				}
				// The pool grows to the sprite count; any extra highlights simply stay cleared.
				while (highlights.Count < renderers.Count) {
					AddHighlight();
				}
				for (int i = 0; i < renderers.Count; i++) {
					// Merged sprites at z 2 and z 5 give a minz of 5 and offsets of 3 and 0, so
					// both highlights end up level with the sprite at z 5.
					highlights[i].Highlight(renderers[i], highlightColor, (mergeTransforms ? minz - renderers[i].transform.position.z : 0f));
				}
			}
		}
		// Text items are tinted in the highlight colour as well as outlined.
		if (Selected.item.GetComponent<RagePixelText>() != null && highlightText) {
			Selected.item.GetComponent<RagePixelText>().SetTintColor(highlightColor);
		}

		// Move the cursor to the highlighted region
		if ((bool)Memory.Get("virtualCursor", false) && Selected != null && Selected.item != null && !InputManager.Instance.ReplaceSelectWithTap) {
			CursorCollider cursorCollider = Selected.item.GetComponent<CursorCollider>();
			if (cursorCollider != null && cursorCollider.Colliders != null && cursorCollider.Colliders.Count != 0) {
				Vector2 offset = cursorCollider.Colliders[0].offset;
				InputManager.Instance.SetVirtualMousePosition(Selected.item.transform.position + new Vector3(offset.x, offset.y));
			}
		}
	}

	/// <summary>
	/// Marks the selection as triggered, then either runs the current tag's action directly or, in
	/// interaction mode, opens the InteractionMenu and leaves the action to its callbacks; the
	/// toggle sound plays whenever TriggerClip reports no clip for the current tag.
	/// </summary>
	public virtual void TriggerSelected() {
		Selected.triggered = true;
		SetTag setTag = Selected.item.GetComponent<SetTag>();
		if (setTag != null) {
			if (useInteractionMenu) {
				// Nothing fires while the inventory is showing, and an object with a "scroll"
				// action runs that action instead of opening the menu.
				if (SceneManager.Instance.inventoryMenu != null && SceneManager.Instance.inventoryMenu.isVisible) {
					return;
				}
				if (setTag.ActionList.ContainsKey("scroll")) {
					setTag.Trigger("scroll");
					return;
				}
				// Delay creating the interaction menu till we have a valid object
				if (null == interactionMenu) {
					// Loaded from Resources once and then kept, placed beside this menu and given
					// the same active region.
					interactionMenu = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Menus/InteractionMenu"))).GetComponent<InteractionMenu>();
					interactionMenu.transform.parent = base.transform.parent;
					interactionMenu.activeRegion = activeRegion;
				}
				// Set up exit
				interactionMenu.onExited = delegate {
					interactionMenu.Complete();
					Selected.triggered = false;
					if (!dpad) {
						foreach (SetMenuItem item in menuItems) {
							item.item.GetComponent<CursorCollider>().Refresh();
						}
					}
				};

				// Set up select
				interactionMenu.onSelect = delegate(string tag) {
					// Unhighlight current item
					SetTag selectedTag = selected.item.GetComponent<SetTag>();
					if (selectedTag.ActionList.ContainsKey("unhighlight")) {
						selectedTag.Trigger("unhighlight");
					}

					// Choosing "item" closes the interaction menu and opens the inventory for this
					// object; picking an inventory entry fires the action of the same name on the
					// object, if one exists.
					if (tag.Equals("item")) {
						SetMenuItem currSelected = Selected;
						interactionMenu.Complete();
						SceneManager.Instance.LoadInventoryWithSetTag(setTag);
						SceneManager.Instance.inventoryMenu.onSelect = delegate(string inventoryItem) {
							// Set the selected item to the interaction menu while the inventory is open
							Selected = currSelected;
							SceneManager.Instance.inventoryMenu.Complete(true);
							if (setTag.ActionList.ContainsKey(inventoryItem)) {											
								// Each combination of set, object name and entry counts only once:
								// the persistent key marks it as done, and only the first time
								// increments a counter stored back as a float. In this branch the
								// counter is the one for "item", while the key names the inventory
								// entry.
								string achieverKey = "$achPersist_" + (string)Memory.Get("currentSet", Memory.UNDEFINED_STRING) + "_" + selectedTag.descriptiveName + "_" + inventoryItem; 
								if (!(bool) Memory.Get(achieverKey, Memory.UNDEFINED_STRING)) {
									Memory.Set(achieverKey, true);
									int count = (int)Memory.Get("$ach_" + tag + "_count", Memory.UNDEFINED_STRING);
									count++;
									Memory.Set("$ach_" + tag + "_count", (float) count);
								}
								setTag.Trigger(inventoryItem);
							}
						};
						SceneManager.Instance.inventoryMenu.onExited = delegate {
							Selected = currSelected;
							if (Selected != null) {
								Selected.triggered = false;
								SceneManager.Instance.inventoryMenu.Complete(true);
							}
						};
					} else {
						// The same once-only counting applies to direct actions, with both the key
						// and the counter named after the chosen action.
						string achieverKey = "$achPersist_" + (string)Memory.Get("currentSet", Memory.UNDEFINED_STRING) + "_" + selectedTag.descriptiveName + "_" + tag; 
						if (!(bool) Memory.Get(achieverKey, Memory.UNDEFINED_STRING)) {
							Memory.Set(achieverKey, true);
							int count = (int)Memory.Get("$ach_" + tag + "_count", Memory.UNDEFINED_STRING);
							count++;
							Memory.Set("$ach_" + tag + "_count", (float) count);
						}							
						setTag.Trigger(tag);
						interactionMenu.Complete();
					}

					// Any choice clears triggered, so the object can be fired again.
					if (Selected != null) {
						Selected.triggered = false;
					}
				};

				interactionMenu.highlightColor = highlightColor;
				interactionMenu.Launch(setTag, interactions, dpad);
			} else {
				// Check for valid actions else play a default sound
				setTag.Trigger(currentTag);
			}
			if (!setTag.TriggerClip(currentTag)) {
				AudioManager.Instance.PlaySound(toggleSound);
			}
		}
	}

	private System.Collections.IEnumerator SelectAndTrigger(SetMenuItem toSelect) {
		// Waits until the end of the frame, clears the dialog text, then resets triggered and
		// fires, so the item fires even if it was already triggered.
		yield return new WaitForEndOfFrame();
		DialogManager.Instance.dialogTypewriter.ClearText(false);
		Selected = toSelect;
		toSelect.triggered = false;
		TriggerSelected();
	}

	public override bool CanPush() {
		// An empty build cannot be pushed, even in interaction mode, where BuildSetMenu still
		// returns true.
		return menuItems.Count != 0;
	}

	public override void OnPush() {
		// An empty menu pops itself at once unless in interaction mode; d-pad users get their
		// highlight one frame later through the coroutine.
		if (menuItems.Count == 0 && !useInteractionMenu) {
			Selected = null;
			MenuManager.PopMenuIf(this);
			return;
		}
		if (dpad && Enabled && gameObject.activeSelf) {
			StartCoroutine(TryHighlightNextFrame());
		}
	}

	private System.Collections.IEnumerator TryHighlightNextFrame() {
		// Aborts if this menu and its links were disabled in the meantime, and falls back to the
		// edge item, the last when flipped, when nothing is selected.
		yield return new WaitForEndOfFrame();
		// check we weren't disabled in the meantime
		if (!Enabled && !HasEnabledLink()) {
			yield break;
		}
		if (null == selected && menuItems.Count != 0) {
			selected = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
		}
		if (null == selected) {
			Debug.LogWarning("--- TryHighlightNextFrame - Nothing selected!");
			yield break;
		}
		// Set rollover text for tutorial menu (other menus handle this separately)
		if (null != selected.item) {
			SetTag tag = selected.item.GetComponent<SetTag>();
			if (tag != null) {
				SetRollover(!string.IsNullOrEmpty(tag.descriptiveName) ? tag.descriptiveName : Selected.item.name);
			}
		}
		HighlightSelection(true);
	}

	// Called before the GUI is pushed or popped off the stack
	public override void OnPop() {
		// Unhighlight interaction menu items
		if (selected != null && null != selected.item) {
			// Popping sends "unhighlight" to the selected object and clears all sprite highlights,
			// but keeps the selection for the next push.
			SetTag tag = selected.item.GetComponent<SetTag>();
			if (tag != null && tag.ActionList.ContainsKey("unhighlight")) {
				tag.Trigger("unhighlight");
			}
		}
		foreach (SpriteHighlight highlightItem in highlights) {
			highlightItem.Clear();
		}
		base.OnPop();
	}
}
