/*
 * The set's scroll arrows at the edges of the GUI. A set says how far it can scroll each way
 * (setScrollValues tag, through SceneManager.SetScrolling); an arrow shows only while its
 * direction can scroll, and triggering it scrolls the set that far. The arrows are SetTags, so
 * the set menu picks them up like set objects and runs their "scroll" action when chosen;
 * CheckInput does the same for a direction pressed outside the set menu's own moves.
 */
using System.Globalization;
using UnityEngine;

public class NavigationArrows : MonoBehaviour
{
    public SetTag left;
    public SetTag right;
    public SetTag up;
    public SetTag down;

    /// <summary>
    /// Each value is how far the set can scroll that way; 0 hides the arrow. Scrolling left
    /// moves the set right to show what lies left of the view, and so on.
    /// </summary>
    public void SetScrollValues(float left, float right, float up, float down)
    {
        SetArrow(this.left, new Vector2(left, 0));
        SetArrow(this.right, new Vector2(-right, 0));
        SetArrow(this.up, new Vector2(0, -up));
        SetArrow(this.down, new Vector2(0, down));
    }

    void SetArrow(SetTag arrow, Vector2 scroll)
    {
        bool show = scroll.x != 0 || scroll.y != 0;
        arrow.gameObject.SetActive(show);
        if (show)
        {
            // Activating runs the arrow's Awake, so its ActionList exists here.
            arrow.ActionList["scroll"] = new string[] {
                "<scroll x=" + scroll.x.ToString(CultureInfo.InvariantCulture) + " y=" + scroll.y.ToString(CultureInfo.InvariantCulture) + ">"
            };
        }
    }

    /// <summary>
    /// A direction (or a shoulder trigger held left or right) triggers the arrow of that
    /// direction, if it is shown.
    /// </summary>
    public void CheckInput(InputEvent inputEvent)
    {
        SetTag arrow = null;
        if (inputEvent.HasFlag(InputFlag.LEFT) || inputEvent.HasFlag(InputFlag.LEFT_TRIGGER_HOLD))
        {
            arrow = left;
        }
        else if (inputEvent.HasFlag(InputFlag.RIGHT) || inputEvent.HasFlag(InputFlag.RIGHT_TRIGGER_HOLD))
        {
            arrow = right;
        }
        else if (inputEvent.HasFlag(InputFlag.UP))
        {
            arrow = up;
        }
        else if (inputEvent.HasFlag(InputFlag.DOWN))
        {
            arrow = down;
        }

        if (arrow != null && arrow.gameObject.activeInHierarchy)
        {
            arrow.Trigger("scroll");
        }
    }
}
