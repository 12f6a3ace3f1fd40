/*
 * Holds one named passage: its source text and the node chain parsed from it. CreatePassage parses
 * as soon as the passage is built, and ParseCode can be called again after Code changes to replace
 * the chain. RunLogic walks the chain in order, letting set nodes update variables and appending
 * the text of text, read and conditional nodes, then returns the joined output.
 */
using System.Collections.Generic;

public class Passage
{
    /// <summary>
    /// Starts as an empty list so RunLogic has something to walk before any parse; ParseCode
    /// replaces it.
    /// </summary>
    private List<IScriptNode> _nodeChain = new List<IScriptNode>();

    public string Name { get; set; }

    public string Code { get; set; }

    /// <summary>
    ///     Generates a passage from full text.
    /// </summary>
    /// <param name="name">The name of the passage.</param>
    /// <param name="code">The code based inside of the passage</param>
    public static Passage CreatePassage(string name, string code)
    {
        Passage createdPassage = new Passage
        {
            Name = name,
            Code = code
        };

        createdPassage.ParseCode();
        return createdPassage;
    }

    /// <summary>
    /// Returns the live list, so changes the caller makes affect later runs.
    /// </summary>
    public List<IScriptNode> getNodeChain()
    {
        return _nodeChain;
    }

    public void ParseCode()
    {
        _nodeChain = Parser3.ParsePassageBlock(Code);
    }

    public string RunLogic()
    {
        string writeOut = string.Empty;

        // Variables are read while walking, so a set node affects the read and conditional nodes
        // after it in the chain.
        for (int i = 0; i < _nodeChain.Count; i++)
        {
            IScriptNode node = _nodeChain[i];
            if (node.GetType() == typeof(TextScriptNode))
            {
                TextScriptNode textNode = (TextScriptNode) node;
                writeOut += textNode.nodeText;
            }
            else if (node.GetType() == typeof(SetVariableScriptNode))
            {
                SetVariableScriptNode variableNode = (SetVariableScriptNode) node;
                variableNode.RunNode();
            }
            else if (node.GetType() == typeof(ReadVariableScriptNode))
            {
                ReadVariableScriptNode readVariableNode = (ReadVariableScriptNode) node;
                readVariableNode.RunNode();
                writeOut += readVariableNode.FinalText;
            }
            else if (node.GetType() == typeof(ConditionalScriptNode))
            {
                ConditionalScriptNode ifConditionalScriptNode = (ConditionalScriptNode) node;
                ifConditionalScriptNode.RunNode();
                writeOut += ifConditionalScriptNode.FinalText;
            }
            else
            {
                throw new ScriptParseException("Unknown node type in execution: " + node.PrintNode());
            }
        }

        return writeOut;
    }
}
