/*
 * Runs a timed symbol-matching puzzle as a SetMenu. Setup builds a grid of glyph choices from the
 * "Glyph" resource, links them for d-pad navigation and reveals them one by one, then either calls
 * onStart or pushes itself as the active menu. Each call to Continue picks a fresh random pattern,
 * shows it as target sprites, and starts the countdown the first time only. Toggling glyphs by
 * mouse or d-pad counts selections; when the count reaches patternLength, input stops and
 * ShowResults grades the round and updates a Memory variable with the successes remaining. Rounds
 * repeat through onCorrect, onIncorrect or Continue until totalSuccesses is reached (Victory) or
 * the timer runs out (TimeFailure).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GlyphWidget : SetMenu {
    public int patternLength = 4;
    /// <summary>
    /// Cleared while a full selection is being graded and set again by Continue; the mouse
    /// callbacks and TriggerSelected ignore input while it is false.
    /// </summary>
    private bool takeInput = true;
    /// <summary>
    /// Set by Victory or TimeFailure. It blocks TriggerSelected, ends the countdown loop and keeps
    /// Victory's flashing loop going.
    /// </summary>
    private bool finished = false;
    public System.Action onStart;
    public System.Action onSuccess;
    public System.Action onCorrect;
    public System.Action onIncorrect;
    public System.Action onTimeFail;
    
    public RagePixelSprite[] glyphChoices;
    public RagePixelSprite[] glyphTargets;
    
    public GameObject display;
    
    public Color activeColor;
    public Color inactiveColor;
    public Color activeHighlightColor;
    public Color inactiveHighlightColor;
    
    public AudioClip appear;
    public AudioClip disappear;
    public AudioClip success;
    public AudioClip fail;
    public AudioClip processing;
    public AudioClip select;
    public AudioClip toggle;
    
    public int numGlyphs = 10;
    public int spacing = 20;
    public int glyphsPerRow = 5;
    
    /// <summary>
    /// When set, Continue leaves the lockActive flags of glyphs found correct in place, and
    /// ShowResults keeps the selection count instead of zeroing it.
    /// </summary>
    public bool lockCorrect;
    
    /// <summary>
    /// Count of glyphs currently toggled active; reaching patternLength starts grading. After
    /// grading it is overwritten with the number of correct glyphs.
    /// </summary>
    private int numGlyphsSelected;
    
    /// <summary>
    /// Holds patternLength distinct indices into glyphs; because choice i shows sprite frame i, the
    /// same index also picks each target's frame.
    /// </summary>
    private int[] pattern;
    private List<Glyph> glyphs;
    
    /// <summary>
    /// Two-way mapping between each glyph and its menu item, filled in SetupGlyphChoices and used
    /// by SetupSetMenus to link neighbours.
    /// </summary>
    public Dictionary<Glyph, SetMenuItem> setMenuItemFromGlpyh;
    public Dictionary<SetMenuItem, Glyph> glyphFromSetMenuItem;
    
    /// <summary>
    /// Memory key that receives totalSuccesses minus numSuccesses as a string, e.g. 3 required and
    /// 1 done stores "2".
    /// </summary>
    public string numSuccessesRemainingVariable = "$glyphSuccessesRemaining";

    public RagePixelText timerLabel;

    private GameObject glyphSource;
    /// <summary>
    /// Stops Continue, which runs once per round, from starting a second CountdownTimer, so one
    /// countdown spans all rounds.
    /// </summary>
    private bool timerRunning;

    public int totalTime = 30;
    private int timeLeft;
    
    public int totalSuccesses = 3;
    private int numSuccesses;
    private int numFailures;

    /// <summary>
    /// Entry point. With no successes yet, the published remaining count equals totalSuccesses.
    /// </summary>
    public void Setup() {
        gameObject.SetActive(true);
        
        BuildSetMenu(null, true);
        
        UpdateSuccessesRemainingVariable();
    }
    
	// Use this for initialization
	public override bool BuildSetMenu(string tag, bool push) {
        // Overwrites any inspector value with half of numGlyphs, giving two rows when numGlyphs is
        // even, e.g. 10 glyphs → 5 per row.
        this.glyphsPerRow = numGlyphs / 2;
        glyphs = new List<Glyph>();
        glyphChoices = new RagePixelSprite[numGlyphs];
        pattern = new int[patternLength];
        // Instantiated for both choices and targets; the prefab must carry a RagePixelSprite.
        glyphSource = Resources.Load("Glyph") as GameObject;

        // Layout Glyph Choices
        SetupGlyphChoices();
        
        // Setup Interactive                
        SetupSetMenus();
        
		// Returns before the glyphs appear; the coroutine reveals them and then hands control to
		// onStart or the menu stack. The targets and the timer are only set up by Continue.
		StartCoroutine(StartGlyphDisplay());
		return true;
	}
    
    private void SetupGlyphChoices() {
        for (var i = 0; i < numGlyphs; i++) {
            // pull it out here after it's instantiated
            var newObject = (GameObject)GameObject.Instantiate(glyphSource);
            newObject.transform.parent = this.transform;
            // Column offset (5 - glyphsPerRow) * .5 centres narrower rows. With spacing 20 and 5
            // per row, glyph 7 sits in column 2, row 1: x = 2 + 20 * 2 = 42, y = 23 - 20 = 3.
            newObject.transform.localPosition = new Vector3(2 + spacing * (i % glyphsPerRow + (5 - glyphsPerRow) * .5f), 23 + -spacing * (i / glyphsPerRow), 0);
            newObject.SetActive(false);
            glyphChoices[i] = newObject.GetComponent<RagePixelSprite>();
            // Frame i is the glyph's symbol, so a glyph's list index and its symbol are the same
            // number.
            glyphChoices[i].GoToFrame(i);
            glyphChoices[i].SetTintColor(inactiveColor);
        }
        
        setMenuItemFromGlpyh = new Dictionary<Glyph, SetMenuItem>();
        glyphFromSetMenuItem = new Dictionary<SetMenuItem, Glyph>();
        // set up the inspectables
        foreach (RagePixelSprite sprite in glyphChoices) {
            // Each sprite gets a Glyph that holds the four tint colours and does its own toggling
            // and highlighting.
            Glyph glyph = sprite.gameObject.AddComponent<Glyph>();
            glyph.sprite = sprite;
            glyph.activeColor = activeColor;
            glyph.inactiveColor = inactiveColor;
            glyph.activeHighlightColor = activeHighlightColor;
            glyph.inactiveHighlightColor = inactiveHighlightColor;
            glyphs.Add(glyph);
            
            var item = new SetMenu.SetMenuItem();
            setMenuItemFromGlpyh.Add(glyph, item);
            glyphFromSetMenuItem.Add(item, glyph);
            
            item.item = sprite.gameObject;
            
            // Inspectable
            CursorCollider col = sprite.GetComponent<CursorCollider>();
            if (col == null) {
                BoxCollider2D box = sprite.gameObject.AddComponent<BoxCollider2D>();            
                col = sprite.gameObject.AddComponent<CursorCollider>();
                col.Colliders.Add(box);
            }
            // Hovering selects the menu item whose object was entered, but only while the menu is
            // enabled and taking input.
            col.OnMouseEnter = delegate(GameObject enteredObject) {
                if (this.Enabled && takeInput) {
                    foreach (SetMenuItem i in menuItems) {
                        if (i.item == enteredObject) {
                            selected = i;
                            HighlightSelection(true);
                            break;
                        }
                    }
                }
            };
            
            // Leaving the selected glyph restores its plain highlight and clears highlights.
            // Selection then passes to any other glyph still under the cursor, so hover isn't lost
            // where glyphs overlap.
            col.OnMouseExit = delegate(GameObject exitedObject) {
                if (selected != null && takeInput) {
                    selected.triggered = false;
                    if (selected.item == exitedObject && this.Enabled) {
                        Glyph g = selected.item.GetComponent<Glyph>();
                        g.Highlight();
                        
                        selected = null;

                        foreach (SpriteHighlight h in this.highlights) {
                            h.Clear();
                        }
                        
                        // go through the coll dictionary looking for the highest priority col and select it
                        float nearestZ = float.MaxValue;
                        foreach (SetMenuItem i in menuItems) {        
                            if (i.item.GetComponent<CursorCollider>() && i.item.GetComponent<CursorCollider>().HasMouseOver()) {
                                if (nearestZ > i.item.transform.localPosition.z) {
                                    nearestZ = i.item.transform.localPosition.z;
                                    this.selected = i;
                                }
                            }
                        }
                        
                        if (selected != null) {
                            this.HighlightSelection(true);
                        }
                    }
                }
            };
            
            // A click counts only on the glyph that is currently selected, and only if that item
            // has not triggered yet or the dialog typewriter is idle with empty text.
            col.OnMouseClick = delegate(GameObject clickedObject) {
                if (this.selected != null && clickedObject == this.selected.item && this.Enabled && takeInput) {
                    if (!selected.triggered || null == DialogManager.Instance.dialogTypewriter || (!DialogManager.Instance.dialogTypewriter.typing && DialogManager.Instance.dialogTypewriter.Text.Trim().Length == 0)) {
                        TriggerSelected();
                        // turn off the ignore next set, so the queued section will advance
                        if (DialogManager.Instance.dialogTypewriter != null) {
                            DialogManager.Instance.dialogTypewriter.ignoreNextSet = false;
                        }
                    }
                }
            };
            
            menuItems.Add(item);
        }        
    }
    
    /// <summary>
    /// Picks a new random pattern and rebuilds the target sprites. The loop walks glyph indices
    /// cyclically from 1, skips indices already chosen and takes each candidate with 20% chance,
    /// ending with patternLength distinct indices. patternLength must not exceed the glyph count,
    /// or the loop cannot finish.
    /// </summary>
    private void SetupGlyphTargets() {
        var chosenTargets = 0;
        
        // Get the target glyphs
        int nextGlyph = 0;
        List<int> chosenGlyphs = new List<int>();
        while (chosenTargets < patternLength) {
            nextGlyph = (nextGlyph + 1) % glyphs.Count;
            if (chosenGlyphs.Contains(nextGlyph)) continue;
            if (Random.value < 0.2f) {
                pattern[chosenTargets] = nextGlyph;
                chosenGlyphs.Add(nextGlyph);
                chosenTargets++;
            }
        }
        
        // Last round's targets are destroyed first, so only the current set exists.
        for (var i = 0; i < glyphTargets.Length; i++) {
            GameObject.Destroy(glyphTargets[i].gameObject);
        }
        glyphTargets = new RagePixelSprite[patternLength];
        
        for (var i = 0; i < patternLength; i++) {
            // pull it out here after it's instantiated
            var newObject = (GameObject)GameObject.Instantiate(glyphSource);
            newObject.transform.parent = this.transform;
            // Every target gets the same spot to the right of the grid: with spacing 20, x = 120 +
            // 5 = 125, at z -5 so it sits in front.
            newObject.transform.localPosition = new Vector3(spacing * 6 + spacing / 4, 15, -5);
            newObject.SetActive(true);
            glyphTargets[i] = newObject.GetComponent<RagePixelSprite>();
            glyphTargets[i].GoToFrame(pattern[i]);
            glyphTargets[i].SetTintColor(inactiveColor);
        }
    }
    
    /// <summary>
    /// Builds grid links from list positions. With 5 per row, item 3 links down to 8 and item 8
    /// links up to 3; items 4 and 9 have no right link and items 0 and 5 have no left link.
    /// </summary>
    private void SetupSetMenus() {
        // go through the dictionary
        for (var i = 0; i < glyphs.Count; i++) {
            SetMenuItem item = setMenuItemFromGlpyh[glyphs[i]];
            
            // set up the up and down
            // up if not in the top row
            if (i >= this.glyphsPerRow) {
                item.up = setMenuItemFromGlpyh[glyphs[i - this.glyphsPerRow]];
            }
            else {
                item.up = null;
            }
            
            // down if not in the bottom row
            if (i < this.glyphsPerRow) {
                item.down = setMenuItemFromGlpyh[glyphs[i + this.glyphsPerRow]];
            }
            else {
                item.down = null;
            }
            
            // set up the left and right
            // left if not in the left column
            if (i % this.glyphsPerRow != 0) {
                item.left = setMenuItemFromGlpyh[glyphs[i - 1]];
            }
            else {
                item.left = null;
            }
            
            // right if not in the right column
            if ((i + 1) % this.glyphsPerRow != 0) {
                item.right = setMenuItemFromGlpyh[glyphs[i + 1]];
            }
            else {
                item.right = null;
            }
        }
        
        // Links are item references rather than list positions, so sorting afterwards leaves them
        // intact.
        menuItems.Sort(new SetMenu.SetMenuSorter());
        if (menuItems.Count == 0 && !this.useInteractionMenu) {
            return;
        }
        
        // Restore selection, if possible
        if (Selected != null) {
            GameObject selItem = Selected.item;
            Selected = null;
            foreach (SetMenuItem item in menuItems) {
                if (item.item == selItem) {
                    Selected = item;
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Shows the choices 0.1 s apart, so 10 glyphs take about one second before onStart runs.
    /// </summary>
    private IEnumerator StartGlyphDisplay() {
        AudioManager.Instance.PlaySound(appear.name);
        for (var i = 0; i < glyphChoices.Length; i++) {
            glyphChoices[i].gameObject.SetActive(true);
            yield return new WaitForSeconds(0.1f);
        }
        
        if (onStart != null) {
            onStart();
        } else {
            MenuManager.PushMenuNextFrame(this);
        }
    }
    
    /// <summary>
    /// Returns the previous glyph to its plain look, highlights the new one with a select sound,
    /// and remembers it for the next call.
    /// </summary>
    public override void HighlightSelection(bool playSound) {
        if (lastSelected != null && lastSelected.item != null) {
            Glyph glyph = lastSelected.item.GetComponent<Glyph>();
            glyph.Highlight();
        }

        if (selected != null) {
            if (selected.item != null) {
                Glyph glyph = selected.item.GetComponent<Glyph>();
                glyph.HighlightSelection();
            }
            AudioManager.Instance.PlaySound(select.name);
        }
            
        lastSelected = selected;
    }
       
    /// <summary>
    /// Handles d-pad and button input. SELECT toggles the current glyph before any move in the same
    /// event.
    /// </summary>
    public override void HandleInput(InputEvent inputEvent) {
        if (!Enabled) return;
        
        SetMenuItem old = this.Selected;
        
        if (Selected != null) {
            // Button triggers.            
            if (inputEvent.HasFlag(InputFlag.SELECT)) {
                TriggerSelected();
            }
            
            // Directional controls for selecting the next item.
            if (inputEvent.HasFlag(InputFlag.LEFT)) {                
                // At a grid edge the link is null, so Selected becomes null here and is restored
                // below.
                Selected = Selected.left;
                this.dpad = true;
            }
            if (inputEvent.HasFlag(InputFlag.RIGHT)) {                
                Selected = Selected.right;
                this.dpad = true;
            }
            if (inputEvent.HasFlag(InputFlag.UP)) {                
                Selected = Selected.up;
                this.dpad = true;
            }
            if (inputEvent.HasFlag(InputFlag.DOWN)) {
                Selected = Selected.down;
                this.dpad = true;
            }            
        } else if (menuItems.Count > 0 && this.dpad) {
            // With nothing selected, a d-pad press starts at the first item, or at the last when
            // flipGUI is set.
            Selected = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
        }
        
        // Gives base menu links a chance to take a move off the edge; if none applies, the old
        // selection (or the first item) is put back, so pressing left in the left column keeps the
        // glyph selected.
        if (Selected == null) {
            HighlightSelection(true);
            if (!CheckMenuLinks(inputEvent)) {
                if (old == null) {
                    if (menuItems.Count == 0) return;
                    old = menuItems[SceneManager.Instance.flipGUI ? menuItems.Count - 1 : 0];
                }

                Selected = old;
                HighlightSelection(true);
            }
        } else if (Selected != old) {
            // Moving to a new glyph clears its triggered flag so it can be acted on.
            Selected.triggered = false;
            HighlightSelection(true);
        }
    }
    
    /// <summary>
    /// Toggles the selected glyph and keeps numGlyphsSelected in step: activating adds one,
    /// deactivating subtracts one.
    /// </summary>
    public override void TriggerSelected (){
        if (!takeInput || finished || selected == null) return;
        Glyph g = selected.item.GetComponent<Glyph>();
        if (g.isActive) {
            numGlyphsSelected -= 1;
        } else {
            numGlyphsSelected += 1;
        }
                
        AudioManager.Instance.PlaySound(toggle.name);            
        g.ToggleSelection();
        if (this.dpad) {
            g.HighlightSelection();
        }
        
        // Once patternLength glyphs are active, input is shut off so the count can't change while
        // ShowResults grades.
        if (numGlyphsSelected >= patternLength) {
            takeInput = false;
            StartCoroutine(ShowResults());
        }
    }
    
    /// <summary>
    /// Starts a new round: clears active glyphs (locked ones keep their lock when lockCorrect is
    /// set), draws a new pattern, re-enables input and pushes the menu.
    /// </summary>
    public void Continue() {
        // reset the active states of all the glyphs
        foreach (Glyph glyph in glyphs) {
            if (!lockCorrect && glyph.lockActive) {
                glyph.lockActive = false;
            }
            
            if (glyph.isActive) {
                glyph.ToggleSelection();
            }
        }
        
        // get new target glyphs
        SetupGlyphTargets();
        
        takeInput = true;
        MenuManager.PushMenuNextFrame(this);
        // The countdown starts on the first round only and keeps running across later rounds.
        if (!this.timerRunning) {
            timerRunning = true;
            StartCoroutine(CountdownTimer());
        }
    }

    /// <summary>
    /// Hides the targets and the widget. Deactivating the object also stops its running coroutines,
    /// including Victory's flashing loop.
    /// </summary>
    public void Finish() {
        // clean up the target glyphs
        foreach (RagePixelSprite sprite in glyphTargets) {
            sprite.gameObject.SetActive(false);
        }

        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Counts active glyphs whose index is in the pattern and can flag them lockActive. Example:
    /// pattern {2,5,7,9} with glyphs 2,3,7,9 active gives 3.
    /// </summary>
    private int NumGlyphsCorrect(bool shouldLock = false) {
        var num = 0;
        
        for (int i=0; i < numGlyphs; i++) {
            // for each glyph choice check to see if it's in the pattern
            for (var j = 0; j < patternLength; j++) {
                if (glyphs[i].isActive && pattern[j] == i) {
                    if (shouldLock) {
                        glyphs[i].lockActive = true;
                    }
                    num++;
                    break;
                }
            }
        }
        
        return num;
    }
    
    private IEnumerator ShowResults() {
        // figure out how many were chosen
        numGlyphsSelected = NumGlyphsCorrect(true);
        
        if (numGlyphsSelected == patternLength) {
            this.numSuccesses++;
            
            UpdateSuccessesRemainingVariable();
            // success!!!
            AudioManager.Instance.PlaySound(success.name);
            
            foreach (RagePixelSprite target in glyphTargets) {
                target.SetTintColor(Color.green);
            }
            yield return new WaitForSeconds(.25f);
                        
            foreach (RagePixelSprite target in glyphTargets) {
                target.SetTintColor(inactiveColor);
            }

            // Without lockCorrect the next round starts from zero; with it the count stays at the
            // correct picks, matching the glyphs that remain locked.
            if (!this.lockCorrect) {
                numGlyphsSelected = 0;
            }

            // numSuccesses rises by one per success, so equality is reached exactly on the last
            // required round.
            if (numSuccesses == this.totalSuccesses) {
                StartCoroutine(Victory());
            } else {
                if (onCorrect != null) {
                    onCorrect();
                } else {
                    Continue();
                }
            }
        }
        else {
            // Any incomplete match is a failure. It flashes the targets red and moves on through
            // onIncorrect or Continue.
            this.numFailures++;
            AudioManager.Instance.PlaySound(fail.name);
            
            foreach (RagePixelSprite target in glyphTargets) {
                target.SetTintColor(Color.red);
            }
            
            yield return new WaitForSeconds(.25f);
                        
            foreach (RagePixelSprite target in glyphTargets) {
                target.SetTintColor(inactiveColor);
            }
            
            if (!this.lockCorrect) {
                numGlyphsSelected = 0;
            }

            if (onIncorrect != null) {
                onIncorrect();
            } else {            
                Continue();
            }
        }
    }
    
    /// <summary>
    /// Ends the puzzle on timeout. Setting finished first blocks further toggles; correct picks are
    /// still locked before onTimeFail is called.
    /// </summary>
    private IEnumerator TimeFailure() {
        finished = true;
        this.timerRunning = false;
        
        // figure out how many were chosen
        numGlyphsSelected = NumGlyphsCorrect(true);
        
        AudioManager.Instance.PlaySound(fail.name);
        
        foreach (RagePixelSprite target in glyphTargets) {
            target.SetTintColor(Color.red);
        }
        
        yield return new WaitForSeconds(.25f);
                    
        foreach (RagePixelSprite target in glyphTargets) {
            target.SetTintColor(inactiveColor);
        }
        
        if (onTimeFail != null) {
            onTimeFail();
        }
    }
    
    /// <summary>
    /// Ends the puzzle on success. onSuccess runs before the choices are hidden in reverse order
    /// 0.1 s apart.
    /// </summary>
    private IEnumerator Victory() {
        finished = true;
        this.timerRunning = false;
        
        if (onSuccess != null) {
            onSuccess();
        }
        AudioManager.Instance.PlaySound(disappear.name);
        
        for (int i = glyphChoices.Length - 1; i >= 0; i--) {
            glyphChoices[i].gameObject.SetActive(false);
            yield return new WaitForSeconds(.1f);
        }
        
        // flash the lit icons until told to turn off
        while (finished) {
            foreach (RagePixelSprite target in glyphTargets) {
                target.SetTintColor(activeColor);
            }
            yield return new WaitForSeconds(.5f);
                        
            foreach (RagePixelSprite target in glyphTargets) {
                target.SetTintColor(inactiveColor);
            }
            yield return new WaitForSeconds(.25f);
        }
    }

    /// <summary>
    /// Shows totalTime, then counts down one step per second. With totalTime 30 the label reaches 0
    /// about 31 s after start, and the next check fires TimeFailure. The loop also ends as soon as
    /// the puzzle finishes.
    /// </summary>
    private IEnumerator CountdownTimer() {
        this.timeLeft = totalTime;
        timerLabel.SetText(this.timeLeft.ToString());
        yield return new WaitForSeconds(1);
        
        while (timerRunning && !finished) {
            if (this.timeLeft <= 0) {
                this.timerRunning = false;
                StartCoroutine(TimeFailure());
                timerLabel.SetText("0");
                yield break;
            }
            this.timeLeft -= 1;
            this.timerLabel.SetText(timeLeft.ToString());
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Called at Setup and after each success, so scripts can read how many rounds are left.
    /// </summary>
    private void UpdateSuccessesRemainingVariable() {
        Memory.Set(this.numSuccessesRemainingVariable, (this.totalSuccesses - this.numSuccesses).ToString());
    }
}
