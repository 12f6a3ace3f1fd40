/*
 * Runs a stoplight puzzle in which a taxi hops from light to light and the player retargets
 * connections between moves, aiming to bring the taxi back to `startingLight` and leave it trapped
 * there. `Start` builds the cursor menu over the lights and a stop button, places the taxi and
 * launches `DelayIndicators`, which makes the first move and optionally the tutorial. Picking a
 * light opens `StoplightControls`; after two distinct toggles in a turn, `MoveTaxi` asks
 * `Stoplight.GetNextDirection` for the next light and branches on the result. `takeInput` is
 * cleared for every move and restored by whichever `taxi.endMoveCallback` is current, so callbacks
 * set earlier persist across later standard moves.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class ChaseWidget : SetMenu
{
    /// <summary>
    /// `onWin` fires when the taxi is trapped at `startingLight` or the stop button is pressed
    /// there. `onTrapped` fires for a trap anywhere else. `onEscape` fires once escapes exceed
    /// `failsAllowed`. `onFail` and `onFailResume` bracket the reposition after a tolerated escape.
    /// </summary>
    public Action onWin, onEscape, onTrapped, onFail, onFailResume;			// Delegates to call when our taxi reaches its destination
	
	public List<Stoplight> stoplights;									// Stoplights in the play area

    /// <summary>
    /// `currentLight` is where the taxi stands. `previousLight` is the light it last moved from.
    /// `MoveTaxi` passes `previousLight` and `startingLight` to `GetNextDirection` as an array.
    /// </summary>
    public Stoplight startingLight, currentLight, previousLight;

    /// <summary>
    /// Counts the toggles made this turn; reaching 2 starts a move. It also picks the indicator to
    /// hide as `2 - toggleCount`, so `indicators` needs at least two entries.
    /// </summary>
    public int toggleCount = 0;

    public PixelMover taxi;                                                  // PixelMover for the taxi
    public RagePixelSprite taxiIndicator;								// Indicates which stoplight is closest to the taxi
    public RagePixelSprite goalIndicator;								// Indicates which stoplight we're trying to get back to
    public GameObject taxiMoving;                                            // The taxi object to enable/disable
	
	public StoplightControls controls;									// State for connection modification

    /// <summary>
    /// One sprite per toggle still available this turn; `TurnOnIndicators` re-enables all of them.
    /// </summary>
    public RagePixelSprite[] indicators;

    /// <summary>
    /// Set when a trap ends the round or an escape exceeds the allowance; `TriggerSelected` ignores
    /// clicks afterwards.
    /// </summary>
    public bool finished;

    /// <summary>
    /// Tolerated escapes so far, compared with `failsAllowed` in `MoveTaxi`.
    /// </summary>
    public int failCounter;

	public RagePixelSprite stopButton;									// Sprite representing the stop input

    public Color openColor;												// The color linked sprites are drawn in when the path is open
    public Color closeColor;											// The color that the connected sprites are drawn in when the path is shut off
    public Color onColor;												// The color linked sprites are drawn in when the path is on
    public Color offColor;												// The color that the connected sprites are drawn in when the connection is off

    public string stopAnim;												// Animation name for a stopped stoplight sprite
    public string selectAnim;                                            // Animation name for a selected stoplight sprite

    /// <summary>
    /// Direction handed to `GetNextDirection` only for the opening move (`MoveTaxi(true)`).
    /// </summary>
    public string firstDir = "N";

    /// <summary>
    /// Move time is distance divided by this, so a 50-unit hop at 100 gets a time of 0.5.
    /// </summary>
    public float taxiSpeed = 100.0f;

    /// <summary>
    /// Gates both `HandleInput` and `TriggerSelected`; it is false while the taxi moves or the
    /// tutorial dialog is up.
    /// </summary>
    public bool takeInput = true;

    /// <summary>
    /// Keys of the connections toggled this turn. Toggling the same key again removes it and
    /// refunds the toggle.
    /// </summary>
    private List<string> triggeredThisTurn = new List<string>();

    /// <summary>
    /// With the default of 1, the first escape repositions the taxi (`failCounter` 0 &lt; 1) and
    /// the second calls `onEscape` (1 &lt; 1 is false).
    /// </summary>
    public int failsAllowed = 1;

    public bool playTutorial = true;

    public string tutorialDialogueFile;                                             // Dialogue file for the tutorial
    public string tutorialNode0, tutorialNode1, tutorialNode2, tutorialNode3;       // Nodes for the tutorial

    string launchFile;
    string launchNode;


    /// <summary>
    /// Filled by `BuildSetMenu`; `Dictionary.Add` rejects a repeated key, so each light object can
    /// be registered only once.
    /// </summary>
    public Dictionary<GameObject, Stoplight> stoplightForLight = new Dictionary<GameObject, Stoplight>();

    /// <summary>
    /// True only for the move right after a tolerated escape; `MoveTaxi` passes it to
    /// `GetNextDirection` and then clears it.
    /// </summary>
    private bool justEscaped;


    /// <summary>
    /// Added to every taxi target so the sprite sits 2 left and 3 below the light it stands on.
    /// </summary>
    private Vector2 taxiOffset = new Vector2(-2.0f, -3.0f);
    
    /// <summary>
    /// Input stays off until the first move ends. Both `currentLight` and `previousLight` start at
    /// `startingLight`, and the menu is pushed before the taxi moves.
    /// </summary>
    public void Start()
    {
        rollover = true;

        takeInput = false;
        BuildSetMenu(null, true);
        taxi.transform.position = startingLight.transform.position;
        taxi.transform.position += new Vector3(taxiOffset.x, taxiOffset.y);
        currentLight = previousLight = startingLight;
        goalIndicator.transform.position = startingLight.transform.position;

        foreach (Stoplight light in stoplights)
        {
            light.openColor = openColor;
            light.closedColor = closeColor;
            light.onColor = onColor;
            light.offColor = offColor;
            light.GetComponent<RagePixelSprite>().PlayNamedAnimation(stopAnim);
        }
        // May raise `onWin` at once if the starting light is already trapped.
        TurnOnIndicators();
        StartCoroutine(DelayIndicators());
    }

    /// <summary>
    /// Staggers the indicator animations, then makes the opening move in `firstDir`. With the
    /// tutorial on, the end of that move starts `RunTutorial` instead of enabling input.
    /// </summary>
    public IEnumerator DelayIndicators()
    {
        yield return new WaitForSeconds(0.5f);
        taxiIndicator.PlayNamedAnimation("active");
        yield return new WaitForSeconds(0.3f);
        goalIndicator.PlayNamedAnimation("active");
        if(playTutorial)
        {
            taxi.endMoveCallback = () =>
            {
                taxiMoving.SetActive(false);
                StartCoroutine(RunTutorial());
            };
            MoveTaxi(true);
        }
        else
        {
            taxi.endMoveCallback = () =>
            {
                takeInput = true;
                taxiMoving.SetActive(false);
                TurnOnIndicators();
            };
            MoveTaxi();
        }
    }

    /// <summary>
    /// Installs the standard end-of-move callback for later moves, then waits out any pause and
    /// shows the first tutorial node. After that dialog closes, it launches the controls on the
    /// current light. In this mode toggles only hide indicators; leaving the controls closes them
    /// and starts `EndTutorial`, which makes the move.
    /// </summary>
    public IEnumerator RunTutorial()
    {
        taxi.endMoveCallback = () =>
                {
                    takeInput = true;
                    taxiMoving.SetActive(false);
                    TurnOnIndicators();
                };
        while(SceneManager.Instance.Paused)
        {
            yield return new WaitForEndOfFrame();
        }
        SceneManager.Instance.LoadDialog(tutorialDialogueFile, tutorialNode0);
        yield return new WaitForEndOfFrame();
        while(DialogManager.Instance.Showing)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(0.3f);
        controls.onToggled = (toggled) =>
        {
            toggleCount++;
            // The first toggle hides `indicators[1]`, the second `indicators[0]`.
            indicators[2 - toggleCount].gameObject.SetActive(false);
        };
        controls.onExited = () =>
        {
            controls.Complete();
            StartCoroutine(EndTutorial());
        };
        controls.Launch(currentLight);
        controls.RunTutorial("S", tutorialDialogueFile, tutorialNode1, tutorialNode2, tutorialNode3);
    }

    /// <summary>
    /// Starts the post-tutorial move, then turns input on only after any dialog has closed. The end
    /// callback set in `RunTutorial` also turns input on when the move finishes.
    /// </summary>
    public IEnumerator EndTutorial()
    {
        MoveTaxi(false);
        yield return new WaitForEndOfFrame();
        while(DialogManager.Instance.Showing)
        {
            yield return new WaitForEndOfFrame();
        }
        takeInput = true;
        
    }

    /// <summary>
    /// Probes the current light's next step with no forced direction and no excluded lights,
    /// discarding the returned light. A trapped result at `startingLight` counts as a win before
    /// the turn begins. All indicators are then shown for the new turn.
    /// </summary>
    public void TurnOnIndicators()
    {
        Stoplight next = null;
        Stoplight.DestinationState dest;
        currentLight.GetNextDirection(ref next, out dest, String.Empty, null, false);
        if(dest == Stoplight.DestinationState.TRAPPED && currentLight == startingLight)
        {
            if(onWin != null)
            {
                onWin();
            }
        }
        foreach(var indicator in indicators)
        {
            indicator.gameObject.SetActive(true);
        }
    }
    

    //Rebuild the linked list of menu items
    public override bool BuildSetMenu(string tag, bool push)
    {
        // Every light is set up, but only lights inside the active region get a menu item and
        // cursor handlers.
        foreach (var light in stoplights)
        {
            light.Setup();
        }
        foreach (var lightComp in stoplights)
        {
            var mesh = lightComp.gameObject;
            if (mesh == null || !InActiveRegion(mesh))
            {
                continue;
            }
            stoplightForLight.Add(mesh, lightComp);
            mesh.AddComponent<SetTag>().descriptiveName = lightComp.descriptiveName;
            SetMenuItem menuItem = new SetMenuItem();
            menuItem.item = mesh;
            CursorCollider collider = mesh.GetComponent<CursorCollider>();
            // Objects without a `CursorCollider` get a `BoxCollider2D` and a `CursorCollider`
            // wrapping it, so hover and click tests have a rectangle to use.
            if (collider == null)
            {
                //if there's no cursor collider, set up a new one on this mesh
                BoxCollider2D col = mesh.AddComponent<BoxCollider2D>();
                collider = mesh.AddComponent<CursorCollider>();
                collider.Colliders.Add(col);
            }

            collider.OnMouseEnter = (enteredObject) =>
            {

                if (Enabled)
                {
                    foreach (var item in menuItems)
                    {
                        if (item.item == enteredObject)
                        {
                            selected = item;
                            HighlightSelection(true);
                            break;
                        }
                    }
                }
            };
            // When the selected light is left, its animation is reset and the highlights are
            // cleared. Among the items still under the cursor, the one with the lowest local z
            // becomes selected; with hovered items at z 5 and 2, the z=2 item wins.
            collider.OnMouseExit = (exitedObject) =>
            {
                if (selected != null)
                {


                    selected.triggered = false;
                    if (selected.item == exitedObject && Enabled)
                    {
                        selected.item.GetComponent<RagePixelSprite>().PlayNamedAnimation(stopAnim);
                        selected = null;
                        foreach (var highlight in highlights)
                        {
                            highlight.Clear();
                        }
                        float minDepth = float.MaxValue;
                        foreach (var menu in menuItems)
                        {
                            if (menu.item.GetComponent<CursorCollider>() && menu.item.GetComponent<CursorCollider>().HasMouseOver())
                            {
                                if (minDepth > menu.item.transform.localPosition.z)
                                {
                                    minDepth = menu.item.transform.localPosition.z;
                                    selected = menu;
                                }
                            }
                        }
                        if (selected != null)
                        {
                            HighlightSelection(true);
                        }
                    }
                }
            };
            // A click triggers only on the selected item. It also needs the item not yet
            // triggered, or the dialog typewriter to be absent or idle with empty text.
            collider.OnMouseClick = (clickedObject) =>
            {
                if (selected != null && clickedObject == selected.item && Enabled)
                {
                    if (!selected.triggered || null == DialogManager.Instance.dialogTypewriter || (!DialogManager.Instance.dialogTypewriter.typing && DialogManager.Instance.dialogTypewriter.Text.Trim().Length == 0))
                    {
                        TriggerSelected();

                        //reset the ignoreNextSet var on the dialog typewriter, just in case
                        if (DialogManager.Instance.dialogTypewriter != null)
                        {
                            DialogManager.Instance.dialogTypewriter.ignoreNextSet = false;
                        }
                    }
                }
            };
            menuItems.Add(menuItem);
        }

        //now that we have the complete SetMenuitems list, fill in specific paths with menu items from the the list
        foreach(var menu in menuItems)
        {
            // Compares every pair of menu items, linking `up`, `down`, `left` and `right` to the
            // items whose `Stoplight` is this light's `north`, `south`, `west` or `east`.
            foreach(var other in menuItems)
            {
                //See if the item in the inner loop is the same as this item's north, south, east, west, in which case modify that side's path
                //to go to this item. Also update the neighbors string so we know what's going on.
                if(other.item.GetComponent<Stoplight>() == menu.item.GetComponent<Stoplight>().north)
                {
                    menu.up = other;
                }
                if(other.item.GetComponent<Stoplight>() == menu.item.GetComponent<Stoplight>().south)
                {
                    menu.down = other;
                }
                if(other.item.GetComponent<Stoplight>() == menu.item.GetComponent<Stoplight>().west)
                {
                    menu.left = other;
                }
                if(other.item.GetComponent<Stoplight>() == menu.item.GetComponent<Stoplight>().east)
                {
                    menu.right = other;
                }

            }
            // Human-readable summary of the links, with a blank for a missing side.
            menu.neighbors = "U: " + (menu.up == null ? " " : menu.up.item.name) + ", D: " + (menu.down == null ? " " : menu.down.item.name) + ", L: " + (menu.left == null ? " " : menu.left.item.name) + ", R: " + (menu.right == null ? " " : menu.right.item.name) + ", ";
        }
        // The stop button gets a localized label and the same hover, exit and click handling as
        // the lights, but plays "hover" and "off" instead of the stoplight animations.
        if(stopButton != null)
        {
            GameObject stop = stopButton.gameObject;
            if (stop != null && InActiveRegion(stop))
            {
                if (LanguageManager.Localization == LocalizationCode.JP)
                {
                    stop.AddComponent<SetTag>().descriptiveName = "タクシーを止める";
                }
                else
                {
                    stop.AddComponent<SetTag>().descriptiveName = "Stop Taxi";
                }
                SetMenuItem menuItem = new SetMenuItem();
                menuItem.item = stop;
                CursorCollider collider = stop.GetComponent<CursorCollider>();
                if (collider == null)
                {
                    //if there's no cursor collider, set up a new one on this object
                    BoxCollider2D col = stop.AddComponent<BoxCollider2D>();
                    collider = stop.AddComponent<CursorCollider>();
                    collider.Colliders.Add(col);
                }

                collider.OnMouseEnter = (enteredObject) =>
                {

                    if (Enabled)
                    {
                        foreach (var item in menuItems)
                        {
                            if (item.item == enteredObject)
                            {
                                selected = item;
                                HighlightSelection(true);
                                stopButton.PlayNamedAnimation("hover");
                                break;
                            }
                        }
                    }
                };
                collider.OnMouseExit = (exitedObject) =>
                {
                    if (selected != null)
                    {


                        selected.triggered = false;
                        if (selected.item == exitedObject && Enabled)
                        {
                            stopButton.PlayNamedAnimation("off");
                            selected = null;
                            foreach (var highlight in highlights)
                            {
                                highlight.Clear();
                            }
                            float minDepth = float.MaxValue;
                            foreach (var menu in menuItems)
                            {
                                if (menu.item.GetComponent<CursorCollider>() && menu.item.GetComponent<CursorCollider>().HasMouseOver())
                                {
                                    if (minDepth > menu.item.transform.localPosition.z)
                                    {
                                        minDepth = menu.item.transform.localPosition.z;
                                        selected = menu;
                                    }
                                }
                            }
                            if (selected != null)
                            {
                                HighlightSelection(true);
                            }
                        }
                    }
                };
                collider.OnMouseClick = (clickedObject) =>
                {
                    if (selected != null && clickedObject == selected.item && Enabled)
                    {
                        if (!selected.triggered || null == DialogManager.Instance.dialogTypewriter || (!DialogManager.Instance.dialogTypewriter.typing && DialogManager.Instance.dialogTypewriter.Text.Trim().Length == 0))
                        {
                            TriggerSelected();

                            //reset the ignoreNextSet var on the dialog typewriter, just in case
                            if (DialogManager.Instance.dialogTypewriter != null)
                            {
                                DialogManager.Instance.dialogTypewriter.ignoreNextSet = false;
                            }
                        }
                    }
                };
                menuItems.Add(menuItem);

                // Wires the stop button into keyboard navigation. Every light item with no left
                // neighbour points left to it, and the item for `stoplights[3]` becomes its `down`
                // and `right`, which needs at least four stoplights.
                foreach (var menu in menuItems)
                {
                    if (menu.item.GetComponent<Stoplight>() != null)
                    {
                        if (menu.left == null)
                        {
                            menu.left = menuItem;
                        }
                        //We are currently Middle, Middle, doesn't matter where we are
                        if (menu.item.GetComponent<Stoplight>() == stoplights[3])
                        {
                            menuItem.down = menu;
                            menuItem.right = menu;
                        }
                    }
                }
            }
        }

        // Returns false when nothing was added. Otherwise the first item starts selected, the menu
        // is pushed if requested, and input is unblocked.
        if (menuItems.Count == 0)
        {
            return false;
        }
        selected = menuItems[0];
        if (highlightSelection)
        {
            HighlightSelection(true);
        }


        if (push)
        {
            MenuManager.PushMenuNextFrame(this);
        }
        InputManager.Blocked = false;
        return true;
    }

    public override void HandleInput(InputEvent inputEvent)
    {
        if (takeInput)
        {
            base.HandleInput(inputEvent);
        }
    }

    /// <summary>
    /// Returns the previous selection to its idle animation ("off" for the stop button) and plays
    /// the select or "hover" animation on the new one. The rollover shows the `SetTag` name, or the
    /// object's name when that is empty.
    /// </summary>
    public override void HighlightSelection(bool playSound)
    {

        if (lastSelected != null && null != selected.item)
        {
            string anim = "";
            if (lastSelected.item.GetComponent<Stoplight>() != null)
            {
                anim = stopAnim;
            }
            else
            {
                anim = "off";
            }
            lastSelected.item.GetComponent<RagePixelSprite>().PlayNamedAnimation(anim);
        }
        if (selected != null && selected.item != null)
        {
            string anim = "";
            if (selected.item.GetComponent<Stoplight>() != null)
            {
                anim = selectAnim;
            }
            else
            {
                anim = "hover";
            }
            selected.item.GetComponent<RagePixelSprite>().PlayNamedAnimation(anim);

            SetTag tag = this.Selected.item.GetComponent<SetTag>();
            SetRollover(String.IsNullOrEmpty(tag.descriptiveName) ? this.Selected.item.name : tag.descriptiveName);
        }

        lastSelected = selected;
        base.HighlightSelection(playSound);
    }

    /// <summary>
    /// Stopping at `startingLight` wins; stopping anywhere else reports the taxi as trapped.
    /// </summary>
    protected void StopButtonPressed()
    {
        if(currentLight == startingLight)
        {
            if (onWin != null)
            {
                onWin();
            }
        }
        else if(currentLight != startingLight)
        {
            onTrapped();
        }
    }

	/// <summary>
	/// Does nothing while input is off, after the round ends, or with no selection. Any item
	/// without a `Stoplight` is treated as the stop button.
	/// </summary>
	public override void TriggerSelected()
	{
        if (!takeInput || finished || selected == null)
        {
            return;
        }
        if (selected.item.GetComponent<Stoplight>() == null)
        {
            stopButton.PlayNamedAnimation("click");
            StopButtonPressed();
            return;
        }
        selected.item.GetComponent<RagePixelSprite>().PlayNamedAnimation(stopAnim);
        
        // `toggleCount` and `triggeredThisTurn` persist across launches, so a turn's two toggles
        // can come from different lights. Undoing from 1 gives count 0 and re-shows
        // `indicators[1]`, the one hidden at count 1. A second distinct toggle hides
        // `indicators[0]`, clears the turn and moves the taxi. Below two toggles at the start
        // light, a toggle that traps the taxi wins without moving.
        controls.onToggled = (light) =>
        {
            //See if we've already toggled this one
            if(triggeredThisTurn.Contains(light))
            {
                toggleCount--;
                triggeredThisTurn.Remove(light);
                indicators[1 - toggleCount].gameObject.SetActive(true);
            } 
            else 
            {
                triggeredThisTurn.Add(light);
                toggleCount++;
                indicators[2 - toggleCount].gameObject.SetActive(false);
            }
            if(toggleCount == 2)
            {
                triggeredThisTurn.Clear();
                controls.Complete();
                MoveTaxi();
            }
            else if(currentLight == startingLight)
            {
                Stoplight sl = null;
                Stoplight.DestinationState dest;
                currentLight.GetNextDirection(ref sl, out dest, String.Empty, null, false);
                if(dest == Stoplight.DestinationState.TRAPPED && currentLight == startingLight)
                {
                    if(onWin != null)
                    {
                        onWin();
                    }
                }
            }
        };
        // Leaving the controls keeps the toggles made so far; the turn still needs two before the
        // taxi moves.
        controls.onExited = () =>
        {
            controls.Complete();
            AudioManager.Instance.PlaySound(confirmSound);
        };
        AudioManager.Instance.PlaySound(confirmSound);
        controls.Launch(selected.item.GetComponent<Stoplight>());
	}
    


    /// <summary>
    /// `GetNextDirection` returns the target point and advances `currentLight` through `ref`. It
    /// forces `firstDir` only on the first move and excludes the start and previous lights. The
    /// light moved from becomes `previousLight`. A standard move keeps the existing end callback,
    /// which restores input.
    /// </summary>
    private void MoveTaxi(bool first=false)
    {
        //disable input
        taxiMoving.SetActive(true);
        toggleCount = 0;
        takeInput = false;
        PixelMover.MovePoint mp = new PixelMover.MovePoint();
        mp.relative = false;
        Stoplight sourceLight = currentLight;
        Stoplight.DestinationState dest;
        Stoplight lastLight = currentLight;
        mp.point = currentLight.GetNextDirection(ref currentLight, out dest, first ? firstDir : String.Empty, 
            new Stoplight[]{startingLight, previousLight}, justEscaped);
        mp.point += taxiOffset;
        previousLight = lastLight;
        justEscaped = false;
        switch(dest)
        {
            case Stoplight.DestinationState.STANDARD:
                break;
            case Stoplight.DestinationState.ESCAPE: 
                if(onEscape != null)
                {
                    // A tolerated escape shows the fail text after the move lands. Beyond the
                    // allowance, `onEscape` fires before the move starts, and the cleared callback
                    // leaves input off.
                    if(failCounter < failsAllowed)
                    {
                        failCounter++;
                        taxi.endMoveCallback = () =>
                                {
                                    FailText(sourceLight);
                                };
                        justEscaped = true;  
                    }
                    else
                    {
                        onEscape();
                        taxi.endMoveCallback = null;
                        finished = true;
                    }
                }
                break;
            case Stoplight.DestinationState.TRAPPED:
                // A trap counts as a win only if the move began at `startingLight`; either way the
                // round is over.
                if(sourceLight == startingLight && onWin != null)
                {
                    taxi.endMoveCallback = () =>
                    {
                        onWin();
                    };
                }
                else if(onTrapped != null)
                {
                    taxi.endMoveCallback = () =>
                        {
                            onTrapped();
                        };
                }
                finished = true;
                break;
        }

        //calculate timing
        mp.zDepth = 137;
        // Duration from the taxi's current position to the target at `taxiSpeed`; from (0,0) to
        // (30,40) at 100 this is 0.5.
        mp.time = (mp.point - new Vector2(taxi.transform.position.x, taxi.transform.position.y)).magnitude / taxiSpeed;
        taxi.transform.localPosition = new Vector3(taxi.transform.localPosition.x, taxi.transform.localPosition.y, -2);
        taxi.Move(mp);
    }

    /// <summary>
    /// With `onFail` set, repositioning waits until the dialog typewriter finishes, so
    /// `DialogManager.Instance.dialogTypewriter` must exist. Otherwise the taxi repositions at
    /// once.
    /// </summary>
    private void FailText(Stoplight sourceLight)
    {
        if(onFail != null)
        {
            onFail();
            DialogManager.Instance.dialogTypewriter.onFinishCallback = () =>
            {
                RepositionTaxi(sourceLight); 
            };
        }
        else
        {
            RepositionTaxi(sourceLight);
        }
    }

    /// <summary>
    /// Chooses a random repositionable light other than the one escaped from and makes it
    /// `currentLight`; `previousLight` is left unchanged. The end callback restores input and
    /// indicators.
    /// </summary>
    private void RepositionTaxi(Stoplight sourceLight)
    {
        if(onFailResume != null)
        {
            onFailResume();
        }
        taxiMoving.SetActive(true);
        taxi.endMoveCallback = null;
        List<Stoplight> validReposition = new List<Stoplight>();
        foreach(Stoplight light in stoplights)
        {
            if(light.canReposition && light != sourceLight)
            {
                validReposition.Add(light);
            }
        }
        // Scales `Random.value` to an integer and wraps it, so 0.4567 with 3 candidates gives 456
        // % 3 = 0. With no candidates the modulo divides by zero and throws.
        Stoplight finalDestination = validReposition[(int)(UnityEngine.Random.value * 1000)%validReposition.Count];
        currentLight = finalDestination;
        taxi.Clear();
        taxi.endMoveCallback = () =>
            {
                takeInput = true;
                taxiMoving.SetActive(false);
                TurnOnIndicators();
            };
        PixelMover.MovePoint finalPoint = new PixelMover.MovePoint();
        finalPoint.point = new Vector2(finalDestination.transform.position.x + finalDestination.repositionOffset.x, 
                finalDestination.transform.position.y + finalDestination.repositionOffset.y);
        finalPoint.point += taxiOffset;
        finalPoint.time = 0.1f;
        finalPoint.relative = false;
        // First a 0.1-time hop to the light's `repositionOffset` point, then a second `Move` onto
        // the light itself at `taxiSpeed`.
        taxi.Move(finalPoint);
        finalPoint.point = new Vector2(finalDestination.transform.position.x, finalDestination.transform.position.y);
        finalPoint.point += taxiOffset;
        finalPoint.zDepth = 137;
        finalPoint.time = (finalPoint.point - new Vector2(taxi.transform.position.x, taxi.transform.position.y)).magnitude / taxiSpeed;
        finalPoint.relative = false;
        taxi.transform.localPosition = new Vector3(taxi.transform.localPosition.x, taxi.transform.localPosition.y, -2);
        taxi.Move(finalPoint);
    }
    /// <summary>
    /// Removes this widget from the menu stack via `MenuManager.PopMenuIf`.
    /// </summary>
    public void Complete()
    {
        MenuManager.PopMenuIf(this);
    }
    
}
