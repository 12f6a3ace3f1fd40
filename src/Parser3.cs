/*
 * Turns a passage's source text into its top-level list of script nodes in stages. RunFirstPass
 * cuts the text into literal runs and <<…>> macros, ConvertToTypes tags each piece as TEXT, SET,
 * IF, ELSE, ENDIF or READ, and CheckIfBalance compares the IF and ENDIF counts. ConvertToNodes
 * then builds the nodes, handing each complete IF…ENDIF run to ConditionalScriptNode, which parses
 * its own body.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Parser3
{
    public static List<IScriptNode> ParsePassageBlock(string fullText)
    {
        List<string> firstPassList = RunFirstPass(fullText);
        List<Tuple<string, string>> typedList = ConvertToTypes(firstPassList);
        // CheckIfBalance either returns true or throws ScriptParseException, so an unbalanced
        // passage surfaces as an exception.
        bool success = CheckIfBalance(typedList);

        if (success)
        {
            return ConvertToNodes(typedList);
        }

        return null;
    }

    private static List<IScriptNode> ConvertToNodes(List<Tuple<string, string>> typedList)
    {
        List<IScriptNode> nodeChain = new List<IScriptNode>();

        // Same buffering as in ConditionalScriptNode.ParseIf: number counts open IFs, and the
        // buffer is handed over when it returns to zero.
        List<Tuple<string, string>> recur = null;
        bool depth = false;
        int number = 0;

        foreach (Tuple<string, string> s in typedList)
            if (!depth)
            {
                IScriptNode scriptNode = null;

                // Only TEXT, SET and IF are matched by name; every other type, READ included,
                // becomes a read node.
                if (s.Item1.Equals("TEXT")) scriptNode = new TextScriptNode(s.Item2);
                else if (s.Item1.Equals("SET")) scriptNode = new SetVariableScriptNode(s.Item2);
                else if (s.Item1.Equals("IF"))
                {
                    depth = true;
                    recur = new List<Tuple<string, string>> {s};
                    number++;
                    continue;
                }
                else scriptNode = new ReadVariableScriptNode(s.Item2);

                nodeChain.Add(scriptNode);
            }
            else
            {
                if (!s.Item1.Equals("ENDIF"))
                {
                    if (s.Item1.Equals("IF")) number += 1;

                    recur.Add(s);
                    continue;
                }

                number -= 1;
                recur.Add(s);

                if (number == 0)
                {
                    depth = false;
                    ConditionalScriptNode conditionalScriptNode = new ConditionalScriptNode(recur);
                    nodeChain.Add(conditionalScriptNode);
                }
            }

        return nodeChain;
    }

    private static bool CheckIfBalance(List<Tuple<string, string>> typedList)
    {
        int ifCount = 0, elseCount = 0, endIfCount = 0, balanceScore = 0;

        foreach (Tuple<string, string> s in typedList)
        {
            if (s.Item1.Equals("IF"))
            {
                balanceScore++;
                ifCount++;
            }
            else if (s.Item1.Equals("ELSE")) elseCount++;
            else if (s.Item1.Equals("ENDIF"))
            {
                endIfCount++;
                balanceScore--;
            }
        }

        // Only totals are compared; the order of IF and ENDIF tokens is not checked. The first
        // token's text is appended to the message for context.
        if (ifCount != endIfCount)
            throw new ScriptParseException("Mismatch in Number of If(" + ifCount + ") and ENDIF(" + endIfCount + ")" +
                                           typedList[0].Item2);

        if (balanceScore != 0)
            throw new ScriptParseException("Nested If Misbalance");

        return true;
    }

    private static List<Tuple<string, string>> ConvertToTypes(List<string> firstPassList)
    {
        List<Tuple<string, string>> typedList = new List<Tuple<string, string>>(firstPassList.Count);
        for (int i = 0; i < firstPassList.Count; i++)
        {
            string s = firstPassList[i];
            Tuple<string, string> typedToken;
            // Prefix tests run in this order and are case-sensitive; "<<$gold>>" matches no
            // keyword and becomes READ.
            if (s.StartsWith("<<"))
            {
                if (s.StartsWith("<<set")) typedToken = Tuple.Create("SET", s);
                else if (s.StartsWith("<<if")) typedToken = Tuple.Create("IF", s);
                else if (s.StartsWith("<<else")) typedToken = Tuple.Create("ELSE", s);
                else if (s.StartsWith("<<endif")) typedToken = Tuple.Create("ENDIF", s);
                else
                    typedToken = Tuple.Create("READ", s);
            }
            else
            {
                typedToken = Tuple.Create("TEXT", s);
            }
            typedList.Add(typedToken);
        }
        return typedList;
    }

    private static List<string> RunFirstPass(string workString)
    {
        // The lazy match stops at the first >>, and because . does not match a newline, a macro
        // must sit on one line.
        Regex regex = new Regex(@"<<(.*?)>>");
        MatchCollection matches = regex.Matches(workString);

        List<string> firstPassList = new List<string>();
        // With no macros, the whole text becomes a single TEXT piece, untrimmed.
        if (matches.Count == 0) firstPassList.Add(workString); // Skip all this if we have no matches
        else
        {
            int index = 0;
            for (int j = 0; j < matches.Count; j++)
            {
                string frontString = null;
                // Text between the previous macro and this one goes in first, unless the two
                // touch; "Hi <<$n>>" gives "Hi " and then "<<$n>>".
                if (index != matches[j].Index)
                    frontString = Utils.FastSubstring(workString, index, matches[j].Index - index);

                string textString = Utils.FastSubstring(workString, matches[j].Index, matches[j].Length);
                // index marks the first character after the latest macro.
                index = matches[j].Index + matches[j].Length;

                if (frontString != null) firstPassList.Add(frontString);

                firstPassList.Add(textString);
            }

            if (index != workString.Length)
            {
                // Only the trailing text is trimmed, and it is dropped if nothing remains, so
                // trailing whitespace adds no TEXT piece.
                string backString = Utils.FastSubstring(workString, index, -1).TrimEnd();
                if (!string.IsNullOrEmpty(backString)) firstPassList.Add(backString);
            }
        }

        return firstPassList;
    }
}
