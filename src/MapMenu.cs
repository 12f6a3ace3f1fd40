/*
 * Sits on the root of the overworld map view (Resources OverworldMap / JPOverworldMap). Each
 * destination is a child object named after its set, with a MapMarker holding the name shown on
 * the map; SceneManager.BuildSetLists has already hidden the ones the story has not opened yet
 * (their SetOnConditional components). BuildMap turns the visible markers into the lines of the
 * map's TextMenu, one per destination, whose loadSet tag travels to that set when chosen.
 */
using System.Text;
using UnityEngine;

public class MapMenu : MonoBehaviour
{
    public TextMenu menu;

    /// <summary>
    /// Lists every active marker under the map as a destination. With push, the menu is pushed so
    /// it takes input at once.
    /// </summary>
    public void BuildMap(bool push)
    {
        var lines = new StringBuilder();
        foreach (MapMarker marker in GetComponentsInChildren<MapMarker>())
        {
            if (lines.Length > 0)
            {
                lines.Append('\n');
            }
            lines.Append(marker.displayName + "<loadSet path=\"" + marker.gameObject.name + "\">");
        }

        menu.SetMenuText(lines.ToString());

        if (push)
        {
            MenuManager.PushMenu(menu);
        }
    }
}
