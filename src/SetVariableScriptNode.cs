/*
 * Node for <<set $name = expression>>: the constructor separates the target from the expression
 * and tokenizes the expression, and each RunNode evaluates it and stores the result in
 * VariableMemory.
 */
using System.Text.RegularExpressions;

public class SetVariableScriptNode : VariableNode, IScriptNode
{
    private readonly string _tValue;
    public string Target;

    // Constructor
    public SetVariableScriptNode(string data)
    {
        CommandLine = data;

        string workStr = CommandLine;
        workStr = ClearSpaces(workStr);
        workStr = ClearBraces(workStr);

        // Spaces inside << >> survive ClearSpaces, so "<<set $gold = $gold + 5>>" arrives as "set
        // $gold = $gold + 5", giving Target "$gold" and value "$gold + 5"; without a match nothing
        // is parsed.
        Regex regex = new Regex(@"set.*?(\$.*?)=(.*)");

        Match matches = regex.Match(workStr);

        if (matches.Success)
        {
            Target = matches.Groups[1].Value.Trim();
            _tValue = matches.Groups[2].Value.Trim();
            ParseTarget(_tValue);
        }
    }

    public string PrintNode()
    {
        return "SET Variable: TARGET: " + Target + " ~ VALUE: " + _tValue;
    }

    public override void RunNode()
    {
        string value = EvaluateTargetList();
        VariableMemory.SetVariable(Target, value);
    }
}
