/*
 * Turns text scripts stored on a scene object into game actions. Awake groups the serialized
 * UserActions by tag into ActionList, ClipList and RolloverText. Trigger later looks up a tag's
 * script lines, and CheckLineAgainstTags cuts each line at every '<', matches it against the list
 * built by BuildTags, and has the matched Tag run one of the handler methods below with the parsed
 * fields. The handlers mostly forward to SceneManager, AudioManager, AnimationManager and Memory.
 * Awake must run before any trigger, and ForceTag or overrideTrigger change which script Trigger
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

/// <summary>
/// This class deals with all of the tags that can be placed on an object in the Set Menus.
/// 
/// It uses a much more complex and flexible system for reading tags with attributes/parameters (i.e. with quotes).
/// It deals with triggers coming from several sources to determine which tags are called and when.
/// </summary>
public class SetTag : MonoBehaviour
{
	///  This is the tag that appears in the editor.  Right now highlight and unhighlight are automatically
	///  assigned as either entry points for actions.
	public string descriptiveName = string.Empty;
	/// <summary>
	/// Awake wraps this into a one-line script stored under the fixed key "highlight", unless a
	/// UserAction already holds that key.
	/// </summary>
	public string highlightScript;				
	/// <summary>
	/// Awake wraps this into a one-line script stored under the fixed key "unhighlight", unless a
	/// UserAction already holds that key.
	/// </summary>
	public string unhighlightScript;				
	
	/// <summary>
	/// This is the array of actions that can be performed on this object at specific entry points.
	/// </summary>
	public Action[] UserActions;
	/// <summary>
	/// One editor entry: the key it is stored under, an optional sound name, the script lines that
	/// run in order, and optional rollover text.
	/// </summary>
	[System.Serializable]
	public class Action { 
		public string tag;
		public string clip;
		public string[] actions;
		public string rollover = string.Empty;
	}
	
	// These hold the values on the object that the tag can perform an action on.
	public Dictionary<string,string[]> ActionList;
	/// <summary>
	/// Only tags whose first Action has a non-empty clip appear here; TriggerClip reads it.
	/// </summary>
	public Dictionary<string,string> ClipList;
	/// <summary>
	/// Holds the first non-empty rollover seen for each tag, even when it comes from a later
	/// duplicate entry.
	/// </summary>
	public Dictionary<string,string> RolloverText;
	
	/// <summary>
	/// If you don't want the object to determine what the tags are based on direct distances, you can build a custom
	/// layout in which each individual object uses this on update and determines the next tag line to go to via this
	/// mapping
	/// </summary>
	[System.Serializable]
	public class CustomSetMenuLayout {
		public SetTag[] up;
		public SetTag[] down;
		public SetTag[] left;
		public SetTag[] right;
		public bool noLinkIfBlank;
		public bool linkNavigationIfBlank;
	}
	public CustomSetMenuLayout manualMenu;

	/// <summary>
	/// if for some reason you want this to run every time the scene initializes/highlights
	/// </summary>
	public bool automatic;
	/// <summary>
	/// for some reason there was an override implementing automatic and alwaysAutomatic -- for now,
	/// I have this at alwaysAutomatic is false and when scene is loading, but automatic is true it won't run.
	/// but, some items really should set themself based on memory checks (...and/or setactive checks)
	/// and they aren't designed to have baked down text-based triggers, so this forces it to always
	/// be automatic so it never gets disabled.
	/// </summary>
	public bool alwaysAutomatic;
		
	public bool combineHighlights;				// for touchdown point tags
	public bool noChildHighlights;				// for touchdown point tags
	public bool alwaysActive;					// for touchdown point tags
	
	public Vector2 interactionMenuOffset;		// for interaction tag
	public Vector2 interactionMenuMouseOffset;	// for interaction tag
	
	/// <summary>
	/// When set, Trigger calls this in place of any script, ignoring both the requested tag and
	/// forceTag.
	/// </summary>
	public System.Action overrideTrigger;		// for automated triggers that shouldn't run ordinary Trigger system
	
	/// <summary>
	/// Built once by Awake through BuildTags and shared by every call to CheckLineAgainstTags.
	/// </summary>
	private List<Tag> tags;
	
	/// <summary>
	/// Each entry pairs the keyword that follows '&lt;' in a script with a string that matches the
	/// name of a handler method of this class, plus the name of the check used to read it.
	/// </summary>
	void BuildTags() {
		List<Tag> tags = new List<Tag>();
		
		#region tags list
		tags.Add(new Tag("loadDialog","LoadDialog",null,"CheckTagStringWithParameters"));
		tags.Add(new Tag("set","SetVariable",null,"CheckTagStringWithParameters"));
		tags.Add(new Tag("loadSet","LoadSet",null,"CheckTagStringWithParameters"));
		tags.Add (new Tag("continue","Continue",null,"CheckTagString"));
		tags.Add (new Tag("newGame","NewGame",null,"CheckTagString"));
		tags.Add(new Tag("show","ShowObject",null,"CheckTagStringWithParameters"));
		tags.Add(new Tag("hide","HideObject",null,"CheckTagStringWithParameters"));
		tags.Add(new Tag("refresh","RefreshSetMenu",null,"CheckTagString"));
		tags.Add(new Tag("scroll","Scroll",null,"CheckTagStringWithParameters"));
		tags.Add(new Tag("setScrollValues","SetScrollValues",null,"CheckTagStringWithParameters"));
		tags.Add(new Tag("advanceAct","AdvanceAct",null,"CheckTagString"));
		tags.Add(new Tag("playMusic","PlayMusic",null,"CheckTagStringWithParameters"));
		tags.Add(new Tag("sendMessage","SendMessageToTarget",null,"CheckTagStringWithParameters"));
		// '$' lets a script run the tags stored in a memory variable, through
		// CheckVariableForTags.
		tags.Add(new Tag("$","CheckVariableForTags",null,"CheckTagToken"));
		tags.Add(new Tag("profileBox","ProfileBox",null,"CheckTagStringWithParameters"));
		tags.Add(new Tag("playAnim","PlayAnimation",null,"CheckTagStringWithParameters"));
		tags.Add(new Tag("stopAnim","StopAnimation",null,"CheckTagStringWithParameters"));
		tags.Add(new Tag("warp","Warp",null,"CheckTagStringWithParameters"));
		#endregion
		this.tags = tags;
	}
	
	void Awake() {
		
		// Here's where we build the actual Actions that a tag will perform, by scrubbing the list of UserActions into an organized list
		// of actions to take when the tag is triggered.
		ActionList = new Dictionary<string,string[]>();
		ClipList = new Dictionary<string,string>();
		RolloverText = new Dictionary<string, string>();
		if (tags == null)
			BuildTags();
		// Only the first Action for a tag supplies its actions and clip. For example, two "click"
		// entries where the first has no rollover and the second says "Open" give the first
		// entry's actions and the rollover "Open".
		if (UserActions != null) {
			foreach (Action action in UserActions) {
				if (!ActionList.ContainsKey(action.tag)) {
					ActionList.Add(action.tag, action.actions);
					if (!string.IsNullOrEmpty(action.clip)) {
						ClipList.Add(action.tag, action.clip);
					}
				}
				if (!RolloverText.ContainsKey(action.tag) && !string.IsNullOrEmpty(action.rollover)) {
					RolloverText.Add(action.tag, action.rollover);
				}
			}
		}
		// These are added after UserActions, so the two editor fields become ordinary scripts that
		// Trigger can look up; as for a later UserAction, a tag that already has an Action keeps it.
		if (!string.IsNullOrEmpty(highlightScript) && !ActionList.ContainsKey("highlight")) {
			ActionList.Add ("highlight", new string[] { highlightScript });
		}
		if (!string.IsNullOrEmpty(unhighlightScript) && !ActionList.ContainsKey("unhighlight")) {
			ActionList.Add ("unhighlight", new string[] { unhighlightScript });
		}
	}
	
	
	// TAGS /
	// The tags are all commands like loadDialog, show, refresh, etc. 
	// They are called by a string of characters in an action, each starting with a '<'.
	
	
	#region Variable Tags
	public void SetVariable(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		// Every evaluated field becomes a memory write from key to value. A value starting with
		// '$' is read as a variable name, so a="$b" copies b's current value into a rather than
		// storing the text "$b".
		foreach(string key in fields.Evaluated.Keys) {
			if (fields.Evaluated[key].Length > 0 && fields.Evaluated[key][0] == '$') {
				Memory.Set (key, (string)Memory.Get (fields.Evaluated[key], Memory.UNDEFINED_STRING), false, false);
			} else {
				Memory.Set (key, fields.Evaluated[key], false, false);
			}
		}
	}
	#endregion
	
	#region Trigger-based tags
	/// <summary>
	/// Checks if this should be an automatic action.
	/// </summary>
	public void CheckAutomatic() {
		// Schedules the "automatic" script for the end of the frame only when the object is in the
		// menu's active region; ActionList must then hold an "automatic" entry.
		if (automatic && SceneManager.Instance.setMenu.InActiveRegion(gameObject))
			StartCoroutine(TriggerNextFrame("automatic"));
		// The flag is cleared whether or not the script was scheduled, so a plain automatic object
		// gets one chance, while alwaysAutomatic keeps it for every later call.
		if (!alwaysAutomatic)
			automatic = false;			
	}
	
	/// <summary>
	/// Sets the scroll.
	/// </summary>
	public void SetScroll() {
		// Does nothing unless a "setScrolling" script exists and the object is in the active
		// region.
		if (ActionList.ContainsKey("setScrolling") && SceneManager.Instance.setMenu.InActiveRegion(gameObject)) {
			StartCoroutine(TriggerNextFrame("setScrolling"));
		}
	}
	
	
	#endregion
	
	#region Continue-type tags
	/// <summary>
	/// Starts the game from where you last saved/quit.
	/// </summary>
	public void Continue() {
		string currentSetName = (string)Memory.Get ("currentSet", string.Empty);
		// An empty or never saved set name falls back to a fresh game; otherwise the saved set is reloaded.
		if (string.IsNullOrEmpty(currentSetName))
		{
			SceneManager.Instance.NewGame();
			return;
		}
		
		SceneManager.Instance.LoadSet(currentSetName, false, true);
		
	}
	#endregion
	#region General tag methods
	/// <summary>
	/// Defers Trigger until the end of the current frame; CheckAutomatic and SetScroll start it as
	/// a coroutine.
	/// </summary>
	public IEnumerator TriggerNextFrame(string action) {
		yield return new WaitForEndOfFrame();
		Trigger (action);
	}
	

	public void NewGame() {
		SceneManager.Instance.NewGame();
	}

	#endregion
	
	// These are methods that allow this tag to be triggered from another object
	#region External Triggers
	public bool TriggerClip(string tag) {
		if (ClipList.ContainsKey(tag)) {
			AudioManager.Instance.PlaySound(ClipList[tag]);
			return true;
		}
		return false;
		
	}
	/// <summary>
	/// Unless overrideTrigger is set, the tag, or the forced one, must be a key of ActionList,
	/// because it is read with the indexer. Lines run in order, and the tags inside each line run
	/// left to right.
	/// </summary>
	public void Trigger(string tag) {
		
		if (overrideTrigger != null) {
			overrideTrigger();
			return;
		}
		
		// Once ForceTag has been called, every later Trigger runs the forced script whatever tag
		// was asked for; nothing in this class resets it.
		if (forceTag) {
			tag = forceTagString;
		}
			string[] lines = ActionList[tag];
			foreach(string line in lines) {
				CheckLineAgainstTags(line);
			}
	}
	#endregion
	
	/// <summary>
	/// Loops until no '&lt;' is left: it drops the text before the next '&lt;', tries to match a
	/// known tag at the start, removes the matched text, and runs the tag's Open, or Close for an
	/// end tag. An unmatched '&lt;' stops processing of the rest of the line.
	/// </summary>
	private void CheckLineAgainstTags(string checkLine) {
				
		// THIS PART IS THE BIG PART -- THIS IS WHERE THE SYSTEM OF TAGS
		// WORKS!!!!!
		// Here we start scrubbing the string for actions we take and doing 
		// them one at a time
		if (checkLine != null && checkLine.IndexOf("<"[0]) != -1) {
			do {
				int start = 0; // this is redundant, but it allows us to better generalize the code
				checkLine = checkLine.FastSubstring(checkLine.IndexOf("<"[0]));
				TagCheckResult tagCheckResult;
				// start stays 0 because checkLine was just cut to begin at '<'.
				if (Tag.CheckTags(tags, ref start, checkLine, out tagCheckResult)) {
					// Replace removes every copy of the matched text, so a tag written twice, word
					// for word, in one line runs once.
					checkLine = checkLine.Replace(tagCheckResult.TagString, string.Empty);
					switch (tagCheckResult.Response) {
						case TagResponse.VALID:
							tagCheckResult.CheckedTag.Open (this, tagCheckResult);
							break;
						case TagResponse.VALID_END:
							tagCheckResult.CheckedTag.Close(this);
							break;
					}
				}
				else {
					// If the string has tags but is invalid, at least stop checking it.
					checkLine = null;
				}
			} while (checkLine != null && checkLine.IndexOf("<"[0]) != -1);
	
		}
	}
	
	#region Dialog tags
	/// <summary>
	/// Loads a dialog tree.
	/// </summary>
	/// <param name='result'>
	/// Result is a loadDialog tag with the fields path and node property in it.
	/// </param>
	public void LoadDialog(TagCheckResult result) {
		// Reads the fields again from the raw tag text rather than from result.Fields. path is
		// required and node is passed as null when absent.
		TagFieldResult fields = result.CheckedTag.GetFieldsFromTag(result.TagString);
		if (fields.Evaluated.ContainsKey("path")) {
			string node = null;
			if (fields.Evaluated.ContainsKey("node"))
				node = fields.Evaluated["node"];
			SceneManager.Instance.LoadDialog(fields.Evaluated["path"],node);
		}
	}
	#endregion
	
	#region Loading, Memory, and misc tags
	/// <summary>
	/// Loads a set, optionally showing a time card first.
	/// </summary>
	/// <param name='result'>
	/// loadSet tag with a "path" field containing the path to the set.
	/// </param>
	public void LoadSet(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		bool showTimeCard = false;
		// A cardName shows that card first and tells LoadSet that a card is up.
		if (fields.Evaluated.ContainsKey("cardName")) {
			SceneManager.Instance.ShowTimeCard(result.Fields.Evaluated["cardName"]);
			showTimeCard = true;
		}
		if (fields.Evaluated.ContainsKey("path")) {
			float x = 0;
			float y = 0;
			string additionalSetup=String.Empty;
			// Coordinates use the invariant culture, so "1.5" parses the same under any locale; a
			// missing or unparseable value leaves 0.
			if (fields.Evaluated.ContainsKey("x"))
				float.TryParse(fields.Evaluated["x"],NumberStyles.Float,CultureInfo.InvariantCulture,out x);
			if (fields.Evaluated.ContainsKey("y"))
				float.TryParse(fields.Evaluated["y"],NumberStyles.Float,CultureInfo.InvariantCulture,out y);

			string continueNode = string.Empty;
			string continuePath = string.Empty;
			if (fields.Evaluated.ContainsKey("continueNode")) {
				continueNode = fields.Evaluated["continueNode"];
			}

			if (fields.Evaluated.ContainsKey("continuePath")) {
				continuePath = fields.Evaluated["continuePath"];
			}

			if (fields.Evaluated.ContainsKey("additionalSetup")) {
				// Brackets and bars are rewritten to '<', '>' and '=', so "[show target|door]"
				// becomes "<show target=door>". A result starting with '$' is then replaced by
				// that variable's value.
				additionalSetup = fields.Evaluated["additionalSetup"].Replace("[","<").Replace("]",">").Replace("|","=");
            	if (additionalSetup.StartsWith("$"))
            	    additionalSetup = (string)Memory.Get(additionalSetup, Memory.UNDEFINED_STRING); 
			}

			// continuePath and continueNode default to empty strings when their fields are absent.
			SceneManager.Instance.LoadSet(fields.Evaluated["path"], false, true, null, null, x, y, continuePath, continueNode, additionalSetup, showTimeCard);
		}
	}
	
	/// <summary>
	/// Forces the tag to a particular one that is called by all Trigger calls.
	/// </summary>
	private bool forceTag = false;
	private string forceTagString = string.Empty;
	/// <summary>
	/// Sticky: the forced tag applies to every later Trigger call on this object.
	/// </summary>
	public void ForceTag(string tag) {
		forceTag = true;
		forceTagString = tag;
	}
	
		/// <summary>
		/// Variable is a string tag preceeded by a $ sign.  This will take the contents of memory and 
		/// check the string for valid tags and perfom them.
		/// </summary>
		public void CheckVariableForTags(TagCheckResult print) {
        	// The first component holds the variable name. The stored text, with one pair of
        	// surrounding double quotes removed, is parsed like a script line, so a stored value
        	// of "<hide target=door>" in quotes runs hide.
        	if (print.Fields.Components[0].Length <= 0)
        	    return;
        	string varString = (string)Memory.Get(print.Fields.Components[0], Memory.UNDEFINED_STRING);
            if (varString.Length <= 0)
                return;
            else {
                if (varString[0] == '"' && varString[varString.Length-1] == '"') {
                    varString = varString.FastSubstring(1,varString.Length-2);

                }
                CheckLineAgainstTags(varString);    
            }
		
		}	
		
	#endregion
	
	/// <summary>
	/// Volume defaults to 1.0 and is parsed with the invariant culture. Nothing happens without
	/// name; when it runs, the track and volume are also recorded in memory as currMusic and
	/// currMusicVolume.
	/// </summary>
	public void PlayMusic(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		float volume = 1.0f;
		if (fields.Evaluated.ContainsKey("volume")) {
			float.TryParse(fields.Evaluated["volume"],NumberStyles.Float,CultureInfo.InvariantCulture,out volume);
		}
		if (fields.Evaluated.ContainsKey("name")) {
			AudioManager.Instance.playMusic(fields.Evaluated["name"], volume:volume);
			Memory.Set ("currMusic", fields.Evaluated["name"],false,false);
			Memory.Set ("currMusicVolume", volume,false,false);
		}
	}
	
	/// <summary>
	/// Handles many optional fields in a fixed order: clear idles, idles, target, show, name,
	/// sprite, animation, stop, hide, pattern, colors, idle. Later steps win, so an explicit
	/// pattern replaces the "lines" pattern that name sets.
	/// </summary>
	public void ProfileBox(TagCheckResult result) {
		TagFieldResult fields = result.Fields;

		if (fields.Components.Contains ("clearIdle"))
			SceneManager.Instance.profileBox.ClearIdle();
		
		// Idles need both idleAnims and idlePause. idleRange must be exactly two comma-separated
		// numbers, such as "2,6", or the method returns here and skips every later field; without
		// idleRange the range is 1 to 5.
		if (fields.Evaluated.ContainsKey("idleAnims") && fields.Evaluated.ContainsKey("idlePause")) {
			string[] idleAnims = fields.Evaluated["idleAnims"].Trim().Split(new char[] {','});
			string idlePause = fields.Evaluated["idlePause"];
			if (fields.Evaluated.ContainsKey("idleRange")) {
				float min = 0;
				float max = 0;
				string[] minMax = fields.Evaluated["idleRange"].Trim().Split(new char[] {','});
				if (minMax.Length != 2)
					return;
				float.TryParse (minMax[0],NumberStyles.Float, CultureInfo.InvariantCulture,out min);
				float.TryParse(minMax[1],NumberStyles.Float, CultureInfo.InvariantCulture,out max);
				SceneManager.Instance.profileBox.SetIdles(idleAnims, idlePause, min, max);
			}
			else {
				SceneManager.Instance.profileBox.SetIdles(idleAnims, idlePause, 1, 5);
			}
		}
			
		if (fields.Evaluated.ContainsKey ("target"))
			SceneManager.Instance.profileBox.SetTarget(fields.Evaluated["target"]);
		
		if (fields.Components.Contains("show")) {
			SceneManager.Instance.profileBox.Show();
		}		
		
		if (fields.Evaluated.ContainsKey ("name")) {
			SceneManager.Instance.profileBox.SetPattern("lines");
			string name = fields.Evaluated["name"];
           	// A '$' name is looked up in memory and has its quotes stripped before it is shown.
           	if (name.StartsWith("$")) {
           	    name = (string)Memory.Get(name, Memory.UNDEFINED_STRING);
				name = Utils.StripQuotes(name);
			}
			SceneManager.Instance.profileBox.Show(name);
		}
		if (fields.Evaluated.ContainsKey ("sprite")) {
			// Setting a sprite clears the target first.
			SceneManager.Instance.profileBox.SetTarget(string.Empty);
			SceneManager.Instance.profileBox.SetSprite(fields.Evaluated["sprite"]);
		}
		
		if (fields.Evaluated.ContainsKey ("anim")) {
			string anims = fields.Evaluated["anim"];
			// A comma list is split and passed as several animations; a single name goes to
			// PlayAnimation.
			if (anims.Contains(",")) {
				SceneManager.Instance.profileBox.PlayAnimations(anims.Split(new char[]{','}));
			}
			else {
				SceneManager.Instance.profileBox.PlayAnimation(anims);	
			}
		}
		if (fields.Components.Contains("stop")) {
			SceneManager.Instance.profileBox.Stop();
		}
		if (fields.Components.Contains("hide")) {
			SceneManager.Instance.profileBox.Hide();
		}
		if (fields.Evaluated.ContainsKey ("pattern"))
			SceneManager.Instance.profileBox.SetPattern(fields.Evaluated["pattern"]);
		if (fields.Evaluated.ContainsKey ("color")) {
			// colorTime defaults to 0. color and highlight both accept '$' variables and are split
			// on commas for ParseColor; when highlight is given, both colors are set together.
			float colorTime = 0;
			if (fields.Evaluated.ContainsKey ("colorTime"))
				float.TryParse (fields.Evaluated["colorTime"],NumberStyles.Float, CultureInfo.InvariantCulture,out colorTime);
			string color = fields.Evaluated["color"];
           	if (color.StartsWith("$")) {
           	    color = (string)Memory.Get(color, Memory.UNDEFINED_STRING);
				color = Utils.StripQuotes(color);
			}
			Color c1 = Utils.ParseColor(color.Split(new char[] {','}));
			if (fields.Evaluated.ContainsKey ("highlight")) {
				string highlight = fields.Evaluated["highlight"];
           		if (highlight.StartsWith("$")) {
           		    highlight = (string)Memory.Get(highlight, Memory.UNDEFINED_STRING);
					highlight = Utils.StripQuotes(highlight);
				}
				Color c2 = Utils.ParseColor(highlight.Split(new char[] {','}));
				SceneManager.Instance.profileBox.SetColors(c1, c2, colorTime);
			}				
			else
				SceneManager.Instance.profileBox.SetColor(c1, colorTime);
		}
		// spriteColor has no '$' lookup and shares the colorTime field.
		if (fields.Evaluated.ContainsKey("spriteColor")) {
			float colorTime = 0;
			if (fields.Evaluated.ContainsKey ("colorTime"))
				float.TryParse (fields.Evaluated["colorTime"],NumberStyles.Float, CultureInfo.InvariantCulture,out colorTime);
			Color c1 = Utils.ParseColor(fields.Evaluated["spriteColor"].Split(new char[] {','}));
			SceneManager.Instance.profileBox.SetSpriteColor(c1, colorTime);
		}
		
		if (fields.Components.Contains("idle")) {
			SceneManager.Instance.profileBox.Idle();
		}
			
	}
	
	/// <summary>
	/// The target is made active by name; a bare refresh component rebuilds the set menu
	/// afterwards.
	/// </summary>
	public void ShowObject(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		
		if (fields.Evaluated.ContainsKey ("target"))
			SceneManager.Instance.SetObjectActive(fields.Evaluated["target"], true);
		if (fields.Components.Contains("refresh"))
			SceneManager.Instance.RefreshSetMenu(false);
	}
	
	/// <summary>
	/// Mirrors ShowObject, with the target made inactive.
	/// </summary>
	public void HideObject(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		
		if (fields.Evaluated.ContainsKey ("target"))
			SceneManager.Instance.SetObjectActive(fields.Evaluated["target"], false);
		if (fields.Components.Contains("refresh"))
			SceneManager.Instance.RefreshSetMenu(false);
	}
	
	public void Scroll(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		
		// Axes that aren't given stay 0, so a tag giving only x scrolls only horizontally.
		Vector2 scroll = Vector2.zero;
		if (fields.Evaluated.ContainsKey ("x"))
			float.TryParse (fields.Evaluated["x"],NumberStyles.Float, CultureInfo.InvariantCulture,out scroll.x);
		if (fields.Evaluated.ContainsKey ("y"))
			float.TryParse (fields.Evaluated["y"],NumberStyles.Float, CultureInfo.InvariantCulture,out scroll.y);
		
		SceneManager.Instance.ScrollScene(scroll, false);

	}
	
	/// <summary>
	/// Edges that aren't given default to 0.
	/// </summary>
	public void SetScrollValues(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		float left = 0;
		float right = 0;
		float up = 0;
		float down = 0;
		
		if (fields.Evaluated.ContainsKey ("left"))
			float.TryParse (fields.Evaluated["left"],NumberStyles.Float, CultureInfo.InvariantCulture,out left);
		if (fields.Evaluated.ContainsKey ("right"))
			float.TryParse (fields.Evaluated["right"],NumberStyles.Float, CultureInfo.InvariantCulture,out right);
		if (fields.Evaluated.ContainsKey ("up"))
			float.TryParse (fields.Evaluated["up"],NumberStyles.Float, CultureInfo.InvariantCulture,out up);
		if (fields.Evaluated.ContainsKey ("down"))
			float.TryParse (fields.Evaluated["down"],NumberStyles.Float, CultureInfo.InvariantCulture,out down);
		
		SceneManager.Instance.SetScrolling(left, right, up, down);

	}
	
	/// <summary>
	/// Takes no fields; it advances the act and then loads the warp.
	/// </summary>
	public void AdvanceAct(TagCheckResult result) {
        SceneManager.Instance.AdvanceAct();
    	SceneManager.Instance.LoadWarp();
	}

	/// <summary>
	/// ch is required. It is parsed into an int with NumberStyles.Float, so "3.0" gives 3 while
	/// "3.5" fails and leaves 0. Going back to a chapter earlier than the current Act clears memory
	/// first, and $use_warp is set before the coroutine starts.
	/// </summary>
	public void Warp(TagCheckResult result) {
        int chapter = 0;
        int.TryParse(result.Fields.Evaluated["ch"],NumberStyles.Float, CultureInfo.InvariantCulture, out chapter);

        int currChapter = SceneManager.Act;

        if (currChapter > chapter)
            Memory.ClearAll(false);
        Memory.Set("$use_warp", true, false, false);
        StartCoroutine(WarpRoutine(chapter));
	}
    /// <summary>
    /// Loads default options with -1, then steps Act forward once per chapter from its current
    /// value, loading the defaults for each step and wrapping to 0 when ActNameFromInt gives "MAX";
    /// ch=2 means two steps. Each load finishes before the next one begins.
    /// </summary>
    private IEnumerator WarpRoutine(int chapter)
    {
        yield return StartCoroutine(SceneManager.Instance.LoadDefaultOptions(-1, false));
        for (int i = 0; i < chapter; i++)
        {
            SceneManager.Act++;
            if (Utils.ActNameFromInt(SceneManager.Act).Equals("MAX"))
                SceneManager.Act = 0;

            yield return StartCoroutine(SceneManager.Instance.LoadDefaultOptions(SceneManager.Act, false));
        }
        SceneManager.Instance.LoadWarp();
    }

	
	public void RefreshSetMenu(TagCheckResult result) {
        SceneManager.Instance.RefreshSetMenu(false);
	}

	public void PlayAnimation(TagCheckResult result) {
		TagFieldResult fields = result.Fields;
		
		
		// target and name are both required; duration defaults to 0.
		if (fields.Evaluated.ContainsKey ("target") && fields.Evaluated.ContainsKey("name")) {
			string target = fields.Evaluated["target"];
			string animName = fields.Evaluated["name"];
			float duration = 0;
			bool randomAfterDuration = false;
			float minDelay = 0;
			float maxPartingTime = 0;
			string audioclip = null;
			
			if (fields.Evaluated.ContainsKey("duration")) 
				float.TryParse(fields.Evaluated["duration"], NumberStyles.Float, CultureInfo.InvariantCulture, out duration);
			
			// random=a,b sets minDelay to a and maxPartingTime to b; a single value sets only
			// maxPartingTime, so random=4 gives 0 and 4. The random flag turns on whenever the
			// field exists.
			if (fields.Evaluated.ContainsKey("random")) {
				randomAfterDuration = true;
				string[] parameters = fields.Evaluated["random"].Trim().Split(new char[] {','});
				if (parameters.Length > 1) {
					float.TryParse (parameters[0],NumberStyles.Float, CultureInfo.InvariantCulture,out minDelay);
					float.TryParse (parameters[1],NumberStyles.Float, CultureInfo.InvariantCulture,out maxPartingTime);
				}
				else
					float.TryParse (parameters[0],NumberStyles.Float, CultureInfo.InvariantCulture,out maxPartingTime);
			}
			
			if (fields.Evaluated.ContainsKey("audioClip"))
				audioclip = fields.Evaluated["audioClip"];
			
			// The first matching component wins, in the order loop, reverseLoop, pingPong, once,
			// reverse; if none matches, -1 is passed.
			RagePixelSprite.AnimationMode? mode = null;
			if (fields.Components.Contains("loop")) 
				mode = RagePixelSprite.AnimationMode.Loop;
			else if (fields.Components.Contains("reverseLoop"))
				mode = RagePixelSprite.AnimationMode.LoopReverse;				
			else if (fields.Components.Contains("pingPong"))
				mode = RagePixelSprite.AnimationMode.PingPong;
			else if (fields.Components.Contains("once"))
				mode = RagePixelSprite.AnimationMode.PlayOnce;
			else if (fields.Components.Contains ("reverse"))
				mode = RagePixelSprite.AnimationMode.PlayOnceReverse;
				
			AnimationManager.Instance.NewAnimation(target, animName, duration, randomAfterDuration, minDelay, maxPartingTime, audioclip, (mode == null ? -1 : (int)mode), fields.Components.Contains("sync"), fields.Components.Contains("add"));
		}
	}

	/// <summary>
	/// Needs both target and message. The target is found by name with GameObject.Find, which only
	/// returns active objects; messageString, when given, is passed as the single argument.
	/// </summary>
	public void SendMessageToTarget(TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;
		if (fields.Evaluated.ContainsKey("target")) {
			string target = fields.Evaluated["target"];
			if (fields.Evaluated.ContainsKey("message")) {
				string message = fields.Evaluated["message"];
				if (fields.Evaluated.ContainsKey("messageString")) {
					GameObject.Find(target).SendMessage(message, fields.Evaluated["messageString"]);
				}else {
					GameObject.Find(target).SendMessage(message);
				}
			}
		}
	}

}
