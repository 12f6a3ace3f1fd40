/*
 * Runs a zapper aiming grid as a menu: each configured cell becomes a selectable item, the reticle
 * sits on the selected cell, and triggering tests the game's targets against that cell's collider.
 * Setup registers the widget with the target manager, offsets the UI and builds the menu.
 * BuildSetMenu wires mouse callbacks, links neighbors from each cell's SetTag and can mirror those
 * links into a movement grid. Keyboard input moves the selection through the links, while mouse
 * hover or click selects and fires. Health and charge come from Memory values shown as named
 * animations, and AddHealth and AddCharge keep them between 0 and 10.
 */
using UnityEngine;
using System.Collections.Generic;


public class ZapWidget : SetMenu
{
	[System.Serializable]
	public class ZapCell
	{
		public GameObject sprite;
		public Vector3 offset = Vector3.zero;
	}

	[System.Serializable]
	public class HitSound
	{
		public TargetBehavior.HitType hitType;
		public AudioClip sound;
		public float volume = 1.0f;
	}

	public ZapCell[] cells;
	public GameObject reticle;
	public GameObject UI;
	public string healthVariable = string.Empty;
	public RagePixelSprite health;
	public string chargeVariable = string.Empty;
	public RagePixelSprite charge;
	public bool canRecharge;
	private bool setup = false;

	public AudioClip playerHit;
	public float playerHitVolume = 1.0f;

	private bool takeInput = true;
	public List<TargetManager.MovementCell> movementGrid;
	/// <summary>
	/// Maps each menu item to the movement cell built for it, so neighbor links can be copied into
	/// the grid once all cells exist.
	/// </summary>
	private Dictionary<SetMenuItem,TargetManager.MovementCell> movementDict;

	public List<HitSound> hitSounds;
	private Dictionary<TargetBehavior.HitType,HitSound> hitSoundDict = new Dictionary<TargetBehavior.HitType,HitSound>();
	/// <summary>
	/// Time of the last accepted trigger, used to drop repeats within 0.1 seconds.
	/// </summary>
	private float lastTriggerSelectTime;

	private RagePixelSprite reticleSprite;

	private void Start()
	{
		foreach(HitSound hS in hitSounds)
		{
			// Dictionary.Add throws if two hit sounds share a hit type.
			hitSoundDict.Add(hS.hitType,hS);
		}
	}

	public void Setup(bool push = true, List<TargetManager.MovementCell> _movementGrid = null)
	{
		TargetManager.Instance.zapWidget = this;

		gameObject.SetActive(push);
		
		// When a grid list is passed, BuildSetMenu appends one movement cell per zap cell to that
		// same list.
		movementGrid = _movementGrid;
		
		if(!SceneManager.Instance.flipGUI)
		{
			// Without a flipped GUI the UI shifts 265 units left, and each Setup call shifts it
			// again.
			UI.transform.position -= (Vector3.right * 265.0f);
		}

		BuildSetMenu(null,push);

		setup = true;
	}

