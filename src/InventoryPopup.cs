/*
 * Shows a pausing popup that announces an inventory item was gained, lost or swapped. AddItem,
 * RemoveItem and ReplaceItem first write the item's flag to Memory. Unless silent, they build a
 * default message and call SetItem, which hides the inventory menu, sets the icon and centred
 * text, pauses the scene and pushes this menu. HandleInput closes the popup and unpauses, but only
 * once a second has passed. RemoveItem and ReplaceItem also leave set menu mode if the removed
 * item's scene tag is the one currently shown.
 */
using UnityEngine;
using System;

/**
 * Looks at the Inventory and can close the menus
 */

public class InventoryPopup : Menu
{
	public RagePixelSprite sprite;
    public RagePixelSprite loadBox;
    public RagePixelText text;
	/// <summary>
	/// Stays -1 until SetItem stamps it with Time.time; HandleInput measures its one-second guard
	/// from this value.
	/// </summary>
	float _creationTime = -1;

    #region Running

	protected override int InputFlags()
	{
		return (int)(
			  InputFlag.SELECT
            | InputFlag.BACK
            | InputFlag.BACK_NO_KB
            | InputFlag.TAP
			);
	}

    #endregion

	void SetItem(string id, string message)
	{
		if (SceneManager.Instance.inventoryMenu != null)
		{
			SceneManager.Instance.inventoryMenu.SetVisible(false);
		}

		this._creationTime = Time.time;
		
		gameObject.SetActive(true);
		//INVENTORY ICON
		string itemSprite = InventoryMenu.GetInventoryItemByID(id).spriteName;
		// A sprite name starting with "$" is a Memory key whose stored value is used instead. A
		// "sprite,animation" pair is split, so "box,spin" sets sprite "box" and plays "spin".
		if (itemSprite.StartsWith("$"))
		{
			itemSprite = (string)Memory.Get(itemSprite, "[Memory Value Not Defined]");
		}
		if (itemSprite.Contains(","))
		{
            string[] data = itemSprite.Split(',');
            sprite.SetSprite(data[0]);
            sprite.PlayNamedAnimation(data[1]);
		}
		else
		{
			sprite.SetSprite(itemSprite);
		}
		if (id == "$maplocation")
		{
			sprite.PlayNamedAnimation("play");
		}
		//TEXT
		text.Text = message;
		// The mesh is rebuilt before its renderer bounds are read below, so the width used for
		// centring is the width of the new message.
		text.meshIsDirty = true;
		text.refreshMesh(false);
        // Centres the text at x = -width/2, plus 2.5 when the whole part of the width is odd and 2
        // when it is even. For example, width 41 gives -20.5 + 2.5 = -18, and width 40 gives -20 +
        // 2 = -18.
        text.transform.localPosition = new Vector3(-text.GetComponent<Renderer>().bounds.size.x * 0.5f + (((int)text.GetComponent<Renderer>().bounds.size.x % 2 == 1) ? 2.5f : 2f), text.transform.localPosition.y, text.transform.localPosition.z);
        
        loadBox.PlayNamedAnimation("loadBoxAni");
		if (SceneManager.Instance.inventoryMenu != null)
		{
			SceneManager.Instance.inventoryMenu.Refresh();
		}
		// The scene stays paused until HandleInput dismisses the popup.
		SceneManager.Instance.Paused = true;
		MenuManager.PushMenuNextFrame(this);
	}
	public void AddItem(string id, string message = null, string audioClip = null, bool silent = false)	//Gets Added to Inventory
	{
		// The flag is written even when silent is true; silent only skips the popup and the sound.
		Memory.Set(id, true, false);
		if (silent)
		{
			return;
		}
		if (message == null)
		{
			message = InventoryMenu.GetInventoryItemByID(id).itemName + ((LanguageManager.Localization == LocalizationCode.JP) ? "を手に入れた" : " added to items");
		}
		SetItem(id, message);
		AudioManager.Instance.PlaySound(
			audioClip != null ? audioClip : "Happy"
		);
	}
	public void RemoveItem(string id, string message = null, string audioClip = null, bool silent = false)
	{
		Memory.Set(id, false, false);
		if (silent)
		{
			return;
		}
		if (message == null)
		{
			message = InventoryMenu.GetInventoryItemByID(id).itemName + ((LanguageManager.Localization == LocalizationCode.JP) ? "を失った" : " removed from items");
		}
		SetItem(id, message);
		AudioManager.Instance.PlaySound(
			audioClip != null ? audioClip : "LoseItem"
		);

		CheckSetMenu(id);
	}
	public void ReplaceItem(string id0, string id1, string message = null, string audioClip = null, bool silent = false)
	{
		Memory.Set(id0, false, false);
		Memory.Set(id1, true, false);
		if (silent)
		{
			return;
		}
		if (message == null)
		{
			// This default message is English only. The popup shows the new item id1, while
			// CheckSetMenu is given the old item id0.
			message = InventoryMenu.GetInventoryItemByID(id0).itemName + " has become " + InventoryMenu.GetInventoryItemByID(id1).itemName;
		}
		SetItem(id1, message);
		AudioManager.Instance.PlaySound(
			audioClip != null ? audioClip : "Happy"
		);

		CheckSetMenu(id0);
	}

	void CheckSetMenu(string id)
	{
		// The scene tag is the item's raw sprite name, up to any comma. A matching current set tag
		// makes SetMenuMode run with an empty tag.
		string sceneContainingItem = InventoryMenu.GetInventoryItemByID(id).spriteName;
		if (sceneContainingItem.Contains(","))
		{
			sceneContainingItem = sceneContainingItem.Split(',')[0];
		}
		if (SceneManager.Instance.setMenu.currentTag == sceneContainingItem)
		{
			SceneManager.Instance.SetMenuMode(string.Empty, false, false);
		}
	}

    #region Input

	public override void HandleInput(InputEvent inputEvent)
	{
		if (!Enabled)
		{
			return;
		}

		// Any input that arrives within one second of SetItem is ignored.
		if(Time.time - this._creationTime > 1.0f)
		{
			if (inputEvent.HasFlag(InputFlag.SELECT) || inputEvent.HasFlag(InputFlag.TAP))
			{
				this.gameObject.SetActive(false);
				MenuManager.PopMenuIf(this);
                SceneManager.Instance.Paused = false;
			}
		}
	}

    #endregion
}
