/// <summary>
/// Token holding an operand's literal text, which printToken returns unchanged.
/// </summary>
public class ConstantToken : Token
{
    public string Data;

    public ConstantToken(string newData)
    {
        Data = newData;
    }

    public string printToken()
    {
        return Data;
    }
}
