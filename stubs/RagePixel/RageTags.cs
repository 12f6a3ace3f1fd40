// Stand-in for the RagePixel plug-in's RageTags namespace: the character that opens a text tag.
namespace RageTags
{
    public class Tag
    {
        // The same opening as the game's Tag.TAG_PREFIX, so the game's Tag.CheckTags parses what this finds.
        public const string TAG_OPEN = "<";
    }
}
