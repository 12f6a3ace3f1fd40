/*
 * Builds one if/else block from the typed token run that starts with an IF token and ends at its
 * matching ENDIF, and runs it. Construction parses the condition text into parallel arrays of left
 * operand, comparison and right operand, plus a list of AND/OR joiners. It then sorts the
 * following tokens into a main block and, after an ELSE, an else block, turning each nested
 * IF…ENDIF run into a child ConditionalScriptNode by recursion. RunNode evaluates the condition
 * against VariableMemory, runs the chosen block in order and gathers its text in FinalText, which
 * the caller reads right after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ConditionalScriptNode : IScriptNode
{
    /// <summary>
    /// Left operand of each condition; _operatorC and _rightC hold the comparison and right operand
    /// at the same index, all filled by ParseIfCondition.
    /// </summary>
    private string[] _leftC;
    private string[] _operatorC;
    private string[] _rightC;
    /// <summary>
    /// Joiner that folds condition i into the result so far; index 0 is always AND, which with the
    /// starting value of true just takes the first condition's result.
    /// </summary>
    private string[] _blockOperator;

    // Block 1: Main
    private List<IScriptNode> _mainBlock;

    // Block 2: Else
    private List<IScriptNode> _elseBlock;
    /// <summary>
    /// Text produced by the latest RunNode; cleared at the start of each run and left empty when
    /// the condition fails and there is no else block.
    /// </summary>
    public string FinalText;

    public ConditionalScriptNode(List<Tuple<string, string>> ifBlock)
    {
        // All parsing happens here, once; RunNode only evaluates what was stored.
        ParseIf(ifBlock);
    }

    public string PrintNode()
    {
        return "Conditional Node ";
    }

    private void ParseIf(List<Tuple<string, string>> ifBlock)
    {
        _mainBlock = new List<IScriptNode>();
        // SETUP STUFF

        Tuple<string, string> ifc = ifBlock[0];
        // The first entry is the IF token itself, and its text carries the condition.
        ParseIfCondition(ifc);


        // Dropping the IF entry leaves only body tokens for the loop; the list passed in by the
        // caller is changed as well.
        ifBlock.RemoveAt(0);
        // remove Conditional
        // BODY

        bool depth = false;
        // While depth is set, tokens are buffered in recur instead of parsed, and number counts
        // IFs still open in that buffer; IF IF ENDIF ENDIF takes it through 1, 2, 1, 0, and the
        // child is built at 0.
        List<Tuple<string, string>> recur = null;
        int number = 0;

        // Tokens go to the main block until an ELSE switches this to the else block; nothing
        // switches back.
        List<IScriptNode> currentBlock = _mainBlock;
        foreach (Tuple<string, string> s in ifBlock)
            if (!depth)
            {
                // Outside a nested run, the ENDIF that closes this node and any type not listed
                // below are skipped.
                if (s.Item1.Equals("TEXT"))
                    currentBlock.Add(new TextScriptNode(s.Item2));
                else if (s.Item1.Equals("ELSE"))
                {
                    // An ELSE seen here belongs to this node; ELSE tokens inside a nested run stay
                    // in recur for the child to handle.
                    _elseBlock = new List<IScriptNode>();
                    currentBlock = _elseBlock;
                }
                else if (s.Item1.Equals("IF"))
                {
                    // A nested IF starts buffering, with the IF token placed first so the child
                    // can parse its condition.
                    depth = true;
                    recur = new List<Tuple<string, string>> {s};
                    number++;
                    // nested
                }
                else if (s.Item1.Equals("SET"))
                    currentBlock.Add(new SetVariableScriptNode(s.Item2));
                else if (s.Item1.Equals("READ"))
                    currentBlock.Add(new ReadVariableScriptNode(s.Item2));
            }
            else
            {
                if (!s.Item1.Equals("ENDIF"))
                {
                    recur.Add(s);

                    // Another IF inside the buffered run raises the count, so its own ENDIF does
                    // not end the buffer early.
                    if (s.Item1.Equals("IF")) number += 1;
                    continue;
                }
                recur.Add(s);
                number -= 1;

                // A count back at zero means this ENDIF closes the nested IF; the buffer, ENDIF
                // included, becomes a child node in whichever block is current.
                if (number == 0)
                {
                    ConditionalScriptNode scriptNode = new ConditionalScriptNode(recur);
                    currentBlock.Add(scriptNode);

                    depth = false;
                }
            }
    }

    private void ParseIfCondition(Tuple<string, string> ifc)
    {
        // The text is the raw macro, e.g. "<<if $gold gt 5>>": removing four characters drops
        // "<<if", and TrimEnd strips the closing >>, leaving "$gold gt 5".
        string fullLine = ifc.Item2.Remove(0, 4).TrimEnd('>').Trim();
        // Joiners must be upper case with a space on each side; "$a eq 1 OR $b gt 2 AND $c lt 3"
        // gives three conditions.
        string[] conditions = fullLine.Split(new[] {" AND ", " OR "}, StringSplitOptions.RemoveEmptyEntries);

        // Seeded with AND for the first condition, which has no joiner before it.
        List<string> ops = new List<string> {"AND"};

        // Records joiners in the order they occur by taking whichever of AND/OR comes first and
        // deleting it; the example above gives AND, OR, AND.
        while (fullLine.Contains(" AND ") || fullLine.Contains(" OR "))
        {
            int ia = fullLine.IndexOf(" AND ", StringComparison.Ordinal);
            int io = fullLine.IndexOf(" OR ", StringComparison.Ordinal);

            if (ia < 0) ia = int.MaxValue;
            if (io < 0) io = int.MaxValue;

            if (ia < io)
            {
                ops.Add("AND");
                // Removing four characters of " AND " (or three of " OR ") leaves one space, so
                // the same joiner cannot be found again.
                fullLine = fullLine.Remove(fullLine.IndexOf(" AND ", StringComparison.Ordinal), 4);
            }
            else
            {
                ops.Add("OR");
                fullLine = fullLine.Remove(fullLine.IndexOf(" OR ", StringComparison.Ordinal), 3);
            }
        }

        _blockOperator = ops.ToArray();

        List<string> l = new List<string>();
        List<string> op = new List<string>();
        List<string> r = new List<string>();


        // clean the spaces 
        for (int i = 0; i < conditions.Length; i++)
        {
            conditions[i] = conditions[i].Trim();

            List<char> charLine = conditions[i].ToList();

            List<string> tokens = new List<string>();
            string block = string.Empty;
            // Despite its name, this flag marks that the previous character was a space, so a run
            // of spaces makes one split: "$b  gt 2" gives "$b", "gt", "2". Quotes get no special
            // treatment here.
            bool inquote = false;
            foreach (char bit in charLine)
                switch (bit)
                {
                    case ' ':
                        if (inquote) continue;
                        tokens.Add(block);
                        block = string.Empty;
                        inquote = true;
                        break;
                    default:
                        inquote = false;
                        block += bit;
                        break;
                }

            tokens.Add(block);

            // Only the first three tokens are used; any beyond them are ignored.
            if (tokens.Count < 3)
            {
                throw new ScriptParseException("Invalid Parse error. The condition " + conditions[i] +
                                               " needs a value, a comparison operator and a value.");
            }
            l.Add(tokens[0]);
            op.Add(tokens[1]);
            r.Add(tokens[2]);
        }

        _leftC = l.ToArray();
        _operatorC = op.ToArray();
        _rightC = r.ToArray();
    }

    public void RunNode()
    {
        // Cleared first so text from an earlier run does not carry over.
        FinalText = string.Empty;

        List<IScriptNode> thingToEval;
        // The condition is evaluated on every run, so variable changes made earlier in the passage
        // are seen.
        if (InMain())
            thingToEval = _mainBlock;
        else if (_elseBlock != null)
            thingToEval = _elseBlock;
        else
            return;

        for (int i = 0; i < thingToEval.Count; i++)
        {
            IScriptNode node = thingToEval[i];
            // Dispatch compares exact types, so a subclass of one of these node types would reach
            // the throw below.
            if (node.GetType() == typeof(TextScriptNode))
            {
                TextScriptNode textNode = (TextScriptNode) node;
                FinalText += textNode.nodeText;
            }
            else if (node.GetType() == typeof(SetVariableScriptNode))
            {
                // Set nodes only change VariableMemory and add no text.
                SetVariableScriptNode variableNode = (SetVariableScriptNode) node;
                variableNode.RunNode();
            }
            else if (node.GetType() == typeof(ReadVariableScriptNode))
            {
                ReadVariableScriptNode readVariableNode = (ReadVariableScriptNode) node;
                readVariableNode.RunNode();
                FinalText += readVariableNode.FinalText;
            }
            else if (node.GetType() == typeof(ConditionalScriptNode))
            {
                ConditionalScriptNode ifConditionalScriptNode = (ConditionalScriptNode) node;
                // Nested conditionals run recursively and contribute their own FinalText.
                ifConditionalScriptNode.RunNode();
                FinalText += ifConditionalScriptNode.FinalText;
            }
            else
            {
                throw new ScriptParseException("Unknown node type in execution: " + node.PrintNode());
            }
        }
    }

    private bool InMain()
    {
        // Starts true so that the leading AND makes the result equal to the first condition.
        bool finalEvaluation = true;
        for (int i = 0; i < _leftC.Length; i++)
        {
            string l = _leftC[i];
            string r = _rightC[i];

            // A $ name is replaced by its stored value; a missing or empty value is then treated
            // as "0".
            if (l.StartsWith("$")) l = VariableMemory.GetVariable(l);
            if (r.StartsWith("$")) r = VariableMemory.GetVariable(r);

            if (string.IsNullOrEmpty(l)) l = "0";
            if (string.IsNullOrEmpty(r)) r = "0";

            bool thisBitEval;
            // eq and neq compare the texts exactly, so "5" and "5.0" differ, while gt, lt, gte and
            // lte parse both sides as invariant-culture floats, and float.Parse throws on
            // non-numeric text.
            if (_operatorC[i].Equals("eq") || _operatorC[i].Equals("=="))
                thisBitEval = Equals(l, r);

            else if (_operatorC[i].Equals("gt") || _operatorC[i].Equals(">"))
                thisBitEval =
                    float.Parse(l, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >
                    float.Parse(r, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);


            else if (_operatorC[i].Equals("lt") || _operatorC[i].Equals("<"))
                thisBitEval =
                    float.Parse(l, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) <
                    float.Parse(r, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);


            else if (_operatorC[i].Equals("gte") || _operatorC[i].Equals(">="))
                thisBitEval =
                    float.Parse(l, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >=
                    float.Parse(r, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);


            else if (_operatorC[i].Equals("lte") || _operatorC[i].Equals("<="))
                thisBitEval =
                    float.Parse(l, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) <=
                    float.Parse(r, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);


            else if (_operatorC[i].Equals("neq") || _operatorC[i].Equals("!="))
                thisBitEval = l != r;


            else
                throw new ScriptParseException("Invalid Parse error. No comparison operator " + _operatorC[i] +
                                               " exists in in.");

            // Joiners fold strictly left to right with no precedence, so "A OR B AND C" is (A OR
            // B) AND C; with A true and B and C false the result goes true, true, false.
            switch (_blockOperator[i])
            {
                case "AND":
                    finalEvaluation = finalEvaluation && thisBitEval;
                    // Once the result is false after the first condition and no OR follows,
                    // nothing can make it true again, so it returns early and later conditions are
                    // neither evaluated nor able to throw.
                    if (!finalEvaluation) if (i != 0 && !_blockOperator.Skip(i + 1).Contains("OR")) return false;
                    break;
                case "OR":
                    finalEvaluation = finalEvaluation || thisBitEval;
                    break;
            }
        }

        return finalEvaluation;
    }
}
