/*
 * Models one intersection in a grid of stoplights. Setup turns active child sprites named N, S, E,
 * W, NE or SW into open directions, links each to the neighbouring Stoplight field for that name,
 * and tags it with a "chase" action. ToggleDirection flips a direction between open and closed,
 * with a matching tint and animation. GetNextDirection picks an open direction and returns the
 * world position to head for: the next light, or a point off the grid when no neighbour is linked.
 * directionDictionary, keyed by child name, must be filled by Setup before any lookup method is
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Stoplight : MonoBehaviour
{
    /// <summary>
    /// One exit of the intersection: the light it leads to (null for an exit off the grid), its
    /// sprite, its tag, and the unit vector used to compute escape points.
    /// </summary>
    [Serializable]
    public class StoplightDirection
    {
        public Stoplight nextLight;
        public RagePixelSprite spriteLight;
        public SetTag tag;
        public Vector2 direction;
        public bool open = true;
        public StoplightDirection(Stoplight _stoplight, RagePixelSprite _sprite, SetTag _tag, Vector2 _direction)
        {
            nextLight = _stoplight;
            spriteLight = _sprite;
            tag = _tag;
            direction = _direction;
        }
    }
    /// <summary>
    /// Result of GetNextDirection: STANDARD heads to another light, ESCAPE leaves through an
    /// unlinked exit, and TRAPPED means no exit is open.
    /// </summary>
    public enum DestinationState
    {
        STANDARD,
        ESCAPE,
        TRAPPED
    }
    public Stoplight north;
    public Stoplight west;
    public Stoplight south;
    public Stoplight east;
    public Stoplight northeast;
    public Stoplight southwest;
    public Color openColor = Color.white;
    public Color closedColor = Color.red;
    public Color onColor = Color.white;
    public Color offColor = Color.black;

    public string descriptiveName;
    public Vector3 repositionOffset = Vector3.zero;
    public bool canReposition = false;
    public string repositionDirection = string.Empty;

    public List<StoplightDirection> directions;
    public Dictionary<string, StoplightDirection> directionDictionary;

    public void Setup()
    {
        directions = new List<StoplightDirection>();
        directionDictionary = new Dictionary<string, StoplightDirection>();
        foreach (Transform child in transform)
        {
            // Only active children with a sprite become directions; children with other names
            // still get a SetTag added but no direction.
            if (child.gameObject.activeSelf && child.gameObject.GetComponent<RagePixelSprite>() != null)
            {
                SetTag newTag = child.gameObject.AddComponent<SetTag>();
                newTag.ActionList.Add("chase", new[] { string.Empty });
                switch (child.gameObject.name)
                {
                    case "N":
                        directions.Add(new StoplightDirection(north, child.gameObject.GetComponent<RagePixelSprite>(), newTag, Vector2.up));
                        break;
                    case "S":
                        directions.Add(new StoplightDirection(south, child.gameObject.GetComponent<RagePixelSprite>(), newTag, -Vector2.up));
                        break;
                    case "E":
                        directions.Add(new StoplightDirection(east, child.gameObject.GetComponent<RagePixelSprite>(), newTag, Vector2.right));
                        break;
                    case "W":
                        directions.Add(new StoplightDirection(west, child.gameObject.GetComponent<RagePixelSprite>(), newTag, -Vector2.right));
                        break;
                    case "NE":
                        // Diagonals are normalized so every escape target is 50 units away; NE
                        // becomes about (0.707, 0.707).
                        directions.Add(new StoplightDirection(northeast, child.gameObject.GetComponent<RagePixelSprite>(), newTag, (Vector2.up + Vector2.right).normalized));
                        break;
                    case "SW":
                        directions.Add(new StoplightDirection(southwest, child.gameObject.GetComponent<RagePixelSprite>(), newTag, -(Vector2.up + Vector2.right).normalized));
                        break;
                }
            }
        }
        foreach (StoplightDirection direction in directions)
        {
            // Child names are the dictionary keys, so two active children with the same name make
            // Add throw.
            directionDictionary.Add(direction.spriteLight.gameObject.name, direction);
            direction.open = true;
            direction.spriteLight.SetTintColor(openColor);
            direction.spriteLight.PlayNamedAnimation("open");
        }
    }

    /// <summary>
    /// Returns null for any name that Setup did not register.
    /// </summary>
    public SetTag DirectionTagFromDictionary(string name)
    {
        if (directionDictionary.ContainsKey(name))
        {
            return directionDictionary[name].tag;
        }
        return null;
    }

    public void ToggleDirection(string dirName)
    {
        if (directionDictionary.ContainsKey(dirName))
        {
            StoplightDirection direction = directionDictionary[dirName];
            if (direction.open)
            {
                direction.open = false;
                direction.spriteLight.SetTintColor(closedColor);
                direction.spriteLight.PlayNamedAnimation("closed");
            }
            else
            {
                direction.open = true;
                direction.spriteLight.SetTintColor(openColor);
                direction.spriteLight.PlayNamedAnimation("open");
            }
        }
    }

    public List<StoplightDirection> GetOpenDirections()
    {
        List<StoplightDirection> ret = new List<StoplightDirection>();
        foreach (StoplightDirection direction in directions)
        {
            if (direction.open)
            {
                ret.Add(direction);
            }
        }
        return ret;
    }

    /// <summary>
    /// nextLight and state are always overwritten, and the return value is the target position. A
    /// non-empty dirName skips the open check and must be a registered name, because the indexer
    /// throws on a missing key.
    /// </summary>
    public Vector2 GetNextDirection(ref Stoplight nextLight, out DestinationState state, string dirName = "", Stoplight[] avoid = null, bool justEscaped = false)
    {
        nextLight = null;
        state = DestinationState.TRAPPED;
        Vector2 currPos = new Vector2(transform.position.x, transform.position.y);
        StoplightDirection direction = null;
        if (!string.IsNullOrEmpty(dirName))
        {
            direction = directionDictionary[dirName];
        }
        else
        {
            List<StoplightDirection> opens = GetOpenDirections();
            // When no exit is open, the light's own position is returned with state TRAPPED.
            if (opens.Count == 0)
                return currPos;
            foreach (StoplightDirection dir in directions)
            {
                // When avoid is given it must hold at least two entries. Exits toward avoid[1] and
                // avoid[0] are dropped, and right after an escape so is the reposition direction.
                // Each removal happens only while more than one open exit remains, so at least one
                // always survives.
                if (avoid != null)
                {
                    if (justEscaped && opens.Count > 1 && dir.spriteLight.gameObject.name == repositionDirection)
                    {
                        opens.Remove(dir);
                    }
                    if (opens.Count > 1 && dir.nextLight == avoid[1] && opens.Contains(dir))
                    {
                        opens.Remove(dir);
                    }
                    if (opens.Count > 1 && dir.nextLight == avoid[0] && opens.Contains(dir))
                    {
                        opens.Remove(dir);
                    }
                }
            }
            // An open exit with no linked light wins over the random pick; if there are several,
            // the last one in directions order is used.
            foreach (StoplightDirection dir in opens)
            {
                if (dir.nextLight == null)
                {
                    direction = dir;
                }
            }
            if (direction == null)
            {
                // Random choice among the remaining exits: Random.value 0.4567 gives 456, and with
                // three exits 456 % 3 = 0 selects the first.
                direction = opens[(int)(UnityEngine.Random.value * 1000) % opens.Count];
            }
        }
        if (direction.nextLight == null)
        {
            state = DestinationState.ESCAPE;
            // The escape target is 50 units out along the exit vector; from (10, 5) heading W it
            // is (-40, 5).
            return currPos + direction.direction * 50f;
        }
        nextLight = direction.nextLight;
        state = DestinationState.STANDARD;
        return new Vector2(nextLight.transform.position.x, nextLight.transform.position.y);
    }
}
