/*
 * Holds a literal piece of passage text; each read of nodeText returns it with every // comment
 * removed up to the end of its line.
 */
using System.Text.RegularExpressions;

public class TextScriptNode : IScriptNode
{
    public string NodeTextWithComments;

    public TextScriptNode(string text)
    {
        NodeTextWithComments = text;
    }

    public string PrintNode()
    {
        return "TextNode: " + nodeText;
    }

    public string nodeText
    {
        get
        {
            // clean out all comments just before you send them off.
            string rVal = NodeTextWithComments;
            Regex regex = new Regex(@"//.*");
            MatchCollection matches = regex.Matches(rVal);

            // Removing from the last match back keeps the indexes of earlier matches valid.
            for (int i = matches.Count - 1; i > -1; i--)
                // Remove it from write.
                rVal = rVal.Remove(matches[i].Index, matches[i].Length);
            return rVal;
        }
    }
}
