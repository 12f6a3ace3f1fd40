/*
 * The main menu's and the pause menu's list of options: a TextMenu that is opened once, by
 * SceneManager when the game pauses, or on its first push (pushOnAwake in the main menu).
 * Opening starts from the links set in the prefab, lets others add theirs again through
 * onClearLinkages (the EX button links itself above the main menu), takes the input the next
 * frame and only then accepts input (takeInput) and reports it has run (ran). It also takes BACK,
 * which runs its onExit (the pause menu's <unpause>).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelMenu : TextMenu
{
    public bool ran;
    public bool takeInput;
    public Action onClearLinkages;

    bool running;

    public void Run()
    {
        if (running)
        {
            return;
        }
        running = true;

        Linkages = new List<MenuLink>();
        if (linkedMenus != null)
        {
            Linkages.AddRange(linkedMenus);
        }
        if (onClearLinkages != null)
        {
            onClearLinkages();
        }

        StartCoroutine(Open());
    }

    // Waits a frame so the input that opened the menu is not taken as its first choice.
    IEnumerator Open()
    {
        yield return new WaitForEndOfFrame();
        if (MenuManager.ActiveMenu() != this)
        {
            MenuManager.PushMenu(this);
        }
        ran = true;
        takeInput = true;
    }

    public override void OnPush()
    {
        base.OnPush();
        if (!running)
        {
            Run();
        }
    }

    protected override int InputFlags()
    {
        return base.InputFlags() | (int)InputFlag.BACK | (int)InputFlag.BACK_NO_KB;
    }

    public override void HandleInput(InputEvent inputEvent)
    {
        if (!takeInput)
        {
            return;
        }
        base.HandleInput(inputEvent);
    }
}
