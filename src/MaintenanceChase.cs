/*
 * Runs a turn-based chase on a 5 by 5 grid of hubs joined by doors. Every door state and both the
 * player's and the chaser's positions live in the global Memory store, so they outlive the menu
 * object, which Complete destroys. Generate seeds the doors. Each call to Display rebuilds sprites
 * and menu items from Memory, and BuildNeighbors links those items for d-pad navigation.
 * TriggerSelected toggles doors and counts them in movesThisTurn until the player's moves are
 * spent, then fires callbacks and tears the menu down. UpdateEnemy then moves the chaser step by
 * step through UpdateEnemyPosition and CheckEnemyToPlayerPosition, whose static flags choose the
 * callback that ends the chaser's turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MaintenanceChase : SetMenu
{
	/// <summary>
	/// Prefabs spawned by Display: one per hub, one per link between hubs at (x, y) and (x, y+1)
	/// (NS), and one per link between hubs at (x, y) and (x+1, y) (EW).
	/// </summary>
	public GameObject hub;
	public GameObject nsNode;
	public GameObject ewNode;

	/// <summary>
	/// Read only by Generate: allowEmptyInterior lets about one interior link in five become blank,
	/// and allClosed makes every non-blank interior link closed before the player's own links are
	/// rewritten.
	/// </summary>
	public static bool allowEmptyInterior;
	public static bool allClosed;

	/// <summary>
	/// When true, UpdateEnemyPosition only considers neighbours that shorten the Manhattan distance
	/// to the player; set by UpdateEnemy for long turns or at random when the chaser is boxed in,
	/// cleared by Clear and MoveEnemyToPlayer.
	/// </summary>
	public static bool beeline = false;

	/// <summary>
	/// Parent of every spawned hub and link sprite, so DestroyChildren can clear the board through
	/// it.
	/// </summary>
	public RagePixelSprite background;
	public int xSpacing;
	public int ySpacing;

	public Vector3 nsNodeOffset;
	public Vector3 ewNodeOffset;
	public Vector3 backgroundOffset;

	/// <summary>
	/// State keys of the doors toggled this turn; toggling the same door twice removes it, so an
	/// undone move does not count toward playerMoves.
	/// </summary>
	public static List<string> movesThisTurn;
	/// <summary>
	/// Supplied by other code: onPlayerMoves fires when the player's turn ends,
	/// onPlayerCellAffected when a link of the player's own hub changes, onPlayerCellBlocked when a
	/// toggle is refused.
	/// </summary>
	public static Action onPlayerMoves;
	public static Action onPlayerCellAffected;
	public static Action onPlayerCellBlocked;
	public static MaintenanceChase activeMenu;

	/// <summary>
	/// Set by CheckEnemyToPlayerPosition to tell from which side, relative to $PlayerOrientation,
	/// the chaser reached the player; UpdateEnemyRoutine reads them to choose among the dekker
	/// callbacks below.
	/// </summary>
	public static bool dekkerToFront;
	public static bool dekkerToLeft;
	public static bool dekkerToRight;
	public static bool dekkerToBack;

	/// <summary>
	/// Set when the chaser breaks a closed door, so the routine plays the break sound once and then
	/// clears it.
	/// </summary>
	public static bool dekkerDestroyedServer;

	public static Action dekkerFront;
	public static Action dekkerLeft;
	public static Action dekkerRight;
	public static Action dekkerBack;
	public static Action dekkerMove;

	/// <summary>
	/// Cached states of the four links around the chaser's hub; each is refreshed only when that
	/// side lies inside the grid, so an edge side keeps the value from an earlier read.
	/// </summary>
	public static Node.State eastState;
	public static Node.State westState;
	public static Node.State northState;
	public static Node.State southState;

	/// <summary>
	/// Bonus passes earned this turn by crossing or breaking a door; they extend the loop in
	/// UpdateEnemyRoutine and shorten its per-step wait.
	/// </summary>
	private static int _extraMoves = 0;

	public bool takeInput = true;

	/// <summary>
	/// Maps each menu item back to its Node, hiding the base class member of the same name; cleared
	/// at the start of every Display.
	/// </summary>
	public new Dictionary<SetMenuItem, Node> nodeDict = new Dictionary<SetMenuItem, Node>();
	public Dictionary<Node, SetMenuItem> smiDict = new Dictionary<Node, SetMenuItem>();

	/// <summary>
	/// Menu items keyed by GameObject name, e.g. "NS Node [2, 1]"; BuildNeighbors rebuilds such
	/// names from grid positions, so the naming in Display and BuildNeighbors must stay identical.
	/// </summary>
	public Dictionary<string, SetMenuItem> nodeReference = new Dictionary<string, SetMenuItem>();

	/// <summary>
	/// The link item Display picked beside the player; HandleInput falls back to it when nothing is
	/// selected.
	/// </summary>
	public SetMenuItem playerNode;

	/// <summary>
	/// Prefix of the Memory keys holding the chaser's grid position.
	/// </summary>
	public static string enemyString = "DekkerPosition";
	/// <summary>
	/// Hubs the chaser has stood on since its trail was last cleared; UpdateEnemyPosition will not
	/// step back onto them through an open or destroyed door.
	/// </summary>
	public static List<Vector2> dekkerPositions = new List<Vector2>();
	/// <summary>
	/// Grid size in hubs, and below it the number of door toggles the player gets per turn.
	/// </summary>
	public static int width = 5;
	public static int height = 5;
	public static int playerMoves = 2;

	/// <summary>
	/// Resets the static chase state that outlives a menu instance; door states and positions in
	/// Memory are left untouched.
	/// </summary>
	public static void Clear()
	{
		beeline = false;
		dekkerPositions?.Clear();
		movesThisTurn?.Clear();
		Memory.Set("$dekkerDoorExplosion", false);
	}

	/// <summary>
	/// Starts a chaser turn of the given number of steps. Flags and the extra-move count are reset
	/// first so the previous turn's result cannot end this one; more than eight steps, e.g. times =
	/// 9, also switches the chaser to beeline mode.
	/// </summary>
	public void UpdateEnemy(int times)
	{
		dekkerToFront = false;
		dekkerToBack = false;
		dekkerToLeft = false;
		dekkerToRight = false;
		_extraMoves = 0;
		if (times > 8)
		{
			beeline = true;
		}
		StartCoroutine(UpdateEnemyRoutine(times));
	}

	/// <summary>
	/// Each pass draws the board, moves the chaser one hub unless it is already beside the player,
	/// waits, then checks the side flags. The loop runs while times plus _extraMoves stays
	/// positive, so with times 2 and one door broken on the first step there are three passes.
	/// </summary>
	private IEnumerator UpdateEnemyRoutine(int times)
	{

		_extraMoves = 0;
		while (times + _extraMoves > 0)
		{
			Display(false);
			yield return new WaitForSeconds(0.4f);
			// CheckEnemyToPlayerPosition also sets the side flags, so a chaser already adjacent
			// stays put and the flag checks below end the turn.
			if (!CheckEnemyToPlayerPosition())
			{
				// The old board is removed before redrawing so the new position replaces rather
				// than overlays it; Unity destroys these objects at the end of the frame.
				DestroyChildren();
				UpdateEnemyPosition();
				Display(false);
			}
			if (dekkerDestroyedServer)
			{
				dekkerDestroyedServer = false;
				AudioManager.Instance.PlaySound("SingleServerClose", 0.6f);
			}
			// Extra moves shorten the pause, e.g. 2 extra moves give 0.5 seconds per step instead
			// of 1.
			yield return new WaitForSeconds(_extraMoves == 0 ? 1f : 1f / _extraMoves);
			DestroyChildren();
			bool waitingForDialog = false;
			// Left, right and back contacts end the turn at once: the callback fires, the chaser
			// is put on the player's hub and the menu is destroyed. If the matching callback is
			// null the contact is ignored and the loop goes on.
			if (dekkerToLeft)
			{
				if (dekkerLeft != null)
				{
					times = 0;
					dekkerLeft();
					MoveEnemyToPlayer();
					Complete();
					yield break;
				}
			}
			else if (dekkerToRight)
			{
				if (dekkerRight != null)
				{
					times = 0;
					dekkerRight();
					MoveEnemyToPlayer();
					Complete();
					yield break;
				}
			}
			else if (dekkerToBack)
			{
				if (dekkerBack != null)
				{
					times = 0;
					dekkerBack();
					MoveEnemyToPlayer();
					Complete();
					yield break;
				}
			}
			else if (dekkerToFront)
			{
				if (dekkerFront != null)
				{
					// A front contact waits on dialog: the menu hides, the finish handler is
					// installed before dekkerFront runs, and the wait loop below spins until that
					// handler clears waitingForDialog.
					waitingForDialog = true;
					gameObject.SetActive(false);
					DialogManager.Instance.dialogTypewriter.onFinishCallback = () =>
					{
						waitingForDialog = false;
						gameObject.SetActive(true);
						// times is shared with the iterator; it is zero here only when extra moves
						// alone keep the loop alive, and then the turn ends through dekkerMove
						// instead of dekkerBack.
						if (times == 0)
						{
							if (dekkerMove != null)
							{
								times = 0;
								dekkerMove();
								Complete();
							}
						}
						else if (dekkerBack != null)
						{
							times = 0;
							dekkerBack();
							MoveEnemyToPlayer();
							Complete();
						}
					};
					dekkerFront();
				}
			}
			else if (dekkerMove != null)
			{
				// Without any contact, dekkerMove fires only on the last pass, when times plus
				// extra moves is at most one.
				if (times + _extraMoves <= 1)
				{
					times = 0;
					dekkerMove();
					Complete();
				}
			}
			while (waitingForDialog)
			{
				yield return new WaitForEndOfFrame();
			}
			times--;
		}
		Complete();
	}

	/// <summary>
	/// Writes the chaser position under two key pairs, the plain X/Y keys this class reads and the
	/// $-prefixed _string keys, both stored as floats.
	/// </summary>
	public static void UpdateEnemyPositionValues(int x, int y)
	{
		Memory.Set(enemyString + "X", (float)x);
		Memory.Set(enemyString + "Y", (float)y);
		Memory.Set("$" + enemyString + "X_string", (float)x);
		Memory.Set("$" + enemyString + "Y_string", (float)y);
	}

	/// <summary>
	/// Ends a catch: the trail and beeline mode reset, and the stored chaser position becomes the
	/// player's, so the next Display draws the chaser there.
	/// </summary>
	public void MoveEnemyToPlayer()
	{
		dekkerPositions.Clear();
		beeline = false;
		var playerX = (int)Memory.Get("$PlayerPositionX");
		var playerY = (int)Memory.Get("$PlayerPositionY");
		UpdateEnemyPositionValues(playerX, playerY);

		AudioManager.Instance.playMusic("DekkerChase3", 0.4f, 1f, true, true);
	}

	/// <summary>
	/// Trigger holds go to scene navigation. Otherwise SELECT toggles the selected door and each
	/// arrow follows the selection's link, which is null past an edge. A null result is offered to
	/// CheckMenuLinks, and if no linked menu takes it, the previous selection or playerNode is
	/// restored.
	/// </summary>
	public override void HandleInput(InputEvent inputEvent)
	{
		if (!Enabled || !takeInput)
		{
			return;
		}
		if (inputEvent.HasFlag(InputFlag.RIGHT_TRIGGER_HOLD) || inputEvent.HasFlag(InputFlag.LEFT_TRIGGER_HOLD))
		{
			SceneManager.Instance.CheckNavigationForInput(inputEvent);
		}
		else
		{
			SetMenuItem oldSelected = Selected;
			if (Selected != null)
			{
				if (inputEvent.HasFlag(InputFlag.SELECT))
				{
					dpad = true;
					TriggerSelected();
				}
				if (inputEvent.HasFlag(InputFlag.LEFT))
				{
					Selected = Selected.left;
					dpad = true;
				}
				if (inputEvent.HasFlag(InputFlag.RIGHT))
				{
					Selected = Selected.right;
					dpad = true;
				}
				if (inputEvent.HasFlag(InputFlag.UP))
				{
					Selected = Selected.up;
					dpad = true;
				}
				if (inputEvent.HasFlag(InputFlag.DOWN))
				{
					Selected = Selected.down;
					dpad = true;
				}
			}
			else if (menuItems.Count > 0 && dpad)
			{
				// With nothing selected, a d-pad press re-enters the board at the link beside the
				// player.
				Selected = playerNode;
			}

			if (Selected == null)
			{
				HighlightSelection(true);
				if (!CheckMenuLinks(inputEvent))
				{
					if (oldSelected == null)
					{
						if (menuItems.Count == 0)
						{
							return;
						}
						oldSelected = playerNode;
					}
					Selected = oldSelected;
					HighlightSelection(false);
				}
			}
			else if (Selected != oldSelected)
			{
				// A newly reached item starts untriggered so that a click on it is accepted.
				Selected.triggered = false;
				HighlightSelection(true);
			}
		}
	}

	/// <summary>
	/// Rebuilds the board from Memory: it clears the lookup tables, spawns hubs and their NS and EW
	/// links, and chooses playerNode. Before the chase starts, everything sits 50 units higher and
	/// an entry corridor is added. With buildMenu false, neighbour linking is skipped, as
	/// UpdateEnemyRoutine needs only the picture.
	/// </summary>
	public void Display(bool buildMenu = true)
	{
		smiDict.Clear();
		nodeDict.Clear();
		nodeReference.Clear();
		gameObject.SetActive(true);

		var dekkerX = (int)Memory.Get(enemyString + "X");
		var dekkerY = (int)Memory.Get(enemyString + "Y");
		var playerX = (int)Memory.Get("$PlayerPositionX");
		var playerY = (int)Memory.Get("$PlayerPositionY");
		var playerOrientation = (string)Memory.Get("$PlayerOrientation");
		var chaseStarted = (bool)Memory.Get("$chaseStarted");

		//Dekker's Grid
		background.transform.localPosition = backgroundOffset;
		// Both sizes scale with the grid, spacing times cell count, less the background offset.
		background.SetSize(ySpacing * height - (int)backgroundOffset.y, xSpacing * width - (int)backgroundOffset.x);

		selected = null;
		// Starting at -1 adds a row and a column of boundary links; hubs exist only at x, y >= 0
		// plus the single hub (2, -1), which lines up with the corridor hubs at x = 2 built below.
		for (int y = -1; y < height; y++)
		{
			for (int x = -1; x < width; x++)
			{

				//Build hub
				if (y >= 0 && x >= 0 || y == -1 && x == 2)
				{
					GameObject h = Instantiate(hub);
					h.transform.parent = background.transform;
					h.name = "Hub [" + x + ", " + y + "]";
					h.transform.localPosition = new Vector3(xSpacing * x, ySpacing * y + (chaseStarted ? 0 : 50), 0f) - backgroundOffset;

					// If both share a hub once the chase has started, only the chaser is drawn;
					// the player sprite is the hub child named by $PlayerOrientation.
					if (x == dekkerX && y == dekkerY && chaseStarted)
					{
						h.transform.FindChild("Enemy").gameObject.SetActive(true);
					}
					else if (x == playerX && y == playerY)
					{
						h.transform.FindChild(playerOrientation).gameObject.SetActive(true);
					}
				}

				//Build N/S node
				if (x >= 0 && x < width)
				{
					GameObject nsNodeRPS = Instantiate(nsNode);
					nsNodeRPS.transform.parent = background.transform;
					nsNodeRPS.transform.localPosition = new Vector3(xSpacing * x, ySpacing * y + (chaseStarted ? 0 : 50), 0f) + nsNodeOffset - backgroundOffset;
					nsNodeRPS.name = "NS Node [" + x + ", " + y + "]";
					Node nNSVar = new Node();
					nNSVar.sprite = nsNodeRPS.GetComponent<RagePixelSprite>();
					nNSVar.SetStateString("NS_" + x + "_" + y + "_State");
					nNSVar.pos = new Vector2(x, y);

					SetMenuItem smiNS = null;
					// Blank links and locked NS links get no menu item, so they cannot be selected
					// or linked; locked EW links are still added further down.
					if (!nNSVar.GetState().ToString().Contains("blank") && nNSVar.GetState() != Node.State.locked)
					{
						smiNS = AddNodeToSetMenu(nNSVar);
					}

					// The first non-null link touching the player's hub, in loop order, becomes
					// the selection; e.g. with the player at (2, 2) the order is NS (2, 1), EW (1,
					// 2), NS (2, 2), EW (2, 2).
					if (x == playerX)
					{
						if (y == playerY || y == playerY - 1)
						{
							if (selected == null)
							{
								selected = smiNS;
							}
						}
					}

					if (smiNS != null)
					{
						nodeReference.Add(nsNodeRPS.name, smiNS);
					}
				}
				//Build E/W node
				if (y >= 0 && y < height || y == -1 && (x == 2 || x == 1))
				{
					GameObject ewNodeRPS = Instantiate(ewNode);
					ewNodeRPS.transform.parent = background.transform;
					ewNodeRPS.transform.localPosition = new Vector3(xSpacing * x, ySpacing * y + (chaseStarted ? 0 : 50), 0f) + ewNodeOffset - backgroundOffset;
					ewNodeRPS.name = "EW Node [" + x + ", " + y + "]";
					Node nEWVar = new Node();
					nEWVar.sprite = ewNodeRPS.GetComponent<RagePixelSprite>();
					nEWVar.SetStateString("EW_" + x + "_" + y + "_State");
					nEWVar.pos = new Vector2(x, y);
					SetMenuItem ewSMI = null;
					if (!nEWVar.GetState().ToString().Contains("blank"))
					{
						ewSMI = AddNodeToSetMenu(nEWVar);
					}

					if (x == playerX || x == playerX - 1)
					{
						if (y == playerY && selected == null)
						{
							selected = ewSMI;
						}
					}

					if (ewSMI != null)
					{
						nodeReference.Add(ewNodeRPS.name, ewSMI);
					}
				}
			}
		}
		playerNode = selected;

		// Pre-chase corridor: three hubs at x = 2 with a locked NS link and blank EW links on both
		// sides. These nodes have no state key, so SetState only sets their animation and nothing
		// reaches Memory or the menu.
		if (!chaseStarted)
		{
			int x = 2;
			for (int y = -4; y < -1; y++)
			{
				GameObject h = Instantiate(hub);
				h.transform.parent = background.transform;
				h.name = "Hub [" + x + ", " + y + "]";
				h.transform.localPosition = new Vector3(xSpacing * x, ySpacing * y + (chaseStarted ? 0 : 50), 0f) - backgroundOffset;
				if (y == -2)
				{
					h.transform.FindChild("Friends").gameObject.SetActive(true);
				}
				GameObject nsNodeRPS = Instantiate(nsNode);
				nsNodeRPS.transform.parent = background.transform;
				nsNodeRPS.transform.localPosition = new Vector3(xSpacing * x, ySpacing * y + (chaseStarted ? 0 : 50), 0f) + nsNodeOffset - backgroundOffset;
				nsNodeRPS.name = "NS Node [" + x + ", " + y + "]";
				Node nNSVar = new Node();
				nNSVar.sprite = nsNodeRPS.GetComponent<RagePixelSprite>();
				nNSVar.SetState(Node.State.locked);

				GameObject ewNodeRPS = Instantiate(ewNode);
				ewNodeRPS.transform.parent = background.transform;
				ewNodeRPS.transform.localPosition = new Vector3(xSpacing * (x - 1), ySpacing * y + (chaseStarted ? 0 : 50), 0f) + ewNodeOffset - backgroundOffset;
				ewNodeRPS.name = "EW Node [" + x + ", " + y + "]";
				Node nLeftEWVar = new Node();
				nLeftEWVar.sprite = ewNodeRPS.GetComponent<RagePixelSprite>();
				nLeftEWVar.SetState(Node.State.blank_e);

				ewNodeRPS = Instantiate(ewNode);
				ewNodeRPS.transform.parent = background.transform;
				ewNodeRPS.transform.localPosition = new Vector3(xSpacing * x, ySpacing * y + (chaseStarted ? 0 : 50), 0f) + ewNodeOffset - backgroundOffset;
				ewNodeRPS.name = "EW Node [" + x + ", " + y + "]";
				Node nRightEWVar = new Node();
				nRightEWVar.sprite = ewNodeRPS.GetComponent<RagePixelSprite>();
				nRightEWVar.SetState(Node.State.blank_w);
			}
		}

		if (buildMenu)
		{
			BuildNeighbors();
		}
	}

	/// <summary>
	/// Wraps a node's sprite in a menu item, registers it in both dictionaries and menuItems, and
	/// wires mouse handlers on a CursorCollider, adding one around the existing BoxCollider2D when
	/// the object has none.
	/// </summary>
	private SetMenuItem AddNodeToSetMenu(Node node)
	{
		GameObject nodeObject = node.sprite.gameObject;
		SetMenuItem item = new SetMenuItem();
		item.item = nodeObject;
		nodeDict.Add(item, node);
		smiDict.Add(node, item);
		var cursorCollider = nodeObject.GetComponent<CursorCollider>();
		if (cursorCollider == null)
		{
			var oldCollider = nodeObject.GetComponent<BoxCollider2D>();
			cursorCollider = nodeObject.AddComponent<CursorCollider>();
			cursorCollider.Colliders.Add(oldCollider);
		}
		cursorCollider.TriggerOnHold = true;
		cursorCollider.ActiveRegion = activeRegion;
		cursorCollider.OnMouseEnter = (GameObject enteredObject) =>
		{
			if (!takeInput)
			{
				return;
			}
			if (!Enabled && !HasEnabledLink())
			{
				return;
			}
			if (!Enabled)
			{
				MenuManager.PushMenuNextFrame(this);
			}
			dpad = false;
			foreach (var menuItem in menuItems)
			{
				if (menuItem.item != enteredObject)
				{
					continue;
				}
				// The entered item is not taken when the current selection has a smaller z and the
				// cursor is still over it.
				if (Selected != null && menuItem != null &&
					Selected.item.transform.position.z < menuItem.item.transform.position.z &&
					Selected.item.GetComponent<CursorCollider>().HasMouseOver())
				{
					break;
				}
				Selected = menuItem;
				HighlightSelection(true);
				break;
			}
		};
		cursorCollider.OnMouseExit = (GameObject exitedObject) =>
		{
			if (!takeInput)
			{
				return;
			}
			if (Selected == null)
			{
				return;
			}
			Selected.triggered = false;
			dpad = false;
			// Leaving an object other than the selection only clears the triggered flag.
			if (Selected.item != exitedObject)
			{
				return;
			}
			if (!Enabled && !HasEnabledLink())
			{
				return;
			}
			Selected = null;
			HighlightSelection(true);
			// Among items still under the cursor, the one with the smallest local z becomes the
			// selection.
			float nearestZ = float.MaxValue;
			foreach (var menuItem in menuItems)
			{
				if (menuItem.item.GetComponent<CursorCollider>() && menuItem.item.GetComponent<CursorCollider>().HasMouseOver() &&
					nearestZ > menuItem.item.transform.localPosition.z)
				{
					nearestZ = menuItem.item.transform.localPosition.z;
					Selected = menuItem;
				}
			}
			if (Selected != null)
			{
				if (rollover)
				{
					SetTag setTag = selected.item.GetComponent<SetTag>();
					if (setTag != null)
					{
						SetRollover((!string.IsNullOrEmpty(setTag.descriptiveName) ? setTag.descriptiveName : Selected.item.name));
					}
				}
				HighlightSelection(true);
			}
			else if (rollover)
			{
				SetRollover(string.Empty);
			}
		};
		cursorCollider.OnMouseClick = (GameObject clickedObject) =>
		{
			if (takeInput)
			{
				if (Selected != null && Selected.item != null && clickedObject == Selected.item)
				{
					// A click toggles only when the item is not yet triggered, or the dialog
					// typewriter is absent or idle with empty text.
					if ((Enabled || HasEnabledLink()) && (!Selected.triggered || null == DialogManager.Instance.dialogTypewriter || (!DialogManager.Instance.dialogTypewriter.typing && DialogManager.Instance.dialogTypewriter.Text.Trim().Length == 0)))
					{
						TriggerSelected();
						if (DialogManager.Instance.dialogTypewriter != null)
						{
							DialogManager.Instance.dialogTypewriter.ignoreNextSet = false;
						}
					}
				}
			}
		};
		menuItems.Add(item);
		return item;
	}

	/// <summary>
	/// Links items by looking up names computed from each node's grid position. Each link is
	/// written both ways, so an item handled later can overwrite a link set earlier. NS items
	/// prefer nearby EW links and fall back to NS links, e.g. NS (2, 1) goes up to EW (2, 2) if
	/// present, else NS (2, 2); EW items are linked only in row 0, to the EW items beside them.
	/// </summary>
	public void BuildNeighbors()
	{
		foreach (SetMenuItem smi in menuItems)
		{
			Node node = nodeDict[smi];
			if (smi.item.name.StartsWith("NS"))
			{
				string above = "EW Node [" + node.pos.x + ", " + (node.pos.y + 1) + "]";
				string below = "EW Node [" + node.pos.x + ", " + (node.pos.y) + "]";

				string left = "EW Node [" + (node.pos.x - 1) + ", " + (node.pos.y + 1) + "]";
				string right = "EW Node [" + (node.pos.x) + ", " + (node.pos.y + 1) + "]";

				string up = "NS Node [" + (node.pos.x) + ", " + (node.pos.y + 1) + "]";
				string down = "NS Node [" + (node.pos.x) + ", " + (node.pos.y - 1) + "]";

				string west = "NS Node [" + (node.pos.x - 1) + ", " + (node.pos.y) + "]";
				string east = "NS Node [" + (node.pos.x + 1) + ", " + (node.pos.y) + "]";

				if (nodeReference.ContainsKey(above))
				{
					smi.up = nodeReference[above];
					smi.up.down = smi;
				}
				else if (nodeReference.ContainsKey(up))
				{
					smi.up = nodeReference[up];
					smi.up.down = smi;
				}
				if (nodeReference.ContainsKey(below))
				{
					smi.down = nodeReference[below];
					smi.down.up = smi;
				}
				else if (nodeReference.ContainsKey(down))
				{
					smi.down = nodeReference[down];
					smi.down.up = smi;
				}
				if (nodeReference.ContainsKey(right))
				{
					smi.right = nodeReference[right];
					smi.right.left = smi;
				}
				else if (nodeReference.ContainsKey(east))
				{
					smi.right = nodeReference[east];
					smi.right.left = smi;
				}
				if (nodeReference.ContainsKey(left))
				{
					smi.left = nodeReference[left];
					smi.left.right = smi;
				}
				else if (nodeReference.ContainsKey(west))
				{
					smi.left = nodeReference[west];
					smi.left.right = smi;
				}
			}
			else if (smi.item.name.StartsWith("EW") && (node.pos.y == 0))
			{
				string west = "EW Node [" + (node.pos.x - 1) + ", " + (node.pos.y) + "]";
				string east = "EW Node [" + (node.pos.x + 1) + ", " + (node.pos.y) + "]";
				if (nodeReference.ContainsKey(east))
				{
					smi.right = nodeReference[east];
					smi.right.left = smi;
				}
				if (nodeReference.ContainsKey(west))
				{
					smi.left = nodeReference[west];
					smi.left.right = smi;
				}
			}
		}
		// Sorting reorders the items, so the selection is found again by its GameObject.
		menuItems.Sort(new SetMenuSorter());
		if (menuItems.Count == 0 && !useInteractionMenu)
		{
			return;
		}
		if (Selected != null)
		{
			GameObject selItem = Selected.item;
			Selected = null;
			foreach (SetMenuItem menuItem in menuItems)
			{
				if (menuItem.item == selItem)
				{
					Selected = menuItem;
					break;
				}
			}
		}
	}

	protected void DestroyChildren()
	{
		foreach (Transform child in background.transform)
		{
			Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Ends the menu: removes the sprites, pops this menu if it is on the stack, destroys this
	/// GameObject and clears the turn's move list.
	/// </summary>
	protected void Complete()
	{
		DestroyChildren();
		MenuManager.PopMenuIf(this);
		activeMenu = null;
		Destroy(gameObject);
		movesThisTurn?.Clear();
	}

	/// <summary>
	/// Toggles the selected door and decides whether the player's turn is over. isPlayerCell is
	/// true for the four links around the player's hub, e.g. with the player at (2, 2): EW (2, 2),
	/// NS (2, 2), EW (1, 2) and NS (2, 1).
	/// </summary>
	public override void TriggerSelected()
	{
		Node node = nodeDict[selected];
		if (node.GetState() == Node.State.destroyed)
		{
			AudioManager.Instance.PlaySound("Error");
		}
		else
		{
			var playerX = (int)Memory.Get("$PlayerPositionX");
			var playerY = (int)Memory.Get("$PlayerPositionY");
			bool chaseStarted = (bool)Memory.Get("$chaseStarted");
			bool isPlayerCell = node.stateString.Equals("EW_" + playerX + "_" + playerY + "_State")
			|| node.stateString.Equals("NS_" + playerX + "_" + playerY + "_State")
			|| node.stateString.Equals("EW_" + (playerX - 1) + "_" + playerY + "_State")
			|| node.stateString.Equals("NS_" + playerX + "_" + (playerY - 1) + "_State");
			// Before the chase only the player's own links may be toggled, as long as a blocked
			// callback is set.
			if (!isPlayerCell && !chaseStarted && onPlayerCellBlocked != null)
			{
				onPlayerCellBlocked();
				return;
			}
			// Locked states fall through unchanged but still count as a move below.
			switch (node.GetState())
			{
				case Node.State.closed:
					node.SetState(Node.State.open);
					break;
				case Node.State.open:
					if (isPlayerCell)
					{
						// The player may not close an own link when $PlayerSpaces is one or less.
						int playerSpaces = (int)Memory.Get("$PlayerSpaces");
						if (playerSpaces <= 1 && onPlayerCellBlocked != null)
						{
							onPlayerCellBlocked();
							return;
						}
					}
					node.SetState(Node.State.closed);
					break;
			}
			if (movesThisTurn == null)
			{
				movesThisTurn = new List<string>();
			}
			// Toggling a door already in the list removes it, e.g. opening door A and then closing
			// it again leaves the count at zero.
			if (!movesThisTurn.Contains(node.stateString))
			{
				movesThisTurn.Add(node.stateString);
			}
			else
			{
				movesThisTurn.Remove(node.stateString);
			}
			// A change at the player's hub hands control to dialog: the menu hides until the
			// finish handler either reopens it for remaining moves or, before the chase, locks NS
			// at the player's hub and completes.
			if (onPlayerCellAffected != null && isPlayerCell)
			{
				gameObject.SetActive(false);
				DialogManager.Instance.dialogTypewriter.onFinishCallback = () =>
				{
					if (chaseStarted && movesThisTurn.Count < playerMoves)
					{
						gameObject.SetActive(true);
					}
					else
					{
						if (!chaseStarted)
						{
							Memory.Set("NS_" + playerX + "_" + playerY + "_State", Node.State.locked);
							Memory.Set("$NS_" + playerX + "_" + playerY + "_State", "blank", true);
						}

						DialogManager.Instance.dialogTypewriter.onFinishCallback = null;
						Complete();
					}
				};
				onPlayerCellAffected();
			}
			else if (movesThisTurn.Count >= playerMoves || (isPlayerCell && movesThisTurn.Count != 0))
			{//if moves > 1 then the first move affects the second move - you can activate a cell while standing on it
				// Reached when all moves are spent, or at the player's hub with no
				// onPlayerCellAffected set and at least one move counted.
				if (onPlayerMoves != null)
				{
					onPlayerMoves();
					DialogManager.Instance.dialogTypewriter.onFinishCallback = null;
				}
				Complete();
			}
		}
	}

	/// <summary>
	/// Moves the chaser one hub. In-grid neighbours are sorted by the link between: open or
	/// destroyed links are walkable, closed ones can be broken, and blank and locked ones are
	/// ignored. Open moves onto visited hubs are dropped, a random open move is preferred,
	/// otherwise a random closed door is destroyed and crossed, and crossing a destroyed door earns
	/// an extra move.
	/// </summary>
	private static void UpdateEnemyPosition()
	{
		var x = (int)Memory.Get(enemyString + "X");
		var y = (int)Memory.Get(enemyString + "Y");
		var px = (int)Memory.Get("$PlayerPositionX");
		var py = (int)Memory.Get("$PlayerPositionY");
		int distance = Mathf.Abs(x - px) + Mathf.Abs(y - py);
		dekkerPositions.Add(new Vector2(x, y));
		List<Vector2> neighborOpenPositions = new List<Vector2>();
		List<Vector2> neighborClosedPositions = new List<Vector2>();
		var nodeStateDict = new Dictionary<Vector2, Node.State>();
		if (x < width - 1)
		{
			//E+ right neighbor
			eastState = Memory.Get("EW_" + x + "_" + y + "_State").ToState();
			var newPos = new Vector2(x + 1, y);
			nodeStateDict.Add(newPos, eastState);

			// In beeline mode a neighbour counts only if it is nearer the player, e.g. chaser (0,
			// 0) and player (2, 2): distance 4, and the hub (1, 0) has 3, so it qualifies.
			if (!beeline || Mathf.Abs(newPos.x - px) + Mathf.Abs(newPos.y - py) < distance)
			{
				switch (eastState)
				{
					case Node.State.open:
					case Node.State.destroyed:
						neighborOpenPositions.Add(newPos);
						break;
					case Node.State.closed:
						neighborClosedPositions.Add(newPos);
						break;
				}
			}
		}
		if (x > 0)
		{
			//W- left neighbor
			westState = Memory.Get("EW_" + (x - 1) + "_" + y + "_State").ToState();
			var newPos = new Vector2(x - 1, y);
			nodeStateDict.Add(newPos, westState);
			if (!beeline || Mathf.Abs(newPos.x - px) + Mathf.Abs(newPos.y - py) < distance)
			{
				switch (westState)
				{
					case Node.State.open:
					case Node.State.destroyed:
						neighborOpenPositions.Add(newPos);
						break;
					case Node.State.closed:
						neighborClosedPositions.Add(newPos);
						break;
				}
			}
		}
		if (y < height - 1)
		{
			//N+ up neighbor
			northState = Memory.Get("NS_" + x + "_" + y + "_State").ToState();
			var newPos = new Vector2(x, y + 1);
			nodeStateDict.Add(newPos, northState);
			if (!beeline || Mathf.Abs(newPos.x - px) + Mathf.Abs(newPos.y - py) < distance)
			{
				switch (northState)
				{
					case Node.State.open:
					case Node.State.destroyed:
						neighborOpenPositions.Add(newPos);
						break;
					case Node.State.closed:
						neighborClosedPositions.Add(newPos);
						break;
				}
			}
		}
		if (y > 0)
		{
			//S- down neighbor
			southState = Memory.Get("NS_" + x + "_" + (y - 1) + "_State").ToState();
			var newPos = new Vector2(x, y - 1);
			nodeStateDict.Add(newPos, southState);
			if (!beeline || Mathf.Abs(newPos.x - px) + Mathf.Abs(newPos.y - py) < distance)
			{
				switch (southState)
				{
					case Node.State.open:
					case Node.State.destroyed:
						neighborOpenPositions.Add(newPos);
						break;
					case Node.State.closed:
						neighborClosedPositions.Add(newPos);
						break;
				}
			}
		}
		//EW_(x)_(y)_State
		//NS_(x)_(y)_State
		for (int i = 0; i < neighborOpenPositions.Count; i++)
		{
			if (dekkerPositions.Contains(neighborOpenPositions[i]))
			{
				neighborOpenPositions.RemoveAt(i);
				i--;
			}
		}
		// Boxed in: the trail is forgotten, beeline mode turns on with even odds, and the search
		// repeats from the same hub.
		if (neighborOpenPositions.Count == 0 && neighborClosedPositions.Count == 0)
		{
			dekkerPositions.Clear();
			if (UnityEngine.Random.value > 0.5f)
			{
				beeline = true;
			}
			UpdateEnemyPosition();
		}
		else if (neighborOpenPositions.Count > 0)
		{
			// Random index: Random.value 0.4567 gives 456, and 456 % 3 picks entry 0.
			Vector2 openPos = neighborOpenPositions[(int)(UnityEngine.Random.value * 1000) % neighborOpenPositions.Count];
			if (nodeStateDict[openPos] == Node.State.destroyed)
			{
				_extraMoves++;
			}
			UpdateEnemyPositionValues((int)openPos.x, (int)openPos.y);
		}
		else
		{
			dekkerPositions.Add(new Vector2(x, y));
			Vector2 closedPos = neighborClosedPositions[(int)(UnityEngine.Random.value * 1000) % neighborClosedPositions.Count];
			dekkerDestroyedServer = true;
			UpdateEnemyPositionValues((int)closedPos.x, (int)closedPos.y);
			// The broken door is the link between the two hubs, keyed the same way the states were
			// read: NS x,y toward larger y, NS x,(y-1) toward smaller y, EW x,y toward larger x,
			// EW (x-1),y otherwise.
			if (closedPos.y > y)
			{//Destroy door
				Memory.Set("NS_" + x + "_" + y + "_State", Node.State.destroyed);
				_extraMoves++;
			}
			else if (closedPos.y < y)
			{//Destroy door
				Memory.Set("NS_" + x + "_" + (y - 1) + "_State", Node.State.destroyed);
				_extraMoves++;
			}
			else if (closedPos.x > x)
			{//Destroy door
				Memory.Set("EW_" + x + "_" + y + "_State", Node.State.destroyed);
				_extraMoves++;
			}
			else
			{//Destroy door
				Memory.Set("EW_" + (x - 1) + "_" + y + "_State", (float)Node.State.destroyed);
				_extraMoves++;
			}
		}
		// Sets the side flags if this step ends beside the player.
		CheckEnemyToPlayerPosition();
	}

	/// <summary>
	/// Reports whether the chaser is on a hub directly beside the player across a non-blank link.
	/// It refreshes the cached link states and picks chase music by Manhattan distance, 3 or less
	/// choosing the closer track. It then breaks a closed link between them, setting
	/// $dekkerDoorExplosion, and sets one side flag from $PlayerOrientation. A diagonal position, a
	/// shared hub or any other orientation string returns false, even after a door was broken.
	/// </summary>
	private static bool CheckEnemyToPlayerPosition()
	{
		var x = (int)Memory.Get(enemyString + "X");
		var y = (int)Memory.Get(enemyString + "Y");

		if (x < width - 1)
		{
			//E+ right neighbor
			eastState = Memory.Get("EW_" + x + "_" + y + "_State").ToState();
		}
		if (x > 0)
		{
			//W- left neighbor
			westState = Memory.Get("EW_" + (x - 1) + "_" + y + "_State").ToState();
		}
		if (y < height - 1)
		{
			//N+ up neighbor
			northState = Memory.Get("NS_" + x + "_" + y + "_State").ToState();
		}
		if (y > 0)
		{
			//S- down neighbor
			southState = Memory.Get("NS_" + x + "_" + (y - 1) + "_State").ToState();
		}
		var playerX = (int)Memory.Get("$PlayerPositionX");
		var playerY = (int)Memory.Get("$PlayerPositionY");
		var playerO = (string)Memory.Get("$PlayerOrientation");
		int distance = Mathf.Abs(x - playerX) + Mathf.Abs(y - playerY);
		if (distance <= 3)
		{
			AudioManager.Instance.playMusic("DekkerChase2", 0.4f, 1f, true, true);
		}
		else
		{
			AudioManager.Instance.playMusic("DekkerChase1", 0.5f, 1f, true, true);
		}
		// Offsets are chaser minus player, so y - playerY == 1 means the chaser's hub has the
		// larger y and the shared link is southState, NS x,(y-1).
		if (playerX == x)
		{
			if (y - playerY == 1 && !southState.ToString().Contains("blank"))
			{//South
				if (southState == Node.State.closed)
				{
					Memory.Set("NS_" + x + "_" + (y - 1) + "_State", Node.State.destroyed);
					Memory.Set("$dekkerDoorExplosion", true);
				}
				switch (playerO)
				{
					case "north":
						dekkerToFront = true;
						return true;
					case "south":
						dekkerToBack = true;
						return true;
					case "east":
						dekkerToLeft = true;
						// NS x,(y-2) is the player's link on the far side, NS playerX,(playerY-1);
						// it is destroyed when northState, read at the chaser's hub, is closed.
						if (y >= 2 && northState == Node.State.closed)
						{
							Memory.Set("NS_" + x + "_" + (y - 2) + "_State", Node.State.destroyed);
						}
						return true;
					case "west":
						dekkerToRight = true;
						if (y >= 2 && northState == Node.State.closed)
						{
							Memory.Set("NS_" + x + "_" + (y - 2) + "_State", Node.State.destroyed);
						}
						return true;
				}
			}
			else if (y - playerY == -1 && !northState.ToString().Contains("blank"))
			{//North
				if (northState == Node.State.closed)
				{
					Memory.Set("NS_" + x + "_" + y + "_State", Node.State.destroyed);
					Memory.Set("$dekkerDoorExplosion", true);
				}
				switch (playerO)
				{
					case "north":
						dekkerToBack = true;
						return true;
					case "south":
						dekkerToFront = true;
						return true;
					case "east":
						dekkerToRight = true;
						if (y < height - 2 && southState == Node.State.closed)
						{
							Memory.Set("NS_" + x + "_" + (y + 1) + "_State", Node.State.destroyed);
						}
						return true;
					case "west":
						dekkerToLeft = true;
						if (y < height - 2 && southState == Node.State.closed)
						{
							Memory.Set("NS_" + x + "_" + (y + 1) + "_State", Node.State.destroyed);
						}
						return true;
				}
			}
		}
		else if (playerY == y)
		{
			if (x - playerX == -1 && !eastState.ToString().Contains("blank"))
			{//East
				if (eastState == Node.State.closed)
				{
					Memory.Set("EW_" + x + "_" + y + "_State", Node.State.destroyed);
					Memory.Set("$dekkerDoorExplosion", true);
				}
				switch (playerO)
				{
					case "north":
						dekkerToLeft = true;
						if (x < width - 2 && westState == Node.State.closed)
						{
							Memory.Set("EW_" + (x + 1) + "_" + y + "_State", Node.State.destroyed);
						}
						return true;
					case "south":
						dekkerToRight = true;
						if (x < width - 2 && westState == Node.State.closed)
						{
							Memory.Set("EW_" + (x + 1) + "_" + y + "_State", Node.State.destroyed);
						}
						return true;
					case "east":
						dekkerToBack = true;
						return true;
					case "west":
						dekkerToFront = true;
						return true;
				}
			}
			else if (x - playerX == 1 && !westState.ToString().Contains("blank"))
			{//West
				if (westState == Node.State.closed)
				{
					Memory.Set("EW_" + (x - 1) + "_" + y + "_State", Node.State.destroyed);
					Memory.Set("$dekkerDoorExplosion", true);
				}
				switch (playerO)
				{
					case "north":
						dekkerToRight = true;
						if (x >= 2 && eastState == Node.State.closed)
						{
							Memory.Set("EW_" + (x - 2) + "_" + y + "_State", Node.State.destroyed);
						}
						return true;
					case "south":
						dekkerToLeft = true;
						if (x >= 2 && eastState == Node.State.closed)
						{
							Memory.Set("EW_" + (x - 2) + "_" + y + "_State", Node.State.destroyed);
						}
						return true;
					case "east":
						dekkerToFront = true;
						return true;
					case "west":
						dekkerToBack = true;
						return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Moves the highlight sprite from lastSelected's node to the selected node's; both items must
	/// still be keys of nodeDict.
	/// </summary>
	public override void HighlightSelection(bool playSound)
	{
		if (lastSelected != null)
		{
			Node n = nodeDict[lastSelected];
			n.DisableHighlight();
		}
		if (selected != null)
		{
			lastSelected = selected;
			Node n = nodeDict[selected];
			n.Highlight();
		}
	}

	/// <summary>
	/// Seeds a fresh board in Memory: chaser at (0, 0), boundary links blank, each interior link
	/// blank with chance 0.2 when allowed, otherwise open with chance about 0.8 unless allClosed.
	/// Every state also gets a $-prefixed mirror holding "blank" for any value below open, else the
	/// state name.
	/// </summary>
	public static void Generate()
	{
		Memory.Set(enemyString + "X", 0f);
		Memory.Set(enemyString + "Y", 0f);
		var playerX = (int)Memory.Get("$PlayerPositionX");
		var playerY = (int)Memory.Get("$PlayerPositionY");

		for (int y = -1; y < height; y++)
		{
			for (int x = -1; x < width; x++)
			{
				if (x >= 0 && x < width)
				{
					if (y == -1)
					{
						Memory.Set("NS_" + x + "_" + y + "_State", Node.State.blank_n);
					}
					else if (y == height - 1)
					{
						Memory.Set("NS_" + x + "_" + y + "_State", Node.State.blank_s);
					}
					else
					{
						float f = UnityEngine.Random.value;
						if (f < 0.2f && allowEmptyInterior)
						{
							Memory.Set("NS_" + x + "_" + y + "_State", Node.State.blank);
						}
						else
						{
							Memory.Set("NS_" + x + "_" + y + "_State", ((UnityEngine.Random.value > .2f || y == playerY && x == playerX || y == 0 && x == 0) && !allClosed) ? Node.State.open : Node.State.closed);//some doors are already open, make sure player doesn't start pinned to one
						}
					}
					var st = (int)Memory.Get("NS_" + x + "_" + y + "_State");
					Memory.Set("$NS_" + x + "_" + y + "_State", (st < (int)Node.State.open) ? "blank" : ((Node.State)st).ToString());
				}
				if (y >= 0 && y < height)
				{
					if (x == -1)
					{
						Memory.Set("EW_" + x + "_" + y + "_State", Node.State.blank_e);
					}
					else if (x == width - 1)
					{
						Memory.Set("EW_" + x + "_" + y + "_State", Node.State.blank_w);
					}
					else
					{
						float f = UnityEngine.Random.value;
						if (f < 0.2f && allowEmptyInterior)
						{
							Memory.Set("EW_" + x + "_" + y + "_State", Node.State.blank);
						}
						else
						{
							// Unlike the NS pass, the EW link at (0, 0) is always closed.
							Memory.Set("EW_" + x + "_" + y + "_State", ((UnityEngine.Random.value > .2f && (x != 0 || y != 0)) && !allClosed) ? Node.State.open : Node.State.closed);
						}
					}
					var st = (int)Memory.Get("EW_" + x + "_" + y + "_State");
					Memory.Set("$EW_" + x + "_" + y + "_State", (st < (int)Node.State.open) ? "blank" : ((Node.State)st).ToString());
				}
			}
		}

		//west
		Memory.Set("EW_" + (playerX - 1) + "_" + playerY + "_State", "blank_e");
		// These overrides run after the loop so they win: both EW links beside the player and NS
		// at playerY-1 become blank, NS at playerY is closed, and the values are written as
		// strings rather than enum members.
		Memory.Set("$EW_" + (playerX - 1) + "_" + playerY + "_State", "blank");
		//east
		Memory.Set("EW_" + playerX + "_" + playerY + "_State", "blank_w");
		Memory.Set("$EW_" + playerX + "_" + playerY + "_State", "blank");
		//north
		Memory.Set("NS_" + playerX + "_" + (playerY - 1) + "_State", "blank_s");
		Memory.Set("$NS_" + playerX + "_" + (playerY - 1) + "_State", "blank");
		//south
		Memory.Set("NS_" + playerX + "_" + playerY + "_State", "closed");
		Memory.Set("$NS_" + playerX + "_" + playerY + "_State", "closed");
	}

	[Serializable]
	public class Hub
	{
		public Node north;
		public Node south;
		public Node east;
		public Node west;
	}

	/// <summary>
	/// One door sprite plus its state; once stateString is set, every SetState writes the state to
	/// Memory under that key and a $-prefixed text mirror.
	/// </summary>
	public class Node
	{
		/// <summary>
		/// Values below open are the blank variants; the mirror code relies on this order to map
		/// all of them to "blank".
		/// </summary>
		public enum State
		{
			blank = 0,
			blank_n = 1,
			blank_s = 2,
			blank_w = 3,
			blank_e = 4,
			open = 5,
			closed = 6,
			locked = 7,
			destroyed = 8,
		}

		public RagePixelSprite sprite;
		private State _state;
		public Vector2 pos;
		public string stateString = string.Empty;

		public void SetState(State newState)
		{
			_state = newState;
			sprite.PlayNamedAnimation(_state.ToString());
			if (!string.IsNullOrEmpty(stateString))
			{
				Memory.Set(stateString, newState);
				Memory.Set("$" + stateString, ((int)newState < (int)State.open) ? "blank" : newState.ToString());
			}
		}

		/// <summary>
		/// Loads the stored state for the key and applies it, which also writes it back to Memory.
		/// </summary>
		public void SetStateString(string newStateString)
		{
			stateString = newStateString;
			var val = Memory.Get(stateString).ToState();
			SetState(val);
		}

		public State GetState()
		{
			return _state;
		}

		/// <summary>
		/// Shows the child named highlight, with a separate animation for destroyed doors.
		/// </summary>
		public void Highlight()
		{
			var highlight = sprite.transform.FindChild("highlight").gameObject;
			var highlightRPS = highlight.GetComponent<RagePixelSprite>();
			highlight.SetActive(true);
			if (_state == State.destroyed)
			{
				highlightRPS.PlayNamedAnimation("selectDestroyed");
			}
			else
			{
				highlightRPS.PlayNamedAnimation("select");
			}
		}

		public void DisableHighlight()
		{
			sprite.transform.FindChild("highlight").gameObject.SetActive(false);
		}
	}
}
