/*
 * Toggleable glyph whose sprite tint shows its active state, with one color pair for normal
 * display and another for highlighted display.
 */
using UnityEngine;

public class Glyph : MonoBehaviour
{
    public RagePixelSprite sprite;
    public bool isActive;
    public bool lockActive;
    public Color activeColor;
    public Color inactiveColor;
    public Color activeHighlightColor;
    public Color inactiveHighlightColor;

    public void ToggleSelection()
    {
        // With lockActive set the result is always true, so a locked glyph cannot be toggled off.
        isActive = !isActive || lockActive;
        Highlight();
    }

    public void Highlight()
    {
        sprite.SetTintColor(isActive ? activeColor : inactiveColor);
    }

    public void HighlightSelection()
    {
        sprite.SetTintColor(isActive ? activeHighlightColor : inactiveHighlightColor);
    }
}
