/*
 * Shows a pop-up of action icons (look, use, talk, item) next to a scene object and reports which
 * action the player picks. Launch places the menu at the cursor or, for d-pad use, beside the
 * target, and keeps it inside activeRegion. It then enables one icon per available action, wires
 * hover and click callbacks, links icons for d-pad navigation and pushes the menu. Hovering or
 * moving the selection plays the icon's active animation and prints a rollover such as "Look at
 * door". Choosing calls onSelect with the action's tag, a click away or a back input calls
 * onExited, and the caller ends it with Complete.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InteractionMenu : SetMenu {
    /// <summary>
    /// Inspector entry for one action: its tag, the idle and highlighted animation names, and the
    /// collider size its icon uses.
    /// </summary>
    [Serializable]
    public class TagIcon {
        public string tag;
        public string staticAnim;
        public string activeAnim;
        public Vector2 colliderSize;
    };
    
    /// <summary>
    /// Set in Awake so other code can reach the menu without a reference.
    /// </summary>
    public static InteractionMenu singleton;

    /// <summary>
    /// Icon objects in slot order. Launch uses slot i for tags[i], so there must be at least as
    /// many icons as tags passed in.
    /// </summary>
    public List<GameObject> interactionSprites = new List<GameObject>();
    public List<TagIcon> tagIcons = new List<TagIcon>();
    
    public Dictionary<string, TagIcon> tagDictionary = new Dictionary<string, TagIcon>();
    /// <summary>
    /// Maps each enabled icon to its action. It is rebuilt on each Launch and gives the animations
    /// and the tag passed to onSelect.
    /// </summary>
    public Dictionary<GameObject, TagIcon> tagIconForObject = new Dictionary<GameObject, TagIcon>();

    public SetTag targetObject;
    /// <summary>
    /// True while the cursor is over an icon. HandleInput uses it to tell a release on an icon from
    /// a release elsewhere, which closes the menu.
    /// </summary>
    public bool mouseOverItem;
    public Action<string> onSelect;
    public Action onExited;

    public bool MenuIsOpen;

    private bool takeInput = true;
    
    /// <summary>
    /// Starts hidden until Launch. Dictionary.Add throws if two tagIcons share a tag.
    /// </summary>
    public override void Awake() {
        singleton = this;
        MenuIsOpen = false;
        gameObject.SetActive(false);

        foreach (var icon in tagIcons) {
            tagDictionary.Add(icon.tag, icon);
        }
        
        base.Awake();

        // Default verbs per tag, used when the target has no RolloverText of its own. The Japanese
        // forms are written after the object name, the others before it.
        if ( LanguageManager.Localization == LocalizationCode.JP ) {
            this.tagStrings.Add("look", "を見る");
            this.tagStrings.Add("use", "を使う");
            this.tagStrings.Add("talk", "に話しかける");
            this.tagStrings.Add("item", "にアイテムを使う");
        }
        else {
            this.tagStrings.Add("look", "Look at");
            this.tagStrings.Add("use", "Use");
            this.tagStrings.Add("talk", "Talk to");
            this.tagStrings.Add("item", "Use an item on");
        }
    }
    
    /// <summary>
    /// Builds and opens the menu for one target. Only tags the target can act on get an icon; the
    /// rest leave their slots hidden.
    /// </summary>
    public void Launch (SetTag _target, string[] tags, bool _dpad = false) {
        this.dpad = _dpad;
        this.mouseOverItem = false;

        this.menuItems.Clear();
        this.menuItems = new List<SetMenuItem>();
        
        this.gameObject.SetActive(true);
        MenuIsOpen = true;

        targetObject = _target;
        
		// Mouse mode places the menu at the cursor's world point plus the target's mouse offset.
		// D-pad mode uses the centre of the target's collider plus interactionMenuOffset. Both
		// cast to int to land on whole units.
		if (!dpad) {
            var mouseCoords = Camera.main.ScreenToWorldPoint (InputManager.Instance.MouseInputPosition + new Vector3 (InputManager.Instance.VirtualMousePosition.y, 
                InputManager.Instance.VirtualMousePosition.x));
            this.transform.position = new Vector3 ((int)(mouseCoords.x + targetObject.interactionMenuMouseOffset.x), 
                (int)(mouseCoords.y + targetObject.interactionMenuMouseOffset.y), this.transform.position.z);
        }
        else {
            var objectCoords = _target.GetComponent<CursorCollider>().Center;
            this.transform.position = new Vector3((int)(objectCoords.x + _target.interactionMenuOffset.x), 
                (int)(objectCoords.y + _target.interactionMenuOffset.y), this.transform.position.z);
        }
        
        // Pushes the menu back inside activeRegion. With region width 320, x = 10 moves right by
        // 20 to 30 and x = 300 moves left by 10 to 290; y = 10 moves up by 14 to 24, and the top
        // edge is kept 24 below the region's height.
        if (activeRegion != null) {
            var span = this.transform.position - activeRegion.transform.position;
            float horiz = 0, vert = 0;

            if (span.x < 30) horiz = 30 - span.x;
            if (span.x > activeRegion.size.x - 30) horiz = activeRegion.size.x - 30 - span.x;
            if (span.y < 30) vert = 24 - span.y;
            if (span.y > activeRegion.size.y - 24) vert = activeRegion.size.y - 24 - span.y;

            transform.position += new Vector3(horiz, vert, 0);
        }
        
        transform.localPosition = Utils.SnapToInt(transform.localPosition);

        // All icons are hidden first so slots from a previous launch don't linger.
        foreach (GameObject obj in this.interactionSprites) {
            obj.SetActive(false);
        }
        
        this.tagIconForObject.Clear();
        
        for (var index = 0; index < tags.Length; index++) {
            var tag = tags[index];
            
            var contains = _target.ActionList.ContainsKey(tag);
            
            // "item" is offered when the target has any action key for which
            // InventoryMenu.HasInventoryForAction returns true, not only a key named "item".
            if (tag.Equals("item")) {
                foreach (var actionKey in _target.ActionList.Keys) {
                    if (InventoryMenu.HasInventoryForAction(actionKey)) {
                        contains = true;
                        break;
                    }
                }
            }
            
            if (contains) {
                var sprite = this.interactionSprites[index];
                sprite.SetActive(true);
                sprite.GetComponent<Collider2D>().enabled = true;
                // Throws KeyNotFoundException for a tag missing from tagIcons.
                var tagIcon = this.tagDictionary[tag];
                sprite.GetComponent<RagePixelSprite>().PlayNamedAnimation(tagIcon.staticAnim);
                
                var item = new SetMenuItem();
                item.item = sprite;
                
                this.tagIconForObject.Add(item.item, tagIcon);
                sprite.GetComponent<BoxCollider2D>().size = tagIcon.colliderSize;
                
                // create the input object too
                // Inspectable
                CursorCollider col = sprite.GetComponent<CursorCollider>();
                if (col == null) {                    
                    col = sprite.AddComponent<CursorCollider>();
                    col.Colliders.Add(sprite.GetComponent<BoxCollider2D>());
                }
                // Icons act on mouse release, which is why GetInputFlags adds RELEASE.
                col.TriggerOnRelease = true;
                // Entering an icon selects it, unless the current selection has a lower z and the
                // cursor is still over it, in which case the current one is kept.
                col.OnMouseEnter = delegate(GameObject enteredObject) {
                    if (this.Enabled) {
                        foreach (SetMenuItem i in this.menuItems) {
                            if (i.item == enteredObject) {
                                if (selected != null && i != null) {
                                    if (selected.item.transform.position.z < i.item.transform.position.z && selected.item.GetComponent<CursorCollider>().HasMouseOver()) {
                                        break;
                                    }
                                }
                                selected = i;
                                this.mouseOverItem = true;
                                HighlightSelection(true);
                                break;
                            }
                        }
                    }
                };
                
                // Leaving the selected icon returns it to its idle animation, then passes
                // selection to any icon still under the cursor, or clears mouseOverItem if there
                // is none.
                col.OnMouseExit = delegate(GameObject exitedObject) {
                    if (selected != null) {
                        selected.triggered = false;
                        if (selected.item == exitedObject && this.Enabled) {
                            selected.item.GetComponent<RagePixelSprite>().PlayNamedAnimation(this.tagIconForObject[selected.item].staticAnim);
                            
                            selected = null;
                            this.mouseOverItem = false;
                            
                            foreach (SpriteHighlight h in this.highlights) {
                                h.Clear();
                            }
                            
                            // go through the coll dictionary looking for the highest priority col and select it
                            float nearestZ = float.MaxValue;
                            foreach (SetMenuItem i in this.menuItems) {        
                                if (i.item.GetComponent<CursorCollider>() && i.item.GetComponent<CursorCollider>().HasMouseOver()) {
                                    if (nearestZ > i.item.transform.localPosition.z) {
                                        nearestZ = i.item.transform.localPosition.z;
                                        this.selected = i;
                                        this.mouseOverItem = true;
                                    }
                                }
                            }
                            
                            if (selected != null) {
                                this.HighlightSelection(true);
                            }
                        }
                    }
                };
                
                // A click counts only on the selected icon, and only if it has not triggered yet
                // or the dialog typewriter is missing or idle with empty text.
                col.OnMouseClick = delegate(GameObject clickedObject) {
                    if (selected != null && clickedObject == selected.item && this.Enabled) {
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
        
        // set up the menu items
        foreach (SetMenuItem item in this.menuItems) {
            var itemTag = item.item.GetComponent<SetTag>();
            
            // The first listed tag that resolves to an open icon becomes the link. With
            // noLinkIfBlank set, tags that don't resolve set the link to null while the search
            // goes on.
            foreach (var tag in itemTag.manualMenu.up) {
                var linkItem = MenuItemFromTag(tag);
                
                if (linkItem != null || itemTag.manualMenu.noLinkIfBlank) {
                    var setMenuItem = MenuItemFromTag(tag);
                    
                    if (setMenuItem != null || itemTag.manualMenu.noLinkIfBlank) {
                        item.up = setMenuItem;
                        if (setMenuItem != null) break;
                    }
                }
            }
            
            foreach (var tag in itemTag.manualMenu.down) {
                var linkItem = MenuItemFromTag(tag);
                
                if (linkItem != null || itemTag.manualMenu.noLinkIfBlank) {                    
                    var setMenuItem = MenuItemFromTag(tag);
                    
                    if (setMenuItem != null || itemTag.manualMenu.noLinkIfBlank) {
                        item.down = setMenuItem;
                        if (setMenuItem != null) break;
                    }
                }
            }
            
            foreach (var tag in itemTag.manualMenu.left) {
                var linkItem = MenuItemFromTag(tag);
                
                if (linkItem != null || itemTag.manualMenu.noLinkIfBlank) {                                        
                    var setMenuItem = MenuItemFromTag(tag);
                    
                    if (setMenuItem != null || itemTag.manualMenu.noLinkIfBlank) {
                        item.left = setMenuItem;
                        if (setMenuItem != null) break;
                    }
                }
            }
            
            foreach (var tag in itemTag.manualMenu.right) {
                var linkItem = MenuItemFromTag(tag);
                
                if (linkItem != null || itemTag.manualMenu.noLinkIfBlank) {                    
                    var setMenuItem = MenuItemFromTag(tag);
                    
                    if (setMenuItem != null || itemTag.manualMenu.noLinkIfBlank) {
                        item.right = setMenuItem;
                        if (setMenuItem != null) break;
                    }
                }
            }
                        
            // Text of the form "U: name, D: name, L: name, R: name, ", with a space where there is
            // no link.
            item.neighbors = "U: " + (item.up == null ? " " : item.up.item.name) + ", D: " + (item.down == null ? " " : item.down.item.name) 
                                     + ", L: " + (item.left == null ? " " : item.left.item.name) + ", R: " + (item.right == null ? " " : item.right.item.name) + ", ";
        }
        
        // When no action is available, nothing is selected or pushed.
        if (this.menuItems.Count == 0) return;
        
        // The first icon is always selected, but it is only highlighted at once in d-pad mode;
        // mouse mode waits for hover.
        this.Selected = this.menuItems[0];
        if (dpad) this.HighlightSelection(true);

        MenuManager.PushMenuNextFrame(this);
        
        // stop the input from blocking
        InputManager.Blocked = false;
    }

    /// <summary>
    /// Reports the chosen action's tag; onSelect needs selected to be set.
    /// </summary>
    public override void TriggerSelected (){
        if (onSelect != null) {
            onSelect(this.tagIconForObject[selected.item].tag);
        }
    }
    
    /// <summary>
    /// Asks for RELEASE events on top of the base flags so both icon releases and outside releases
    /// reach HandleInput.
    /// </summary>
    public override int GetInputFlags() {
        return (int)InputFlag.RELEASE | base.GetInputFlags(); 
    }
    
    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this is (tap, release or drag end, not over an
    /// icon, not SELECT) or any back input. Either calls onExited, which must be assigned. Base
    /// handling still runs afterwards.
    /// </summary>
    public override void HandleInput(InputEvent inputEvent) {
        if (!Enabled || !takeInput) return;
        
        if ((inputEvent.HasFlag(InputFlag.TAP) || inputEvent.HasFlag(InputFlag.RELEASE) || inputEvent.HasFlag(InputFlag.DRAG_END)) 
            && !mouseOverItem && !inputEvent.HasFlag(InputFlag.SELECT) || inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB)) {            
            onExited();
       } 
        
        base.HandleInput(inputEvent);
    }
    
    /// <summary>
    /// Prints the rollover in grey through the dialog system, only when the typewriter allows
    /// rollovers.
    /// </summary>
    protected override void SetRollover(string item) {
        if (DialogManager.Instance.dialogTypewriter.CanDisplayRollover()) {
            DialogManager.Instance.PrintText("<color=128,128,128><cap>" + item + "</color>");
        }
    }
    
    /// <summary>
    /// Swaps the previous icon to its idle animation and the new one to its active animation, then
    /// builds the rollover line.
    /// </summary>
    public override void HighlightSelection(bool playSound) {
        // handle un-highlighting the last item
        if (lastSelected != null && lastSelected.item != null && this.tagIconForObject.ContainsKey(lastSelected.item)) {
            lastSelected.item.GetComponent<RagePixelSprite>().PlayNamedAnimation(this.tagIconForObject[lastSelected.item].staticAnim);
        }
        
        // handle highlighting the current selection
        if (selected != null && this.tagIconForObject.ContainsKey(selected.item)) {
            selected.item.GetComponent<RagePixelSprite>().PlayNamedAnimation(this.tagIconForObject[selected.item].activeAnim);
            var target = this.targetObject;
            
            string verb = string.Empty;
            // A verb from the target's RolloverText overrides the default, e.g. "look" with no
            // override and descriptive name "door" gives "Look at door".
            var tag = this.tagIconForObject[selected.item].tag;
            if (target.RolloverText.ContainsKey(tag)) {
                verb = target.RolloverText[tag];
            } else {
                verb = tagStrings[tag];
            }
            
            // The name falls back to the target's GameObject name when descriptiveName is empty.
            if ( LanguageManager.Localization == LocalizationCode.JP ) {
                SetRollover((!string.IsNullOrEmpty(target.descriptiveName) ? target.descriptiveName : this.targetObject.gameObject.name) + string.Empty + verb);
            } else {
                SetRollover(verb + " " + (!string.IsNullOrEmpty(target.descriptiveName) ? target.descriptiveName : this.targetObject.gameObject.name));
            }
        }
        
        this.lastSelected = this.selected;
        
        base.HighlightSelection(playSound);
    }
    
    /// <summary>
    /// Ends the menu: disables icon colliders so stale clicks can't select, clears items, removes
    /// it from the menu stack through MenuManager.PopMenuIf and hides it.
    /// </summary>
    public void Complete() {
        foreach (var obj in this.interactionSprites) {
            obj.GetComponent<Collider2D>().enabled = false;
        }
        
        this.menuItems.Clear();
        
        MenuManager.PopMenuIf(this);
        
        this.gameObject.SetActive(false);
        MenuIsOpen = false;
    }
}
