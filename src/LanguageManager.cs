/*
 * Localizes text by swapping @KEY@ markers for entries from a tab-separated sheet in Resources.
 * ReplaceKey loads the sheet on first use into one dictionary per language column, and Check
 * passes it every marker found in a string. The chosen language lives in Memory under
 * LANGUAGE_NAME, and Localization, LocalizationString and AdvanceLanguage all read or write that
 * one value.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;

public class LanguageManager
{
    public static readonly string LANGUAGE_NAME = "language";
	private static Dictionary<string,Dictionary<string, string>> _languageDictionary;
	static List<string> _languageRef;
	static bool _init = false;

	public static LocalizationCode Localization
	{
        get{return (LocalizationCode) Memory.Get(LANGUAGE_NAME, LocalizationCode.EN);}
		set{
            Memory.Set(LANGUAGE_NAME, value.ToString(), false, false);
            Memory.Set("changedLanguage",true,false,false);
        }
    }
    public static string LocalizationString
    {
        // Lowercased so that "JP" matches the lowercased codes from the sheet.
        get { return ((string)Memory.Get(LANGUAGE_NAME, LocalizationCode.EN)).ToLower(); }
        set { throw new InvalidOperationException("LocalizationString"); }
    }


    private static void Init()
	{
        _languageDictionary = new Dictionary<string, Dictionary<string, string>>();
        _languageRef = new List<string>();

		TextAsset datLanguage = Resources.Load("Dialogs/LanguageSheet") as TextAsset;
		string[] data = datLanguage.text.Split(new char[] {'\n'});
		for (int i = 0; i < data.Length; i++)
		{
			string[] cols = data[i].TrimEnd('\r').Split(new char[]{'\t'});
			
			if (cols[0].Equals("@LANGUAGE_ID@"))
			{
				for (int j=1; j < cols.Length; j++)
				{
					string col = cols[j].ToLower().Trim();
                    _languageRef.Add(col);
					_languageDictionary.Add(col, new Dictionary<string, string> { { cols[0], col } });
				}
			}
			else 
			{
				for (int j=1; j < cols.Length; j++)
				{
                    _languageDictionary[_languageRef[j-1]].Add(cols[0], cols[j]);
				}
			}
		}

        _init = true;


	}

    /// <summary>
    /// Moves to the next sheet column and wraps, so with en and jp the choice after jp is en. The
    /// sheet must already have been loaded by ReplaceKey.
    /// </summary>
    public static void AdvanceLanguage()
    {
        for (int i = 0; i < _languageRef.Count; i++)
        {
            if (_languageRef[i].Equals(LocalizationString))
            {
                Memory.Set(LANGUAGE_NAME, _languageRef[(i + 1) % _languageRef.Count], false, false);
                Memory.Set("changedLanguage", true, false, false);
                break;
            }
        }
        DrinkManager.Instance.Reload();
    }

	
	public static string Check(string text) {
        // The lookarounds don't consume the @ signs, so "@A@ x @B@" yields A, " x " and B. Keys
        // not in the sheet come back unchanged, which leaves the text between markers as it was.
        MatchCollection matches = Regex.Matches(text, "(?<=@)(.*?)(?=@)");
        foreach (Match m in matches)
        {
            text = text.Replace("@" + m.Groups[1].Value + "@", ReplaceKey("@" + m.Groups[1].Value + "@"));
        }
        return text;


	}

    public static string ReplaceKey(string key)
    {
        if (!_init)
        {
            Init();
        }
        // Falls back to the first sheet column, then to the key itself.
        string val = key;
        if (_languageDictionary.ContainsKey(LocalizationString) && _languageDictionary[LocalizationString].ContainsKey(key))
        {
            val = _languageDictionary[LocalizationString][key];
        }
        else if (_languageDictionary[_languageRef[0] ].ContainsKey(key))
        {
            val = _languageDictionary[_languageRef[0]][key];
        }
        return val;
    }

}
