/*
 * Keeps every registered menu in a list and by GameObject name, plus a stack whose top is the menu
 * that should be enabled. Menus register themselves in Awake. Pushing disables every registered
 * menu, enables the target and moves it to the top, calling OnPop on the old top and OnPush on the
 * new one. Popping disables the top and re-enables the menu below. The public entry points are
 * static and reach the state through Instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuManager : Manager {
    protected List<Menu> menus;
    protected Stack<Menu> activeMenus; // stack of menus, only the menu at the top should be active
    protected Dictionary<string, Menu> menusByName;

    private static MenuManager instance;

    public string activeMenu;
    public string fullStack;
    public string allMenus;

    protected override void Init() {
        menus = new List<Menu>();
        activeMenus = new Stack<Menu>();
        menusByName = new Dictionary<string, Menu>();
    }

    public static MenuManager Instance {
        get {
            return GetInstance<MenuManager>(ref instance);
        }
        private set {
        }
    }
    
    /// <summary>
    /// A later menu with the same GameObject name replaces the earlier one in the name lookup,
    /// while both stay in the list.
    /// </summary>
    public static void RegisterMenu(Menu menu) {
        if (ShuttingDown) {
            return;
        }

        Instance.menus.Add(menu);
        if (Instance.menusByName.ContainsKey(menu.gameObject.name)) {
            Instance.menusByName[menu.gameObject.name] = menu; 
        }
        else {
            Instance.menusByName.Add(menu.gameObject.name, menu);
        }
        menu.registeredAsMenu = true;
        menu.Enabled = false;
    }

    /// <summary>
    /// Walks backwards so removals do not skip entries; the bounds check covers the list shrinking
    /// by more than one in a step.
    /// </summary>
    public static void ClearMenus() {
        for (int i = Instance.menus.Count - 1; i >= 0; i--) {
            if (i < Instance.menus.Count) {
                UnregisterMenu(Instance.menus[i]);
            }
        }
    }

    /// <summary>
    /// An active menu is popped first so the one below takes over; every remaining menu then drops
    /// its links to it.
    /// </summary>
    public static void UnregisterMenu(Menu menu) {
        if (ShuttingDown) {
            return;
        }

        if (Instance.menus.Contains(menu)) {
            if (menu == MenuManager.ActiveMenu()) {
                PopMenu();
            }
            
            Instance.menus.Remove(menu);
            
            foreach (Menu m in Instance.menus) {
                m.UnlinkMenu(menu);
            }
            Instance.menusByName.Remove(menu.gameObject.name);
        }
    }

    public static void PushMenu(Menu menu) {
        if (ShuttingDown) {
            return;
        }

        // Unregistered menus are ignored, apart from the UpdateActiveMenus call.
        if (Instance.menus.Contains(menu)) {
            Instance.DeactivateMenus();
            menu.Enabled = true;
            if (Instance.activeMenus.Count != 0) {
                Instance.activeMenus.Peek().OnPop();

                if (Instance.activeMenus.Peek() == menu) {
                    Instance.activeMenus.Pop();
                }
            }

            // Moves a menu already deeper in the stack to the top while keeping the others in
            // order: with A, B, C (C on top), pushing A leaves B, C, A.
            if (Instance.activeMenus.Contains(menu)) {
                Stack<Menu> toPush = new Stack<Menu>();
                while (ActiveMenu() != menu) {
                    toPush.Push(Instance.activeMenus.Pop());
                }
                Instance.activeMenus.Pop();

                while (toPush.Count > 0) {
                    Instance.activeMenus.Push(toPush.Pop());
                }
            }
            
            menu.OnPush();
            Instance.activeMenus.Push(menu);
        }
        Instance.UpdateActiveMenus();
    }

    /// <summary>
    /// Uses the static field directly, so the manager must already exist. The push runs after the
    /// current frame ends and is dropped if the menu was destroyed in the meantime.
    /// </summary>
    public static void PushMenuNextFrame(Menu menu) {
        instance.StartCoroutine(PushMenuRoutine(menu));
    }

    protected static IEnumerator PushMenuRoutine(Menu menu) {
        yield return new WaitForEndOfFrame();
        if (menu != null) {
            PushMenu(menu);
        }
    }

    public static void PopMenu() {
        if (Instance.activeMenus.Count == 0 || ShuttingDown) {
            return;
        }

        Menu toReturn = ActiveMenu();

        Instance.activeMenus.Peek().OnPop();
        Instance.activeMenus.Pop().Enabled = false;
        // Drops further copies of the popped menu and destroyed entries, so the next top is a
        // different live menu.
        while (Instance.activeMenus.Count != 0 && (Instance.activeMenus.Peek() == toReturn || Instance.activeMenus.Peek() == null)) {
            Instance.activeMenus.Pop();
        }

        if (Instance.activeMenus.Count != 0) {
            Instance.activeMenus.Peek().Enabled = true;
            Instance.activeMenus.Peek().OnPush();
        }
    }

    /// <summary>
    /// A menu that is not on top is only disabled, and the stack is left unchanged.
    /// </summary>
    public static void PopMenuIf(Menu menu) {
        if (Instance.activeMenus != null && Instance.activeMenus.Count != 0) {
            if (Instance.activeMenus.Peek() == menu) {
                PopMenu();
                return;
            }
        }

        menu.Enabled = false;
    }

    public static Menu ActiveMenu() {
        if (Instance.activeMenus.Count != 0) {
            return Instance.activeMenus.Peek();
        }

        return null; 
    }

    /// <summary>
    /// Pops until the top is non-null, registered and enabled, then calls its OnPush; afterwards
    /// removes destroyed menus from the list.
    /// </summary>
    private void UpdateActiveMenus() {
        if (activeMenus == null || activeMenus.Count == 0) {
            return;
        }
        
        Menu activeMenu = activeMenus.Peek();

        if (null != activeMenu && menus.Contains(activeMenu) && activeMenu.Enabled) {
           return;
        }
        
        while (activeMenus.Count > 0) { 
            if (null == activeMenu || !menus.Contains(activeMenu) || !activeMenu.Enabled) {
                PopMenu();
                if (activeMenus.Count != 0) {
                    activeMenu = activeMenus.Peek();
                }
            }
            else {
                activeMenu.OnPush();
                break;
            }
        }

        for (int i = 0; i < menus.Count; i++) {
            if (menus[i] == null) {
                menus.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Unlike PushMenu, this calls no OnPop or OnPush and leaves any earlier stack entry for the
    /// same menu in place.
    /// </summary>
    public static void GoToMenu(Menu menu) {
        if (ShuttingDown) {
            return;
        }

		if (Instance.menus.Contains(menu)) {
			Instance.UpdateActiveMenus();
			Instance.DeactivateMenus();
			menu.Enabled = true;
			Instance.activeMenus.Push(menu);
		}
    }

    public static Menu NameToMenu(string menuName) {
        if (!ShuttingDown && Instance.menusByName.ContainsKey(menuName)) {
            return Instance.menusByName[menuName];
        }

        return null;
    }

    private void DeactivateMenus() {
        foreach (Menu m in menus) { 
            m.Enabled = false;
        }
    }

}
