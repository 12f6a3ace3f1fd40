/*
 * The in-game GUI's parts, wired by the GUI prefab (GUIs/DefaultGUILeft and the like).
 * SceneManager reads them when a set loads: the offset at which the set sits beside the GUI,
 * the doors that close over the set, the scroll arrows, the dialog and side menus, the profile
 * box, the keyboards, the sidebar, the inventory and the region in which set objects count as
 * visible.
 */
using UnityEngine;

public class GUIObjects : MonoBehaviour
{
    /// <summary>Where the set's origin sits inside the GUI; sets and widgets are placed from it.</summary>
    public Vector2 offset;
    public DoorWidget doors;
    public NavigationArrows navigation;
    /// <summary>The arrows the set menu adds to its items while they are shown.</summary>
    public SetTag[] arrows;
    public TextMenu dialogMenu;
    public TextMenu textMenu;
    public ProfileBox profileBox;
    public KeyboardMenu keyboard;
    public BetterKeyboardMenu JPKeyboard;
    public Sidebar sidebar;
    public InventoryPopup inventoryPopup;
    public InventoryMenu inventoryMenu;
    public BoxCollider2D activeRegion;
}