	public override bool BuildSetMenu(string tag, bool push)
	{
		if(movementGrid != null)
		{
			movementDict = new Dictionary<SetMenuItem, TargetManager.MovementCell>();
		}

		foreach(ZapCell cell in cells)
		{
			SetMenuItem bItem = new SetMenuItem();
			bItem.item = cell.sprite.gameObject;

			if(movementGrid != null)
			{
				TargetManager.MovementCell mC = new TargetManager.MovementCell();
				// The movement cell sits at the cell's world position plus its offset, dropped to
				// 2D.
				mC.position = (Vector2)(cell.sprite.gameObject.transform.position + cell.offset);
				movementDict.Add(bItem,mC);
				movementGrid.Add(mC);
			}

			CursorCollider cC = cell.sprite.GetComponent<CursorCollider>();
			// Cells without a cursor collider get a BoxCollider2D and a CursorCollider built
			// around it, so every cell can receive mouse events.
			if(cC == null)
			{
				BoxCollider2D c = cell.sprite.gameObject.AddComponent<BoxCollider2D>();
				cC = cell.sprite.gameObject.AddComponent<CursorCollider>();
				cC.Colliders.Add(c);
			}

			cC.OnMouseEnter = (GameObject enteredObject) =>
			{
				if(Enabled && takeInput)
				{
					foreach(SetMenuItem item in menuItems)
					{
						if(item.item == enteredObject)
						{
							selected = item;
							HighlightSelection(true);
							break;
						}
					}
				}
			};

			cC.OnMouseExit = (GameObject exitedObject) =>
			{
				if(selected != null && takeInput)
				{
					selected.triggered = false;
					if(selected.item == exitedObject && Enabled)
					{
						selected = null;

						foreach(SpriteHighlight highlight in highlights)
						{
							highlight.Clear();
						}

						// When the mouse leaves the selected cell, the selection moves to the cell
						// still under the mouse with the smallest local z; with cells at z 0 and
						// -1 both under the cursor, the one at -1 wins. If no cell is under the
						// mouse, nothing stays selected.
						float highestZ = float.MaxValue;
						foreach(SetMenuItem item in menuItems)
						{
							if(item.item.GetComponent<CursorCollider>() && item.item.GetComponent<CursorCollider>().HasMouseOver())
							{
								if(highestZ > item.item.transform.localPosition.z)
								{
									highestZ = item.item.transform.localPosition.z;
									selected = item;
								}
							}
						}

						if(selected != null)
						{
							HighlightSelection(true);
						}
					}
				}
			};

			cC.OnMouseClick = (GameObject clickedObject) =>
			{
				if(clickedObject == null || selected == null || selected.item == null)
				{
					return;
				}

				if(clickedObject == selected.item && Enabled && takeInput)
				{
					// A cell already triggered fires again only when there is no typewriter, or
					// when the typewriter is idle with no text showing.
					if(!selected.triggered || null == DialogManager.Instance.dialogTypewriter || (!DialogManager.Instance.dialogTypewriter.typing && DialogManager.Instance.dialogTypewriter.Text.Trim().Length == 0))
					{
						TriggerSelected();

						if(DialogManager.Instance.dialogTypewriter != null)
						{
							DialogManager.Instance.dialogTypewriter.ignoreNextSet = false;
						}
					}
				}
			};

			menuItems.Add(bItem);
		}

		foreach(SetMenuItem item in menuItems)
		{
			// Every cell sprite needs a SetTag, since its manual links are read without a null
			// check.
			SetTag mapping = item.item.GetComponent<SetTag>();

			// For each direction the first tag that resolves to a menu item wins. With
			// noLinkIfBlank set, an unresolved tag also overwrites the link with null and the loop
			// goes on, so a later tag can still fill it; without it, unresolved tags leave the
			// link untouched.
			foreach(SetTag tag2 in mapping.manualMenu.up)
			{
				if(MenuItemFromTag(tag2) != null || mapping.manualMenu.noLinkIfBlank)
				{
					SetMenuItem holder = MenuItemFromTag(tag2);
					if (holder != null || mapping.manualMenu.noLinkIfBlank)
					{
						item.up = holder;
						if (holder != null)
						{
							break;
						}
					}
				}
			}

			foreach(SetTag tag2 in mapping.manualMenu.down)
			{
				if(MenuItemFromTag(tag2) != null || mapping.manualMenu.noLinkIfBlank)
				{
					SetMenuItem holder = MenuItemFromTag(tag2);
					if (holder != null || mapping.manualMenu.noLinkIfBlank)
					{
						item.down = holder;
						if (holder != null)
						{
							break;
						}
					}
				}
			}

			foreach(SetTag tag2 in mapping.manualMenu.left)
			{
				if(MenuItemFromTag(tag2) != null || mapping.manualMenu.noLinkIfBlank)
				{
					SetMenuItem holder = MenuItemFromTag(tag2);
					if (holder != null || mapping.manualMenu.noLinkIfBlank)
					{
						item.left = holder;
						if (holder != null)
						{
							break;
						}
					}
				}
			}

			foreach(SetTag tag2 in mapping.manualMenu.right)
			{
				if(MenuItemFromTag(tag2) != null || mapping.manualMenu.noLinkIfBlank)
				{
					SetMenuItem holder = MenuItemFromTag(tag2);
					if (holder != null || mapping.manualMenu.noLinkIfBlank)
					{
						item.right = holder;
						if (holder != null)
						{
							break;
						}
					}
				}
			}

			// Directions that list tags but found no item fall back to the scene's shared
			// navigation targets.
			if(mapping.manualMenu.linkNavigationIfBlank)
			{
				if(item.right == null && mapping.manualMenu.right.Length > 0)
				{
					item.right = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.right);
				}
				if(item.left == null && mapping.manualMenu.left.Length > 0)
				{
					item.left = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.left);
				}
				if(item.up == null && mapping.manualMenu.up.Length > 0)
				{
					item.up = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.up);
				}
				if(item.down == null && mapping.manualMenu.down.Length > 0)
				{
					item.down = MenuItemFromTag(SceneManager.Instance.guiObjects.navigation.down);
				}
			}

			// Readable summary of the four neighbor names, with a space for each missing link.
			item.neighbors = "U: " + ((item.up == null) ? " " : item.up.item.name) + ", D: " + ((item.down == null) ? " " : item.down.item.name) + ", L: " + ((item.left == null) ? " " : item.left.item.name) + ", R: " + ((item.right == null) ? " " : item.right.item.name) + ", ";
			
			if(movementDict != null)
			{
				// Copies the resolved menu links into the matching movement cells.
				TargetManager.MovementCell mC = movementDict[item];
				if(item.left != null)
				{
					mC.left = movementDict[item.left];
				}
				if(item.right != null)
				{
					mC.right = movementDict[item.right];
				}
				if(item.up != null)
				{
					mC.up = movementDict[item.up];
				}
				if(item.down != null)
				{
					mC.down = movementDict[item.down];
				}
			}
		}
		menuItems.Sort(new SetMenuSorter());

		// An empty menu is refused unless the interaction menu is in use; otherwise the cell named
		// "center" is selected and the menu is pushed on the next frame.
		if(menuItems.Count == 0 && !useInteractionMenu)
		{
			return false;
		}

		SelectCenter();

		MenuManager.PushMenuNextFrame(this);
		
		return true;
	}

	public void Hit()
	{
		if(playerHit != null)
		{
			AudioManager.Instance.PlaySound(playerHit.name,playerHitVolume);
		}

		foreach(ZapCell cell in cells)
		{
			cell.sprite.gameObject.GetComponent<RagePixelSprite>().PlayNamedAnimation("hit");
		}
	}

	public void Update()
	{
		// The health and charge bars stay untouched until Setup has run.
		if(!setup)
		{
			return;
		}

		if(!string.IsNullOrEmpty(healthVariable))
		{
			if(!health.gameObject.activeSelf)
			{
				health.gameObject.SetActive(true);

				// With no charge bar, the health bar drops 8 units when first shown; with no
				// health bar, the charge bar is placed 7 units up.
				if(string.IsNullOrEmpty(chargeVariable))
				{
					health.gameObject.transform.localPosition -= Vector3.up * 8.0f;
				}
			}

			// The Memory value is used as the animation name, so the bar's frame follows the
			// stored value each frame.
			health.PlayNamedAnimation((string)Memory.Get(healthVariable,Memory.UNDEFINED_STRING));
		}

		if(!string.IsNullOrEmpty(chargeVariable))
		{
		if(!charge.gameObject.activeSelf)
			{
				charge.gameObject.SetActive(true);

				if(string.IsNullOrEmpty(healthVariable))
				{
					charge.gameObject.transform.localPosition = Vector3.up * 7.0f;
				}
			}

			charge.PlayNamedAnimation((string)Memory.Get(chargeVariable,Memory.UNDEFINED_STRING));
		}
	}

	public override void OnPush()
	{
		SelectCenter();
	}

	public override void HandleInput(InputEvent inputEvent)
	{
		// Kept so that a move leaving the grid can be undone or handed to a menu link.
		SetMenuItem lastSelected = Selected;

		if(Selected != null)
		{
			if(inputEvent.HasFlag(InputFlag.SELECT))
			{
				// Select fires before any move, and the direction flags apply in the order left,
				// right, up, down, each starting from the result of the one before.
				TriggerSelected();
			}

			if(inputEvent.HasFlag(InputFlag.LEFT))
			{
				Selected = Selected.left;
				dpad = true;
			}

			if(inputEvent.HasFlag(InputFlag.RIGHT))
			{
				Selected = Selected.right;
				dpad = true;
			}

			if(inputEvent.HasFlag(InputFlag.UP))
			{
				Selected = Selected.up;
				dpad = true;
			}

			if(inputEvent.HasFlag(InputFlag.DOWN))
			{
				Selected = Selected.down;
				dpad = true;
			}
		}
		else if(menuItems.Count > 0 && dpad)
		{
			SelectCenter();
		}

		// A move with no neighbor leaves Selected null, so the reticle is hidden and a menu link
		// is tried; if none takes the input, the previous cell is selected again, or the center
		// when there was none.
		if(Selected == null)
		{
			HighlightSelection(true);
			
			if(!CheckMenuLinks(inputEvent))
			{
				if(lastSelected == null)
				{
					if(menuItems.Count == 0)
					{
						return;
					}

					SelectCenter();
				}
				else
				{
					Selected = lastSelected;
				}

				HighlightSelection(false);
			}
		}
		else if(Selected != lastSelected)
		{
			// Entering a new cell clears its triggered flag and moves the reticle to it.
			Selected.triggered = false;
			HighlightSelection(true);
		}
	}

	protected override void SetRollover(string item)
	{
	}

	public void AddHealth(int boost)
	{
		if(!string.IsNullOrEmpty(healthVariable))
		{
			int h = (int)Memory.Get(healthVariable,Memory.UNDEFINED_STRING);
			// Values stay between 0 and 10, so health 9 with a boost of 3 becomes 10; the result
			// is stored as a float.
			h = Mathf.Clamp(h + boost,0,10);
			Memory.Set(healthVariable,(float)h);
		}
	}

	public void AddCharge(int boost)
	{
		if(!string.IsNullOrEmpty(chargeVariable))
		{
			int c = (int)Memory.Get(chargeVariable,Memory.UNDEFINED_STRING);
			c = Mathf.Clamp(c + boost,0,10);
			Memory.Set(chargeVariable,(float)c);
		}
	}

	void SelectCenter()
	{
		foreach(SetMenuItem item in menuItems)
		{
			if(item.item.name.Equals("center"))
			{
				Selected = item;
				HighlightSelection(false);
				break;
			}
		}
	}

	public override void TriggerSelected()
	{
		// A second trigger within 0.1 seconds is dropped; a call at 1.05 after one at 1.00 does
		// nothing.
		if(Time.time - lastTriggerSelectTime < 0.1f)
		{
			return;
		}
		lastTriggerSelectTime = Time.time;
		
		if(reticleSprite == null)
		{
			reticleSprite = reticle.GetComponent<RagePixelSprite>();
		}

		bool low = false;

		// A charge of zero or less makes a low shot: it clicks, plays the reticle's lowcharge
		// animation, can hit only free-hit targets and plays no hit sound.
		if(!string.IsNullOrEmpty(chargeVariable))
		{
			int curCharge = (int)Memory.Get(chargeVariable,Memory.UNDEFINED_STRING);
			if(curCharge <= 0)
			{
				AudioManager.Instance.PlaySound("Operating System Click",0.4f);
				low = true;
			}
		}

		if(low)
		{
			reticleSprite.PlayNamedAnimation("lowcharge");
		}
		else
		{
			reticleSprite.PlayNamedAnimation("shoot");
		}

		CursorCollider selection = selected.item.GetComponent<CursorCollider>();

		// hitGrade ends as the highest hit type among the targets struck, so the strongest hit
		// decides the sound.
		int hitGrade = 0;
		bool hitNothing = true;
		bool hitOnlyFreeTargets = true;

		List<Target> hitTargets = new List<Target>();

		for(int i=0;i<TargetManager.Instance.targets.Count;i++)
		{
			Target t = TargetManager.Instance.targets[i];

			if(low && !t.freeHit)
			{
				continue;
			}

			// Targets in cover are skipped before any hit test.
			if(t.InCover())
			{
				continue;
			}

			CursorCollider targetCC = t.GetComponent<CursorCollider>();

			if(targetCC != null)
			{
				// A target with a cursor collider is hit when the selected cell's collider
				// contains that collider; other targets are hit when it contains their position.
				if(selection.Contains(targetCC))
				{
					hitGrade = Mathf.Max(hitGrade,(int)t.CurrentHitType());
					hitTargets.Add(t);
					hitNothing = false;
					if (!t.freeHit)
					{
						hitOnlyFreeTargets = false;
					}
				}
			}
			else if(selection.Contains(t.transform.position))
			{
				hitGrade = Mathf.Max(hitGrade,(int)t.CurrentHitType());
				hitTargets.Add(t);
				hitNothing = false;
				if (!t.freeHit)
				{
					hitOnlyFreeTargets = false;
				}
			}
		}


		  
        //Invoke Any ZapperHit events
        if (TargetManager.Instance.onFire != null && !TargetManager.Instance.waitingForWave)
        {
	        //Invoke the fire event if we didn't hit anything or hit at least one target that is not a free hit
            if(hitNothing || !hitOnlyFreeTargets)
            {
	            TargetManager.Instance.onFire.Invoke();
            }
        }

        // Targets react only after the fire event has been raised.
        foreach(Target t in hitTargets)
		{
			t.Hit();
		}

		// When nothing is hit, hitGrade stays 0, so a sound mapped to the hit type with value 0
		// plays for a miss.
		if(hitSoundDict.ContainsKey((TargetBehavior.HitType)hitGrade) && !low)
		{
			HitSound sound = hitSoundDict[(TargetBehavior.HitType)hitGrade];
			AudioManager.Instance.PlaySound(sound.sound.name,sound.volume);
		}
	}

	public override void HighlightSelection(bool playSound)
	{
		if(selected != null)
		{
			foreach (ZapCell cell in cells)
			{
				if (cell.sprite.gameObject == selected.item)
				{
					// The reticle is parented to the selected cell and placed at the cell's offset
					// with z -1, in front of it.
					reticle.transform.parent = cell.sprite.transform;
					reticle.transform.localPosition = new Vector3(cell.offset.x, cell.offset.y, -1f);
					reticle.SetActive(true);
				}
			}
		}
		else
		{
			// With nothing selected, the reticle is hidden.
			reticle.SetActive(false);
		}
	}
}
