/*
 * Shared base for the set and read nodes, turning an expression such as "$gold + 5" into a flat
 * token list and evaluating that list against VariableMemory. Subclasses store their text in
 * CommandLine, call ParseTarget once in their constructor to fill TargetList, and call
 * EvaluateTargetList from RunNode, so variables are read afresh on each run. Evaluation runs
 * strictly left to right with no precedence; + - * / work on floats, and & joins strings inside
 * double quotes. ClearBraces and ClearSpaces are static text helpers that subclasses also call
 * before parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public abstract class VariableNode
{
    /// <summary>
    /// Kind of operand ParseTarget is collecting; NULL means none has been seen yet, which makes
    /// the final flush throw.
    /// </summary>
    private enum WorkingOn
    {
        VARIABLE,
        CONSTANT,
        NULL
    }

    /// <summary>
    /// Source text, set by the subclass constructor.
    /// </summary>
    protected string CommandLine;
    /// <summary>
    /// Operands and operators in source order, alternating operand, operator, operand; null until
    /// ParseTarget runs.
    /// </summary>
    protected List<Token> TargetList;
    /// <summary>
    /// False by default; ParseTarget sets it once the whole expression has been tokenized.
    /// </summary>
    public bool Valid;

    public abstract void RunNode();

    /// <summary>
    /// Removes only the first &lt;&lt; and then the first &gt;&gt; left in the text, so
    /// "&lt;&lt;$a&gt;&gt;" becomes "$a"; text without them comes back unchanged.
    /// </summary>
    public static string ClearBraces(string txt)
    {
        int startBrace = txt.IndexOf("<<", StringComparison.Ordinal);
        if (startBrace != -1) txt = txt.Remove(startBrace, 2);

        startBrace = txt.IndexOf(">>", StringComparison.Ordinal);
        if (startBrace != -1) txt = txt.Remove(startBrace, 2);

        return txt;
    }

    /// <summary>
    /// Drops space characters except between double quotes or after an unclosed &lt;; tabs and
    /// newlines are kept.
    /// </summary>
    public static string ClearSpaces(string text)
    {
        List<char> charLine = text.ToList();
        string f = string.Empty;

        bool inQuote = false;
        // Counts < characters not yet closed by >, floored at zero; in "<<set $x = 1>>" it stays
        // above zero until the closing >>, so every space there is kept.
        int braceNum = 0;
        for (int i = 0; i < charLine.Count; i++)
            switch (charLine[i])
            {
                case '<':
                    braceNum++;
                    f = Utils.FastConcat(f, charLine[i]);
                    break;
                case '>':
                    if (braceNum > 0) braceNum--;
                    f = Utils.FastConcat(f, charLine[i]);
                    break;
                case '"':
                    // Each quote flips the state, so spaces between a pair of quotes stay.
                    inQuote = !inQuote;
                    f = Utils.FastConcat(f, charLine[i]);
                    break;
                case ' ':
                    if (inQuote || braceNum > 0) f = Utils.FastConcat(f, charLine[i]);
                    break;
                default:
                    f = Utils.FastConcat(f, charLine[i]);
                    break;
            }

        return f;
    }

    protected void ParseTarget(string text)
    {
        // Spaces are removed again here because the set node passes text taken from inside the
        // braces, where ClearSpaces had kept them; "$gold + 5" becomes "$gold+5".
        string working = text;
        working = ClearSpaces(working);

        TargetList = new List<Token>();

        List<char> fullText = working.ToList();

        string block = string.Empty;
        // True while characters are being added to an operand; an operator ends it, and a $ may
        // start a new operand only while it is false.
        bool inBlock = false;
        // True only for the first character, since it is cleared at the end of every iteration.
        bool expectOperator = true;
        WorkingOn workingOn = WorkingOn.NULL;
        bool inQuotes = false;
        while (fullText.Count != 0)
        {
            char bit = fullText[0];

            // Quoted text becomes one constant with its quotes and any operators inside it:
            // "a+b"&$x in quotes gives the quoted constant "a+b", CONCAT and $x.
            if (inQuotes)
            {
                if (inBlock)
                {
                    block = Utils.FastConcat(block, bit);
                    fullText.RemoveAt(0);
                }
                else
                {
                    block = Utils.FastConcat(string.Empty, bit);
                    fullText.RemoveAt(0);
                    workingOn = WorkingOn.CONSTANT;
                    inBlock = true;
                }
                // Quoting ends when the operand holds an even number of quote characters, which
                // happens at the closing quote.
                if (bit == '"' && block.Count(c => c == '"') % 2 == 0) inQuotes = false;
            }
            else
            {
                switch (bit)
                {
                    // The quote is not consumed here; the next iteration handles it in the quoted
                    // branch and starts the constant with it.
                    case '"':
                        inQuotes = true;
                        break;

                    case '$':
                        // A $ may start an operand only at the start of the text or after an
                        // operator, so "$a$b" and "5$a" throw.
                        if (!inBlock || expectOperator)
                        {
                            inBlock = true;
                            fullText.RemoveAt(0);
                            block = "$";
                            workingOn = WorkingOn.VARIABLE;
                        }
                        else
                        {
                            throw new ScriptParseException(
                                "set variable: A $ must follow an operator or the statement start.  A $ can not follow a $. Found in: " +
                                text);
                        }
                        break;
                    // Each operator case ends the open operand, stores it as a variable or
                    // constant token by workingOn and then adds the operator; the four cases that
                    // follow do the same with their own type.
                    case '*':
                        if (inBlock)
                        {
                            inBlock = false;
                            if (workingOn == WorkingOn.VARIABLE)
                            {
                                VariableToken newToken = new VariableToken(block);
                                TargetList.Add(newToken);
                            }
                            else
                            {
                                ConstantToken newToken = new ConstantToken(block);
                                TargetList.Add(newToken);
                            }

                            OperatorToken opToakn = new OperatorToken(OperatorType.MUL);
                            TargetList.Add(opToakn);
                            fullText.RemoveAt(0);
                        }
                        else
                        {
                            // No operand is open, so the operator is the first character or
                            // follows another operator; this is why a leading minus, as in "-5",
                            // is rejected.
                            throw new ScriptParseException(
                                "Set Variable: A Operator can not start a statement, or can not follow another operator. " +
                                text);
                        }
                        break;
                    case '/':
                        if (inBlock)
                        {
                            inBlock = false;
                            if (workingOn == WorkingOn.VARIABLE)
                            {
                                VariableToken newToken = new VariableToken(block);
                                TargetList.Add(newToken);
                            }
                            else
                            {
                                ConstantToken newToken = new ConstantToken(block);
                                TargetList.Add(newToken);
                            }

                            OperatorToken opToakn = new OperatorToken(OperatorType.DIV);
                            TargetList.Add(opToakn);
                            fullText.RemoveAt(0);
                        }
                        else
                        {
                            throw new ScriptParseException(
                                "Set Variable: A Operator can not start a statement, or can not follow another operator. " +
                                text);
                        }
                        break;
                    case '-':
                        if (inBlock)
                        {
                            inBlock = false;
                            if (workingOn == WorkingOn.VARIABLE)
                            {
                                VariableToken newToken = new VariableToken(block);
                                TargetList.Add(newToken);
                            }
                            else
                            {
                                ConstantToken newToken = new ConstantToken(block);
                                TargetList.Add(newToken);
                            }

                            OperatorToken opToakn = new OperatorToken(OperatorType.SUB);
                            TargetList.Add(opToakn);
                            fullText.RemoveAt(0);
                        }
                        else
                        {
                            throw new ScriptParseException(
                                "Set Variable: A Operator can not start a statement, or can not follow another operator. " +
                                text);
                        }
                        break;
                    case '+':
                        if (inBlock)
                        {
                            inBlock = false;
                            if (workingOn == WorkingOn.VARIABLE)
                            {
                                VariableToken newToken = new VariableToken(block);
                                TargetList.Add(newToken);
                            }
                            else
                            {
                                ConstantToken newToken = new ConstantToken(block);
                                TargetList.Add(newToken);
                            }

                            OperatorToken opToakn = new OperatorToken(OperatorType.ADD);
                            TargetList.Add(opToakn);
                            fullText.RemoveAt(0);
                        }
                        else
                        {
                            throw new ScriptParseException(
                                "Set Variable: A Operator can not start a statement, or can not follow another operator. " +
                                text);
                        }
                        break;
                    case '&':
                        if (inBlock)
                        {
                            inBlock = false;
                            if (workingOn == WorkingOn.VARIABLE)
                            {
                                VariableToken newToken = new VariableToken(block);
                                TargetList.Add(newToken);
                            }
                            else
                            {
                                ConstantToken newToken = new ConstantToken(block);
                                TargetList.Add(newToken);
                            }

                            OperatorToken opToakn = new OperatorToken(OperatorType.CONCAT);
                            TargetList.Add(opToakn);
                            fullText.RemoveAt(0);
                        }
                        else
                        {
                            throw new ScriptParseException(
                                "Set Variable: A Operator can not start a statement, or can not follow another operator. " +
                                text);
                        }
                        break;
                    default:
                        // Any other character extends the open operand, whether a $ name or a
                        // constant, so "$gold5" is a single name.
                        if (inBlock)
                        {
                            block += bit;
                            fullText.RemoveAt(0);
                        }
                        else
                        {
                            // With no operand open, the character starts a new constant, such as
                            // the 5 in "$gold+5".
                            block = string.Empty + bit;
                            fullText.RemoveAt(0);
                            workingOn = WorkingOn.CONSTANT;
                            inBlock = true;
                        }
                        break;
                }
            }

            expectOperator = false;
        }

        // Stores the last operand; an empty expression never set workingOn and throws
        // ArgumentOutOfRangeException here.
        switch (workingOn)
        {
            case WorkingOn.CONSTANT:
                ConstantToken ctkn = new ConstantToken(block);
                TargetList.Add(ctkn);
                break;
            case WorkingOn.VARIABLE:
                VariableToken vtkn = new VariableToken(block);
                TargetList.Add(vtkn);
                break;
            case WorkingOn.NULL:
                throw new ArgumentOutOfRangeException();
        }

        Valid = true;
    }

    protected string EvaluateTargetList()
    {
        // Stays empty when TargetList holds no tokens.
        string finalVal = string.Empty;
        int i = 0;

        // Get all variables to their current saved state
        List<Token> varsConverted = new List<Token>();
        // Each variable is looked up once, at the start of the call, and replaced by a constant
        // holding its current value.
        for (; i < TargetList.Count; i++)
            if (TargetList[i].GetType() == typeof(VariableToken))
            {
                VariableToken varToken = (VariableToken) TargetList[i];
                string vRead = VariableMemory.GetVariable(varToken.variableName);

                // An undefined variable becomes a marker starting with [NDEF that shows its name;
                // arithmetic treats the marker as 0, and concatenation handles it below.
                if (vRead == null)
                    vRead = "[NDEF <addText timePerCharacter=0><color=255,0,0>" + varToken.variableName +
                            "</color><addText>]";
                varsConverted.Add(new ConstantToken(vRead));
            }
            else
            {
                // Constants and operators are carried over as the very objects held in TargetList.
                varsConverted.Add(TargetList[i]);
            }
        
        // Evaluate the new list.
        i = 0;
        OperatorToken currentOp = null;
        // Folds strictly left to right with no precedence: "2+3*4" goes 2, then 5, then 20.
        for (; i < varsConverted.Count; i++)
        {
            if (i == 0)
            {
                // The list ParseTarget builds begins with an operand, so the cast holds.
                ConstantToken cToken = (ConstantToken) varsConverted[i];
                finalVal = cToken.Data;
            }
            else
            {
                Token t = varsConverted[i];
                if (t.GetType() == typeof(OperatorToken))
                    currentOp = (OperatorToken) t;
                else
                {
                    ConstantToken cToken = (ConstantToken) varsConverted[i];

                    // currentOp is the operator seen just before this operand.
                    switch (currentOp.CurrentType)
                    {
                        case OperatorType.ADD:
                            // Non-numeric text, such as a quoted string or an [NDEF marker,
                            // becomes "0" before parsing, so $gold + 5 with $gold undefined gives
                            // "5". Because cToken can be the token stored in TargetList, that
                            // rewrite stays for later runs.
                            CheckTyping(ref finalVal);
                            CheckTyping(ref cToken.Data);
                            finalVal =
                                (float.Parse(finalVal, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) +
                                 float.Parse(cToken.Data, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture))
                                .ToString(System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case OperatorType.DIV:
                            CheckTyping(ref finalVal);
                            CheckTyping(ref cToken.Data);
                            // Dividing by zero does not throw; float division gives an infinity or
                            // NaN, which is formatted as text.
                            finalVal =
                                (float.Parse(finalVal, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) /
                                 float.Parse(cToken.Data, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture))
                                .ToString(System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case OperatorType.MUL:
                            CheckTyping(ref finalVal);
                            CheckTyping(ref cToken.Data);
                            finalVal =
                                (float.Parse(finalVal, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) *
                                 float.Parse(cToken.Data, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture))
                                .ToString(System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case OperatorType.SUB:
                            CheckTyping(ref finalVal);
                            CheckTyping(ref cToken.Data);
                            finalVal =
                                (float.Parse(finalVal, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) -
                                 float.Parse(cToken.Data, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture))
                                .ToString(System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case OperatorType.CONCAT:
                            // An [NDEF marker on the left is dropped: null joined with text yields
                            // just the text.
                            if (!finalVal.StartsWith("[NDEF"))
                            {
                                // Surrounding quotes come off both sides before joining and the
                                // result is quoted again, so quoted "Hi " & quoted "Bo" gives
                                // quoted "Hi Bo"; a marker on the right is kept as text.
                                if (finalVal.StartsWith("\"") && finalVal.EndsWith("\""))
                                    finalVal = Utils.FastSubstring(finalVal, 1, finalVal.Length - 2);
                            }
                            else
                            {
                                finalVal = null;
                            }

                            string cData = cToken.Data;
                            if (cData.StartsWith("\"") && cData.EndsWith("\""))
                                cData = Utils.FastSubstring(cData, 1, cData.Length - 2);


                            finalVal += cData;
                            finalVal = '"' + finalVal + '"';
                            break;
                    }
                }
            }
        }

        return finalVal;
    }

    private static void CheckTyping(ref string data)
    {
        // Only the first character is tested: a minus or a digit passes, and anything else, empty
        // included, becomes "0". So ".5" becomes "0", while "5x" passes and then makes float.Parse
        // throw FormatException.
        if (string.IsNullOrEmpty(data) || data[0] != '-' && (data[0] - 0x30 < 0 || data[0] - 0x30 > 9)) data = "0";
    }
}
