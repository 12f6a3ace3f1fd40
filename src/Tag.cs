/*
 * Recognises markup tags such as <b>, </b> and <color=red> at a position in a text, and runs named
 * handler methods when a tag is found. CheckTags sorts the caller's tag list in place, longest
 * identifier first. It cuts the text from the index at the first '>' and asks each tag's Valid,
 * which picks one of three string checks by name. On a match it moves the index onto that '>' and
 * fills a TagCheckResult; Open and Close then call the tag's named methods on a target through
 * Utils.InvokeToTarget. TagCheckResult.Fields parses the matched string into bare words and
 * field=value pairs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class Tag
{
    public const string TAG_PREFIX = "<";
    public const string TAG_END_PREFIX = "/";
    public const string TAG_POSTFIX = ">";
    public const string TAG_PARAMETER_START = "=";

    public string Identifier;
    /// <summary>
    /// Has no trailing '&gt;', so it is also a prefix of tags that carry parameters.
    /// </summary>
    public string OpenIdentifier;
    public string ClosingIdentifier;
    public string OnOpen;
    public string OnClose;
    /// <summary>
    /// Names the check that Valid dispatches to.
    /// </summary>
    public string IsValid = "CheckTagString";

    /// <summary>
    /// Creates a tag with the templates as defaults. The closing identifier gets its / added automatically.
    /// </summary>
    public Tag(string ident, string open, string close, string valid = "CheckTagString")
    {
        Identifier = ident;
        OpenIdentifier = Tag.TAG_PREFIX + ident;
        ClosingIdentifier = Tag.TAG_PREFIX + Tag.TAG_END_PREFIX + ident;
        OnOpen = open;
        OnClose = close;
        IsValid = valid;
    }
    
    public TagResponse Valid(string tagString)
    {
        if (IsValid == "CheckTagString")
        {
            return CheckTagString(tagString, Identifier);
        }
        else if (IsValid == "CheckTagStringWithParameters")
        {
            return CheckTagStringWithParameters(tagString, Identifier);
        }
        else if (IsValid == "CheckTagToken")
        {
            return CheckTagToken(tagString, Identifier);
        }
        else
        {
            // Any other name logs an error and still reports VALID, so the tag accepts every
            // string it is given.
            Debug.LogError("--- NO VALID CALL FOR " + IsValid);
            return TagResponse.VALID;
        }
    }

    public object Open(object target, TagCheckResult result, BindingFlags binding = (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
    {
        // The named method gets the check result as its only argument, while Close passes none, so
        // the two handlers need matching signatures.
        return Utils.InvokeToTarget(OnOpen, target, new object[] {result}, binding);

    }

    public object Close(object target, BindingFlags binding = (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
    {
        return Utils.InvokeToTarget(OnClose, target, null, binding);
    }

    static TagResponse CheckTagString(string tagString, string tagName)
    {
        TagResponse response = TagResponse.INVALID;
        
        // Exact match only: for tagName "b", "<b>" is VALID, "</b>" is VALID_END and "<b x>" is
        // INVALID.
        if (tagString.Equals(TAG_PREFIX + tagName + TAG_POSTFIX))
        {
            response = TagResponse.VALID;
        }
        else if (tagString.Equals(TAG_PREFIX + TAG_END_PREFIX + tagName + TAG_POSTFIX))
        {
            response = TagResponse.VALID_END;
        }

        return response;
    }

    static TagResponse CheckTagToken(string tagString, string token)
    {
        // This is a prefix test and never returns VALID_END, so token "b" also accepts "<bold>";
        // CheckTags' longest-first sort gives "bold" the first chance.
        return tagString.StartsWith(TAG_PREFIX + token) && tagString.Contains(TAG_POSTFIX) ? TagResponse.VALID : TagResponse.INVALID;
    }

    static TagResponse CheckTagStringWithParameters(string tagString, string tagName)
    {
        TagResponse response = TagResponse.INVALID;
        
        // Opening tags may carry text after the name, as in "<color=red>", but the closing tag
        // must be exactly "</color>".
        if (tagString.StartsWith(TAG_PREFIX + tagName) && tagString.Contains(TAG_POSTFIX))
        {
            response = TagResponse.VALID;
        }
        else if (tagString.Equals(TAG_PREFIX + TAG_END_PREFIX + tagName + TAG_POSTFIX))
        {
            response = TagResponse.VALID_END;
        }
        
        return response;
    }

    static public bool CheckToSkipTag(ref int index, string text)
    {
        TagCheckResult result;
        // With an empty list only the fallback in CheckTags can match, so any bracketed run that
        // passes that test is skipped over.
        return CheckTags(new List<Tag>(), ref index, text, out result);
    }

    static public int CompareTagIdentifier(Tag one, Tag two)
    {
        if (one == null && two != null)
        {
            return 1;
        }
        else if (two == null && one != null)
        {
            return -1;
        } else if (one == null && two == null)
        {
            return 0;
        }
        else
        {
            // Nulls sort last; other tags sort by descending identifier length, so "bold" (4)
            // comes before "b" (1).
            return two.Identifier.Length.CompareTo(one.Identifier.Length);
        }
    }
    
    /// <summary>
    /// Checks a string to see if one of the given tags is at the index and moves the index onto the tag's closing bracket if so.
    /// </summary>
    static public bool CheckTags(List<Tag> tags, ref int index, string text, out TagCheckResult result)
    {
        //grab everything from the index onward in the text
        string tagString = text.Substring(index);
        
        // Response stays INVALID and CheckedTag null unless a tag matches, and Fields needs
        // CheckedTag, so callers should check Response first.
        result = new TagCheckResult()
        {
            Response = TagResponse.INVALID,
            CheckedTag = null,
            TagString = tagString
        };

        //sort it so the longest identifiers come first
        tags.Sort(Tag.CompareTagIdentifier);

        //go through each tag that we want to check
        foreach (Tag t in tags)
        {
            if (t == null)
            {
                continue;
            }

            //only check once the tag string holds a closing bracket
            if (result.TagString.Contains(Tag.TAG_POSTFIX))
            {
                // One past the first '>'. For the remainder "<b>hi</b>" it is 3, and the string is
                // cut to "<b>"; later passes of the loop find nothing left to cut.
                int tagClose = result.TagString.IndexOf(Tag.TAG_POSTFIX, StringComparison.Ordinal) + 1;

                if(tagClose < result.TagString.Length)
                {
                    result.TagString = result.TagString.Remove(result.TagString.IndexOf(Tag.TAG_POSTFIX, StringComparison.Ordinal) + 1);
                }

                switch (t.Valid(result.TagString))
                {
                    case TagResponse.VALID_END:
                        result.Response = TagResponse.VALID_END;
                        result.CheckedTag = t;
                        // TagString starts at index, so this lands the index on the '>': index 5
                        // with "<b>" becomes 7.
                        index += result.TagString.IndexOf(Tag.TAG_POSTFIX, StringComparison.Ordinal);
                        return true;
                    case TagResponse.VALID:
                        result.Response = TagResponse.VALID;
                        result.CheckedTag = t;
                        index += result.TagString.IndexOf(Tag.TAG_POSTFIX, StringComparison.Ordinal);
                        return true;
                    default:
                        break;
                }
            }
        }

        //if the string is still bad
        if (result.TagString.Length > 1)
        {
            //see if we're not dealing with a skipping tag
            string checkedTag = Utils.FastSubstring(result.TagString, 1, -1);
            // This falls back to unmatched tags. It accepts the text only when a '>' exists in
            // checkedTag and no '<' comes before it there.
            int nextTag = checkedTag.IndexOf(Tag.TAG_POSTFIX, StringComparison.Ordinal);
            if (nextTag > -1 && checkedTag.LastIndexOf(Tag.TAG_PREFIX, nextTag, StringComparison.Ordinal) < 0)
            {
                // The result keeps Response INVALID and CheckedTag null but still returns true,
                // and the index moves onto the first '>' just as it does for a match.
                result.TagString = result.TagString.Substring(0,
                    Mathf.Max(0, result.TagString.IndexOf(Tag.TAG_POSTFIX, StringComparison.Ordinal) + 1));
                index += result.TagString.IndexOf(Tag.TAG_POSTFIX, StringComparison.Ordinal);

                return true;
            }
        }

        return false;
    }
    
    public TagFieldResult GetFieldsFromTag(string tag)
    {
        TagFieldResult result = new TagFieldResult()
        {
            Components = new List<string>(),
            Evaluated = new Dictionary<string, string>()
        };
        
        //Strip the tag down to the display aspect
        tag = tag.Substring(1, tag.Length - 2);
        tag = tag.Trim();
        
        //Split on spaces
        string[] components = tag.Split(' ');
        
        for(int i = 0; i < components.Length; i++)
        {
            //Skip the openIdentifier
            if (components[i].Equals(Identifier))
            {
                continue;
            }
            else if(components[i].Contains(TAG_PARAMETER_START))
            {
                // Only the text before the first '=' and the text after it up to the next '=' are
                // used.
                string[] evaluatedComponent = components[i].Split(TAG_PARAMETER_START[0]);
                
                string field = evaluatedComponent[0];
                string value = evaluatedComponent[1];
                
                // A quoted value with spaces was broken up by the split. For <t v="dark red">, the
                // pieces `v="dark` and `red"` are joined again, so v becomes "dark red" once the
                // quotes are removed.
                if(evaluatedComponent[1][0] == '"' && evaluatedComponent[1][evaluatedComponent[1].Length - 1] != '"')
                {
                    i++;
                    // The loop stops on the piece that ends the quote, and the outer i++ then
                    // moves past it; without a closing quote, the value takes in every remaining
                    // word.
                    for(;i < components.Length; i++)
                    {
                        value += " " + components[i];

                        if (components[i].Length > 0 && components[i][components[i].Length - 1] == '"')
                        {
                            break;
                        }
                    }
                }
                else
                {
                    value = evaluatedComponent[1];
                }
                
                value = value.Replace("\"", string.Empty);

                // Dictionary.Add throws if the same field appears twice in one tag.
                result.Evaluated.Add(field, value);
            }
            else
            {
                // Words without '=' other than the identifier, such as flags, are kept in order.
                // The identifier is skipped only as a whole word, so "<color=red>" yields the
                // field "color".
                result.Components.Add(components[i]);
            }
        }

        return result;
    }

    public string[] GetSingleParameterFromTag(string tag)
    {
        // For "<pos=1,2>", '=' is at 4, so the parameter starts at 5 and, dropping the final '>',
        // gives "1,2", which splits to ["1","2"]. With no '=', the whole tag minus its last
        // character is split.
        int parameter = tag.IndexOf(TAG_PARAMETER_START, StringComparison.Ordinal) + 1;

        string stringParameter = tag.Substring(parameter, tag.Length - parameter - 1);
        
        return SplitParameters(stringParameter);
    }

    public string[] SplitParameters(string paramStr)
    {
        return paramStr.Split(',');
    }
}

public class TagCheckResult
{
    public string TagString;
    public Tag CheckedTag;
    public TagResponse Response;
    
    /// <summary>
    /// The fields are parsed again on every read, and the setter does nothing.
    /// </summary>
    public TagFieldResult Fields { get { return CheckedTag.GetFieldsFromTag(TagString); } private set { } }
}

public class TagFieldResult
{
    /// <summary>
    /// Bare words from the tag, in their original order.
    /// </summary>
    public List<string> Components;
    /// <summary>
    /// Field names mapped to their values with quotes removed.
    /// </summary>
    public Dictionary<string, string> Evaluated;
}
