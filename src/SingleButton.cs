/*
 * Turns a scene object into a menu button that answers both the mouse and the menu input system.
 * Start wires the cursor hover, exit and click callbacks, and HandleInput receives select or tap
 * events when the button is the active menu; both routes end in Trigger. Trigger either runs a
 * linked panel or reads triggerScript as a run of angle-bracket tags, each mapped in BuildTags to
 * a handler method on this class that is called by name. The takeInput flag gates every input
 * route.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class SingleButton : Menu {

    /// <summary>
    /// Tag script such as "&lt;mainMenu&gt;", used only when panel is null; it is parsed again on
    /// every trigger.
    /// </summary>
    public string triggerScript;
    List<Tag> tags;
    
    /// <summary>
    /// When set, pressing runs this panel and triggerScript is ignored.
    /// </summary>
    public Panel panel;
    /// <summary>
    /// Cleared to ignore all mouse and menu input; every callback and HandleInput check it first.
    /// </summary>
    public bool takeInput = true;
    
    void Start() {
        BuildTags();
        // Reuses an existing CursorCollider, or adds one backed by a new BoxCollider2D so the
        // button can be hovered without extra setup.
        CursorCollider collider = gameObject.GetComponent<CursorCollider>();
        if(null == collider) {
            BoxCollider2D box = gameObject.AddComponent<BoxCollider2D>();
            collider = gameObject.AddComponent<CursorCollider>();
            collider.Colliders.Add(box);
        }

        collider.TriggerOnHold = true;
        collider.OnMouseEnter = delegate(GameObject enteredObject) {
            if(takeInput) {
                // A button that is not the active menu still reacts when it has an enabled link,
                // and it is pushed next frame so that later input reaches it.
                if(Enabled || HasEnabledLink()) {
                    if(!Enabled) {
                        MenuManager.PushMenuNextFrame(this);
                    }
                    AudioManager.Instance.PlaySound("EXButtonMouseover", 1f);
                    Highlight();
                }
            }
        };

        collider.OnMouseExit = delegate(GameObject exitedObject) {
            if(!takeInput) return;
            Unhighlight();
        };

        collider.OnMouseClick = delegate(GameObject clickedObject) {
            if(!takeInput) return;
            AudioManager.Instance.PlaySound("EXButtonPress", 1f);
            Trigger();
        };
    }

    /// <summary>
    /// Maps each tag name to a handler method name in this class; handlers are found by name, so
    /// renaming a method such as LoadWarp breaks its tag.
    /// </summary>
    void BuildTags() {
        tags = new List<Tag>();
        tags.Add(new Tag("loadAndPush", "LoadAndPushMenu", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("sendMessage", "SendMessageToTarget", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("remove", "Remove", null, "CheckTagString"));
        tags.Add(new Tag("setMode", "SetMode", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("loadDialog", "LoadDialog", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("loadSet", "LoadSet", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("mainMenu", "GoToMainMenu", null, "CheckTagString"));
        tags.Add(new Tag("splashIntro", "GoToSplashIntro", null, "CheckTagString"));
        tags.Add(new Tag("unpause", "UnPause", null, "CheckTagString"));
        tags.Add(new Tag("deselect", "Deselect", null, "CheckTagString"));
        tags.Add(new Tag("quit", "Quit", null, "CheckTagString"));
        tags.Add(new Tag("unlock", "UnlockGame", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("addInventory" , "AddInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("removeInventory" , "RemoveInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("advanceAct" , "AdvanceAct", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("url" , "URL", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("pause", "Pause", null, "CheckTagString"));
        tags.Add(new Tag("setDrink", "SetDrink", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playAnim", "PlayAnimation", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playMusic", "PlayMusic", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("advanceLanguage" , "AdvanceLanguage", null, "CheckTagString"));
        tags.Add(new Tag("loadEX", "LoadEX", null, "CheckTagString"));
        tags.Add(new Tag("scrollSlotUp", "ScrollSlotUp", null, "CheckTagString"));
        tags.Add(new Tag("scrollSlotDown", "ScrollSlotDown", null, "CheckTagString"));
        tags.Add(new Tag("warpMenu", "LoadWarp", null, "CheckTagString"));

    }

    protected void LoadWarp(TagCheckResult result) {
        SceneManager.Instance.LoadWarp();
    }

    protected void GoToSplashIntro(TagCheckResult result) {
        SceneManager.Instance.FadeToSplashIntro();
    }

    protected void ScrollSlotUp(TagCheckResult result) {
        ScrollSlot(1);
    }

    protected void ScrollSlotDown(TagCheckResult result) {
        ScrollSlot(-1);
    }

    protected void ScrollSlot(int increment) {
        Memory.SaveSlot += increment;
        GameObject.Find("SlotPanelMobile(Clone)").SendMessage("UpdateVariables");
    }

    public override void HandleInput(InputEvent inputEvent) {
        if(!takeInput) {
            return;
        }
        // Select and tap press the button; any other input goes to CheckMenuLinks.
        if(inputEvent.HasFlag(InputFlag.SELECT) || inputEvent.HasFlag(InputFlag.TAP)) {
            Trigger();
        } else {
            CheckMenuLinks(inputEvent);
        }
    }

    public override void OnPop() {
        Unhighlight();
    }

    public override void OnPush() {
        AudioManager.Instance.PlaySound("EXButtonMouseover", 1f);
        Highlight();
    }

    protected virtual void Highlight() {}
    protected virtual void Unhighlight() {}
    protected virtual void Trigger() {
        if(null != panel) {
            panel.Run();
        } else {
            CheckLineAgainstTags(triggerScript);
        }
    }

    /// <summary>
    /// Runs the tags in the line in order: each pass cuts the line so it starts at the next '&lt;',
    /// matches one tag, removes its text and opens or closes it. For example,
    /// "&lt;mainMenu&gt;&lt;quit&gt;" opens mainMenu, then quit, then stops because no '&lt;' is
    /// left. A failed match ends the loop and skips the rest.
    /// </summary>
    void CheckLineAgainstTags(string checkLine) {
        if(null != checkLine && checkLine.IndexOf('<') != -1) {
            do {
                int currentIndex = 0;
                checkLine = checkLine.FastSubstring(checkLine.IndexOf('<'));
                TagCheckResult result;
                if(Tag.CheckTags(tags, ref currentIndex, checkLine, out result)) {
                    // Replace removes every copy of the matched text, so an identical tag repeated
                    // later in the line runs only once.
                    checkLine = checkLine.Replace(result.TagString, string.Empty);
                    switch(result.Response) {
                        case TagResponse.VALID:
                            // Handlers are protected instance methods, hence the NonPublic binding
                            // flags.
                            result.CheckedTag.Open(this, result, BindingFlags.Instance | BindingFlags.NonPublic);
                            break;
                        case TagResponse.VALID_END:
                            result.CheckedTag.Close(this, BindingFlags.Instance | BindingFlags.NonPublic);
                            break;
                    }
                }  else {
                    checkLine = null;
                }
            } while(checkLine != null && checkLine.IndexOf('<') != -1);
        }
    }

    protected void LoadEX(TagCheckResult result) {
        if(Memory.HasSave(SaveFormat.EX_MEMORY_NAME)) {
            // Stops further input before the saved EX game loads, so repeated presses cannot start
            // a second load.
            takeInput = false;
            SceneManager.Instance.LoadGame(SaveSlotType.EX, -1, null, null);
        } else {
            SceneManager.Instance.StartEX();
        }
    }
}
