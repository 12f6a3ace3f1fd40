/// <summary>
///     TalePointer is intended to just traverse a tale object and return passages to
///     be interpreted.
/// </summary>
public class TalePointer
{
    private readonly Tale _theTale;

    private Passage _currentPassage;

    public TalePointer(Tale tl, string node = "Root")
    {
        _theTale = tl;
        _currentPassage = _theTale.GetPassageNamed(node);
    }

    public Passage GetCurrentPassage()
    {
        return _currentPassage;
    }

    public Passage MovePointerTo(string pName)
    {
        _currentPassage = _theTale.GetPassageNamed(pName);
        return _currentPassage;
    }

    public bool ContainsNode(string node)
    {
        return _theTale.PassageDict.ContainsKey(node);
    }
}
