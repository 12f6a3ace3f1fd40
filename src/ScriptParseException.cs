using System;

/// <summary>
///     Script Parse exception extends Exeption
///     created so I can tell the difference between Scripting errors and other errors
///     easily.
/// </summary>
[Serializable]
public class ScriptParseException : Exception
{
    public ScriptParseException(string message) : base(message)
    {
    }
}
