// Stand-in for the RagePixel plug-in's sprite sheet data: rows (named sprites) with their named animations, and a fixed-width font.
using System;
using System.Collections.Generic;

[Serializable]
public class RagePixelSpriteSheet
{
    // Every printable character of the font is this wide, in pixels.
    public const int CharWidth = 6;

    public List<RagePixelRow> rows = new List<RagePixelRow>();

    public int GetWidthOfChar(char c)
    {
        return c < ' ' ? 0 : CharWidth;
    }

    // The index of the row of that name; a name the sheet lacks gets a new row (the stand-in has no art to check against).
    public int GetRowIndex(string name)
    {
        int index = rows.FindIndex(row => row.name == name);
        if (index == -1)
        {
            rows.Add(new RagePixelRow { name = name });
            index = rows.Count - 1;
        }
        return index;
    }
}

[Serializable]
public class RagePixelRow
{
    public string name = "";
    public List<RagePixelAnimation> animations = new List<RagePixelAnimation>();

    public RagePixelAnimation GetAnimationByName(string name)
    {
        return animations.Find(animation => animation.name == name);
    }
}

[Serializable]
public class RagePixelAnimation
{
    public string name = "";
    public RagePixelSprite.AnimationMode mode;
}
