/*
 * Parses tale text into passages, runs their logic against the shared Memory store, and checks
 * both the text that comes out and the values left in memory. Malformed conditions must throw
 * ScriptParseException. Tests that read Memory clear it first so values from earlier tests cannot
 * leak in.
 */
using Xunit;

// J2: the story language (Tale, TalePointer, Passage, Parser3, script nodes, Memory).
public class StoryLanguageTests
{
    /// <summary>
    /// Worked example: $coins starts at 5 and becomes 5 * 2 + 1 = 11, which is greater than 10, so
    /// Root ends with " Rich!".
    /// </summary>
    const string TaleText =
        ":: Root\n" +
        "<<set $coins = 5>><<set $name = \"Ada\">>Hello <<$name>>. " +
        "<<set $coins = $coins * 2 + 1>>You have <<$coins>> coins." +
        "<<if $coins gt 10>> Rich!<<else>> Poor.<<endif>>\n" +
        ":: Second\n" +
        "<<if $name eq \"Ada\">>Welcome back, <<$name>>.<<else>>Who are you?<<endif>>\n";

    [Fact]
    public void PassagesRunTheirLogicAgainstMemory()
    {
        Memory.ClearAll(false);
        Tale tale = Tale.ParseTaleFile(TaleText);
        TalePointer pointer = tale.CreatePointer();

        Assert.Equal("Hello Ada. You have 11 coins. Rich!", pointer.GetCurrentPassage().RunLogic().Trim());
        Assert.Equal(11, (int)Memory.Get("$coins"));
        Assert.Equal("\"Ada\"", (string)Memory.Get("$name"));

        Assert.Equal("Welcome back, Ada.", pointer.MovePointerTo("Second").RunLogic().Trim());
        Memory.Set("$name", "\"Bo\"");
        Assert.Equal("Who are you?", pointer.GetCurrentPassage().RunLogic().Trim());
    }

    [Fact]
    public void IfWithoutEndifIsAParseError()
    {
        Assert.Throws<ScriptParseException>(() => Tale.ParseTaleFile(":: Root\n<<if $a eq 1>>open\n"));
    }

    [Fact]
    public void IfClauseWithoutComparisonIsAParseError()
    {
        // The clause after AND is a bare $b with no comparison operator.
        Assert.Throws<ScriptParseException>(() => Tale.ParseTaleFile(":: Root\n<<if $a eq 1 AND $b>>open<<endif>>\n"));
    }

    [Fact]
    public void AConditionReadsItsLaterOrClauseAndAQuotedStringEndsAtItsQuote()
    {
        Memory.ClearAll(false);
        Tale tale = Tale.ParseTaleFile(
            ":: Root\n" +
            "<<set $name = \"Ada\">><<set $greeting = \"Hi \" & $name>><<$greeting>>." +
            "<<if $name eq \"Ada\" AND $name eq \"Bo\" OR $name eq \"Ada\">> Known.<<else>> Unknown.<<endif>>\n");

        // The AND pair is false, because $name cannot be both values, so "Known." can only come
        // from reading the later OR clause. The & operator joins "Hi " and $name into "Hi Ada".
        Assert.Equal("Hi Ada. Known.", tale.CreatePointer().GetCurrentPassage().RunLogic().Trim());
        Assert.Equal("\"Hi Ada\"", (string)Memory.Get("$greeting"));
    }
}
