/*
 * Builds a selectable text menu from a newline-separated source string in which each line is one
 * item and tags inside a line configure or trigger behaviour. During BuildMenu, pre-process tags
 * run once per line through the shared setupItem to attach labels, value fields, toggles, sliders
 * and arrow-key actions. Action tags run only when a line becomes selected, or from onExit on a
 * back press. UpdateMenu is the single redraw point: it normalises the highlight, runs the tags of
 * a newly selected line, renders every line as click and color markup into the RagePixelText, and
 * wires the generated cursor colliders to the mouse handlers. Keyboard and pad input arrives
 * through HandleInput, and mouse input through the OnCC handlers. Both are ignored until
 * DELAY_INPUT seconds have passed since creationTime.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using RageTags;
using System.Globalization;
using System.Linq;
public class TextMenu : Menu
{
    /// <summary>
    /// Text placed in front of every line's text, inside its click tag, so it is clickable too.
    /// </summary>
    public string prepend = string.Empty;
    /// <summary>
    /// Starting at float.MinValue makes Time.time minus creationTime huge, so NoDelay reports true
    /// until BuildTags stamps a real time and starts the input delay.
    /// </summary>
    private float creationTime = float.MinValue;
    /// <summary>
    /// Used both as the no-input window checked by NoDelay and as the wait inside DelaySelection.
    /// </summary>
    public const float DELAY_INPUT = 0.5f;
    /// <summary>
    /// Index of the last selection UpdateMenu has already processed; -1 means none. UpdateMenu runs
    /// a line's tags only when selectedIndex differs from this.
    /// </summary>
    private int lastSelected = -1;
    /// <summary>
    /// The highlight index seen on the previous UpdateMenu pass. Comparing it with highlightedIndex
    /// tells UpdateMenu which way the highlight moved when it skips blank lines.
    /// </summary>
    private int lastHighlighted = -1;

    public Color highlightColor;
    public Color selectedColor;

    /// <summary>
    /// Holds the last non-empty source given to SetMenuText. An empty source leaves it unchanged,
    /// and clearAnyway empties it.
    /// </summary>
    public string textOptions;

    /// <summary>
    /// When set, each selection is cleared again one frame later and the selected colour is never
    /// drawn, so lines act like buttons.
    /// </summary>
    public bool noSelection = false;
    /// <summary>
    /// Makes the highlight start at -1, with nothing highlighted, instead of on the first non-label
    /// line.
    /// </summary>
    public bool noInitialSelection = false;

    public bool canReselect;

    /// <summary>
    /// Lets the mouse handlers react even when this menu is disabled and no linked menu is enabled.
    /// </summary>
    public bool alwaysMouseEnabled = false;

    /// <summary>
    /// Tag text that HandleInput runs through the action tags whenever a back input arrives.
    /// </summary>
    public string onExit;

    /// <summary>
    /// Unless the D-pad is in use, this stops the first line being highlighted automatically after
    /// a build, a push or a delay.
    /// </summary>
    public bool noHighlightForMouse;
    /// <summary>
    /// With the D-pad active, every input event selects the highlighted line, and the toggle sound
    /// for moving is suppressed.
    /// </summary>
    public bool selectOnDpad;
    public bool reselectOnPush = false;

    /// <summary>
    /// True while a DelaySelection started with stopOtherDelays is running. SetMenuText checks it
    /// so it will not start a second one.
    /// </summary>
    public bool delayingSelection = false;
    /// <summary>
    /// Set only by the Enabled setter. SetMenuText stops this routine before it starts its own
    /// delay.
    /// </summary>
    private IEnumerator delayRoutine;

    /// <summary>
    /// Skips the DELAY_INPUT window entirely, so NoDelay always returns true.
    /// </summary>
    public bool noDelay;

    /// <summary>
    /// When set, the mouse handlers do nothing while the scene manager reports the game as paused.
    /// </summary>
    public bool DisableOnPause = false;

    /// <summary>
    /// Receives the raw line, tags included, of each newly selected item. SetMenuText replaces it
    /// on every call, so passing no callback clears it.
    /// </summary>
    public Action<string> OnSelection;
    /// <summary>
    /// Reports the highlighted index to listeners, with -1 meaning nothing is highlighted.
    /// </summary>
    public System.Action<int> OnHighlightIndex;
    public System.Action OnUpdateMenu;
    public System.Action OnCleared;
    /// <summary>
    /// Action tags, run when a line is selected or on back. preProcess holds the tags run once per
    /// line while the menu is built.
    /// </summary>
    private List<Tag> tags;
    private List<Tag> preProcess;

    /// <summary>
    /// When true, tags are still found and removed from the text, but their Open and Close handlers
    /// are not called.
    /// </summary>
    private bool ignoreTags = false;

    public RagePixelText textObject;
    /// <summary>
    /// When set, left and right arrows navigate instead of up and down, and lines are joined with
    /// spaces instead of split markers.
    /// </summary>
    public bool horizontal;

    /// <summary>
    /// Public view of lastHighlighted. Several handlers write -1 here so the next highlight always
    /// counts as a change.
    /// </summary>
    public int LastHighlighted
    {
        get { return lastHighlighted; }
        set { lastHighlighted = value; }
    }

    [Serializable]
    private class TextMenuItem
    {
        /// <summary>
        /// The raw source line with all tags kept. It is rendered, after cutting at '|', and it is
        /// re-parsed for action tags when the line is selected.
        /// </summary>
        public string line;
        /// <summary>
        /// A label is skipped by highlight movement and is drawn without a click tag, so it cannot
        /// be clicked.
        /// </summary>
        public bool label;
        /// <summary>
        /// After a reselectable line is selected, the selection is cleared next frame, so choosing
        /// it again triggers it again.
        /// </summary>
        public bool reselectable;
        /// <summary>
        /// Optional value display whose Print output is appended after the line's text on every
        /// redraw.
        /// </summary>
        public Field field;
        /// <summary>
        /// Arrow and select actions set by the LeftRight, UpDown and Select tags. HandleInput
        /// invokes them on the highlighted line.
        /// </summary>
        public Action OnLeft;
        public Action OnRight;
        public Action OnUp;
        public Action OnDown;
        public Action OnSelect;

        /// <summary>
        /// Drawn without a click tag while still being reachable with the keys.
        /// </summary>
        public bool noClick;

        /// <summary>
        /// The line with pre-process tags removed and variables substituted. HighlightedText
        /// returns this.
        /// </summary>
        public string plaintext = string.Empty;
    }

    /// <summary>
    /// One entry per source line, blank lines included. The array index is the item index used for
    /// highlight, selection and click tags.
    /// </summary>
    private TextMenuItem[] menuItems;

    /// <summary>
    /// Adds this menu's extra flags to whatever the base class requests.
    /// </summary>
    protected override int InputFlags()
    {
        return base.InputFlags() | (int)InputFlag.NO_KB_MOUSE | (int)InputFlag.CON_MOUSE;
    }
    /// <summary>
    /// Enabling restores selectedIndex from lastSelected, so the redraw sees no new selection and
    /// does not re-run that line's tags. Disabling either redraws at once or, during the input
    /// delay, starts a DelaySelection that does not block later ones. base.Enabled is assigned
    /// last, so these redraws still see the old enabled state.
    /// </summary>
    public override bool Enabled
    {
        get { return base.Enabled; }
        set
        {
            if (value)
            {
                selectedIndex = lastSelected;
                UpdateMenu();
            }
            else
            {
                if (NoDelay())
                {
                    UpdateMenu();
                }
                else
                {
                    if (!delayingSelection)
                    {
                        StartCoroutine(delayRoutine = DelaySelection(false));
                    }
                }
            }
            base.Enabled = value;
        }
    }

    /// <summary>
    /// Builds the tag tables here only if SetMenuText has not already built them.
    /// </summary>
    private void Start()
    {
        if (tags == null)
        {
            BuildTags();
        }
    }

    /// <summary>
    /// Registers the tags. The second argument names the handler method; LeftRight, NoClick,
    /// PrintVariable and others are defined below. Tags that take parameters use
    /// CheckTagStringWithParameters. After the tables exist it stamps creationTime, which starts
    /// the input delay, and builds the menu from the text object's current text. Because tags is
    /// already non-null by then, SetMenuText does not call back into this method.
    /// </summary>
    private void BuildTags()
    {
        tags = new List<Tag>();

        tags.Add(new Tag("loadAndPush", "LoadAndPushMenu", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("sendMessage", "SendMessageToTarget", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("remove", "Remove", null, "CheckTagString"));
        tags.Add(new Tag("setMode", "SetMode", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("loadDialog", "LoadDialog", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("loadSet", "LoadSet", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playSound", "PlaySound", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("saveGame", "SaveGame", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("set", "SetVariable", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("mainMenu", "GoToMainMenu", null, "CheckTagString"));
        tags.Add(new Tag("unpause", "UnPause", null, "CheckTagString"));
        tags.Add(new Tag("loadSave", "LoadSaveFile", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("auto-load", "LoadAuto", null, "CheckTagString"));
        tags.Add(new Tag("deselect", "Deselect", null, "CheckTagString"));
        tags.Add(new Tag("quit", "Quit", null, "CheckTagString"));
        tags.Add(new Tag("unlock", "UnlockGame", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("addInventory", "AddInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("removeInventory", "RemoveInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("advanceAct", "AdvanceAct", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("url", "URL", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("pause", "Pause", null, "CheckTagString"));
        tags.Add(new Tag("setDrink", "SetDrink", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playAnim", "PlayAnimation", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playMusic", "PlayMusic", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("advanceLanguage", "AdvanceLanguage", null, "CheckTagString"));

        preProcess = new List<Tag>();

        preProcess.Add(new Tag("leftRight", "LeftRight", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("select", "Select", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("reselect", "Reselect", null, "CheckTagString"));
        preProcess.Add(new Tag("upDown", "UpDown", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("field", "AddField", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("toggle", "AddToggle", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("slider", "AddSlider", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("label", "SetLabel", null, "CheckTagStringWithParameters"));
        preProcess.Add(new Tag("noClick", "NoClick", null, "CheckTagString"));

        // The "$" token uses a separate checker and substitutes a stored variable into the line
        // while it is being built.
        preProcess.Add(new Tag("$", "PrintVariable", null, "CheckTagToken"));
        creationTime = Time.time;

        if (textObject == null)
        {
            textObject = GetComponent<RagePixelText>();
        }

        // Builds the menu from whatever text the RagePixelText was holding.
        SetMenuText(textObject.text);
    }

    /// <summary>
    /// Reads the variable named by the token's first component, with a placeholder string if it is
    /// undefined. A value stored with surrounding double quotes, such as "Hi" in quotes, has them
    /// stripped to leave Hi. The first occurrence of the token is then replaced in line and
    /// plaintext of every item built so far; later array slots are still null during BuildMenu,
    /// which is why they are skipped.
    /// </summary>
    public void PrintVariable(TagCheckResult print)
    {
        string value = (string)Memory.Get(print.Fields.Components[0], "[Memory Value Not Defined]");
        if (value[0] == '"' && value[value.Length - 1] == '"')
        {
            value = value.FastSubstring(1, value.Length - 2);
        }
        foreach (TextMenuItem tmi in menuItems)
        {
            if (tmi != null)
            {
                tmi.line = tmi.line.ReplaceFirst(print.TagString, value);
                tmi.plaintext = tmi.plaintext.ReplaceFirst(print.TagString, value);
            }
        }
    }
    /// <summary>
    /// Restarts the DELAY_INPUT window from the current time.
    /// </summary>
    public void UpdateCreationTime()
    {
        creationTime = Time.time;
    }

    /// <summary>
    /// Entry point for replacing the menu text. It resets the select-to-tap setting, stores the tag
    /// mode and the selection callback, and rebuilds the items; an empty source leaves zero items
    /// and raises OnCleared. Afterwards it either redraws at once, only when there are items, or
    /// restarts the delayed highlight, unless a delay that blocks others is already running.
    /// </summary>
    public void SetMenuText(string source, Action<string> callback = null, bool newIgnoreTags = false, bool clearAnyway = false)
    {
        if (tags == null)
        {
            BuildTags();
        }

        InputManager.Instance.ReplaceSelectWithTap = false;

        ignoreTags = newIgnoreTags;

        OnSelection = callback;

        if (!string.IsNullOrEmpty(source))
        {
            textOptions = source;
            BuildMenu(source);
        }
        else
        {
            menuItems = new TextMenuItem[0];
            if (OnCleared != null)
            {
                OnCleared();
            }
        }
        // Forces textOptions empty and rebuilds again from the same source.
        if (clearAnyway)
        {
            textOptions = string.Empty;
            BuildMenu(source);
        }
        if (NoDelay())
        {
            if (menuItems.Length != 0)
            {
                UpdateMenu();
            }
        }
        else
        {
            if (!delayingSelection)
            {
                if (delayRoutine != null)
                {
                    StopCoroutine(delayRoutine);
                }
                // This routine is not stored in delayRoutine, so a later SetMenuText cannot stop
                // it.
                StartCoroutine(DelaySelection(true));
            }
        }
    }

    /// <summary>
    /// Hides the highlight for DELAY_INPUT seconds and then places it on the first non-label line,
    /// or leaves it at -1 with noInitialSelection. Passing true marks delayingSelection for the
    /// whole wait, so SetMenuText will not start an overlapping delay; passing false leaves the
    /// flag false.
    /// </summary>
    IEnumerator DelaySelection(bool stopOtherDelays = true)
    {

        delayingSelection = stopOtherDelays;
        // Hidden while waiting; listeners are told -1 straight away.
        highlightedIndex = -1;
        UpdateMenu();
        if (OnHighlightIndex != null)
        {
            OnHighlightIndex(highlightedIndex);
        }
        yield return new WaitForSeconds(DELAY_INPUT);
        if (!noInitialSelection)
        {
            highlightedIndex = 0;
        }
        else
        {
            highlightedIndex = -1;
        }
        LastHighlighted = highlightedIndex;
        // The Any check keeps the walk from running off the end when every line is a label.
        // Example: items [label, label, Play] end with the highlight on 2.
        if (highlightedIndex != -1 && menuItems.Any(item => !item.label))
        {
            while (menuItems[highlightedIndex].label == true)
            {
                highlightedIndex++;
            }
        }

        // Colliders are refreshed because the text was redrawn after the wait.
        foreach (RagePixelText.TextCollider tc in textObject.textColliders)
        {
            tc.cursorCollider.Refresh();
        }

        UpdateMenu();

        // A second pass that only happens with the D-pad or when mouse users get a highlight. It
        // turns -1 into 0 and reports the result.
        if (InputManager.Instance.DPad || !noHighlightForMouse)
        {
            if (!noInitialSelection)
            {
                highlightedIndex = highlightedIndex == -1 ? 0 : highlightedIndex;
                LastHighlighted = highlightedIndex;
                if (OnHighlightIndex != null)
                {
                    OnHighlightIndex(highlightedIndex);
                }
                UpdateMenu();
            }
        }
        delayingSelection = false;
    }

    /// <summary>
    /// Splits the source on '\n', so "A\n&lt;label&gt;B" gives two items, and runs the pre-process
    /// tags of each line once. For each opener found, the matched tag is removed from the working
    /// text and from plaintext, and its handler runs with setupItem pointing at the current item.
    /// When no pre-process tag matches at an opener, plaintext becomes the remaining text from that
    /// opener on and scanning of the line stops.
    /// </summary>
    public void BuildMenu(string source)
    {
        string[] textLines = source.Split('\n');
        menuItems = new TextMenuItem[textLines.Length];

        for (int i = 0; i < textLines.Length; i++)
        {
            menuItems[i] = new TextMenuItem();
            string text = textLines[i];
            menuItems[i].line = textLines[i];
            menuItems[i].plaintext = menuItems[i].line;
            // Pre-process handlers such as SetLabel write into whatever setupItem holds, so it
            // must point at this line before its tags run.
            setupItem = menuItems[i];
            // we check for any tags, using the Tag class
            if (text.IndexOf(RageTags.Tag.TAG_OPEN) != -1) // you could alternatively do RageTags.Tag.TAG_OPEN[0], but char and string I feel should pretty much be interchangable here
            {
                do
                {
                    int tagIndex = 0; // Tag.CheckTags requires an index corresponding to which tag it should check for, this is where you would start evaluating a line in exchange for simply checking for any tags, it is ref because the index will iterate as it checks, we don't have to use it for anything
                    // Drops everything before the next tag opener so CheckTags sees the tag at the
                    // start of the string.
                    text = text.FastSubstring(text.IndexOf(RageTags.Tag.TAG_OPEN), -1);
                    TagCheckResult tagCheckResult; // this is going to get populated by Tag.CheckTags, but requires nothing
                    if (Tag.CheckTags(preProcess, ref tagIndex, text, out tagCheckResult))
                    {
                        text = text.Replace(tagCheckResult.TagString, string.Empty); // we want to check for more tags afterwards, so we strip this tag out, you may want to do std::string::find and where it found a tag, strip from there to the closing tag

                        switch (tagCheckResult.Response) // Tag.CheckTags will let us know what kind of tag it found, a regular tag, an end tag, or an invalid (mislabeled, etc) tag
                        {
                            case TagResponse.VALID:
                                if (!ignoreTags)
                                {
                                    tagCheckResult.CheckedTag.Open(this, tagCheckResult);
                                }
                                break;
                            case TagResponse.VALID_END:
                                if (!ignoreTags)
                                {
                                    tagCheckResult.CheckedTag.Close(this);
                                }
                                break;
                        }
                        // Applies the same removal to plaintext, which, unlike the working text,
                        // still holds the text before the first tag.
                        menuItems[i].plaintext = menuItems[i].plaintext.Replace(tagCheckResult.TagString, string.Empty);
                    }
                    else
                    {
                        menuItems[i].plaintext = text;
                        text = null;
                    }
                } while (text != null && text.IndexOf(RageTags.Tag.TAG_OPEN) != -1);
            }
        }

        // Counts blank lines and labels too. HandleInput uses this for wrapping and clamping.
        maxIndex = menuItems.Length;
        highlight = true;
        highlightedIndex = noInitialSelection ? -1 : 0;

        // Without the D-pad, and with noHighlightForMouse, the initial highlight may sit on a
        // label because the skip below is not done.
        if (InputManager.Instance.DPad || !noHighlightForMouse)
        {
            if (highlightedIndex != -1 && menuItems.Any(item => !item.label))
            {
                while (menuItems[highlightedIndex].label == true)
                {
                    highlightedIndex++;
                }
            }
        }

        // Resets the selection. If lastSelected was, say, 2, the next UpdateMenu sees a change,
        // fires OnUpdateMenu and sets lastSelected to -1; no tags run and no confirm sound plays
        // because -1 is out of range.
        selectedIndex = -1;
    }

    /// <summary>
    /// Works in three stages: move the highlight off blank lines, process a newly selected line,
    /// then rebuild the whole markup string and rewire colliders. It does nothing when the menu is
    /// being destroyed or has no items.
    /// </summary>
    public override void UpdateMenu()
    {
        if (shouldDestroy || menuItems == null || menuItems.Length == 0)
        {
            return;
        }
        // Blank lines are skipped in the direction the highlight moved. With lines [A, blank, B],
        // moving from 0 to 1 lands on 2, while moving from 2 to 1 lands on 0. A previous value of
        // -1 counts as moving down.
        if (LastHighlighted != highlightedIndex)
        {
            if (highlightedIndex != -1 && highlightedIndex < menuItems.Length)
            {
                if (OnHighlightIndex != null)
                {
                    OnHighlightIndex(highlightedIndex);
                }
                {
                    if (LastHighlighted >= highlightedIndex &&
                        highlightedIndex < menuItems.Length &&
                        highlightedIndex >= 0)
                    {
                        while (menuItems[highlightedIndex].line.Trim().Equals(string.Empty) && highlightedIndex > 0)
                        {
                            highlightedIndex--;
                        }
                    }
                    else
                    {
                        while (menuItems[highlightedIndex].line.Trim().Equals(string.Empty) &&
                            highlightedIndex < menuItems.Length - 1)
                        {
                            highlightedIndex++;
                        }
                    }
                }
            }
            else if (highlightedIndex == -1)
            {
                if (OnHighlightIndex != null)
                {
                    OnHighlightIndex(highlightedIndex);
                }
            }
        }
        LastHighlighted = highlightedIndex;

        // Entered only when the selection differs from the one already processed. This covers
        // selections set by HandleInput, clicks and resets to -1.
        if (selectedIndex != lastSelected)
        {
            if (OnUpdateMenu != null)
            {
                OnUpdateMenu();
            }
            // ignoreConfirmSound suppresses exactly one confirm sound and is then reset.
            if (ignoreConfirmSound)
            {
                ignoreConfirmSound = false;
            }
            else
            {
                if (confirmSound != null && selectedIndex != -1)
                {
                    AudioManager.Instance.PlaySound(confirmSound);
                }
            }
            int localSelectedIndex = selectedIndex;
            // lastSelected is updated before any tag runs, so a handler that calls UpdateMenu
            // again sees no change and the tags do not run twice. The local keeps the index that
            // triggered this pass.
            lastSelected = selectedIndex;
            if (localSelectedIndex >= 0 && localSelectedIndex < maxIndex)
            {
                string text = menuItems[localSelectedIndex].line;
                if (text.IndexOf(RageTags.Tag.TAG_OPEN) != -1) // you could alternatively do RageTags.Tag.TAG_OPEN[0], but char and string I feel should pretty much be interchangable here
                {
                    do
                    {
                        int tagIndex = 0; // Tag.CheckTags requires an index corresponding to which tag it should check for, this is where you would start evaluating a line in exchange for simply checking for any tags, it is ref because the index will iterate as it checks, we don't have to use it for anything
                        text = text.FastSubstring(text.IndexOf(RageTags.Tag.TAG_OPEN), -1);

                        // Anything after '|' is never run as a tag. For example, "<x>|note" is cut
                        // to "<x>".
                        if (text.Contains("|"))
                        {
                            text = text.Split('|')[0];
                        }

                        TagCheckResult tagCheckResult; // this is going to get populated by Tag.CheckTags, but requires nothing
                        // Selection uses the action tags, not the pre-process ones, so build-time
                        // tags in the line are ignored here.
                        if (Tag.CheckTags(tags, ref tagIndex, text, out tagCheckResult))
                        {
                            text = text.Replace(tagCheckResult.TagString, string.Empty); // we want to check for more tags afterwards, so we strip this tag out, you may want to do std::string::find and where it found a tag, strip from there to the closing tag
                            switch (tagCheckResult.Response) // Tag.CheckTags will let us know what kind of tag it found, a regular tag, an end tag, or an invalid (mislabeled, etc) tag
                            {
                                case TagResponse.VALID:
                                    if (!ignoreTags)
                                    {
                                        tagCheckResult.CheckedTag.Open(this, tagCheckResult);
                                    }
                                    break;
                                case TagResponse.VALID_END:
                                    if (!ignoreTags)
                                    {
                                        tagCheckResult.CheckedTag.Close(this);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            text = null;
                        }
                    } while (text != null && text.IndexOf(RageTags.Tag.TAG_OPEN) != -1);
                }

                if (OnSelection != null)
                {
                    // Reselectable handling only happens when a selection callback is set. The
                    // highlight is dropped at once and the selection is cleared next frame.
                    if (menuItems[localSelectedIndex].reselectable)
                    {
                        highlightedIndex = -1;
                        ClearSelectedNextFrame();
                    }
                    // Passes the whole raw line, tags and any '|' suffix included.
                    OnSelection(menuItems[localSelectedIndex].line);
                }
            }
        }

        string textToDisplay = string.Empty;

        for (int i = 0; i < menuItems.Length; i++)
        {
            // Turns a literal backslash-n sequence in the source into a space, since real newlines
            // already separate items.
            string text = menuItems[i].line.Replace("\\n", " ");


            if (text.Contains("|"))
            {
                text = text.Split('|')[0];
            }
            // Clickable lines carry their item index in a click tag. The mouse handlers parse the
            // hovered object's name as a number to get the highlight index.
            text = menuItems[i].noClick || menuItems[i].label ?
                prepend + text :
                "<click=" + i + ">" + prepend + text + "</click>";
            // The highlight colour wins over the selected colour. Selection is only coloured after
            // the input delay and when noSelection is off.
            if (i == highlightedIndex && highlight)
            {
                textToDisplay += BuildColorTag(text, highlightColor);
            }
            else if (i == selectedIndex && NoDelay() && !noSelection)
            {
                textToDisplay += BuildColorTag(text, selectedColor);
            }
            else
            {
                textToDisplay += text;
            }
            // Field markup is appended outside the line's colour tag, so it keeps its own colours.
            if (menuItems[i].field != null)
            {
                textToDisplay += menuItems[i].field.Print();
            }
            if (i != menuItems.Length - 1)
            {
                // Vertical menus separate items with a newline plus a split marker; horizontal
                // menus use a single space.
                textToDisplay += (horizontal ? " " : "\n<split>");
            }
        }
        if (textObject != null)
        {
            // The whole composed string goes through LanguageManager.Check before it is shown.
            textObject.Text = LanguageManager.Check(textToDisplay);

            foreach (RagePixelText.TextCollider tc in textObject.textColliders)
            {
                // Colliders registered in TextColliderDictionary belong to toggles and sliders,
                // which wire their own handlers in EnableTextColliders, so only the rest get the
                // line handlers here.
                if (textObject.TextColliderDictionary.ContainsValue(tc))
                {

                }
                else
                {
                    tc.cursorCollider.OnMouseEnter = item => OnCCMouseEnter(item);
                    tc.cursorCollider.OnMouseOver = item => OnCCMouseOver(item);
                    tc.cursorCollider.OnMouseExit = item => OnCCMouseExit(item);
                    tc.cursorCollider.OnMouseClick = item => OnCCMouseClick(item);
                }
            }
        }

        // Runs after the text is set, because the field colliders only exist once the markup has
        // been rendered.
        foreach (TextMenuItem tmi in menuItems)
        {
            if (tmi.field != null)
            {
                tmi.field.EnableTextColliders(textObject);
            }
        }
    }

    /// <summary>
    /// Hovering a line highlights it, provided this menu, a linked menu or alwaysMouseEnabled
    /// allows it, the delay has passed and pause does not block it. When the menu was disabled,
    /// LastHighlighted is reset to -1 so the hover always counts as a change. The change then sets
    /// Enabled, whose setter redraws, and plays the toggle sound unless playSound is false, as
    /// sliders request.
    /// </summary>
    public void OnCCMouseEnter(GameObject item, bool playSound = true)
    {
        if (Enabled || HasEnabledLink() || alwaysMouseEnabled)
        {
            if (NoDelay())
            {
                if (!DisableOnPause || !SceneManager.Instance.Paused)
                {
                    if (!Enabled)
                    {
                        LastHighlighted = -1;
                    }
                    Int32.TryParse(item.name, NumberStyles.Number, CultureInfo.InvariantCulture, out highlightedIndex);
                    if (LastHighlighted != highlightedIndex)
                    {
                        if (playSound)
                        {
                            AudioManager.Instance.PlaySound(toggleSound);
                        }
                        Enabled = true;
                    }
                    if (OnHighlightIndex != null)
                    {
                        OnHighlightIndex(highlightedIndex);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Keeps the highlight in step while the pointer rests on a line. Unlike enter, it ignores the
    /// input delay and plays no sound.
    /// </summary>
    public void OnCCMouseOver(GameObject item)
    {
        if (Enabled || HasEnabledLink() || alwaysMouseEnabled)
        {
            if (!DisableOnPause || !SceneManager.Instance.Paused)
            {
                Int32.TryParse(item.name, NumberStyles.Number, CultureInfo.InvariantCulture, out highlightedIndex);
                if (LastHighlighted != highlightedIndex)
                {
                    Enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Leaving a line clears the highlight. If a linked menu is enabled, a dominant link disables
    /// every linked menu and pushes this one; otherwise this menu disables itself. It then redraws
    /// and reports -1.
    /// </summary>
    public void OnCCMouseExit(GameObject item)
    {
        if (Enabled || HasEnabledLink() || alwaysMouseEnabled)
        {
            if (NoDelay())
            {
                if (!DisableOnPause || !SceneManager.Instance.Paused)
                {
                    if (NoDelay())
                    {
                        highlightedIndex = -1;
                    }
                    if (HasEnabledLink())
                    {
                        if (dominantLink)
                        {
                            foreach (MenuLink ml in linkages)
                            {
                                ml.menu.Enabled = false;
                            }
                            MenuManager.PushMenu(this);
                        }
                        else
                        {
                            Enabled = false;
                        }
                    }
                    UpdateMenu();
                    if (OnHighlightIndex != null)
                    {
                        OnHighlightIndex(highlightedIndex);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Turns a click into a selection of the hovered line, with input blocked for the duration.
    /// Clicks are ignored during the input delay or while paused with DisableOnPause.
    /// </summary>
    public void OnCCMouseClick(GameObject item)
    {
        if (!NoDelay() || DisableOnPause && SceneManager.Instance.Paused)
        {
            return;
        }
        InputManager.Blocked = true;
        if (Enabled || HasEnabledLink())
        {
            selectedIndex = highlightedIndex;
            if (highlightedIndex >= 0 && highlightedIndex < menuItems.Length && menuItems[highlightedIndex] != null)
            {
                // Clicking the same reselectable line again leaves selectedIndex equal to
                // lastSelected, so UpdateMenu will not re-run it. Clearing next frame lets the
                // click after that count.
                if (menuItems[highlightedIndex].reselectable && selectedIndex == lastSelected)
                {
                    ClearSelectedNextFrame();
                }
                if (noSelection == true)
                {
                    ClearSelectedNextFrame();
                }
            }

            UpdateMenu();
        }
        InputManager.Blocked = false;
    }
    /// <summary>
    /// Public way to clear selection and highlight at the end of the current frame.
    /// </summary>
    public void ClearSelection()
    {
        ClearSelectedNextFrame();
    }
    /// <summary>
    /// When the base class reports that input moved to a linked menu, this menu drops its highlight
    /// and reports -1.
    /// </summary>
    public override bool CheckMenuLinks(InputEvent inputEvent)
    {
        bool valid = base.CheckMenuLinks(inputEvent);
        if (valid)
        {
            highlightedIndex = -1;
            if (OnHighlightIndex != null)
            {
                OnHighlightIndex(-1);
            }
        }
        return valid;
    }
    /// <summary>
    /// Handles navigation, line actions and selection for keyboard and pad input. It returns early
    /// unless the object is active, enabled, the active menu, past the input delay and not empty.
    /// Arrow movement skips labels, then wraps or clamps; item actions may take over an arrow
    /// press; selection is then recorded and UpdateMenu processes it.
    /// </summary>
    public override void HandleInput(InputEvent inputEvent)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (!Enabled)
        {
            return;
        }

        if (MenuManager.ActiveMenu() != this)
        {
            return;
        }

        if (!NoDelay())
        {
            return;
        }

        if (menuItems.Length == 0)
        {
            return;
        }

        // A back press runs the onExit tags but does not return, so the same event still goes
        // through navigation below.
        if (inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB))
        {
            if (onExit.Contains(RageTags.Tag.TAG_OPEN))
            {
                string text = onExit;
                do
                {
                    int tagIndex = 0; // Tag.CheckTags requires an index corresponding to which tag it should check for, this is where you would start evaluating a line in exchange for simply checking for any tags, it is ref because the index will iterate as it checks, we don't have to use it for anything
                    text = text.FastSubstring(text.IndexOf(RageTags.Tag.TAG_OPEN), -1);
                    TagCheckResult tagCheckResult; // this is going to get populated by Tag.CheckTags, but requires nothing
                    if (Tag.CheckTags(tags, ref tagIndex, text, out tagCheckResult))
                    {
                        text = text.Replace(tagCheckResult.TagString, string.Empty); // we want to check for more tags afterwards, so we strip this tag out, you may want to do std::string::find and where it found a tag, strip from there to the closing tag
                        switch (tagCheckResult.Response) // Tag.CheckTags will let us know what kind of tag it found, a regular tag, an end tag, or an invalid (mislabeled, etc) tag
                        {
                            case TagResponse.VALID:
                                if (!ignoreTags)
                                {
                                    tagCheckResult.CheckedTag.Open(this, tagCheckResult);
                                }
                                break;
                            case TagResponse.VALID_END:
                                if (!ignoreTags)
                                {
                                    tagCheckResult.CheckedTag.Close(this);
                                }
                                break;
                        }
                    }
                    else
                    {
                        text = null;
                    }
                } while (text != null && text.IndexOf(RageTags.Tag.TAG_OPEN) != -1);
            }
        }

        if (maxIndex == 0)    // no options
        {
            return;
        }

        highlight = true;

        bool noMove = false;
        // Kept so a clamp that lands on a label can put the highlight back where it started.
        int startIndex = highlightedIndex;

        // Steps back past labels and can reach -1. Example: items [label, A, B] at 1, pressing up
        // goes to 0, a label, then to -1.
        if (inputEvent.HasFlag(horizontal ? InputFlag.LEFT : InputFlag.UP))
        {
            do
            {
                highlightedIndex--;
            }
            while (highlightedIndex > -1 && menuItems[highlightedIndex].label == true);
            noMove = true;
        }
        // Steps forward past labels and can reach menuItems.Length.
        if (inputEvent.HasFlag(horizontal ? InputFlag.RIGHT : InputFlag.DOWN))
        {
            do
            {
                highlightedIndex++;
            }
            while (highlightedIndex < menuItems.Length && menuItems[highlightedIndex].label == true);
            noMove = true;
        }

        bool actionTaken = false;

        // example: there's no selection on the menu yet. you aren't using the dpad and you try to press the right button
        // without the || highlight the menu won't reselect item 0, it'd be -1 and the code does not advance to the 
        // check menu links function and menu cycling would stop working
        int newIndex = wrap ? (highlightedIndex + maxIndex) % maxIndex : Mathf.Clamp(highlightedIndex, 0, maxIndex - 1);
        // Example with three items: when wrapping, 3 becomes 0 and -1 becomes 2; when clamping, -1
        // becomes 0. This branch is entered when the index changed, or when no arrow moved it,
        // such as a select press.
        if (highlightedIndex != newIndex || !noMove)
        {
            noMove = false;
            highlightedIndex = newIndex;
            if (menuItems[highlightedIndex] != null)  // check that this index points to an actual launch option
            {
                // The line actions below may change the highlight, so it is saved here and
                // restored afterwards.
                int localHighlightedIndex = highlightedIndex;
                int localLastHighlighted = lastHighlighted;
                // Actions run on the item at the index after any movement above. A handled action
                // sets noMove, so linked menus are not checked, and sets actionTaken, which
                // suppresses the move sound.
                if (inputEvent.HasFlag(InputFlag.RIGHT))
                {
                    if (highlightedIndex < 0 || highlightedIndex > menuItems.Length)
                    {
                        return;
                    }
                    if (menuItems[highlightedIndex].OnRight != null)
                    {
                        menuItems[highlightedIndex].OnRight();
                        noMove = true;
                        actionTaken = true;
                    }
                }
                if (inputEvent.HasFlag(InputFlag.LEFT))
                {
                    if (highlightedIndex < 0 || highlightedIndex > menuItems.Length)
                    {
                        return;
                    }
                    if (menuItems[highlightedIndex].OnLeft != null)
                    {
                        menuItems[highlightedIndex].OnLeft();
                        noMove = true;
                        actionTaken = true;
                    }
                }
                if (inputEvent.HasFlag(InputFlag.UP))
                {
                    if (highlightedIndex < 0 || highlightedIndex > menuItems.Length)
                    {
                        return;
                    }
                    if (menuItems[highlightedIndex].OnUp != null)
                    {
                        menuItems[highlightedIndex].OnUp();
                        noMove = true;
                        actionTaken = true;
                    }
                }
                if (inputEvent.HasFlag(InputFlag.DOWN))
                {
                    if (highlightedIndex < 0 || highlightedIndex > menuItems.Length)
                    {
                        return;
                    }
                    if (menuItems[highlightedIndex].OnDown != null)
                    {
                        menuItems[highlightedIndex].OnDown();
                        noMove = true;
                        actionTaken = true;
                    }
                }
                if (inputEvent.HasFlag(InputFlag.SELECT))
                {
                    if (highlightedIndex < 0 || highlightedIndex > menuItems.Length)
                    {
                        return;
                    }
                    if (menuItems[highlightedIndex].OnSelect != null)
                    {
                        menuItems[highlightedIndex].OnSelect();
                        noMove = true;
                        actionTaken = true;
                    }
                }
                // If an action changed the highlight, listeners are told the pre-action index that
                // is about to be restored.
                if (highlightedIndex != localHighlightedIndex || lastHighlighted != localLastHighlighted)
                {
                    if (OnHighlightIndex != null)
                    {
                        OnHighlightIndex(localHighlightedIndex);
                    }
                }
                highlightedIndex = localHighlightedIndex;
                lastHighlighted = localLastHighlighted;
                if (wrap && LastHighlighted != highlightedIndex)
                {
                    // needed if we're changing menus and LastHighlighted is currently -1
                    // but we don't want any sound effects playing
                    noMove = true;
                }
            }

            // only check child menus if we didn't want to move...
            if (!noMove)
            {
                // Linked menus are consulted only when nothing moved and no action ran. If a link
                // takes over in a noSelection menu, the highlight is dropped.
                if (CheckMenuLinks(inputEvent) && noSelection)
                {
                    highlightedIndex = -1;
                }
            }
            // When wrapping lands on a label, the same event is handled again and moves one more
            // step. For example, a label at 0 reached by wrapping past the end ends up on 1.
            if (highlightedIndex != -1 && menuItems[highlightedIndex] != null && menuItems[highlightedIndex].label)
            {
                if (wrap)
                {
                    HandleInput(inputEvent);
                }
                else
                {
                    // clamped onto a label at the edge: there is nothing further that way
                    highlightedIndex = startIndex;
                }
            }
        }
        else
        {
            // The index did not change although an arrow was pressed, for example when clamped at
            // the edge. If it sits on a label, the event is handled again.
            if (menuItems[highlightedIndex].label)
            {
                HandleInput(inputEvent);
            }
        }

        // The move sound plays only for real movement that did not trigger a line action, and
        // never with selectOnDpad.
        if (noMove && !actionTaken && toggleSound != null && !selectOnDpad)
        {
            AudioManager.Instance.PlaySound(toggleSound);
        }

        if (highlightedIndex != -1 && highlightedIndex < menuItems.Length)
        {
            // A select press, or any D-pad input with selectOnDpad, makes the highlighted line the
            // selection that the UpdateMenu call below will process.
            if (inputEvent.HasFlag(InputFlag.SELECT) || (InputManager.Instance.DPad && selectOnDpad))
            {
                selectedIndex = highlightedIndex;

                if (menuItems[highlightedIndex] != null)
                {
                    if (menuItems[highlightedIndex].reselectable && selectedIndex == lastSelected)
                    {
                        ClearSelectedNextFrame();
                    }
                    if (noSelection == true)
                    {
                        ClearSelectedNextFrame();
                    }
                }
            }
        }
        // Always redraws, which is also where a new selection's tags and callback run.
        UpdateMenu();
    }

    /// <summary>
    /// Waiting for the end of the frame lets the current UpdateMenu finish running tags and
    /// callbacks before everything is reset.
    /// </summary>
    protected void ClearSelectedNextFrame()
    {
        StartCoroutine(ClearSelectedNextFrameRoutine());
    }
    protected IEnumerator ClearSelectedNextFrameRoutine()
    {
        yield return new WaitForEndOfFrame();
        // Resetting lastSelected together with selectedIndex means the following redraw sees no
        // selection change, so no tags run and no sound plays.
        lastSelected = -1;
        selectedIndex = -1;
        highlightedIndex = -1;
        UpdateMenu();
    }

    /// <summary>
    /// Returns the tag-free text of the highlighted line, or an empty string when nothing is
    /// highlighted or neither this menu nor a linked one is enabled.
    /// </summary>
    public string HighlightedText()
    {
        string toReturn = string.Empty;
        if (highlightedIndex != -1 && highlightedIndex < menuItems.Length)
        {
            if (Enabled || HasEnabledLink())
            {
                toReturn = menuItems[highlightedIndex].plaintext;
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Destroys the cursor collider objects made for the rendered text before the base cleanup
    /// runs.
    /// </summary>
    protected override void OnDestroy()
    {
        if (textObject != null && textObject.textColliders != null)
        {
            foreach (RagePixelText.TextCollider tc in textObject.textColliders)
            {
                Destroy(tc.cursorCollider.gameObject);
            }
        }
        base.OnDestroy();
    }

    public override void OnPush()
    {
        if (menuItems != null && menuItems.Length > 0)
        {
            LastHighlighted = -1;
            highlightedIndex = -1;

            if (InputManager.Instance.DPad || !noHighlightForMouse)
            {
                if (lastSelected != -1 && reselectOnPush)
                {
                    highlightedIndex = lastSelected;
                }
                else
                {
                    highlightedIndex = 0;
                }
                UpdateMenu();
                LastHighlighted = highlightedIndex;
                if (OnHighlightIndex != null)
                {
                    OnHighlightIndex(highlightedIndex);
                }
                if (selectOnDpad && InputManager.Instance.DPad)
                {
                    selectedIndex = highlightedIndex;
                    lastSelected = selectedIndex;

                    if (menuItems[highlightedIndex].reselectable && selectedIndex == lastSelected)
                    {
                        ClearSelectedNextFrame();
                    }
                    if (noSelection == true)
                    {
                        ClearSelectedNextFrame();
                    }
                }
            }
        }
        base.OnPush();
    }
    /// <summary>
    /// Unity's overloaded equality makes a destroyed component compare equal to null, so nothing is
    /// reset on a destroyed menu. Otherwise the highlight is cleared, any TextMenuHighlighter on
    /// the object is hidden, and the menu redraws.
    /// </summary>
    public override void OnPop()
    {
        if (null != this)
        {
            LastHighlighted = -1;
            highlightedIndex = -1;
            {
                TextMenuHighlighter tmh = gameObject.GetComponent<TextMenuHighlighter>();
                if (null != tmh)
                {
                    tmh.DisableAll();
                }
            }
            UpdateMenu();
        }
    }

    /// <summary>
    /// Example: with creationTime 10.0, input is still blocked at 10.3 and allowed from 10.5 on.
    /// </summary>
    private bool NoDelay()
    {
        if (noDelay)
        {
            return true;
        }
        return Time.time - creationTime >= DELAY_INPUT;
    }

    /// <summary>
    /// Scales each 0 to 1 channel to 0 to 255 and truncates. For example, (1, 0.5, 0, 1) gives
    /// "&lt;color=255,127,0,255&gt;".
    /// </summary>
    private string BuildColorTag(string embeddedText, Color color)
    {
        return "<color=" + (int)(color.r * 255) + "," + (int)(color.g * 255) + "," + (int)(color.b * 255) + "," + (int)(color.a * 255) + ">" + embeddedText + "</color>";
    }


    /// <summary>
    /// Points at the item whose line BuildMenu is currently parsing. The pre-process handlers below
    /// write into it, so it is meaningful only during a build.
    /// </summary>
    private TextMenuItem setupItem;

    public void NoClick(TagCheckResult result)
    {
        setupItem.noClick = true;
    }

    /// <summary>
    /// Reads variable, range "min,max", increment, an optional rounding factor, an optional
    /// updateTarget and a loop flag, and attaches right and left actions to the line being built.
    /// The stored value must be a float. Unparsable numbers stay 0. Each step adds a tenth of the
    /// increment before truncating to 1/rounding, so float error cannot drop a step: 0.6 plus 0.1
    /// with rounding 10 becomes (0.7 + 0.01) × 10 = 7.1, then 7 / 10 = 0.7.
    /// </summary>
    public void LeftRight(TagCheckResult result)
    {
        TagFieldResult fr = result.Fields;
        string variable = fr.Evaluated["variable"];
        string[] bounds = fr.Evaluated["range"].Split(',');
        string updateTarget = string.Empty;
        float min = 0;
        float max = 0;
        float increment = 0;
        float.TryParse(bounds[0], NumberStyles.Number, CultureInfo.InvariantCulture, out min);
        float.TryParse(bounds[1], NumberStyles.Number, CultureInfo.InvariantCulture, out max);
        float.TryParse(fr.Evaluated["increment"], NumberStyles.Number, CultureInfo.InvariantCulture, out increment);
        int rounding = 1;

        if (fr.Evaluated.ContainsKey("rounding"))
        {
            int.TryParse(fr.Evaluated["rounding"], NumberStyles.Number, CultureInfo.InvariantCulture, out rounding);
        }

        bool loop = fr.Components.Contains("loop");
        if (fr.Evaluated.ContainsKey("updateTarget"))
        {
            updateTarget = fr.Evaluated["updateTarget"];
        }
        setupItem.OnRight = () =>
        {
            float value = (float)Memory.Get(variable, Memory.UNDEFINED) + increment;

            // With loop, going past max jumps straight to min and the confirm sound always plays.
            if (loop)
            {
                while (value > max)
                {
                    value = min;
                }
                if (!string.IsNullOrEmpty(confirmSound))
                {
                    AudioManager.Instance.PlaySound(confirmSound);
                }
            }
            else
            {
                // Without loop, the value is clamped and the sound plays only when no clamp
                // happened. For example, with max 1 and increment 0.25, pressing right at 1 gives
                // 1.25, clamped to 1, silently.
                if (value > max)
                {
                    value = max;
                }
                else if (value < min)
                {
                    value = min;
                }
                else if (!string.IsNullOrEmpty(confirmSound))
                {
                    AudioManager.Instance.PlaySound(confirmSound);
                }
            }
            value = (int)((value + (increment * 0.1f)) * rounding) / (float)rounding;
            Memory.Set(variable, value);
            if (!string.IsNullOrEmpty(updateTarget))
            {
                // The target object is found by name and told to refresh through the
                // UpdateVariables message.
                GameObject.Find(updateTarget).SendMessage("UpdateVariables");
            }
        };
        setupItem.OnLeft = () =>
        {
            float value = (float)Memory.Get(variable, Memory.UNDEFINED) - increment;
            // With loop, dropping below min jumps to max.
            if (loop)
            {
                if (value < min)
                {
                    value = max;
                }
                if (!string.IsNullOrEmpty(confirmSound))
                {
                    AudioManager.Instance.PlaySound(confirmSound);
                }
            }
            else
            {
                // Without loop, the sound is skipped only when the value had to be raised to min.
                if (value > max)
                {
                    value = max;
                }
                if (value < min)
                {
                    value = min;
                }
                else
                {
                    if (!string.IsNullOrEmpty(confirmSound))
                    {
                        AudioManager.Instance.PlaySound(confirmSound);
                    }
                }
            }
            value = (int)((value + (increment * 0.1f)) * rounding) / (float)rounding;
            Memory.Set(variable, value);
            if (!string.IsNullOrEmpty(updateTarget))
            {
                GameObject.Find(updateTarget).SendMessage("UpdateVariables");
            }
        };
    }

    /// <summary>
    /// Attaches a select action that flips a stored bool, treating undefined as false, and
    /// optionally notifies updateTarget.
    /// </summary>
    public void Select(TagCheckResult result)
    {
        TagFieldResult fr = result.Fields;
        string variable = fr.Evaluated["variable"];
        string updateTarget = string.Empty;
        if (fr.Evaluated.ContainsKey("updateTarget"))
        {
            updateTarget = fr.Evaluated["updateTarget"];
        }
        setupItem.OnSelect = () =>
        {
            Memory.Set(variable, !(bool)Memory.Get(variable, false));
            if (!string.IsNullOrEmpty(updateTarget))
            {
                GameObject.Find(updateTarget).SendMessage("UpdateVariables");
            }
        };
    }

    /// <summary>
    /// Attaches up and down actions that step a stored float by increment. With loop, the value
    /// wraps by the width of the range. It then snaps down to a multiple of increment counted from
    /// zero and is clamped to the range. Example with range 0,10, increment 3 and loop: 9 + 3 = 12,
    /// wrapped to 2, snapped to (int)(2 / 3) × 3 = 0.
    /// </summary>
    public void UpDown(TagCheckResult result)
    {
        TagFieldResult fr = result.Fields;
        string variable = fr.Evaluated["variable"];
        string[] bounds = fr.Evaluated["range"].Split(',');
        string updateTarget = string.Empty;
        bool loop = fr.Components.Contains("loop");
        if (fr.Evaluated.ContainsKey("updateTarget"))
        {
            updateTarget = fr.Evaluated["updateTarget"];
        }
        float min = 0;
        float max = 0;
        float increment = 0;
        float.TryParse(bounds[0], NumberStyles.Number, CultureInfo.InvariantCulture, out min);
        float.TryParse(bounds[1], NumberStyles.Number, CultureInfo.InvariantCulture, out max);
        float.TryParse(fr.Evaluated["increment"], NumberStyles.Number, CultureInfo.InvariantCulture, out increment);
        setupItem.OnUp = () =>
        {
            float value = (float)Memory.Get(variable, Memory.UNDEFINED) + increment;
            if (loop)
            {
                while (value > max)
                {
                    value -= (max - min);
                }
            }
            // Truncation toward zero, so steps stay on multiples of increment from zero rather
            // than from min.
            value = (int)(value / increment);
            value *= increment;
            Memory.Set(variable, Mathf.Clamp(value, min, max));
            if (!string.IsNullOrEmpty(updateTarget))
            {
                GameObject.Find(updateTarget).SendMessage("UpdateVariables");
            }
        };
        setupItem.OnDown = () =>
        {
            float value = (float)Memory.Get(variable, Memory.UNDEFINED) - increment;
            if (loop)
            {
                while (value < min)
                {
                    value += (max - min);
                }
            }
            value = (int)(value / increment) * increment;
            Memory.Set(variable, Mathf.Clamp(value, min, max));
            if (!string.IsNullOrEmpty(updateTarget))
            {
                GameObject.Find(updateTarget).SendMessage("UpdateVariables");
            }
        };
    }

    /// <summary>
    /// Gives the line a plain field that prints the stored value of variable after the line's text.
    /// Optional padding and updateTarget are copied across.
    /// </summary>
    public void AddField(TagCheckResult result)
    {
        TagFieldResult fr = result.Fields;
        setupItem.field = new Field();
        if (fr.Evaluated.ContainsKey("updateTarget"))
        {
            setupItem.field.target = fr.Evaluated["updateTarget"];
        }
        setupItem.field.variable = fr.Evaluated["variable"];
        setupItem.field.parentMenu = this;
        if (fr.Evaluated.ContainsKey("padding"))
        {
            int.TryParse(fr.Evaluated["padding"], NumberStyles.Number, CultureInfo.InvariantCulture, out setupItem.field.padding);
        }
    }

    /// <summary>
    /// Same setup as AddField, but with a Toggle that draws a clickable glyph for a bool.
    /// </summary>
    public void AddToggle(TagCheckResult result)
    {
        TagFieldResult fr = result.Fields;
        setupItem.field = new Toggle();
        if (fr.Evaluated.ContainsKey("updateTarget"))
        {
            setupItem.field.target = fr.Evaluated["updateTarget"];
        }
        setupItem.field.variable = fr.Evaluated["variable"];
        setupItem.field.parentMenu = this;
        if (fr.Evaluated.ContainsKey("padding"))
        {
            int.TryParse(fr.Evaluated["padding"], NumberStyles.Number, CultureInfo.InvariantCulture, out setupItem.field.padding);
        }
    }

    /// <summary>
    /// Gives the line a clickable row of slider cells. The noInvisible component turns off the
    /// hidden zero cell, radio marks only the exact value, and checkMemory shows saved-game slots.
    /// closeColor defaults to a mid grey, openColor to none, and the selected cell text defaults to
    /// the normal cell text.
    /// </summary>
    public void AddSlider(TagCheckResult result)
    {
        TagFieldResult fr = result.Fields;
        float increment;
        float min;
        int segments;
        bool invisible = !fr.Components.Contains("noInvisible");
        bool radio = fr.Components.Contains("radio");
        float.TryParse(fr.Evaluated["increment"], NumberStyles.Number, CultureInfo.InvariantCulture, out increment);
        float.TryParse(fr.Evaluated["min"], NumberStyles.Number, CultureInfo.InvariantCulture, out min);
        int.TryParse(fr.Evaluated["segments"], NumberStyles.Number, CultureInfo.InvariantCulture, out segments);
        string closeColor = fr.Evaluated.ContainsKey("closeColor") ? fr.Evaluated["closeColor"] : "128,128,128";
        string openColor = fr.Evaluated.ContainsKey("openColor") ? fr.Evaluated["openColor"] : string.Empty;
        string segmentString = fr.Evaluated["string"];
        string realSegmentString = segmentString;
        if (fr.Evaluated.ContainsKey("selected"))
        {
            realSegmentString = fr.Evaluated["selected"];
        }
        Slider slideField = new Slider(increment, min, segments, segmentString, realSegmentString, invisible, radio, closeColor, openColor, fr.Components.Contains("checkMemory")
            );
        setupItem.field = slideField;
        if (fr.Evaluated.ContainsKey("updateTarget"))
        {
            setupItem.field.target = fr.Evaluated["updateTarget"];
        }
        setupItem.field.variable = fr.Evaluated["variable"];
        setupItem.field.parentMenu = this;
        if (fr.Evaluated.ContainsKey("padding"))
        {
            int.TryParse(fr.Evaluated["padding"], NumberStyles.Number, CultureInfo.InvariantCulture, out setupItem.field.padding);
        }
    }

    public void GoToMainMenu(TagCheckResult result)
    {
        SceneManager.Instance.FadeToMainMenu("MainMenu");
    }

    public void UnPause(TagCheckResult result)
    {
        SceneManager.Instance.UnpauseGame();
    }

    public void LoadSaveFile(TagCheckResult result)
    {
        // Loads the standard save slot currently stored in Memory.SaveSlot.
        int slot = Memory.SaveSlot;
        Debug.Log("--- LOAD FROM SLOT: " + slot);
        SceneManager.Instance.LoadGame(SaveSlotType.STANDARD, slot, LoadMenu.BetaDemoErrorAction);
    }

    public void LoadAuto(TagCheckResult result)
    {
        // Loads auto-save slot 0.
        SceneManager.Instance.LoadGame(SaveSlotType.AUTO, 0, LoadMenu.BetaDemoErrorAction);
    }

    /// <summary>
    /// Marks the line as a label, so navigation skips it and it gets no click tag.
    /// </summary>
    public void SetLabel(TagCheckResult result)
    {
        setupItem.label = true;
    }

    /// <summary>
    /// As an action tag this runs while the line is being selected, so the clear happens at the end
    /// of that frame.
    /// </summary>
    public void Deselect(TagCheckResult result)
    {
        ClearSelectedNextFrame();
    }
    public void Reselect(TagCheckResult result)
    {
        setupItem.reselectable = true;
    }

    public void Quit(TagCheckResult result)
    {
        Application.Quit();
    }

    /// <summary>
    /// Starts the unlock request and then polls for its outcome in a coroutine.
    /// </summary>
    public void UnlockGame(TagCheckResult result)
    {
        IAPManager.Instance.RequestUnlock();
        StartCoroutine(UnlockRoutine(result));
    }

    public void AdvanceLanguage(TagCheckResult result)
    {
        LanguageManager.AdvanceLanguage();
    }

    /// <summary>
    /// Polls three stored flags every frame until one is true, blocking input only while it reads
    /// them. Each true flag then has its stored script parsed through a temporary Typewriter
    /// object, which is destroyed right after, and plays the sound named by the matching tag
    /// parameter.
    /// </summary>
    IEnumerator UnlockRoutine(TagCheckResult result)
    {
        TagFieldResult fr = result.Fields;
        bool failure = false;
        bool success = false;
        bool cancelled = false;

        do
        {
            InputManager.Blocked = true;
            success = (bool)Memory.Get("$UNLOCK", Memory.UNDEFINED);
            failure = (bool)Memory.Get("iap_fail", Memory.UNDEFINED);
            cancelled = (bool)Memory.Get("iap_cancel", Memory.UNDEFINED);
            InputManager.Blocked = false;
            yield return new WaitForEndOfFrame();
        }
        while (!failure && !success && !cancelled);

        if (success)
        {
            if ((string)Memory.Get("$on_iap_success", Memory.UNDEFINED) != Memory.UNDEFINED)
            {
                string toParse = (string)Memory.Get("$on_iap_success", Memory.UNDEFINED);
                Typewriter temp = (new GameObject()).AddComponent<Typewriter>();
                temp.ParseBlock(toParse);
                Destroy(temp.gameObject);
            }
            if (fr.Evaluated.ContainsKey("successSound"))
            {
                AudioManager.Instance.PlaySound(fr.Evaluated["successSound"]);
            }
        }
        if (failure)
        {
            if (!string.IsNullOrEmpty((string)Memory.Get("$on_iap_failure", Memory.UNDEFINED)))
            {
                string toParse = (string)Memory.Get("$on_iap_failure", Memory.UNDEFINED);
                Typewriter temp = (new GameObject()).AddComponent<Typewriter>();
                temp.ParseBlock(toParse);
                Destroy(temp.gameObject);
            }
            if (fr.Evaluated.ContainsKey("failSound"))
            {
                AudioManager.Instance.PlaySound(fr.Evaluated["failSound"]);
            }
        }
        if (cancelled)
        {
            if (!string.IsNullOrEmpty((string)Memory.Get("$on_iap_cancel", Memory.UNDEFINED)))
            {
                string toParse = (string)Memory.Get("$on_iap_cancel", Memory.UNDEFINED);
                Typewriter temp = (new GameObject()).AddComponent<Typewriter>();
                temp.ParseBlock(toParse);
                Destroy(temp.gameObject);
            }
            if (fr.Evaluated.ContainsKey("cancelSound"))
            {
                AudioManager.Instance.PlaySound(fr.Evaluated["cancelSound"]);
            }
        }
    }

    /// <summary>
    /// Base value display. It prints the stored value as a string and has no colliders of its own.
    /// </summary>
    [Serializable]
    private class Field
    {
        public string variable;
        public int padding = 0;
        /// <summary>
        /// Back-reference used to start coroutines, redraw and route mouse events, since a field is
        /// not a component.
        /// </summary>
        public TextMenu parentMenu;
        /// <summary>
        /// Object name that receives UpdateVariables after a slider click.
        /// </summary>
        public string target = string.Empty;
        public virtual string Print()
        {
            return (string)Memory.Get(variable, Memory.UNDEFINED);
        }
        public virtual void EnableTextColliders(RagePixelText textObject)
        {

        }
    }

    /// <summary>
    /// Displays a bool as one of two glyphs inside a click tag keyed by variable plus "_toggle".
    /// EnableTextColliders looks that key up in TextColliderDictionary, and UpdateMenu leaves
    /// dictionary colliders to this class.
    /// </summary>
    [Serializable]
    private class Toggle : Field
    {
        public override string Print()
        {
            bool value = (bool)Memory.Get(variable, Memory.UNDEFINED);
            return "<click=" + variable + "_toggle,dict>" + (value ? "‡" : "†") + "</click>";
        }

        public override void EnableTextColliders(RagePixelText textObject)
        {
            RagePixelText.TextCollider tc = textObject.TextColliderDictionary[variable + "_toggle"];
            // Hover events are forwarded with the collider's parent object, so the menu's handlers
            // parse that object's name rather than the toggle's.
            tc.cursorCollider.OnMouseEnter = item => parentMenu.OnCCMouseEnter(item.transform.parent.gameObject);
            tc.cursorCollider.OnMouseOver = item => parentMenu.OnCCMouseOver(item.transform.parent.gameObject);
            tc.cursorCollider.OnMouseExit = item => parentMenu.OnCCMouseExit(item.transform.parent.gameObject);
            // A click flips the bool directly and redraws, without going through menu selection.
            // It is ignored while the menu's object is inactive.
            tc.cursorCollider.OnMouseClick = item =>
            {
                if (!parentMenu.gameObject.activeInHierarchy)
                {
                    return;
                }
                Memory.Set(variable, !(bool)Memory.Get(variable, false));
                parentMenu.UpdateMenu();
                if (!string.IsNullOrEmpty(parentMenu.confirmSound))
                {
                    AudioManager.Instance.PlaySound(parentMenu.confirmSound);
                }

            };
        }
    }

    /// <summary>
    /// Draws cells numbered from 0 to segments, where cell i stands for min + i × increment. With
    /// invisible off, the last cell is left out, so there are exactly segments cells. With
    /// invisible on, cell 0 is the extra one and is drawn fully transparent when the value equals
    /// min, and red otherwise.
    /// </summary>
    [Serializable]
    private class Slider : Field
    {
        /// <summary>
        /// Zero wait, though the coroutine still yields at that point before redrawing.
        /// </summary>
        private const float PAUSE_BEFORE_INPUT = 0.0f;
        float min;
        float increment;
        int segments;
        bool invisible;
        bool radio;
        string segmentString;
        string selected;
        string openColorString;
        string closeColorString;
        bool checkMemory;
        public Slider(float _increment,
                      float _min,
                      int _segments,
                      string _segmentString,
                      string _selected,
                      bool _invisible = true,
                      bool _radio = false,
                      string _closeColor = "128,128,128",
                      string _openColor = "",
                      bool _checkMemory = false)
        {
            min = _min;
            increment = _increment;
            segments = _segments;
            segmentString = _segmentString;
            selected = _selected;
            invisible = _invisible;
            radio = _radio;

            closeColorString = _closeColor;
            openColorString = _openColor;
            checkMemory = _checkMemory;
        }
        /// <summary>
        /// Builds the markup for all cells. Non-radio: cells are open up to the value, and a
        /// close-colour tag starts at the first cell whose value exceeds the current one by more
        /// than a tenth of an increment, lasting to the end. Example with min 0, increment 1 and
        /// value 2: cells 0 to 2 are open, and grey starts at cell 3. Radio: everything is grey
        /// except the exact match, which closes the grey just before itself and reopens it after.
        /// </summary>
        public override string Print()
        {
            bool marked = false;
            float value = (float)Memory.Get(variable, Memory.UNDEFINED);
            string toReturn = string.Empty;
            for (int i = 0; i <= segments; i++)
            {
                if (!invisible && i == segments)
                {
                    continue;
                }
                // Exact float comparison, so radio marking only works when stored values land
                // exactly on min + i × increment.
                if (radio && (value == (increment * i) + min))
                {
                    toReturn += "</color>";
                    marked = false;
                }

                if (!marked)
                {
                    if (radio)
                    {
                        if (value != (increment * i) + min)
                        {
                            toReturn += "<color=" + closeColorString + ">";
                            marked = true;
                        }
                    }
                    else if (value < ((increment * i) + min) - increment * 0.1f)
                    {
                        toReturn += "<color=" + closeColorString + ">";
                        marked = true;
                    }
                }
                string theString = segmentString;
                if (i == 0 && invisible)
                {
                    if (value == min)
                    {
                        toReturn += "<color=0,0,0,0>";
                    }
                    else
                    {
                        toReturn += "<color=255,0,0>";
                    }
                }

                if (!checkMemory)
                {
                    // Open cells with an open colour show the selected text in that colour;
                    // otherwise they show the normal segment text.
                    if (!string.IsNullOrEmpty(openColorString) && !marked)
                    {
                        toReturn += "<color=" + openColorString + "><click=" + variable + "_slider_" + i + ",dict>" + selected + "</click></color>";
                    }
                    else
                    {
                        toReturn += "<click=" + variable + "_slider_" + i + ",dict>" + theString + "</click>";
                    }
                }
                else
                {
                    string result = theString;
                    // With checkMemory, cells below the number of saved games show the selected
                    // text. For example, with 2 saves that is cells 0 and 1.
                    if (i < Memory.NumberOfSavedGames)
                    {
                        result = selected;
                    }
                    if (!string.IsNullOrEmpty(openColorString) && !marked)
                    {
                        toReturn += "<color=" + openColorString + "><click=" + variable + "_slider_" + i + ",dict>" + result + "</click></color>";
                    }
                    else
                    {
                        toReturn += "<click=" + variable + "_slider_" + i + ",dict>" + result + "</click>";
                    }

                }
                if (i == 0 && invisible)
                {
                    toReturn += "</color>";
                }
            }
            // Closes a close-colour tag still open after the last cell.
            if (marked)
            {
                toReturn += "</color>";
            }
            return toReturn;
        }

        /// <summary>
        /// Started through parentMenu because Slider is not a component. It blocks input, stores
        /// the clicked cell's value, notifies the target by name, redraws, plays the confirm sound
        /// and unblocks.
        /// </summary>
        IEnumerator TextColliderOnMouseclickRoutine(float newValue)
        {
            if (parentMenu.gameObject.activeInHierarchy)
            {
                InputManager.Blocked = true;
                Memory.Set(variable, newValue);

                if (!string.IsNullOrEmpty(target))
                {
                    GameObject.Find(target).SendMessage("UpdateVariables");
                    yield return new WaitForSeconds(PAUSE_BEFORE_INPUT);
                }
                parentMenu.UpdateMenu();
                if (!string.IsNullOrEmpty(parentMenu.confirmSound))
                {
                    AudioManager.Instance.PlaySound(parentMenu.confirmSound);
                }
                InputManager.Blocked = false;
            }
        }

        /// <summary>
        /// Wires every cell collider under the same keys Print uses. A nonzero padding widens each
        /// box collider horizontally by that amount.
        /// </summary>
        public override void EnableTextColliders(RagePixelText textObject)
        {
            for (int i = 0; i <= segments; i++)
            {
                if (!invisible && i == segments)
                {
                    continue;
                }
                RagePixelText.TextCollider tc = textObject.TextColliderDictionary[variable + "_slider_" + i];
                if (padding != 0)
                {
                    foreach (BoxCollider2D bc2d in tc.cursorCollider.Colliders)
                    {
                        bc2d.size = bc2d.size + new Vector2(padding, 0.0f);
                    }
                }
                // Declared inside the loop, so each click closure keeps its own cell value. For
                // example, i = 3 with increment 0.25 and min 0 gives 0.75.
                float newValue = (i * increment) + min;
                // Hovering a cell highlights the menu line without playing the toggle sound.
                tc.cursorCollider.OnMouseEnter = item => parentMenu.OnCCMouseEnter(item.transform.parent.gameObject, false);
                tc.cursorCollider.OnMouseOver = item => parentMenu.OnCCMouseOver(item.transform.parent.gameObject);
                tc.cursorCollider.OnMouseExit = item => parentMenu.OnCCMouseExit(item.transform.parent.gameObject);
                tc.cursorCollider.OnMouseClick = item => parentMenu.StartCoroutine(TextColliderOnMouseclickRoutine(newValue));
            }
        }
    }
}
