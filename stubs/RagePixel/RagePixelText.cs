// Stand-in for the RagePixel plug-in's text renderer (with the project's tag handlers): parses and lays out the text, keeps its tint and click areas; draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class RagePixelText : MonoBehaviour
{
    public enum BlinkStyle
    {
        // One character of blinkString at a time, each shown for blinkRate seconds.
        cycle
    }

    // A clickable span of the text: a child object named after the click tag's name, with a CursorCollider over the span.
    public class TextCollider
    {
        public CursorCollider cursorCollider;
        internal string name;
        internal bool dict;
        internal int start;
        internal int end;
    }

    // The text tags this renderer handles; any other tag is skipped.
    static readonly List<Tag> tags = new List<Tag>
    {
        new Tag("color", "AddColor", "PopColor", "CheckTagStringWithParameters"),
        new Tag("kerning", "AddKerning", "PopKerning", "CheckTagStringWithParameters"),
        new Tag("click", "AddTextCollider", "EndTextCollider", "CheckTagStringWithParameters"),
        new Tag("lightbar", "SetLightbarColor", "RevertLightbarColor", "CheckTagStringWithParameters"),
        new Tag("split", "Split", null, "CheckTagString"),
    };

    public string text = "";
    public RagePixelSpriteSheet spriteSheet = new RagePixelSpriteSheet();
    public Color tintColor = Color.white;
    // Extra pixels after each character.
    public int textKerning;
    // Pixels from one line to the next.
    public int textLeading = 10;
    // Words wrap to a new line past this width in pixels; 0: no wrapping.
    public int maxWidth;
    public string blinkString = "";
    public float blinkRate = 0.5f;
    public bool blinkOnNextLine = true;
    public BlinkStyle blinkStyle;
    public bool meshIsDirty;

    public List<TextCollider> textColliders = new List<TextCollider>();
    public Dictionary<string, TextCollider> TextColliderDictionary = new Dictionary<string, TextCollider>();

    // What the last refresh shows: the characters without tags.
    public string displayText = "";

    StringBuilder shown;
    readonly List<int> shownKerning = new List<int>();
    readonly List<int> kernings = new List<int>();
    readonly List<TextCollider> openColliders = new List<TextCollider>();
    List<TextCollider> oldColliders = new List<TextCollider>();

    public string Text
    {
        get { return text; }
        set { SetText(value); }
    }

    void Awake()
    {
        // Colliders listed by the object this one was copied from are not this one's.
        textColliders = new List<TextCollider>();
        TextColliderDictionary = new Dictionary<string, TextCollider>();
        refreshMesh(true);
    }

    public void SetText(string newText)
    {
        text = newText ?? "";
        meshIsDirty = true;
        refreshMesh(false);
    }

    public void SetTintColor(Color color)
    {
        tintColor = color;
    }

    // Parses the text's tags and lays it out; without force, only when the mesh is dirty.
    public void refreshMesh(bool force)
    {
        if (!force && !meshIsDirty)
        {
            return;
        }
        meshIsDirty = false;
        shown = new StringBuilder();
        shownKerning.Clear();
        kernings.Clear();
        openColliders.Clear();
        oldColliders = textColliders;
        textColliders = new List<TextCollider>();
        TextColliderDictionary = new Dictionary<string, TextCollider>();

        for (int i = 0; i < text.Length; i++)
        {
            TagCheckResult result;
            if (text[i] == '<' && Tag.CheckTags(tags, ref i, text, out result))
            {
                if (result.Response == TagResponse.VALID)
                {
                    result.CheckedTag.Open(this, result);
                }
                else if (result.Response == TagResponse.VALID_END)
                {
                    result.CheckedTag.Close(this);
                }
                continue;
            }
            shown.Append(text[i]);
            shownKerning.Add(kernings.Count > 0 ? kernings[kernings.Count - 1] : textKerning);
        }
        while (openColliders.Count > 0)
        {
            EndTextCollider();
        }
        foreach (TextCollider old in oldColliders)
        {
            if (!textColliders.Contains(old) && old.cursorCollider != null)
            {
                Destroy(old.cursorCollider.gameObject);
            }
        }
        displayText = shown.ToString();
        Layout();
    }

    // Places every character (top-left of the text at the object's position, lines going down), sizes the
    // renderer's bounds and each click area's box.
    void Layout()
    {
        int count = displayText.Length;
        int[] left = new int[count];
        int[] line = new int[count];
        int x = 0;
        int row = 0;
        int width = 0;
        for (int i = 0; i < count; i++)
        {
            char c = displayText[i];
            left[i] = x;
            line[i] = row;
            if (c == '\n')
            {
                x = 0;
                row++;
                continue;
            }
            if (maxWidth > 0 && x > 0 && c != ' ' && displayText[i - 1] == ' ')
            {
                int wordWidth = 0;
                for (int j = i; j < count && displayText[j] != ' ' && displayText[j] != '\n'; j++)
                {
                    wordWidth += Advance(j);
                }
                if (x + wordWidth > maxWidth)
                {
                    x = 0;
                    row++;
                    left[i] = x;
                    line[i] = row;
                }
            }
            x += Advance(i);
            width = Math.Max(width, x);
        }
        int height = count == 0 ? 0 : (row + 1) * textLeading;
        GetComponent<Renderer>().localBounds = new Bounds(new Vector3(width * 0.5f, -height * 0.5f, 0f), new Vector3(width, height, 0f));

        foreach (TextCollider collider in textColliders)
        {
            int xMin = int.MaxValue, xMax = 0, lineMin = int.MaxValue, lineMax = 0;
            for (int i = collider.start; i < collider.end; i++)
            {
                if (displayText[i] != '\n')
                {
                    xMin = Math.Min(xMin, left[i]);
                    xMax = Math.Max(xMax, left[i] + spriteSheet.GetWidthOfChar(displayText[i]));
                    lineMin = Math.Min(lineMin, line[i]);
                    lineMax = Math.Max(lineMax, line[i]);
                }
            }
            if (xMin == int.MaxValue)
            {
                xMin = xMax = lineMin = lineMax = 0;
            }
            BoxCollider2D box = collider.cursorCollider.GetComponent<BoxCollider2D>();
            box.size = new Vector2(xMax - xMin, (lineMax - lineMin + 1) * textLeading);
            box.offset = new Vector2((xMin + xMax) * 0.5f, -(lineMin + lineMax + 1) * textLeading * 0.5f);
        }
    }

    int Advance(int index)
    {
        return spriteSheet.GetWidthOfChar(displayText[index]) + shownKerning[index];
    }

    // <color=r,g,b[,a]>: the colour of the text up to </color> (the stand-in draws nothing, so keeps no colour).
    public void AddColor(TagCheckResult result)
    {
    }

    public void PopColor()
    {
    }

    // <kerning=n>: n extra pixels after each character until </kerning>.
    public void AddKerning(TagCheckResult result)
    {
        kernings.Add(int.Parse(result.CheckedTag.GetSingleParameterFromTag(result.TagString)[0], CultureInfo.InvariantCulture));
    }

    public void PopKerning()
    {
        if (kernings.Count > 0)
        {
            kernings.RemoveAt(kernings.Count - 1);
        }
    }

    // <click=name> or <click=name,dict>: the text up to </click> gets a click area. A dict area is also listed in
    // TextColliderDictionary and is made a child of the last plain click area (the menu line it belongs to).
    public void AddTextCollider(TagCheckResult result)
    {
        string[] values = result.CheckedTag.GetSingleParameterFromTag(result.TagString);
        string name = values[0];
        bool dict = values.Length > 1 && values[1].Trim() == "dict";
        TextCollider collider = oldColliders.Find(old => old.name == name && old.dict == dict && old.cursorCollider != null && !textColliders.Contains(old));
        if (collider == null)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<BoxCollider2D>();
            CursorCollider cursorCollider = go.AddComponent<CursorCollider>();
            cursorCollider.Colliders.Add(go.GetComponent<BoxCollider2D>());
            collider = new TextCollider { cursorCollider = cursorCollider, name = name, dict = dict };
        }
        TextCollider line = dict ? textColliders.FindLast(c => !c.dict) : null;
        collider.cursorCollider.transform.parent = line != null ? line.cursorCollider.transform : transform;
        collider.cursorCollider.transform.localPosition = Vector3.zero;
        collider.start = shown.Length;
        collider.end = shown.Length;
        textColliders.Add(collider);
        if (dict)
        {
            TextColliderDictionary[name] = collider;
        }
        openColliders.Add(collider);
    }

    public void EndTextCollider()
    {
        if (openColliders.Count > 0)
        {
            openColliders[openColliders.Count - 1].end = shown.Length;
            openColliders.RemoveAt(openColliders.Count - 1);
        }
    }

    // <split>: the text's mesh starts a new part here (the stand-in keeps the text whole).
    public void Split(TagCheckResult result)
    {
    }

    // <lightbar=r,g,b>: the controller's light bar colour until </lightbar> (the stand-in has no light bar).
    public void SetLightbarColor(TagCheckResult result)
    {
    }

    public void RevertLightbarColor(TagCheckResult result)
    {
    }
}
