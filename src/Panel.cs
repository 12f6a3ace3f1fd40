/*
 * A panel of menus opened over another menu, such as the save/load slots (LoadMenu). Run shows
 * it, wires its menus (Trigger) and hands the input to firstMenu; Back (on a keyboard, which
 * has no Back binding, Escape), from any menu inside the panel, closes it and gives the input
 * back to the menu it was opened from, unless canExit is off (LoadMenu turns it off while a
 * save or load is under way). A panel is run by a SingleButton whose panel it is, or opens
 * itself when pushed as a menu (loadAndPush).
 */
using System.Collections;
using UnityEngine;

public class Panel : Menu
{
    /// <summary>The menu inside the panel that takes the input when it opens.</summary>
    public Menu firstMenu;
    public bool canExit = true;

    protected bool running;

    public virtual void Run()
    {
        running = true;
        gameObject.SetActive(true);
        Trigger();
        MenuManager.PushMenuNextFrame(firstMenu);
    }

    /// <summary>
    /// Wires the panel's menus: the links set on the panel itself (to leave it sideways) are
    /// given to firstMenu.
    /// </summary>
    public virtual void Trigger()
    {
        foreach (MenuLink link in Linkages)
        {
            firstMenu.LinkMenu(link.menu, link.inputDirection);
        }
    }

    public override void OnPush()
    {
        if (!running)
        {
            Run();
        }
    }

    // While open, the panel listens for Back whichever of its menus is active.
    public override int GetInputFlags()
    {
        return running ? (int)(InputFlag.BACK | InputFlag.BACK_NO_KB | InputFlag.PAUSE) : 0;
    }

    public override void HandleInput(InputEvent inputEvent)
    {
        if ((inputEvent.HasFlag(InputFlag.BACK) || inputEvent.HasFlag(InputFlag.BACK_NO_KB) || inputEvent.HasFlag(InputFlag.PAUSE)) && canExit && running && Owns(MenuManager.ActiveMenu()))
        {
            StartCoroutine(Close());
        }
    }

    bool Owns(Menu menu)
    {
        return menu != null && menu.gameObject.GetComponentInParent<Panel>() == this;
    }

    // Waits for the end of the frame so the menu underneath does not also take this Back.
    IEnumerator Close()
    {
        yield return new WaitForEndOfFrame();
        while (Owns(MenuManager.ActiveMenu()))
        {
            MenuManager.PopMenu();
        }
        running = false;
        gameObject.SetActive(false);
    }
}
