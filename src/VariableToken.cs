/// <summary>
/// Token holding a variable name, $ prefix included, looked up during evaluation.
/// </summary>
public class VariableToken : Token
{
    public string variableName;

    public VariableToken(string vToken)
    {
        variableName = vToken;
    }

    public string printToken()
    {
        return "VARIABLE: " + variableName;
    }
}
