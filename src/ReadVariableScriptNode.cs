/// <summary>
/// Node for a &lt;&lt;…&gt;&gt; expression whose value is printed: the constructor strips the
/// braces and tokenizes it, and each RunNode re-evaluates it and trims leading and trailing double
/// quotes into FinalText.
/// </summary>
public class ReadVariableScriptNode : VariableNode, IScriptNode
{
    public string FinalText;

    public ReadVariableScriptNode(string data)
    {
        CommandLine = data;

        CommandLine = ClearBraces(CommandLine);
        ParseTarget(CommandLine);
    }

    public string PrintNode()
    {
        return "Read Variable Script Node: " + CommandLine;
    }

    public override void RunNode()
    {
        FinalText = EvaluateTargetList();

        if (FinalText.StartsWith("\"") && FinalText.EndsWith("\""))
        {
            FinalText = FinalText.TrimStart('"');
            FinalText = FinalText.TrimEnd('"');
        }
    }
}
