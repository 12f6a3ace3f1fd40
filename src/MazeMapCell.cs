/*
 * One cell of the maze map (the Menus/TunnelMazeCell prefab), set up by MapMazeWidget: a wall object
 * on each side, shown where the maze has no passage, an exit marker shown on the finish cell, and
 * the location sprite, shown on the player's cell and playing the name of the facing direction.
 */
using UnityEngine;

namespace Beta
{
    public class MazeMapCell : MonoBehaviour
    {
        public RagePixelSprite location;    // The player marker; animations NORTH, SOUTH, EAST, WEST
        public GameObject north;            // Wall on each side
        public GameObject south;
        public GameObject east;
        public GameObject west;
        public GameObject exit;             // Finish marker
    }
}
