/*
 * Builds and runs a text-entry menu on top of SetMenu. Input comes either from an on-screen grid
 * of text keys (Latin a–z or one kana range, optional digits, plus space, delete, an optional
 * shift key and done) or, when a physical keyboard is in use, from characters typed each frame.
 * Create lays out Letter objects and calls BuildSetMenu, which wraps each key's GameObject in a
 * SetMenuItem, attaches mouse callbacks and links every item to its nearest neighbour in each
 * direction. Key presses from HandleInput, mouse clicks and Update end in TriggerSelected or
 * AddString, which edit entry and redraw the text field. Complete hands entry to onComplete,
 * destroys the keys and clears the lists, so Create must run again before the menu is reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generates a visually oriented keyboard, allowing text to be input
/// </summary>
public class KeyboardMenu : SetMenu {
    #region Constants

    /// <summary>
    /// Case policy. UPPER and LOWER make AddString force the whole entry to upper or lower case
    /// after each edit, and LOWER also leaves the keys lowercase at creation. Only ALL creates the
    /// caps/shift key, leaves typed case alone and gets the one-shot shift behaviour in
    /// TriggerSelected.
    /// </summary>
    public enum ShiftStyle
    {
        ALL,
        UPPER,
        LOWER
    }

    #endregion

    #region Inspector-Bound Values 
    /// <summary>
    /// Horizontal pitch of the Latin grid and the digit row; it also scales the bottom-row
    /// positions through defaultPos in Create.
    /// </summary>
    [Tooltip("The lateral spacing between the keys on the keyboard")]
    public int xSpacing = 11;
    /// <summary>
    /// Row pitch for the Latin layout; Create also uses it to step _currOffset past the digit row,
    /// even under Japanese.
    /// </summary>
    [Tooltip("The vertical spacing between the keys on the keyboard")]
    public int ySpacing = 10;
    /// <summary>
    /// Japanese counterparts: the kana grid uses xSpacingJP per column and ySpacingJP per row, and
    /// ySpacingJP also sets the first row offset.
    /// </summary>
    public int xSpacingJP = 11;
    public int ySpacingJP = 12;


    [Tooltip("The text sprite sheet to use in the keyboard generation")]
    public RagePixelSpriteSheet spriteSheet;

    /// <summary>
    /// Any value other than -1 also makes Create build the "n/max" counter label and puts the Latin
    /// space key at 4 × xSpacing instead of 5.
    /// </summary>
    [Tooltip("The number of characters that can be input (-1 for unlimited)")]
    public int maxLength = -1;

    /// <summary>
    /// The x component is where the counter is anchored: UpdateCharactersRemaining moves the label
    /// left by half its rendered width.
    /// </summary>
    [Tooltip("The offset of the remaining characters text from the keyboard")]
    public Vector2 remainingCharacterOffset = new Vector2(155.0f, -55.0f);

    [Tooltip("The prompt given at the beginning of the entry line")]
    public string prompt = string.Empty;

    #endregion

    #region C# Property Backing Fields
    /// <summary>
    /// Maps each key's GameObject name, as it was when BuildSetMenu ran, to its menu item so
    /// specific links can be patched by name. Complete clears it, and Dictionary.Add throws if two
    /// keys share a name.
    /// </summary>
    private readonly Dictionary<string, SetMenuItem> _keyDictionary = new Dictionary<string, SetMenuItem>();

    private readonly string _blinkString = "| ";
    /// <summary>
    /// The "n/max" counter, created once in Create only when maxLength is not -1, parented to this
    /// menu and reused afterwards.
    /// </summary>
    private RagePixelText _charactersRemaining;

    public bool canCancel = true;

    /// <summary>
    /// The caps/shift/lower key, or かな in Japanese. It is only set when style is ALL, and
    /// TriggerSelected's default branch only reads it in that case outside Japanese.
    /// </summary>
    private Letter _shift;
    /// <summary>
    /// Picks katakana over hiragana for the kana grid; the かな key flips it, but the layout only
    /// changes the next time Create runs.
    /// </summary>
    private bool _katakana;
    /// <summary>
    /// Running y coordinate of the next key row in local space; Create resets it to 0 and lowers it
    /// row by row.
    /// </summary>
    private int _currOffset = 0;
    #endregion

    #region Public Variables

    /// <summary>
    /// When true, no on-screen keys are built and Update feeds typed characters to AddString.
    /// Create sets it from InputManager, and AddString clears it on submit.
    /// </summary>
    public bool useKeyboard = false;

    [Tooltip("The entry that will be output from the textbox")]
    public string entry = string.Empty;

    [Tooltip("The text field that the input will be displayed")]
    public RagePixelText textField;

    /// <summary>
    /// Every key Create builds, in creation order; BuildSetMenu walks it to make menu items, and
    /// Complete empties it.
    /// </summary>
    public List<Letter> _letters = new List<Letter>();

    /// <summary>
    /// True from the end of Create until Complete. HandleInput only treats BACK as an edit while it
    /// is set, and Update only reads typed text while it is set.
    /// </summary>
    public bool _created = false;

    /// <summary>
    /// Set by Create and cleared at the end of Complete.
    /// </summary>
    public bool active = false;

    public ShiftStyle style;
    /// <summary>
    /// When true, AddString puts a line break between the prompt and the entry.
    /// </summary>
    public bool linebreak = false;

    /// <summary>
    /// Adds 0–9 to the allowed characters and, with on-screen keys, a digit row above the letters.
    /// </summary>
    public bool showNumbers;

    /// <summary>
    /// Time.time at Create; Update ignores typed text during the first half second after it.
    /// </summary>
    public float timeCreated;

    /// <summary>
    /// Receives the final entry from Complete, which only calls it while textField is set.
    /// </summary>
    public Action<string> onComplete;

    /// <summary>
    /// Characters AddString accepts; Create rebuilds it on each call, beginning with a single
    /// space.
    /// </summary>
    public string _allowedCharacters = string.Empty;
    #endregion

    public KeyboardMenu() { }

    [Tooltip("Contains acceptable enum (string) of Japanese characters as specified in the game's LanguageStringsDatabase (ex ア is Dictionary<\"アvalue\", 12424>, my japanese isn't too great that's just an example)")]
    private static Dictionary<string, int> gr;

    /// <summary>
    /// Adds BACK to the base class's input flags; HandleInput uses BACK for delete, cancel or
    /// submit.
    /// </summary>
    protected override int InputFlags()
    {
        return base.InputFlags() | (int)InputFlag.BACK;
    }

    /// <summary>
    /// Shows the entry length against maxLength, grey below the limit and red at it: entry "abc"
    /// with maxLength 8 gives a grey "3/8". It needs the counter built by Create, so it is only
    /// called when maxLength is not -1.
    /// </summary>
    public void UpdateCharactersRemaining()
    {
        string colorStr = entry.Length < maxLength ? "<color=128,128,128>" : "<color=255,0,0>";
        _charactersRemaining.SetText(colorStr + entry.Length + "/" + maxLength + "</color>");
        var xformCache = _charactersRemaining.transform;
        var xOff = remainingCharacterOffset.x;
        var extents = _charactersRemaining.GetComponent<Renderer>().bounds.extents;

        // Get the half width and set offset based on remaining character width
        Vector3 localPosition = new Vector3((int)(xOff - extents.x),
            remainingCharacterOffset.y, 0.0f);
        // With remainingCharacterOffset.x 155 and a label half-width of 12.5, x is (int)142.5 =
        // 142, so a longer count shifts further left.
        _charactersRemaining.transform.localPosition = localPosition;
        xformCache.localPosition = localPosition;
    }

    /// <summary>
    /// Prepares the menu for a new entry: newEntry prefills the text, startingOffset lowers the
    /// whole key layout, and reCreate true ignores startingOffset. Steps run in order: counter
    /// label, vertical offset, allowed characters, text field, keys and links, then the menu push.
    /// Keys are only built when useKeyboard ends up false, which is always the case under Japanese.
    /// </summary>
    public virtual void Create(string newEntry = "", int startingOffset = 0, bool reCreate = false)
    {
        _currOffset = 0;
        
        if (this.maxLength != -1 && _charactersRemaining == null)
        {
            _charactersRemaining = new GameObject("remainingCharacters").AddComponent<RagePixelText>();
            _charactersRemaining.spriteSheet = spriteSheet;
            _charactersRemaining.transform.parent = this.transform;
        }

        // Example: startingOffset 5 and ySpacing 10 give _currOffset -5 here and -15 after the row
        // step below, which is where the first key row sits.
        if (!reCreate)
            _currOffset -= startingOffset;
        timeCreated = Time.time;

        useKeyboard = InputManager.Instance.UsingKeyboard; // Do not use a virtual keyboard if I was playing with a keyboard
        if(LanguageManager.Localization == LocalizationCode.JP)
        {
            useKeyboard = false; // We don't have a kana keyboard on our keyboard yet
        }
        // Space is accepted in every mode; digits, letters and kana are appended below.
        this._allowedCharacters = " ";

        entry = newEntry;

        if (textField == null)
        {
            textField = gameObject.AddComponent<RagePixelText>();
            textField.spriteSheet = spriteSheet;
        }

        
        _currOffset -= (LanguageManager.Localization == LocalizationCode.JP ? ySpacingJP : ySpacing);
        textField.textKerning = 1;
        // Plain prompt and prefilled entry; AddString later redraws with the entry coloured.
        textField.SetText(prompt + entry);
        textField.blinkString = _blinkString;
        textField.blinkRate = 0.5f;
        textField.blinkOnNextLine = false;
        textField.blinkStyle = RagePixelText.BlinkStyle.cycle;
        if (showNumbers)
        {
            for (int c = 0; c <= 9; c++)
                _allowedCharacters += c.ToString();
        }
            
        // char + string concatenates, so each step appends both cases, e.g. "aA".
        for (char c = 'a'; c <= 'z'; c++)
            this._allowedCharacters += c + c.ToString().ToUpper();

        if (LanguageManager.Localization == LocalizationCode.JP) // Add all the Japanese chars
        {
            // Both kana ranges are allowed regardless of _katakana. ToUpper leaves kana unchanged,
            // so each appears twice, which the Contains check in AddString does not mind.
            for (char c = 'あ'; c <= 'ん'; c++)
                this._allowedCharacters += c + c.ToString().ToUpper();
            for (char c = 'ア'; c <= 'ン'; c++)
                this._allowedCharacters += c + c.ToString().ToUpper();
        }

        if (!useKeyboard)
        {
            // Create the keyboard
            Letter newLetter;
            if (showNumbers)
            {
                // One row of digit keys at x = digit × spacing (digit 3 with xSpacing 11 sits at
                // 33), followed by a one-row step down.
                for (int c = 0; c <= 9; c++)
                {
                    newLetter = new Letter(c.ToString(), this);
                    if (LanguageManager.Localization == LocalizationCode.JP)
                    {
                        newLetter.transform.localPosition = new Vector3(c * xSpacingJP, _currOffset, 0.0f);
                    }
                    else
                    {
                        newLetter.transform.localPosition = new Vector3(c * xSpacing, _currOffset, 0.0f);
                    }
                    _letters.Add(newLetter);
                    // Digits are appended to the allowed set again here; the duplicates do not
                    // affect Contains.
                    this._allowedCharacters += c.ToString();
                }
                _currOffset -= ySpacing;
            }
            

            if (LanguageManager.Localization == LocalizationCode.JP) // Create the Japanese keyboard
            {
                // The range depends on _katakana, so toggling it with the かな key shows only after
                // the next Create.
                char start = (_katakana ? 'ア' : 'あ');
                char endChar = (_katakana ? 'ン' : 'ん');
                for (char c = start; c <= endChar; c++)
                {
                    newLetter = new Letter(c.ToString(), this);
                    int val = c - start;
                    // 29 columns per row: the character at val 30 lands in column 1 of row 1, at x
                    // = xSpacingJP and y = _currOffset - ySpacingJP.
                    newLetter.transform.localPosition = new Vector3((val % 29) * xSpacingJP, -(val / 29) * ySpacingJP + _currOffset, 0.0f);
                    _letters.Add(newLetter);
                }
            }
            else // Create the English keyboard
            {
                for (char c = 'a'; c <= 'z'; c++)
                {
                    newLetter = new Letter(c.ToString(), this);
                    int val = c - 'a';
                    // Two rows of 13: 'n' (val 13) starts the second row at x 0 and y =
                    // _currOffset - ySpacing, and 'z' (val 25) ends it at x = 12 × xSpacing.
                    newLetter.transform.localPosition = new Vector3((val % 13) * xSpacing, -(val/13)* ySpacing + this._currOffset, 0.0f);
                    _letters.Add(newLetter);
                }
            }

            bool japanese = LanguageManager.Localization == LocalizationCode.JP;
            // Key names matter: TriggerSelected dispatches on the lowercased GameObject name, and
            // BuildSetMenu patches links by name.
            newLetter = new Letter(japanese ? "ø" : "space", this);
            
            // The Latin bottom row sits two row steps below the first letter row: delete at x 0,
            // space at defaultPos, caps at twice it, and done at three times it (twice without
            // caps). With xSpacing 11, defaultPos is 44 when a counter is shown and 55 otherwise.
            // Japanese special keys use fixed coordinates instead.
            float defaultPos = maxLength != -1 ? 4 * xSpacing : 5 * xSpacing;
            newLetter.transform.localPosition = japanese ? new Vector3(225, -3 * ySpacingJP, 0) 
                : new Vector3(defaultPos, _currOffset - 2 * ySpacing, 0.0f);
            _letters.Add(newLetter);
            // AlwaysCaps keeps the label drawn in upper case whatever the caps toggles do.
            newLetter.AlwaysCaps = true;
            Letter spaceLetter = newLetter;

            newLetter = new Letter(japanese ? "削除" : "delete", this);
            newLetter.transform.localPosition = LanguageManager.Localization == LocalizationCode.JP
                ? new Vector3(210, 0, 0)
                : new Vector3(0, _currOffset - 2 * ySpacing, 0.0f);
            _letters.Add(newLetter);
            newLetter.AlwaysCaps = true;
            Letter deleteLetter = newLetter;

            // A shift key exists only in ALL style; its initial label "caps" starts the cycle
            // handled in TriggerSelected.
            if (style == ShiftStyle.ALL)
            {
                // The shift
                if (japanese)
                {
                    newLetter = new Letter("かな", this);
                    newLetter.transform.localPosition = new Vector3(190, 0, 0);
                    _shift = newLetter;
                } else
                {
                    newLetter = new Letter("caps", this);
                    newLetter.transform.localPosition = new Vector3(2 * defaultPos, _currOffset - 2 * ySpacing, 0.0f);
                    _shift = newLetter;
                }
                
                _letters.Add(_shift);
                _shift.AlwaysCaps = true;
            }

            // The done key
            Letter end = new Letter(japanese ? "おわり" : "done", this);
            // In Japanese the done key does not get AlwaysCaps.
            if (japanese)
            {
                end.transform.localPosition = new Vector3(100, 0, 0);
                _letters.Add(end);
            }
            else
            {
                end.transform.localPosition = new Vector3((style == ShiftStyle.ALL ? 3 : 2) * defaultPos, _currOffset - 2 * ySpacing, 0.0f);
                _letters.Add(end);
                end.AlwaysCaps = true;
            }


            // Build all the menus
            BuildSetMenu(null, true);

            currentTag = "key";

            // This runs after BuildSetMenu, so _keyDictionary was keyed by the lowercase names.
            // Letters start with Caps false, so the flip makes them uppercase. Setting Caps also
            // renames each key's GameObject to its uppercase label (see RebuildText), and that
            // name is what the default branch of TriggerSelected types.
            if (style != ShiftStyle.LOWER)
            {
                foreach(Letter letter in _letters)
                {
                    letter.Caps = !letter.Caps;
                }
            }

            // These three keys end with Caps true whatever the style; TriggerSelected lowercases
            // names, so their dispatch still matches.
            end.Caps = true;
            deleteLetter.Caps = true;
            spaceLetter.Caps = true;
        }

        MenuManager.PushMenuNextFrame(this);
        InputManager.Blocked = false;
        _created = true;
        active = true;

        if (maxLength != -1)
        {
            UpdateCharactersRemaining();
        }
    }

    /// <summary>
    /// The override for keyboard typing and submitting
    /// </summary>
    /// <param name="inputEvent"></param>
    public override void HandleInput(InputEvent inputEvent)
    {
        // Accept output
        if (_created && inputEvent.HasFlag(InputFlag.BACK))
        {
            // With a physical keyboard, BACK clears the entry and submits it, so onComplete gets
            // an empty string.
            if (useKeyboard)
            {
                entry = string.Empty;
                AddString("\n");
                return;
            }

            // Not typing anything... consider this a 'cancel'
            if (entry.Length == 0)
            {
                // With canCancel false, BACK on an empty entry does nothing.
                if (this.canCancel)
                {
                    AddString("\n");
                }
            }
            else
            {
                // Otherwise BACK deletes the last character. This branch does not return, so the
                // same event also goes through the checks below.
                AddString("\b");
            }
        }

        // This inputEvent Handling conflicts when an interaction menu has been engaged
        if (!Enabled)
        {
            return;
        }
        if (useInteractionMenu)
        {
            // In interaction-menu mode, back moves focus out through the menu links, left when the
            // GUI is flipped and right otherwise, and clears Selected when a link is taken.
            if (inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB))
            {
                if (SceneManager.Instance.flipGUI)
                {
                    if (CheckMenuLinks(new InputEvent((int)InputFlag.LEFT)))
                    {
                        Selected = null;
                    }
                }
                else
                {
                    if (CheckMenuLinks(new InputEvent((int)InputFlag.RIGHT)))
                    {
                        Selected = null;
                    }
                }
                return;
            }
        }

        // Held triggers are passed to scene navigation instead of moving within the keyboard.
        if (inputEvent.HasFlag(InputFlag.RIGHT_TRIGGER_HOLD) || inputEvent.HasFlag(InputFlag.LEFT_TRIGGER_HOLD))
        {
            SceneManager.Instance.CheckNavigationForInput(inputEvent);
            return;
        }


        // The selection before this event; it is compared afterwards to decide whether to
        // re-highlight or restore.
        SetMenuItem cache = Selected;

        if (Selected != null)
        {
            // Select the item
            if (inputEvent.HasFlag(InputFlag.SELECT))
            {
                this.dpad = true;
                TriggerSelected();
            }
            // Each direction flag steps to the neighbour BuildSetMenu linked; a missing neighbour
            // leaves Selected null, which the block below handles.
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
        else if (menuItems.Count > 0 && InputManager.Instance.DPad)
        {
            // Select the first non-disabled menu item since nothing was selected before
            Selected = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
        }

        // Stepping off the grid: if no menu link takes the event, the previous selection is
        // restored silently, or the first or last item if there was none.
        if (Selected == null)
        {
            HighlightSelection(false);
            if (!CheckMenuLinks(inputEvent))
            {
                if(cache == null)
                {
                    if (menuItems.Count == 0)
                        return;
                    cache = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
                }
                Selected = cache;
                HighlightSelection(false);
            }
        }
        else if (Selected != cache)
        {
            Selected.triggered = false;
            HighlightSelection();
        }
    }

    /// <summary>
    /// Builds one SetMenuItem per Letter whose GameObject passes InActiveRegion and attaches mouse
    /// callbacks. It then links every item to its neighbours, patches a few links by name, selects
    /// the first item and optionally pushes the menu. Returns false when no items exist.
    /// </summary>
    public override bool BuildSetMenu(string tag, bool push)
    {
        foreach (Letter letter in _letters)
        {
            GameObject go = letter.transform.gameObject;
            if (go == null) continue;
            if(!InActiveRegion(go)) { continue; }

            SetMenuItem item = new SetMenuItem();
            item.item = go;
            // Keyed by the name at this moment; Create calls this before toggling Caps, so Latin
            // names are still lowercase here.
            _keyDictionary.Add(item.item.name, item);

            CursorCollider cursorCollider = go.GetComponent<CursorCollider>();
            if (cursorCollider == null)
            {
                BoxCollider2D bc = go.AddComponent<BoxCollider2D>();
                // A BoxCollider2D narrower than 6 units is widened to 6 × 6 and shifted by (2, 2)
                // so small labels stay clickable.
                if (bc.size.x < 6)
                {
                    bc.size = new Vector2(6, 6);
                    bc.offset = new Vector2(2, 2);
                }
                cursorCollider = go.AddComponent<CursorCollider>();
                cursorCollider.Colliders.Add(bc);
            }

            // Hovering selects the hovered key, except when the current selection is still under
            // the mouse and has a lower z than the hovered key.
            cursorCollider.OnMouseEnter = (enteredObject) =>
            {
                if (Enabled)
                {
                    foreach (SetMenuItem menuItem in menuItems)
                    {
                        if (menuItem.item == enteredObject)
                        {
                            if (Selected != null && menuItem != null)
                            {
                                if (Selected.item.transform.position.z < menuItem.item.transform.position.z &&
                                    Selected.item.GetComponent<CursorCollider>().HasMouseOver())
                                {
                                    break;
                                }
                            }
                            Selected = menuItem;
                            HighlightSelection();
                            break;
                        }
                    }
                }
            };

            // Leaving any key resets triggered on the selection. Leaving the selected key clears
            // the highlights and picks, among keys still under the mouse, the one with the lowest
            // local z, or leaves nothing selected.
            cursorCollider.OnMouseExit = (exitedObject) =>
            {
                if (Selected != null)
                {
                    Selected.triggered = false;
                    if (Selected.item == exitedObject && Enabled)
                    {
                        // Try to find a new Selected
                        Selected = null;
                        foreach (SpriteHighlight highlight in highlights)
                        {
                            highlight.Clear();
                        }
                        float minZ = float.MaxValue;
                        foreach (SetMenuItem menuItem in menuItems)
                        {
                            if (menuItem.item.GetComponent<CursorCollider>() &&
                                menuItem.item.GetComponent<CursorCollider>().HasMouseOver())
                            {
                                if (minZ > menuItem.item.transform.localPosition.z)
                                {
                                    minZ = menuItem.item.transform.localPosition.z;
                                    Selected = menuItem;
                                }
                            }
                        }
                        if (Selected != null)
                        {
                            HighlightSelection();
                        }
                    }
                }
            };

            // A click acts only on the selected key. It runs when the key is not already
            // triggered, there is no dialog typewriter, or the typewriter is idle with blank text;
            // ignoreNextSet is then reset.
            cursorCollider.OnMouseClick = (clickedObject) =>
            {
                if (Enabled && clickedObject == Selected.item)
                {
                    if (!Selected.triggered || null == DialogManager.Instance.dialogTypewriter || !DialogManager.Instance.dialogTypewriter.typing && DialogManager.Instance.dialogTypewriter.Text.Trim().Length == 0)
                    {
                        TriggerSelected();
                        if (null != DialogManager.Instance.dialogTypewriter)
                        {
                            DialogManager.Instance.dialogTypewriter.ignoreNextSet = false;
                        }
                    }
                }
            };

            menuItems.Add(item);
        }

        // Now build the links
        foreach (SetMenuItem item in menuItems)
        {
            // Finds the nearest key in each direction from positions; directions with none are
            // retried with an override so navigation wraps to the far side.
            Neighbors nn = this.GetNeighbors(item);
            item.right = nn.Right;
            item.left = nn.Left;
            item.down = nn.Down;
            item.up = nn.Up;

            if (item.up == null)
            {
                // Wrap example: with no key above, measuring y from 10000 below makes every key in
                // another row count as above, and the smallest distance picks the lowest key near
                // the same x.
                item.up = GetNeighbors(item, 0, -1).Up;
            }
            if (item.down == null)
            {
                item.down = GetNeighbors(item, 0, 1).Down;
            }
            if (item.right == null)
            {
                item.right = GetNeighbors(item, -1, 0).Right;
            }
            if (item.left == null)
            {
                item.left = GetNeighbors(item, 1, 0).Left;
            }
            // Summary in the form "U: name, D: name, L: name, R: name, ", with a single space for
            // a missing link.
            item.neighbors = "U: " + (item.up == null ? " " : item.up.item.name)
                + ", D: " + (item.down == null ? " " : item.down.item.name)
                + ", L: " + (item.left == null ? " " : item.left.item.name)
                + ", R: " + (item.right == null ? " " : item.right.item.name)
                + ", ";
        }

        // Hardcode a few edge cases
        if (LanguageManager.Localization == LocalizationCode.JP)
        {
            // Japanese fixed keys: done and delete are linked vertically, and without a shift key
            // done links straight to the space key.
            _keyDictionary["おわり"].down = _keyDictionary["削除"];
            _keyDictionary["削除"].up = _keyDictionary["おわり"];

            if (style != ShiftStyle.ALL)
            {
                _keyDictionary["おわり"].left = _keyDictionary["ø"];
                _keyDictionary["ø"].right = _keyDictionary["おわり"];
            }

            // With digits, 0 and 9 link to each other so the digit row wraps horizontally.
            if (showNumbers)
            {
                _keyDictionary["0"].left = _keyDictionary["9"];
                _keyDictionary["9"].right = _keyDictionary["0"];
            }
        } else
        {
            // Moving right from done wraps to delete at the start of the bottom row; without the
            // caps key, done and space become direct neighbours.
            _keyDictionary["done"].right = _keyDictionary["delete"];
            _keyDictionary["delete"].left = _keyDictionary["done"];

            if (style != ShiftStyle.ALL)
            {
                _keyDictionary["done"].left = _keyDictionary["space"];
                _keyDictionary["space"].right = _keyDictionary["done"];
            }

            if (showNumbers)
            {
                _keyDictionary["0"].left = _keyDictionary["9"];
                _keyDictionary["9"].right = _keyDictionary["0"];
            }
        }
        
        if (menuItems.Count == 0)
            return false;
        
        Selected = menuItems[0];
        if (highlightSelection)
        {
            HighlightSelection();
        }
        if (push)
        {
            MenuManager.PushMenuNextFrame(this);
        }
        return true;
    }

    /// <summary>
    /// Sets Highlight only on the letter whose GameObject is the selected item (none when Selected
    /// is null) before the base highlighting; does nothing while disabled.
    /// </summary>
    public override void HighlightSelection(bool playSound = true)
    {
        if (Enabled)
        {
            foreach (Letter letter in _letters)
            {
                letter.Highlight = Selected == null ? false : (letter.transform.gameObject == Selected.item);
            }
            base.HighlightSelection(playSound);
        }
    }

    /// <summary>
    /// The nearest item found in each direction, or null where none exists.
    /// </summary>
    private struct Neighbors
    {
        public SetMenuItem Right;
        public SetMenuItem Left;
        public SetMenuItem Up;
        public SetMenuItem Down;
    }

    /// <summary>
    /// Scans all other menu items and keeps, per direction, the one with the smallest distance. A
    /// nonzero override replaces the current key's coordinate on that axis with ±10000, which is
    /// used for wrap-around searches.
    /// </summary>
    private Neighbors GetNeighbors(SetMenuItem item, int xOverride = 0, int yOverride = 0)
    {
        float minXp = float.MaxValue, minXn = float.MaxValue, minYp = float.MaxValue, minYn = float.MaxValue;
        Vector3 cPos = item.item.transform.position;
        Neighbors neighbors;
        neighbors.Up = neighbors.Down = neighbors.Left = neighbors.Right = null;
        foreach (SetMenuItem i in menuItems)
        {
            if (i == item)
                continue;
            Vector3 oPos = i.item.transform.position;
            // x and y are offsets toward the other key: positive x is to the right, and positive y
            // is up.
            float x = (oPos.x - (xOverride != 0 ? Mathf.Sign(xOverride) * 10000 : cPos.x));
            float y = (oPos.y - (yOverride != 0 ? Mathf.Sign(yOverride) * 10000 : cPos.y));
            float dist = x * x + y * y;

            // A multi-character key lying exactly on the diagonal (equal x and y offsets) is
            // skipped.
            if (x == y && i.item.name.Length != 1)
            {
                continue;
            }

            // Same row: only horizontal distance counts, and the key cannot become an up or down
            // neighbour.
            if (oPos.y == cPos.y && xOverride == 0)
            {
                y = 0;
                dist = Mathf.Abs(x);
            }
            // Same column: only vertical distance counts, and the key cannot become a left or
            // right neighbour; a key at the same position is dropped entirely.
            if (oPos.x == cPos.x && yOverride == 0)
            {
                x = 0;
                dist = Mathf.Abs(y);
            }
            // Horizontal and vertical choices are independent, so one diagonal key can be both the
            // nearest right and the nearest up.
            if (x > 0)
            {
                if (dist < minXp)
                {
                    minXp = dist;
                    neighbors.Right = i;
                }
            }
            else if (x != 0)
            {
                if (dist < minXn)
                {
                    minXn = dist;
                    neighbors.Left = i;
                }
            }
            if (y > 0)
            {
                // Ties for up go to the later item (<=), while the other directions keep the
                // earlier one.
                if (dist <= minYp)
                {
                    minYp = dist;
                    neighbors.Up = i;
                }
            }
            else if (y != 0)
            {
                if (dist < minYn)
                {
                    minYn = dist;
                    neighbors.Down = i;
                }
            }
        }
        return neighbors;
    }

    /// <summary>
    /// Forwards typed characters to AddString each frame, ignoring the first half second after
    /// Create.
    /// </summary>
    private void Update()
    {
        if (useKeyboard && Time.time - timeCreated > .5f && _created && !string.IsNullOrEmpty(Input.inputString))
        {
            AddString(Input.inputString);
        }
    }

    /// <summary>
    /// Dispatches on the lowercased name of the selected key's GameObject. In ALL style the shift
    /// key cycles: "caps" becomes "lower" (letters keep their case, a caps lock), "lower" becomes
    /// "shift" (all keys flip case), and "shift" becomes "caps" (flip again). Any other key types
    /// its current name, which is uppercase while its Caps is set.
    /// </summary>
    public override void TriggerSelected()
    {
        if (Selected == null)
        {
            return;
        }
        string name = Selected.item.name.ToLower();
        switch (name)
        {
            case "おわり":
            case "done":
                Complete();
                break;
            case "ø":
            case "space":
                AddString(" ");
                break;
            case "削除":
            case "delete":
                AddString("\b");
                break;
            case "shift":
                _shift.SetText("caps");
                foreach(Letter letter in _letters)
                {
                    letter.Caps = !letter.Caps;
                }
                break;
            case "caps":
                _shift.AlwaysCaps = false;
                _shift.Caps = false;
                _shift.SetText("lower");
                break;
            case "lower":
                _shift.AlwaysCaps = true;
                _shift.SetText("shift");
                foreach (Letter letter in _letters)
                {
                    letter.Caps = !letter.Caps;
                }
                break;
            case "かな":
                // Only flips the flag; the visible kana range changes at the next Create.
                _katakana = !_katakana;
                break;
            default:
                AddString(Selected.item.name);
                // Outside Japanese in ALL style, typing a key ends a one-shot shift: unless the
                // shift key reads "lower", it is reset to "shift" and every key goes back to
                // lowercase. So after Create the first letter typed is uppercase and the rest
                // lowercase.
                if (style == ShiftStyle.ALL && LanguageManager.Localization != LocalizationCode.JP && !_shift.GetText().Equals("lower"))
                {
                    _shift.AlwaysCaps = true;
                    _shift.SetText("shift");
                    foreach(Letter letter in _letters)
                    {
                        letter.Caps = false;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Order matters: _created is cleared first so BACK and Update stop editing, and onComplete
    /// sees entry before anything is reset. Keys are destroyed, all collections are cleared and
    /// prompt is reset, so a new prompt must be set before the next Create.
    /// </summary>
    public virtual void Complete()
    {
        _created = false;
        MenuManager.PopMenuIf(this);
        if (textField != null)
        {
            if(onComplete != null)
            {
                onComplete(entry);
            }
            textField.SetText(string.Empty);
            textField.blinkString = string.Empty;
        }

        foreach (SetMenuItem i in menuItems)
        {
            Destroy(i.item);
        }
        if (_charactersRemaining != null)
            _charactersRemaining.SetText(string.Empty);
        _letters.Clear();
        _keyDictionary.Clear();
        menuItems.Clear();
        Selected = null;
        prompt = string.Empty;
        if (useKeyboard)
        {
            InputManager.Blocked = false;
        }
        active = false;
    }

    /// <summary>
    /// Applies one input chunk. Enter or carriage return anywhere submits via Complete; "\b"
    /// anywhere deletes one character and ignores the rest of the chunk. Otherwise each character
    /// is appended if it is allowed and under maxLength, with an error sound for each rejected one:
    /// with maxLength 3, entry "ab" and input "cd" give "abc" and one error sound. The entry is
    /// then case-forced by style and redrawn.
    /// </summary>
    public virtual void AddString(string input)
    {
        // The type sound plays for every call, including submits and deletes.
        AudioManager.Instance.PlaySound("Type");

        // Catch enter
        if (input.Contains("\n"))
        {
            useKeyboard = false;
            Complete();
            return;
        }
        if (input.Contains("\r"))
        {
            useKeyboard = false;
            Complete();
            return;
        }
        // Catch backspace
        if (input.Contains("\b"))
        {
            // Only non-empty entries can be backspaced
            if(entry.Length > 0)
                entry = entry.Substring(0, entry.Length - 1);
        }
        else
        {
            foreach (char c in input)
            {
                if (_allowedCharacters.Contains(c.ToString()))
                {
                    if (entry.Length < this.maxLength || this.maxLength == -1)
                    {
                        entry += c;
                    }
                    else
                    {
                        AudioManager.Instance.PlaySound("Error", 0.5f, false, .2f);
                    }
                }
                else
                {
                    AudioManager.Instance.PlaySound("Error", 0.5f, false, .2f);
                }
            }
        }

        // ALL leaves the case as typed.
        switch (style)
        {
            case ShiftStyle.UPPER:
                entry = entry.ToUpper();
                break;
            case ShiftStyle.LOWER:
                entry = entry.ToLower();
                break;
        }

        if (linebreak)
        {
            // The entry is drawn in a fixed colour after the prompt, on its own line when
            // linebreak is set.
            textField.SetText(prompt + "\n<color=255,220,254>" + entry + "</Color>");
        }
        else
        {
            textField.SetText(prompt + "<color=255,220,254>" + entry + "</Color>");
        }
        if (maxLength != -1)
        {
            UpdateCharactersRemaining();
        };

    }

    /// <summary>
    /// One on-screen key: a RagePixelText on its own GameObject, parented to the menu. The
    /// GameObject's name follows the label (uppercase when Caps is set), and the menu identifies
    /// and types keys by that name; every setter redraws.
    /// </summary>
    public class Letter
    {
        private string _letter;
        private readonly RagePixelText _text;
        private bool _caps;
        private bool _highlight;

        public bool AlwaysCaps = false;

        public Letter(string newLetter, KeyboardMenu parentMenu)
        {
            this._letter = newLetter;
            // The GameObject starts with the label as its name; RebuildText renames it.
            _text = new GameObject(newLetter).AddComponent<RagePixelText>();
            _text.spriteSheet = parentMenu.spriteSheet;
            _text.gameObject.AddComponent<SetTag>();
            this.transform.parent = parentMenu.gameObject.transform;
            RebuildText();
        }

        public bool Highlight
        {
            get { return _highlight; }
            set
            {
                _highlight = value;
                RebuildText();
            }
        }

        public bool Caps
        {
            get { return _caps; }
            set
            {
                _caps = value;
                RebuildText();
            }
        }

        /// <summary>
        /// Exposes the text object's transform for positioning; the setter does nothing.
        /// </summary>
        public Transform transform
        {
            get { return _text.transform; }
            private set { }
        }

        /// <summary>
        /// The raw label, without the case applied.
        /// </summary>
        public string GetText()
        {
            return _letter;
        }

        public void SetText(string text)
        {
            _letter = text;
            RebuildText();
        }

        private void RebuildText()
        {
            // Drawn uppercase when Caps or AlwaysCaps is set, but the GameObject name set below
            // uses Caps alone.
            string newText = (_caps || AlwaysCaps) ? _letter.ToUpper() : _letter;

            // Tests the text already shown, so the かな key is drawn grey and never shows the yellow
            // highlight.
            if (_text.text.Contains("かな"))
                newText = "<color=128,128,128>" + newText + "</color>";
            else if (_highlight)
                newText = "<color=255,255,0>" + newText + "</color>";

            _text.textKerning = 1;
        
            _text.SetText(newText);
            // The name follows Caps only, so AlwaysCaps keys such as space keep a lowercase name
            // while Caps is false.
            _text.gameObject.name = _caps ? _letter.ToUpper() : _letter;
        }
    }
}
