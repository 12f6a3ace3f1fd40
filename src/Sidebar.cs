/*
 * Drives a sidebar that shows a picture panel for whatever the text menu highlights, plays jewel
 * animations as menu indices are highlighted, and prints a grey rollover caption for each panel.
 * Start indexes the configured panels by their selection string and hooks the menu's highlight
 * callback. Update then picks a target panel each frame from the menu, pause, inventory and zapper
 * state. Every switch goes through SwitchToSprite, which plays the transition panel and arms a
 * timer; when Update runs the timer down, the target panel's sprite and animation replace it.
 * Pausing hides the menu and dialog text objects, and unpausing shows them again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Sidebar : MonoBehaviour
{
	[System.Serializable]
	public class Panel
	{
		public string selection;
		public string sprite;
		public string anim;
		public string rollover;
	}
	
	public TextMenu menu;
	public RagePixelSprite panelSprite;
	public Panel defaultPanel;
	public Panel transitionPanel;
	public List<Panel> panels = new List<Panel>();
	public RagePixelSprite[] jewels;
	public string jewelAnim;

	private string lastMenuName = string.Empty;
	private Dictionary<string,Panel> panelDict = new Dictionary<string,Panel>();

	/// <summary>
	/// Alpha 0 marks the tint as not yet captured; Update copies the menu text tint once, with
	/// alpha forced to 1.
	/// </summary>
	private Color tintColor = Color.clear;
	/// <summary>
	/// Lets Update play the first jewel's pink animation once; it replays only after this is set
	/// true again.
	/// </summary>
	public bool updateCheck = false;

	private void Start()
	{
		// A particular stored player name swaps the default panel's sprite before the first switch
		// uses it.
		if (((string)Memory.Get("$player_name", "[Memory Value Not Defined]")).Equals("esdin"))
		{
			defaultPanel.sprite = "TEDTECH";
		}

		foreach(Panel p in panels)
		{
			// Dictionary.Add throws when two panels share a selection string, so selections must
			// be unique.
			panelDict.Add(p.selection,p);
		}

		updateCheck = true;

		menu.OnHighlightIndex = (index) =>
		{
			// levelupmenu requires specific logic for expodemo, due to item selection overlapping into genus tab
			if (SceneManager.Instance.ExpoDemo)
			{
				// In the expo demo with the Genus set active, index 0 plays no jewel animation, so
				// only jewels from 1 up respond; otherwise any in-range index does.
				if (((string) Memory.Get("currentSet", "[Memory Value Not Defined]")).Equals("Genus") ||
				    ((string) Memory.Get("currentSet", "[Memory Value Not Defined]")).Equals("genus"))
				{
					if (index >= 1 && index < jewels.Length)
					{
						jewels[index].PlayNamedAnimation(jewelAnim);
					}
				}
				else
				{
					if (index >= 0 && index < jewels.Length)
					{
						jewels[index].PlayNamedAnimation(jewelAnim);
					}
				}
			}
			else
			{
				if (index >= 0 && index < jewels.Length)
				{
					jewels[index].PlayNamedAnimation(jewelAnim);
				}
			}
		};

		SwitchToSprite(defaultPanel);
	}

	void SetRollover(string item)
	{
		// Japanese text puts everything from the first '<' ahead of the rest, joined by を; for
		// example "Key<$x>" becomes "<$x>をKey".
		if(LanguageManager.Localization == LocalizationCode.JP)
		{
			if(item.Contains("<")){
				int startIndex = item.IndexOf("<");
				string tagPart = item.Substring(startIndex);
				item = item.Replace(tagPart,string.Empty);
				item = tagPart + "を" + item;
			}
		}
		else if(item.StartsWith("<$"))
		{
			// A caption such as "<$name>" is a Memory key: brackets are stripped and the text
			// trimmed to "$name", and the stored value is shown with double quotes removed.
			item = ((string)Memory.Get(item.Replace("<",string.Empty).Replace(">",string.Empty).Trim(),"[Memory Value Not Defined]")).Replace("\"",string.Empty);
		}

		// The caption is printed only when the typewriter accepts rollover text and no inventory
		// menu is visible.
		if(DialogManager.Instance.dialogTypewriter != null && DialogManager.Instance.dialogTypewriter.CanDisplayRollover())
		{
			if(SceneManager.Instance.inventoryMenu == null || !SceneManager.Instance.inventoryMenu.isVisible)
			{
				DialogManager.Instance.PrintText("<color=128,128,128><cap>" + item + "</color>");
			}
		}
	}

	/// <summary>
	/// Seconds left in the transition animation; while above zero, targetPanel is still waiting to
	/// be shown.
	/// </summary>
	float transitionTimer = 0;
	Panel targetPanel;

	void Update()
	{
		if (SceneManager.Instance.ExpoDemo)
		{
			if (((string) Memory.Get("currentSet", "[Memory Value Not Defined]")).Equals("Genus") ||
			    ((string) Memory.Get("currentSet", "[Memory Value Not Defined]")).Equals("genus"))
			{
				// Forced off every frame while the Genus set is active, matching the highlight
				// callback that skips index 0 there.
				jewels[0].PlayNamedAnimation("off");
			}
			else
			{
				if (updateCheck)
				{
					updateCheck = false;
				
					jewels[0].PlayNamedAnimation("pink");
				}
			}
		}

		if(tintColor.a == 0)
		{
			tintColor = new Color(menu.textObject.tintColor.r,menu.textObject.tintColor.g,menu.textObject.tintColor.b,1.0f);
		}

		if(SceneManager.Instance.Paused)
		{
			// While paused and the typewriter is idle, the rollover text is cleared and hidden if
			// it is in use; otherwise the portrait name is hidden.
			if(!DialogManager.Instance.dialogTypewriter.Active())
			{
				if(DialogManager.Instance.dialogTypewriter.isRollover && null != DialogManager.Instance.dialogTypewriter.rolloverTextObject)
				{
					DialogManager.Instance.dialogTypewriter.rolloverTextObject.SetText(string.Empty);
					DialogManager.Instance.dialogTypewriter.rolloverTextObject.gameObject.SetActive(false);
				}
				else
				{
					DialogManager.Instance.dialogTypewriter.portraitTextObject.gameObject.SetActive(false);
				}
			}
			if(menu.gameObject.activeSelf)
			{
				menu.gameObject.SetActive(false);
			}
		}
		else
		{
			if(!menu.gameObject.activeSelf)
			{
				menu.gameObject.SetActive(true);
			}

			// always keep character name displaying
			if(null != DialogManager.Instance.dialogTypewriter.portraitTextObject && !DialogManager.Instance.dialogTypewriter.portraitTextObject.gameObject.activeSelf)
			{
				DialogManager.Instance.dialogTypewriter.portraitTextObject.gameObject.SetActive(true);
			}

			if(null != DialogManager.Instance.dialogTypewriter.rolloverTextObject && !DialogManager.Instance.dialogTypewriter.rolloverTextObject.gameObject.activeSelf)
			{
				DialogManager.Instance.dialogTypewriter.rolloverTextObject.gameObject.SetActive(true);
			}
		}

		// With the menu disabled and no enabled link, the panel follows the screen state in
		// priority order: zapper, inventory, pause, then the default. The BLANK, @ITEMS@ and
		// @MENU@ panels must be configured, or these lookups throw.
		if(!menu.Enabled && !menu.HasEnabledLink())
		{
			if(TargetManager.Instance.zapWidget != null)
			{
				// Comparing against targetPanel keeps the transition from restarting every frame
				// while the state holds.
				if(targetPanel != panelDict["BLANK"])
				{
					lastMenuName = "BLANK";
					SwitchToSprite(panelDict["BLANK"]);
				}
			}
			else if(MenuManager.ActiveMenu() == SceneManager.Instance.inventoryMenu || MenuManager.ActiveMenu() == SceneManager.Instance.inventoryPopup)
			{
				if(targetPanel != panelDict["@ITEMS@"])
				{
					lastMenuName = "@ITEMS@";
					SwitchToSprite(panelDict["@ITEMS@"]);
				}
			}
			else if(SceneManager.Instance.Paused)
			{
				if(targetPanel != panelDict["@MENU@"])
				{
					lastMenuName = "@MENU@";
					SwitchToSprite(panelDict["@MENU@"]);
				}
			}
			else if(targetPanel != defaultPanel)
			{
				SwitchToSprite(defaultPanel);
			}
		}
		else if(menu.HighlightedText().Trim() != lastMenuName)
		{
			lastMenuName = menu.HighlightedText().Trim();
			if(panelDict.ContainsKey(lastMenuName))
			{
				SwitchToSprite(panelDict[lastMenuName]);
			}
			else
			{
				SwitchToSprite(defaultPanel);
			}
		}

		if(transitionTimer > 0.0f)
		{
			transitionTimer -= Time.deltaTime;
			// At 60 frames per second the 0.35 second transition lasts about 21 frames before the
			// target sprite is set.
			if(transitionTimer <= 0)
			{
				panelSprite.StopAnimation();
				panelSprite.SetSprite(targetPanel.sprite);
				if(!string.IsNullOrEmpty(targetPanel.anim))
				{
					panelSprite.PlayNamedAnimation(targetPanel.anim);
				}
			}
		}
	}

	void SwitchToSprite(Panel target)
	{
		// The caption is printed at the start of the transition, not when the target sprite
		// appears.
		SetRollover(LanguageManager.Check(target.rollover));
		panelSprite.SetSprite(transitionPanel.sprite);
		panelSprite.PlayNamedAnimation(transitionPanel.anim);
		transitionTimer = 0.35f;
		targetPanel = target;
	}
}
