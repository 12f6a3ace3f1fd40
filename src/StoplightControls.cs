/*
 * Drives the on-screen toggle panel for one Stoplight. Launch shows a four- or six-way button set
 * that matches the light's directions, builds a menu item per button with mouse enter, exit and
 * click handlers and keyboard links taken from each button's SetTag, then pushes the menu.
 * Choosing a button calls TriggerSelected, which toggles that direction on the Stoplight, blocks
 * input and speeds up the flashing for a second, then reports the toggle through onToggled.
 * Leaving the panel is reported through onExited, and Complete tears it down. Update flashes the
 * selected button, and UpdateToggleSettings repaints every button from the light's open states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoplightControls : SetMenu
{
    /// <summary>
    /// onToggled receives the button name joined with the light's object name, so "N" and "Light3"
    /// give "NLight3". It and onExited are invoked without null checks, so both must be assigned
    /// before the panel is used.
    /// </summary>
    public Action<string> onToggled;
    public Action onExited;
    /// <summary>
    /// False while the tutorial drives the panel, so HandleInput ignores player input.
    /// </summary>
    public bool takeInput = true;
    public Stoplight targetLight;
    public GameObject fourway;
    public GameObject sixway;
    public GameObject activeObject;
    public bool mouseOverItem;
    public float speed = 2f;

    /// <summary>
    /// Counts down at speed units per second; each time it reaches zero the flash phase flips and
    /// the timer restarts at 2.
    /// </summary>
    private float colorFlashTimer;
    private bool flipColor;

    private List<GameObject> buttons = new List<GameObject>();

    /// <summary>
    /// The panel starts hidden and without rollover, and SetRollover is overridden to do nothing.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        gameObject.SetActive(false);
        rollover = false;
    }

    public void RunTutorial(string dir1, string dialogue, string node1, string node2, string node3)
    {
        takeInput = false;
        StartCoroutine(Tutorial(dir1, dialogue, node1, node2, node3));
    }

    protected override void SetRollover(string item)
    {
    }

    /// <summary>
    /// Scripted sequence: select dir1 and wait out the node1 dialogue, toggle it, then wait for
    /// unpause and show node2. Next it selects and toggles the direction name the dialogue stored
    /// in "$chaseTut2Choice", closes the panel via onExited, restores input and shows node3.
    /// </summary>
    private IEnumerator Tutorial(string dir1, string dialogue, string node1, string node2, string node3)
    {
        foreach (SetMenuItem smi in menuItems)
        {
            if (smi.item.name == dir1)
            {
                selected = smi;
                break;
            }
        }
        SceneManager.Instance.LoadDialog(dialogue, node1, null, true, true);
        // Yields one frame before polling Showing, so the loop does not end on the same frame the
        // dialog is requested.
        yield return new WaitForEndOfFrame();
        while (DialogManager.Instance.Showing)
            yield return new WaitForEndOfFrame();
        TriggerSelected();
        yield return new WaitForSeconds(1f);
        while (SceneManager.Instance.Paused)
        {
            yield return new WaitForEndOfFrame();
        }
        SceneManager.Instance.LoadDialog(dialogue, node2, null, true, true);
        yield return new WaitForEndOfFrame();
        while (DialogManager.Instance.Showing)
            yield return new WaitForEndOfFrame();
        // If no item is named dir2, the earlier selection stays and is toggled again.
        string dir2 = (string)Memory.Get("$chaseTut2Choice", Memory.UNDEFINED_STRING);
        foreach (SetMenuItem smi in menuItems)
        {
            if (smi.item.name == dir2)
            {
                selected = smi;
                break;
            }
        }
        yield return new WaitForSeconds(0.3f);
        TriggerSelected();
        yield return new WaitForSeconds(1f);
        onExited();
        takeInput = true;
        while (SceneManager.Instance.Paused)
        {
            yield return new WaitForEndOfFrame();
        }
        SceneManager.Instance.LoadDialog(dialogue, node3, null, true, true);
    }

    public override int GetInputFlags()
    {
        // Adds tap, select and mouse-down events to whatever the base menu accepts.
        return base.GetInputFlags() | (int)InputFlag.TAP | (int)InputFlag.SELECT | (int)InputFlag.MOUSE_DOWN;
    }

    public void Update()
    {
        if (selected != null)
        {
            if (selected.item != null)
            {
                // At the default speed of 2 a phase lasts 1 s; SelectItem triples the speed, which
                // shortens a phase to about 0.33 s.
                colorFlashTimer -= Time.deltaTime * speed;
                if (colorFlashTimer <= 0)
                {
                    if (flipColor)
                    {
                        flipColor = false;
                        colorFlashTimer = 2f;
                    }
                    else
                    {
                        flipColor = true;
                        colorFlashTimer = 2f;
                    }
                    // The steady phase shows the real state (onColor when open) and the flipped
                    // phase shows the opposite colour, so the selected button blinks.
                    if (!flipColor)
                    {
                        selected.item.GetComponent<RagePixelSprite>().SetTintColor(targetLight.directionDictionary[selected.item.name].open ? targetLight.onColor : targetLight.offColor);
                    }
                    else
                    {
                        selected.item.GetComponent<RagePixelSprite>().SetTintColor(targetLight.directionDictionary[selected.item.name].open ? targetLight.offColor : targetLight.onColor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// menuItems is appended to here but not cleared; Complete clears it, so each Launch should be
    /// paired with a Complete.
    /// </summary>
    public void Launch(Stoplight stoplight)
    {
        gameObject.SetActive(true);
        targetLight = stoplight;
        transform.position = new Vector3(targetLight.transform.position.x, targetLight.transform.position.y, transform.position.z);
        sixway.SetActive(false);
        fourway.SetActive(false);
        // A light with an NE exit uses the six-way layout; any other light uses the four-way one.
        if (targetLight.directionDictionary.ContainsKey("NE"))
        {
            activeObject = sixway;
        }
        else
        {
            activeObject = fourway;
        }

        buttons.Clear();
        activeObject.SetActive(true);
        foreach (Transform button in activeObject.transform)
        {
            buttons.Add(button.gameObject);
        }

        foreach (GameObject obj in buttons)
        {
            // Buttons without a matching direction are hidden and get no menu item, so a four-way
            // panel on a light with three exits shows three buttons.
            if (targetLight.directionDictionary.ContainsKey(obj.name))
            {
                obj.SetActive(true);
            }
            else
            {
                obj.SetActive(false);
                continue;
            }
            if (obj == null)
                continue;
            // Buttons outside the active region stay visible but are not added to menuItems.
            if (!InActiveRegion(obj))
                continue;
            SetMenuItem smi = new SetMenuItem();
            smi.item = obj;
            CursorCollider cc = obj.GetComponent<CursorCollider>();
            cc.OnMouseEnter = delegate (GameObject enteredObject)
            {
                if (Enabled)
                {
                    foreach (SetMenuItem smit in menuItems)
                    {
                        if (smit.item == enteredObject)
                        {
                            if (selected != null && smit != null)
                            {
                                // When buttons overlap, the current selection is kept if it is
                                // still under the mouse and has the lower z.
                                if (selected.item.transform.position.z < smit.item.transform.position.z && selected.item.GetComponent<CursorCollider>().HasMouseOver())
                                    break;
                            }
                            selected = smit;
                            mouseOverItem = true;
                            HighlightSelection(true);
                            break;
                        }
                    }
                }
            };
            cc.OnMouseExit = delegate (GameObject exitedObject)
            {
                if (selected != null)
                {
                    selected.triggered = false;
                    if (selected.item == exitedObject && Enabled)
                    {
                        selected = null;
                        mouseOverItem = false;
                        foreach (SpriteHighlight highlight in highlights)
                        {
                            highlight.Clear();
                        }
                        // After the mouse leaves the selected button, the hovered button with the
                        // smallest local z, if there is one, becomes the new selection.
                        float lastZ = float.MaxValue;
                        foreach (SetMenuItem menuItem in menuItems)
                        {
                            if (menuItem.item.GetComponent<CursorCollider>() && menuItem.item.GetComponent<CursorCollider>().HasMouseOver())
                            {
                                if (lastZ > menuItem.item.transform.localPosition.z)
                                {
                                    lastZ = menuItem.item.transform.localPosition.z;
                                    selected = menuItem;
                                    mouseOverItem = true;
                                }
                            }
                        }
                        if (selected != null)
                        {
                            HighlightSelection(true);
                        }
                        UpdateToggleSettings();
                    }
                }
            };
            cc.OnMouseClick = delegate (GameObject clickedObject)
            {
                if (clickedObject == selected.item && Enabled)
                {
                    // Clicks on an item that is already triggered are ignored while the dialog
                    // typewriter is typing or still holds text.
                    if (!(selected.triggered && null != DialogManager.Instance.dialogTypewriter && (DialogManager.Instance.dialogTypewriter.typing || DialogManager.Instance.dialogTypewriter.Text.Trim().Length != 0)))
                    {
                        TriggerSelected();
                        if (DialogManager.Instance.dialogTypewriter != null)
                        {
                            DialogManager.Instance.dialogTypewriter.ignoreNextSet = false;
                        }
                    }
                }
            };
            menuItems.Add(smi);
        }
        foreach (SetMenuItem smi in menuItems)
        {
            SetTag tag = smi.item.GetComponent<SetTag>();
            // Each direction link takes the first entry that resolves to a menu item; down, left
            // and right below work the same way. With noLinkIfBlank, an unresolved entry clears
            // the link, so the link ends null if nothing resolves. Without it, the link keeps its
            // previous value.
            foreach (SetTag entry in tag.manualMenu.up)
            {
                if (MenuItemFromTag(entry) != null || tag.manualMenu.noLinkIfBlank)
                {
                    SetMenuItem item = MenuItemFromTag(entry);
                    if (item != null || tag.manualMenu.noLinkIfBlank)
                    {
                        smi.up = item;
                        if (item != null)
                        {
                            break;
                        }
                    }
                }
            }
            foreach (SetTag entry in tag.manualMenu.down)
            {
                if (MenuItemFromTag(entry) != null || tag.manualMenu.noLinkIfBlank)
                {
                    SetMenuItem item = MenuItemFromTag(entry);
                    if (item != null || tag.manualMenu.noLinkIfBlank)
                    {
                        smi.down = item;
                        if (item != null)
                        {
                            break;
                        }
                    }
                }
            }
            foreach (SetTag entry in tag.manualMenu.left)
            {
                if (MenuItemFromTag(entry) != null || tag.manualMenu.noLinkIfBlank)
                {
                    SetMenuItem item = MenuItemFromTag(entry);
                    if (item != null || tag.manualMenu.noLinkIfBlank)
                    {
                        smi.left = item;
                        if (item != null)
                        {
                            break;
                        }
                    }
                }
            }
            foreach (SetTag entry in tag.manualMenu.right)
            {
                if (MenuItemFromTag(entry) != null || tag.manualMenu.noLinkIfBlank)
                {
                    SetMenuItem item = MenuItemFromTag(entry);
                    if (item != null || tag.manualMenu.noLinkIfBlank)
                    {
                        smi.right = item;
                        if (item != null)
                        {
                            break;
                        }
                    }
                }
            }
            // Builds a summary string such as "U: N, D: S, L:  , R: E, ", where a blank space
            // marks a missing link.
            smi.neighbors = "U: " + (smi.up == null ? " " : smi.up.item.name)
                + ", D: " + (smi.down == null ? " " : smi.down.item.name)
                + ", L: " + (smi.left == null ? " " : smi.left.item.name)
                + ", R: " + (smi.right == null ? " " : smi.right.item.name) + ", ";
        }
        // With no usable buttons, the menu is not pushed and the input block is left as it was.
        if (menuItems.Count == 0)
        {
            return;
        }
        // The first item built starts selected: the first button child, in hierarchy order, that
        // passed the filters.
        selected = menuItems[0];
        if (highlightSelection)
        {
            HighlightSelection(true);
        }
        MenuManager.PushMenuNextFrame(this);
        InputManager.Blocked = false;
        UpdateToggleSettings();
    }

    public void UpdateToggleSettings()
    {
        foreach (GameObject obj in buttons)
        {
            if (targetLight.directionDictionary.ContainsKey(obj.name))
            {
                RagePixelSprite sprite = obj.GetComponent<RagePixelSprite>();
                sprite.SetTintColor(targetLight.directionDictionary[obj.name].open ? targetLight.onColor : targetLight.offColor);
            }
        }
    }

    public override void HighlightSelection(bool playSound)
    {
        UpdateToggleSettings();
        colorFlashTimer = 0;
        base.HighlightSelection(playSound);
    }

    public override void HandleInput(InputEvent inputEvent)
    {
        if(Enabled && takeInput)
        {
            // A tap that is not over any button, or either back event, closes the panel via
            // onExited; base handling still runs afterwards.
            if((inputEvent.HasFlag(InputFlag.TAP) && !mouseOverItem) || inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB))
            {
                onExited();
            }
            base.HandleInput(inputEvent);
            UpdateToggleSettings();
        }
    }

    public override void TriggerSelected()
    {
        targetLight.ToggleDirection(selected.item.name);
        AudioManager.Instance.PlaySound(confirmSound);
        // Input stays blocked until SelectItem finishes one second later.
        InputManager.Blocked = true;
        StartCoroutine(SelectItem());
        UpdateToggleSettings();
    }

    protected IEnumerator SelectItem()
    {
        // Triples the flash speed for one second as feedback, then restores it, unblocks input,
        // repaints the buttons and reports the toggle.
        float speedOriginal = speed;
        speed = 3 * speed;
        yield return new WaitForSeconds(1f);
        speed = speedOriginal;
        InputManager.Blocked = false;
        UpdateToggleSettings();
        onToggled(selected.item.name + targetLight.gameObject.name);
    }

    public void Complete()
    {
        // Clearing menuItems lets the next Launch rebuild them from scratch.
        menuItems.Clear();
        MenuManager.PopMenuIf(this);
        gameObject.SetActive(false);
    }
}
