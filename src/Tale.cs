using System.Collections.Generic;

/// <summary>
///     The class that represents a jtale file. (this is very similar to a
///     Twine Story Dump except it is stored in one file.)
///     This object will keep a dictionary of it's passages.
/// </summary>
public class Tale
{
    private string _raw;

    public Dictionary<string, Passage> PassageDict = new Dictionary<string, Passage>();

    // Turn the fulltext into this object.
    public static Tale ParseTaleFile(string fullText)
    {
        bool unused = false;
        return ParseTaleFile(fullText, ref unused);
    }

    public static Tale ParseTaleFile(string fullText, ref bool isFinishedParsing)
    {
        Tale pTale = new Tale();

        pTale.ParseTaleInternal(fullText, ref isFinishedParsing);
        return pTale;
    }

    private void ParseTaleInternal(string fullText, ref bool isFinishedParsing)
    {
        _raw = fullText;

        // Split by twine's symbol for new passage ("::")
        string[] splits = new[] {":: "};
        string[] passageArray = Utils.FastSubstring(fullText, fullText.IndexOf("::"), -1).Split(splits,
            System.StringSplitOptions.RemoveEmptyEntries);

        // On each split, parse that passage.
        for (int i = 0; i < passageArray.Length; i++)
        {
            int pivot = passageArray[i].IndexOf('\n');
            string name = Utils.FastSubstring(passageArray[i], 0, pivot).Trim();
            string code = Utils.FastSubstring(passageArray[i], pivot + 1, -1);
            Passage p = Passage.CreatePassage(name, code);
            if (!PassageDict.ContainsKey(p.Name)) PassageDict.Add(p.Name, p);
        }

        isFinishedParsing = true;
    }

    public void Refresh()
    {
        PassageDict.Clear();
        PassageDict = ParseTaleFile(_raw).PassageDict;
    }

    public Passage GetPassageNamed(string pname)
    {
        return PassageDict[pname];
    }

    public bool HasPassage(string passage)
    {
        return PassageDict.ContainsKey(passage);
    }

    public TalePointer CreatePointer(string node = "Root")
    {
        return new TalePointer(this, node);
    }
}
