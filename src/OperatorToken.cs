/// <summary>
/// Token for one operator between two operands; printToken gives the upper-case name of ADD, DIV,
/// MUL, SUB or CONCAT, and ERROR for any other value.
/// </summary>
public class OperatorToken : Token
{
    public OperatorType CurrentType;

    public OperatorToken(OperatorType newOperatorType)
    {
        CurrentType = newOperatorType;
    }

    public string printToken()
    {
        switch (CurrentType)
        {
            case OperatorType.ADD:
                return "ADD";

            case OperatorType.DIV:
                return "DIV";

            case OperatorType.MUL:
                return "MUL";

            case OperatorType.SUB:
                return "SUB";

            case OperatorType.CONCAT:
                return "CONCAT";

            default:
                return "ERROR";
        }
    }
}
