/*
 * Runs an on-screen text-entry keyboard: Create builds key objects from row-string layouts, links
 * each key to its up, down, left and right neighbours, and subscribes to action input. Typed text
 * is kept with the header prefix in CurrentlyTypedString, and the two RagePixelText displays are
 * refreshed after every change. Input arrives three ways: navigation and Use actions through
 * InputOccured, physical keys through Update, and raw strings through KeyboardTypeString. Complete
 * unsubscribes, raises KeyboardCompleted with the header stripped, and tears everything down, so
 * Create must run again before the next use.
 */
using UnityEngine;
using System.Collections.Generic;
using InControl;

public class BetterKeyboardMenu : MonoBehaviour {
	
	#region Variables
    public delegate void BetterKeyboardStringEvent(string inString);
    /// <summary>
    /// Raised once per Complete with the typed text minus the header; being static, every listener
    /// hears every keyboard instance.
    /// </summary>
    public static event BetterKeyboardStringEvent KeyboardCompleted;

    /// <summary>
    /// Actions triggered by non-character keys; labels are mapped to these through
    /// DataManagerConverter.
    /// </summary>
    public enum DataManagerTypes { Done, Space, Delete, Katakana, Hiragana, Romaji, ENLowerABC, ENUpperABC, JPLowerABC, JPUpperABC };
	/// <summary>
	/// Layouts RenderKeyboardType can draw. The English and Japanese ABC variants share rows and
	/// differ only in their side-column labels.
	/// </summary>
	public enum KeyboardMenus { Hiragana, Katakana, Romaji, OnlyRomaji, English, ENLowerABC, ENUpperABC, JPLowerABC, JPUpperABC, Pronouns};

	/// <summary>
	/// Limit compared against TypedCharacterCount, which excludes the header.
	/// </summary>
	private int CurrentMaxLength;
	/// <summary>
	/// Starts equal to HeaderString, so the header is always its prefix while the keyboard is open.
	/// </summary>
	private string CurrentlyTypedString;
	
	private KeyboardMenus ActiveKeyboardMenu;
	private BetterKeyboardKey SelectedKey;
	private BetterKeyboardKey LastSelectedKey;
	/// <summary>
	/// Every key object of the current layout. FindKeyByName searches only this list, so it must be
	/// cleared before a new layout is built.
	/// </summary>
	private List<BetterKeyboardKey> AllKeysOnKeyboard = new List<BetterKeyboardKey>();
	
	/// <summary>
	/// Horizontal pixel step per column. The ABC layouts set it to 7, and only ResetAllData puts it
	/// back to 12.
	/// </summary>
	private float xSpacing = 12;
	private float ySpacing = 11;
    /// <summary>
    /// Set to Time.time when Create opens the keyboard.
    /// </summary>
    public float timeKeyboardOpened = 0f;
	
	//UI Objects
	private RagePixelText EnteredTextDisplay;

	
	/// <summary>
	/// Assigned to both text displays that Create builds.
	/// </summary>
	public RagePixelSpriteSheet spriteSheet;
	
	//Typed Character Count Display
	private RagePixelText TypedCountDisplay;
	/// <summary>
	/// Prefix shown before the typed text; it is stripped for counting and for the completed
	/// result.
	/// </summary>
	private string HeaderString;
	
	private bool KeyboardIsActive;
	/// <summary>
	/// Latch for the physical-keyboard path in Update: once a character key is pressed, no other
	/// key is handled until every key is released.
	/// </summary>
	private bool KeyboardKeyPressed;
	/// <summary>
	/// When true, grid keys and the side column (except in the ABC layouts) are drawn one row
	/// lower; navigation rows are unaffected.
	/// </summary>
	private bool KBLineBreak;
	public GameObject debugRedLine;
	
	//Convert Keyboards
	private Dictionary<char, char>DakutenConverter = new Dictionary<char, char>{
		{'か','が'},{'き','ぎ'},{'く','ぐ'},{'け','げ'},{'こ','ご'},
		{'さ','ざ'},{'し','じ'},{'す','ず'},{'せ','ぜ'},{'そ','ぞ'},
		{'た','だ'},{'ち','ぢ'},{'つ','づ'},{'て','で'},{'と','ど'},
		{'は','ば'},{'ひ','び'},{'ふ','ぶ'},{'へ','べ'},{'ほ','ぼ'},
		{'う','ゔ'},{'カ','ガ'},{'キ','ギ'},{'ク','グ'},{'ケ','ゲ'},
		{'コ','ゴ'},{'サ','ザ'},{'シ','ジ'},{'ス','ズ'},{'セ','ゼ'},
		{'ソ','ゾ'},{'タ','ダ'},{'チ','ヂ'},{'ツ','ヅ'},{'テ','デ'},
		{'ト','ド'},{'ハ','バ'},{'ヒ','ビ'},{'フ','ブ'},{'ヘ','ベ'},
        {'ホ','ボ'},{'ウ','ヴ'}
	};
	
	/// <summary>
	/// Maps the base kana that accept a handakuten mark to the marked form, e.g. 'は' to 'ぱ'.
	/// </summary>
	private Dictionary<char, char>HandakutenConverter = new Dictionary<char, char>{
		{'は','ぱ'},{'ひ','ぴ'},{'ふ','ぷ'},{'へ','ぺ'},{'ほ','ぽ'},
		{'ハ','パ'},{'ヒ','ピ'},{'フ','プ'},{'ヘ','ペ'},{'ホ','ポ'}
	};
	
	//Data Managing Characters
	Dictionary<string, DataManagerTypes>DataManagerConverter = new Dictionary<string, DataManagerTypes>
	{
		{"おわり", BetterKeyboardMenu.DataManagerTypes.Done},
		{"ø", BetterKeyboardMenu.DataManagerTypes.Space},
		{"けす", BetterKeyboardMenu.DataManagerTypes.Delete},
		{"カナ", BetterKeyboardMenu.DataManagerTypes.Katakana},
		{"かな", BetterKeyboardMenu.DataManagerTypes.Hiragana},
		{"ABC", BetterKeyboardMenu.DataManagerTypes.Romaji},
		{"Done", BetterKeyboardMenu.DataManagerTypes.Done},
		{"Space", BetterKeyboardMenu.DataManagerTypes.Space},
		{"Delete", BetterKeyboardMenu.DataManagerTypes.Delete},
		{"UPPER", BetterKeyboardMenu.DataManagerTypes.JPUpperABC},
		{"lower", BetterKeyboardMenu.DataManagerTypes.JPLowerABC}
	};	
	

	//Quick Lookup Japanese Keyboards
	Dictionary <int, string> HiraganaKeyboard = new Dictionary <int, string>() { 
		{0, "あいうえお なにぬねの やゆよ ゛"},
		{1, "かきくけこ はひふへほ わをん ゜"},
		{2, "さしすせそ まみむめも ゃゅょっー"},
		{3, "たちつてと らりるれろ ぁぃぅぇぉ"} 
	};
	
	/// <summary>
	/// Each layout row is a string whose character index is the key's column; spaces are gaps that
	/// create no key but still take up a column.
	/// </summary>
	Dictionary <int, string> KatakanaKeyboard = new Dictionary <int, string>() { 
		{0, "アイウエオ ナニヌネノ ヤユヨ ゛"},
		{1, "カキクケコ ハヒフヘホ ワヲン ゜"},
		{2, "サシスセソ マミムメモ ャュョッー"},
		{3, "タチツテト ラリルレロ ァィゥェォ"}
	};
	
	/// <summary>
	/// Columns span 18 characters here, so the side column drawn at column 19 leaves a one-column
	/// gap.
	/// </summary>
	Dictionary <int, string> RomajiKeyboard = new Dictionary <int, string>() { 
		{0, "ABCDEFGHIJKLMN 123"}, 
		{1, "OPQRSTUVWXYZ ! 456"},
		{2, "abcdefghijklmn 789"},
		{3, "opqrstuvwxyz ? 0-_"}
	};
	
	/// <summary>
	/// Eleven columns per row; these layouts draw their side column at column 12.
	/// </summary>
	Dictionary <int, string> UpperABCKeyboard = new Dictionary <int, string>() { 
		{0, "ABCDEFG 123"}, 
		{1, "HIJKLMN 456"},
		{2, "OPQRSTU 789"},
		{3, "VWXYZ   0-_"}
	};
	Dictionary <int, string> LowerABCKeyboard = new Dictionary <int, string>() { 
		{0, "abcdefg 123"}, 
		{1, "hijklmn 456"},
		{2, "opqrstu 789"},
		{3, "vwxyz   0-_"}
	};
	
	/// <summary>
	/// Two rows only, so navigation wraps between rows 0 and 1.
	/// </summary>
	Dictionary <int, string> PronounsKeyboard = new Dictionary <int, string>() { 
		{0, "abcdefghijklmn"}, 
		{1, "opqrstuvwxyz  "}
	};
	
	/// <summary>
	/// Labels for the action column at the right. Each label is split on single spaces, and every
	/// label must exist in DataManagerConverter or building the key throws.
	/// </summary>
	Dictionary <KeyboardMenus, string> LastColumnDict = new Dictionary <KeyboardMenus, string>() {
		{KeyboardMenus.Hiragana, "おわり けす カナ ø"},
		{KeyboardMenus.Katakana, "おわり けす ABC ø"},
		{KeyboardMenus.Romaji, "おわり けす かな ø"},
		{KeyboardMenus.OnlyRomaji, "おわり けす ø"},
		{KeyboardMenus.English, "Done Delete ø"},
		{KeyboardMenus.Pronouns, "Done Delete"},
		{KeyboardMenus.JPUpperABC, "おわり けす lower ø"},
		{KeyboardMenus.JPLowerABC, "おわり けす UPPER ø"},
		{KeyboardMenus.ENUpperABC, "Done Delete lower ø"},
		{KeyboardMenus.ENLowerABC, "Done Delete UPPER ø"}

	};

    /// <summary>
    /// Counts the typed characters excluding the header, by removing every occurrence of
    /// HeaderString. Example: "Text:abc" with header "Text:" gives 3.
    /// </summary>
    public int TypedCharacterCount
    {
        get
        {
            if(string.IsNullOrEmpty(CurrentlyTypedString))
            {
                return 0;
            }

            return CurrentlyTypedString.Replace(HeaderString, string.Empty).ToCharArray().Length;
        }
    }
	#endregion
	
	#region Private Methods
	//Convert Character
	private char ConvertCharToDakuten(char inChar)
	{
		// An unconvertible character logs, plays the error sound and returns '*', which
		// CharacterTyped treats as "type nothing".
		if(!DakutenConverter.ContainsKey(inChar))
		{
            Debug.LogError("--- Unable to convert char " + inChar + " to Dakuten.");
			AudioManager.Instance.PlaySound("Error", 0.5f, false, 0.2f, 0, false);
			return '*';
		}
		
		return DakutenConverter[inChar];
	}
	
	private char ConvertCharToHandakuten(char inChar)
	{
		if(!HandakutenConverter.ContainsKey(inChar))
		{
            Debug.LogError("--- Unable to convert char " + inChar + " to Handakuten.");
			AudioManager.Instance.PlaySound("Error", 0.5f, false, 0.2f, 0, false);
			return '*';
		}
		
		return HandakutenConverter[inChar];
	}

	//Reset Data
	private void ResetAllData()
	{
		// Undoes the narrower spacing the ABC layouts set, so the next layout starts at 12.
		xSpacing = 12;
		
		CurrentlyTypedString = string.Empty;
		CurrentMaxLength = 0;
		
		SelectedKey = null;
		LastSelectedKey = null;
		
		// Key objects are destroyed before the text displays; DestroyImmediate removes them this
		// frame, so a following Create never sees stale objects.
		ClearKeyboardData();
		
		if(EnteredTextDisplay != null)
		{
			DestroyImmediate(EnteredTextDisplay.gameObject);
		}
		if(TypedCountDisplay != null)
		{
			DestroyImmediate(TypedCountDisplay.gameObject);
		}
	}
	
	private void ClearKeyboardData()
	{
		// Destroys and removes from the front until the list is empty, keeping the list and the
		// scene in step.
		while(AllKeysOnKeyboard.Count > 0)
		{
			DestroyImmediate(AllKeysOnKeyboard[0].transform.gameObject);
			AllKeysOnKeyboard.RemoveAt(0);
		}
	}
	
	private void ChangeDisplayedKeyboard(KeyboardMenus inType)
	{
		// The active menu is recorded before rendering because CharacterTyped and the ABC toggles
		// read it; old keys are cleared first so lookups only match the new layout.
		ActiveKeyboardMenu = inType;
		ClearKeyboardData();
		RenderKeyboardType(inType);
	}
	
	private BetterKeyboardKey FindKeyByName(string inKeyName)
	{
		// Matches action keys by their label string; the first match wins.
		return AllKeysOnKeyboard.Find(s => s.keyString == inKeyName);
	}
	
	private BetterKeyboardKey FindKeyByName(char inKeyName)
	{
		// Matches character keys; with a repeated character, the first key created (upper rows,
		// left columns first) is returned.
		return AllKeysOnKeyboard.Find(s => s.keyChar == inKeyName);
	}
	#endregion
	
	#region Keyboard Data
	/// <summary>
	/// Builds all keys for one layout, then wires navigation. Grid keys sit at x = column index and
	/// y = row, and action keys sit in a side column. Keys of the side column are passed to
	/// AssignDirectionKeys with column DataColumns + 1, which is how it tells them apart from grid
	/// keys.
	/// </summary>
	private void RenderKeyboardType(KeyboardMenus inMenuType)
	{
		Dictionary<int, string> keyboardData = null;
		// The four ABC layouts turn this off: their side keys are drawn at column 12 and ignore
		// KBLineBreak.
		bool useLastColumn = true;
		switch(inMenuType)
		{
		case KeyboardMenus.Hiragana:
			keyboardData = HiraganaKeyboard;
            break;
            
		case KeyboardMenus.Katakana:
			keyboardData = KatakanaKeyboard;
            break;

		case KeyboardMenus.Romaji:
			keyboardData = RomajiKeyboard;
            break;

		case KeyboardMenus.OnlyRomaji:
			keyboardData = RomajiKeyboard;
	        break;

		case KeyboardMenus.English:
			keyboardData = RomajiKeyboard;
	        break;

		case KeyboardMenus.JPUpperABC:
			xSpacing = 7;
			useLastColumn = false;
			keyboardData = UpperABCKeyboard;
	        break;

		case KeyboardMenus.JPLowerABC:
			xSpacing = 7;
			useLastColumn = false;
			keyboardData = LowerABCKeyboard;
	        break;

		case KeyboardMenus.ENUpperABC:
			xSpacing = 7;
			useLastColumn = false;
			keyboardData = UpperABCKeyboard;
	        break;

		case KeyboardMenus.ENLowerABC:
			xSpacing = 7;
			useLastColumn = false;
			keyboardData = LowerABCKeyboard;
	        break;
		case KeyboardMenus.Pronouns:
			keyboardData = PronounsKeyboard;
		break;

		}
		
		int DataRows = 0;
		int DataColumns = 0;	
		
		// DataColumns becomes the longest row length, counting gaps. Hiragana row 0 has 5 + 1 + 5
		// + 1 + 3 + 1 + 1 = 17 characters, so DataColumns is 17.
		foreach(KeyValuePair<int,string> kvp in keyboardData)
		{
			int columnCounter = 0;
            char[] strChars;
			strChars = kvp.Value.ToCharArray();
			for (int i = 0; i < strChars.Length; i++) 
			{
				columnCounter++;
                if (strChars[i] == ' ')
                {
                    // The gap still advanced columnCounter, so later keys keep their string index
                    // as column.
                    continue;
                }
                                                                                        
                if(KBLineBreak)
                {
                    AddCharacterToRenderedKeyboard(strChars[i], i, kvp.Key + 1);
                }
                else
                {
                    AddCharacterToRenderedKeyboard(strChars[i], i, kvp.Key);
                }
			}

			// Ends as the key of the last row enumerated; rows are declared from 0 upward, so a
			// four-row layout gives 3.
			DataRows = kvp.Key;
			if(columnCounter > DataColumns)
			{
				DataColumns = columnCounter;
			}
		}
		
		//Last Column
		string lastCol = LastColumnDict[inMenuType];
		// Example: Hiragana gives "おわり", "けす", "カナ", "ø", one side key per row 0 to 3.
		string [] splitRow = lastCol.Split(' ');
 
		if(useLastColumn)
		{
			for(int j = 0; j < splitRow.Length; j++)
            {
                if (KBLineBreak)
                {
                    AddCharacterToRenderedKeyboard(splitRow[j], 19, j + 1);
                }
                else
                {
                    AddCharacterToRenderedKeyboard(splitRow[j], 19, j);
                }
            }
		}
		else
		{
			for(int j = 0; j < splitRow.Length; j++)
            {
                AddCharacterToRenderedKeyboard(splitRow[j], 12, j);
            }
		}
		
								
		// Navigation is wired only after every key exists, because neighbours are found by looking
		// keys up in AllKeysOnKeyboard.
		foreach(KeyValuePair<int,string> kvp in keyboardData)
		{
			char[] keyRow;
			keyRow = kvp.Value.ToCharArray();
			
			for(int i = 0; i < keyRow.Length; i++)
			{
                if (keyRow[i] == ' ')
                {
                    continue;
                }
                                
				BetterKeyboardKey key = FindKeyByName(keyRow[i]);
				
				AssignDirectionKeys(key, kvp.Key, i, DataRows, DataColumns, keyboardData, splitRow);				
			}
		}
		
		for(int i = 0; i < splitRow.Length; i++)
		{
			// Side keys use row = their index in splitRow, so they line up with grid rows of the
			// same number.
			AssignDirectionKeys(FindKeyByName(splitRow[i]), i, DataColumns + 1, DataRows, DataColumns, keyboardData, splitRow);	
		}
	}
	
	/// <summary>
	/// Finds the four neighbours of one key by stepping through the row strings and skipping gaps,
	/// wrapping at the edges. inColumn above inTotalColumns marks a side-column key, whose vertical
	/// moves stay within inLastColumn.
	/// </summary>
	private void AssignDirectionKeys(BetterKeyboardKey inKey, int inRow, int inColumn, int inTotalRows, int inTotalColumns, Dictionary<int, string> inKeyboardDict, string [] inLastColumn)
	{
		int rowCount = 0;
		int colCount = 0;
		BetterKeyboardKey tempKey = null;
		
		// Up from row 0 wraps to the bottom: the last grid row, or the last side key. Example:
		// Hiragana 'あ' at row 0 goes to row 3, giving 'た'.
		if(inRow == 0)
		{
			if(inColumn > inTotalColumns)
			{
				rowCount = inLastColumn.Length - 1;
			}
			else
			{
				rowCount = inTotalRows;
			}
		}
		else
		{	
			rowCount = inRow - 1;
		}

		int BreakBreakLoops = 0;
		while(tempKey == null)
		{
			// Stepping above row 0 leaves the dictionary, so the scan wraps to the bottom row and
			// continues upward.
			if(!inKeyboardDict.ContainsKey(rowCount))
			{
				rowCount = inTotalRows;
			}
				
			if(inColumn > inTotalColumns)
			{
				tempKey = FindKeyByName(inLastColumn[rowCount]);
			}
			else								
			{
				tempKey = GetKeyIfAvailable(inKeyboardDict, rowCount, inColumn);
			}
			
			rowCount --;
			BreakBreakLoops++;
			
			// Caps the upward scan at inTotalRows + 1 tries, so a column of gaps cannot loop
			// forever; UpKey may then stay null.
			if(BreakBreakLoops > inTotalRows)
			{
				//We somehow ended up in a loop with no where to go. Just break out of it.
				Debug.Log("--- TRAP AT: " + inKey.keyChar + " / " + inRow + " / " + inColumn);
				break;
			}
		}
		
		inKey.UpKey = tempKey;
		tempKey = null;
		
		// Down from the last row wraps to row 0; for side keys, the last row is the last label.
		if(inColumn > inTotalColumns)
		{
			if(inRow == inLastColumn.Length - 1)
			{
				rowCount = 0;
			}
			else
			{
				rowCount = inRow + 1;
			}
		}
		else
		{
			if(inRow == inTotalRows)
			{
				rowCount = 0;
			}
			else
			{
				rowCount = inRow + 1;
			}
		}

		while(tempKey == null)
		{
			if(inColumn > inTotalColumns)
			{
				tempKey = FindKeyByName(inLastColumn[rowCount]);
			}
			else
			{
				// Past the last grid row the scan wraps to row 0 and keeps going until it finds a
				// key in this column.
				if(!inKeyboardDict.ContainsKey(rowCount))
				{
					rowCount = 0;
				}
				tempKey = GetKeyIfAvailable(inKeyboardDict, rowCount, inColumn);
			}
			
			rowCount ++;
		}
		
		inKey.DownKey = tempKey;
		tempKey = null;		


		// Left from column 0 wraps to this row's side key; rows without a side key scan left from
		// the last grid column instead.
		if(inColumn == 0)
		{
			if(inRow < inLastColumn.Length)
			{
				tempKey = FindKeyByName(inLastColumn[inRow]);
			}
			else
			{
				//Otherwise it's the final row "jump back end of row"
				colCount = inTotalColumns - 1;
				while(tempKey == null)
				{
					tempKey = GetKeyIfAvailable(inKeyboardDict, inRow, colCount);
					colCount --;
				}
			}
		}
		else
		{
			// Left from a side key lands on the nearest key at the right end of the grid in that
			// row, skipping trailing gaps.
			if(inColumn > inTotalColumns)
			{
				colCount = inTotalColumns - 1;
			}
			else
			{
				colCount = inColumn - 1;
			}
			// Gaps return null, so the loop steps further left. Example: Hiragana 'な' at column 6
			// skips the gap at 5 and finds 'お' at 4.
			while(tempKey == null)
			{
				tempKey = GetKeyIfAvailable(inKeyboardDict, inRow, colCount);
				colCount --;
			}
		}
		
		inKey.LeftKey = tempKey;
		tempKey = null;	


		// Right from a side key wraps to column 0 of its row.
		if(inColumn > inTotalColumns)
		{
			colCount = 0;
		}
		else
		{
			colCount = inColumn + 1;
		}
		
		while(tempKey == null)
		{
			// At the right edge, moves to this row's side key if it has one, otherwise keeps
			// scanning from column 0. Example: Hiragana '゛' at column 16 reaches 17 and gets
			// "おわり".
			if(colCount >= inTotalColumns)
			{
				if(inRow < inLastColumn.Length)
				{
					tempKey = FindKeyByName(inLastColumn[inRow]);
				}
				colCount = 0;
			}
			else
			{
				tempKey = GetKeyIfAvailable(inKeyboardDict, inRow, colCount);
				colCount++;
			}
		}
			

		inKey.RightKey = tempKey;
	}
	
	/// <summary>
	/// Returns null for a gap, which the scans in AssignDirectionKeys use as "keep looking".
	/// inColumn must be below the row string length.
	/// </summary>
	private BetterKeyboardKey GetKeyIfAvailable(Dictionary<int, string> inKeyboardDict, int inRow, int inColumn)
	{
		char[] rowChar = inKeyboardDict[inRow].ToCharArray();
		if(rowChar[inColumn] == ' ')
		{
			return null;
		}
	
		return FindKeyByName(rowChar[inColumn]);
	}
	#endregion
	
	#region Methods To Create Keys
	/// <summary>
	/// Builds an action key from a side-column label. Its type comes from DataManagerConverter, so
	/// the label must be a key there.
	/// </summary>
	private BetterKeyboardKey AddCharacterToRenderedKeyboard(string inStr, int xCharNum, int yCharNum)
	{
		GameObject toInit = new GameObject();
        toInit.name = inStr;
        toInit.transform.parent = transform;
        BetterKeyboardKey script = toInit.AddComponent<BetterKeyboardKey>();

        // Position example: column 19 and row 2 with 12/11 spacing gives (228, -33, 0); the +1
        // keeps row 0 below the text line.
        script.InitKey(new Vector3(xSpacing * xCharNum, ySpacing * -(yCharNum+1), 0), inStr, DataManagerConverter[inStr], this);
        AllKeysOnKeyboard.Add(script);
       
        // Action keys start unhighlighted; character keys are left as InitKey sets them.
        script.RemoveKeyHighlight();
        return script;
	}
	
	/// <summary>
	/// Builds a character key at column xCharNum and row yCharNum, using the same position formula
	/// as the label overload.
	/// </summary>
	private BetterKeyboardKey AddCharacterToRenderedKeyboard(char inChar, int xCharNum, int yCharNum)
	{
        GameObject toInit = new GameObject();
        toInit.name = inChar.ToString();
        toInit.transform.parent = transform;
        BetterKeyboardKey script = toInit.AddComponent<BetterKeyboardKey>();

        script.InitKey(new Vector3(xSpacing * xCharNum, ySpacing * -(yCharNum + 1), 0), inChar, this);
        AllKeysOnKeyboard.Add(script);
        
        return script;
	}
	#endregion
	
	#region Letter Selection
	public void HighlightLetter(BetterKeyboardKey inKey)
	{
		// A null neighbour, e.g. an UpKey the capped scan could not fill, leaves the current
		// selection unchanged.
		if(inKey == null)
		{
            Debug.LogError("--- Attempted to highlight null letter");
			return;
		}
		
		if(SelectedKey != null)
		{
			SelectedKey.RemoveKeyHighlight();
		}
		
		SelectedKey = inKey;
		// LastSelectedKey survives DeHighlightLetter, so InputOccured can restore the cursor after
		// a key loses highlight.
		LastSelectedKey = inKey;
		inKey.HighlightKey();
	}
	
	public void DeHighlightLetter(BetterKeyboardKey inKey)
	{
		// Only the currently selected key can clear the selection; calls for any other key are
		// ignored.
		if(SelectedKey != inKey)
		{
			return;
		}
		
		SelectedKey.RemoveKeyHighlight();
		SelectedKey = null;
	}

    /// <summary>
    /// Handles a raw typed string: a newline or carriage return finishes input, a backspace
    /// deletes, and anything else types only its first character.
    /// </summary>
    public void KeyboardTypeString(string input)
    {
        AudioManager.Instance.PlaySound("Type", 1f, false);
       
        if (input.Contains("\n"))
        {
            Complete();
            return;
        }

        if (input.Contains("\r"))
        {
            Complete();
            return;
        }

        if (input.Contains("\b"))
        {
            DataManagementTypeEntered(DataManagerTypes.Delete);
        }
        else
        {
            CharacterTyped(input.ToCharArray()[0]);
        }
    }
	#endregion
	
	#region Key Types
	/// <summary>
	/// Appends one character unless the limit is reached. In the kana layouts, '゛' and '゜' replace
	/// the previous character with its voiced form instead of being appended.
	/// </summary>
	public void CharacterTyped(char inChar)
	{
        // Equality test: once the count reaches CurrentMaxLength, every further character is
        // dropped, including spaces routed here.
        if (TypedCharacterCount == CurrentMaxLength)
        {
            //Do nothing, the input is already full
            return;
        }

        switch (ActiveKeyboardMenu)
        {
            case KeyboardMenus.Hiragana:
            case KeyboardMenus.Katakana:
                if (inChar == '゛' || inChar == '゜')
                {
                    // A mark with nothing typed before it is rejected with the error sound.
                    if (TypedCharacterCount == 0)
                    {
                        AudioManager.Instance.PlaySound("Error", 0.5f, false, 0.2f, 0, false);
                        return;
                    }
                }

                //Convert Dakuten if chosen
                if (inChar == '゛')
                {
                    // Example: after typing 'か', '゛' converts 'か' to 'が', deletes 'か', then falls
                    // through to append 'が'; the count stays the same.
                    inChar = ConvertCharToDakuten(previousTypedChar);
                    if (inChar == '*')
                    {
                        return;
                    }

                    //Delete previous character
                    DataManagementTypeEntered(DataManagerTypes.Delete);
                }
                else if (inChar == '゜')
                {
                    inChar = ConvertCharToHandakuten(previousTypedChar);
                    if (inChar == '*')
                    {
                        return;
                    }

                    //Delete previous character
                    DataManagementTypeEntered(DataManagerTypes.Delete);
                }

                // 'ø' stands for space: it is sent to the Space action, which calls back here with
                // ' '.
                if (inChar == 'ø')
                {
                    DataManagementTypeEntered(DataManagerTypes.Space);
                    return;
                }

                break;
            case KeyboardMenus.Romaji:
                if (inChar == 'ø')
                {
                    DataManagementTypeEntered(DataManagerTypes.Space);
                    return;
                }
                break;
        }

		// Recorded so a following '゛' or '゜' knows which character to convert.
		previousTypedChar = inChar;
		CurrentlyTypedString += inChar;
        EnteredTextDisplay.SetText("<color=108,207,255>" + CurrentlyTypedString + "</color>");
        TypedCountDisplay.SetText("<color=128,128,128>" + TypedCharacterCount.ToString() + "/" + CurrentMaxLength.ToString() + "</color>");

        
	}
	
	char previousTypedChar;
	/// <summary>
	/// Carries out an action key: delete, done, layout switch or space. After a layout switch, the
	/// cursor moves to the key that switches onward in the new layout.
	/// </summary>
	public void DataManagementTypeEntered(DataManagerTypes inType)
	{		
		switch(inType)
		{
		case DataManagerTypes.Delete:

            // Deleting is refused once only the header remains, so the header can never be erased.
            if (CurrentlyTypedString.CompareTo(HeaderString) == 0)
            {
                AudioManager.Instance.PlaySound("Error", 0.5f, false, 0.2f, 0, false);
                return;
            }

			AudioManager.Instance.PlaySound("Type", 1f, false);
			char [] charInput = CurrentlyTypedString.ToCharArray();
			CurrentlyTypedString = string.Empty;
			for(int i = 0; i < charInput.Length - 1; i ++)
			{
				CurrentlyTypedString += charInput[i];
			}

			// Example: "Text:か" becomes "Text:" and previousTypedChar becomes ':', the character
			// before the removed one.
			previousTypedChar = charInput[charInput.Length - 2];
            TypedCountDisplay.SetText("<color=128,128,128>" + TypedCharacterCount.ToString() + "/" + CurrentMaxLength.ToString() + "</color>");
            EnteredTextDisplay.SetText("<color=108,207,255>" + CurrentlyTypedString + "</color>");
		    EnteredTextDisplay.refreshMesh(false);
			break;

		case DataManagerTypes.Done:

			Complete();
			break;

		case DataManagerTypes.Hiragana:
			
			// The layout cycle is Hiragana → Katakana → Romaji → Hiragana; each switch highlights
			// the next switch key, so repeated presses keep cycling.
			ChangeDisplayedKeyboard(KeyboardMenus.Hiragana);
			HighlightLetter(FindKeyByName("カナ"));
			break;

		case DataManagerTypes.Katakana:
			
			ChangeDisplayedKeyboard(KeyboardMenus.Katakana);
			HighlightLetter(FindKeyByName("ABC"));
			break;

		case DataManagerTypes.Romaji:

			ChangeDisplayedKeyboard(KeyboardMenus.Romaji);
			HighlightLetter(FindKeyByName("かな"));
			break;

		case DataManagerTypes.JPUpperABC:

			// The "UPPER" key keeps the English or Japanese variant: from ENLowerABC it goes to
			// ENUpperABC, otherwise to JPUpperABC.
			ChangeDisplayedKeyboard(ActiveKeyboardMenu == KeyboardMenus.ENLowerABC ? KeyboardMenus.ENUpperABC : KeyboardMenus.JPUpperABC);
			HighlightLetter(FindKeyByName("lower"));
			break;

		case DataManagerTypes.ENUpperABC:
			
			ChangeDisplayedKeyboard(KeyboardMenus.ENUpperABC);
			HighlightLetter(FindKeyByName("lower"));
			break;

		case DataManagerTypes.JPLowerABC:
			
			// Mirrors the case above: from ENUpperABC it goes to ENLowerABC, otherwise to
			// JPLowerABC.
			ChangeDisplayedKeyboard(ActiveKeyboardMenu == KeyboardMenus.ENUpperABC ? KeyboardMenus.ENLowerABC : KeyboardMenus.JPLowerABC);
			HighlightLetter(FindKeyByName("UPPER"));
			break;

		case DataManagerTypes.ENLowerABC:
			
			ChangeDisplayedKeyboard(KeyboardMenus.ENLowerABC);
			HighlightLetter(FindKeyByName("UPPER"));
			break;

        case DataManagerTypes.Space:
            AudioManager.Instance.PlaySound("Type", 1f, false);
            // Goes through CharacterTyped, so spaces count toward the limit like any other
            // character.
            CharacterTyped(' ');
            break;
		}
	}
	#endregion
	
	#region External Methods
	/// <summary>
	/// Resets and opens the keyboard. keyboard must be one of the six names below, because the
	/// first rendered key receives the initial highlight. inHeader defaults to "Text:".
	/// </summary>
	public void Create(int inCharLimit, string inHeader = "", string keyboard = "english", bool lineBreak = false)
	{
		ResetAllData();
		
		if(string.IsNullOrEmpty(inHeader))
		{
			inHeader = "Text:";
		}
			
		GameObject ent_txt = new GameObject();
		ent_txt.name = "User Entered Text";
		ent_txt.transform.parent = transform;
		ent_txt.transform.localPosition = Vector3.zero;
		ent_txt.transform.localScale = Vector3.one;
		EnteredTextDisplay = ent_txt.AddComponent<RagePixelText>();
		EnteredTextDisplay.spriteSheet = spriteSheet;
		
		GameObject char_txt = new GameObject();
		char_txt.name = "Typed Character Count";
		char_txt.transform.parent = transform;
		// Only the horizontal position of the count display depends on the layout: +80, +242 or
		// +232 from this object's x.
		if(keyboard == "savesJP" || keyboard == "savesEN")
		{
			char_txt.transform.localPosition = new Vector3(transform.localPosition.x + 80, 0f, 0f);
		}
		else if(keyboard == "pronouns")
		{
			char_txt.transform.localPosition = new Vector3(transform.localPosition.x + 242, 0f, 0f);
		}
		else
		{
			char_txt.transform.localPosition = new Vector3(transform.localPosition.x + 232, 0f, 0f);
		}
		
		char_txt.transform.localScale = Vector3.one;
		TypedCountDisplay = char_txt.AddComponent<RagePixelText>();
		TypedCountDisplay.spriteSheet = spriteSheet;
		
		// The typed text starts as the header itself; deletes and counts rely on this prefix.
		CurrentlyTypedString = inHeader;
		CurrentMaxLength = inCharLimit;
        KBLineBreak = lineBreak;
		
		HeaderString = inHeader;
		
		if(keyboard == "japanese")
		{
			ChangeDisplayedKeyboard(KeyboardMenus.Hiragana);
		}
		else if(keyboard == "onlyRomaji")
		{
			ChangeDisplayedKeyboard(KeyboardMenus.OnlyRomaji);
		}
		else if(keyboard == "english")
		{
			ChangeDisplayedKeyboard(KeyboardMenus.English);
		}
		else if(keyboard == "savesJP")
		{
			ChangeDisplayedKeyboard(KeyboardMenus.JPUpperABC);
		}
		else if(keyboard == "savesEN")
		{
			ChangeDisplayedKeyboard(KeyboardMenus.ENUpperABC);
		}
		else if(keyboard == "pronouns")
		{
			ChangeDisplayedKeyboard(KeyboardMenus.Pronouns);
		}
		
		EnteredTextDisplay.SetText("<color=108,207,255>" + HeaderString + "</color>");
        TypedCountDisplay.SetText("<color=128,128,128>0/" + CurrentMaxLength.ToString() + "</color>");
		
		// Layout and displays must exist before this; the first key created is the top-left grid
		// key.
		HighlightLetter(AllKeysOnKeyboard[0]);
		
        InputManager.Blocked = false;
        // Subscribed here and removed in Complete; each Create is expected to pair with one
        // Complete, or InputOccured is added again.
        InputActionManager.InputUpdate += InputOccured;
        KeyboardIsActive = true;

        timeKeyboardOpened = Time.time;
	}
	
	/// <summary>
	/// Finishes input. The handler is removed first, then listeners get the text with every header
	/// occurrence removed, and then all state and objects are cleared.
	/// </summary>
	public void Complete()
	{
        InputActionManager.InputUpdate -= InputOccured;
		if(KeyboardCompleted != null)
			KeyboardCompleted(CurrentlyTypedString.Replace(HeaderString, string.Empty));

		KeyboardIsActive = false;
		ResetAllData();
	}
	#endregion
	
	#region Update
	void Update()
	{
        if (!KeyboardIsActive && Debug.isDebugBuild)
        {
            // Only while the keyboard is closed in a debug build, pressing M toggles debugRedLine.
            if (Input.GetKeyDown(KeyCode.M) && Input.GetKeyDown(KeyCode.M))
            {
                debugRedLine.SetActive(!debugRedLine.active);
            }
        }

        //Non-Xbox keyboard support
        if (KeyboardIsActive && Input.anyKeyDown && !KeyboardKeyPressed)
        {
            // Backspace, Delete, Space and Enter are mapped to actions before falling back to
            // typed text, so they never match a character key.
            if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
            {
                DataManagementTypeEntered(DataManagerTypes.Delete);
            }
            else if (Input.GetKeyDown(KeyCode.Space))
            {
                DataManagementTypeEntered(DataManagerTypes.Space);
            }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (SelectedKey != null)
                {
                    SelectedKey.PressKey();
                }
            }
            else
            {
                // Uses the first character typed this frame; it is handled only if it matches a
                // key in the current layout.
                char[] cString = Input.inputString.ToCharArray();
                if (cString != null && cString.Length > 0)
                {
                    BetterKeyboardKey foundKey = FindKeyByName(cString[0]);
                    if (foundKey != null)
                    {
                        KeyboardKeyPressed = true;
                        foundKey.PressKey();
                    }
                }
            }
        }
        else if (!Input.anyKey)
            KeyboardKeyPressed = false;
	}

    private float lastInputTime;
    private bool keyPressed;
    /// <summary>
    /// Handles bound input actions: arrows move the highlight along the neighbour links, Use
    /// presses the selected key, and Back deletes.
    /// </summary>
    void InputOccured(PlayerAction inAction)
    {
        // Actions within 0.15 seconds of the last handled one are ignored.
        if ((Time.time - lastInputTime) < 0.15f)
        {
            return;
        }

        // While a press is latched, only a release gets through; the release clears the latch and
        // is then handled like any other action.
        if (keyPressed && !inAction.WasReleased)
        {
            return;
        }

        if (inAction.WasReleased)
        {
            keyPressed = false;
        }

        lastInputTime = Time.time;

        // Restores the cursor when DeHighlightLetter has cleared the selection.
        if(SelectedKey == null)
        {
            SelectedKey = LastSelectedKey;
        }
        
        // Maps the action's name to its enum value; actions not listed here do nothing.
        switch (InputActionManager.singleton.bindings.ActionNameLookup[inAction.Name])
        {
            case ROMBindings.InputActions.MoveLeft:
            case ROMBindings.InputActions.KeyboardMoveLeft:
                keyPressed = true;
                HighlightLetter(SelectedKey.LeftKey);
                break;
            case ROMBindings.InputActions.MoveRight:
            case ROMBindings.InputActions.KeyboardMoveRight:
                keyPressed = true;
                HighlightLetter(SelectedKey.RightKey);
                break;
            case ROMBindings.InputActions.MoveUp:
            case ROMBindings.InputActions.KeyboardMoveUp:
                keyPressed = true;
                HighlightLetter(SelectedKey.UpKey);
                break;
            case ROMBindings.InputActions.MoveDown:
            case ROMBindings.InputActions.KeyboardMoveDown:
                keyPressed = true;
                HighlightLetter(SelectedKey.DownKey);
                break;
            case ROMBindings.InputActions.Use:
                keyPressed = true;
                SelectedKey.PressKey();
                break;
            case ROMBindings.InputActions.Back:
                keyPressed = true;
                DataManagementTypeEntered(DataManagerTypes.Delete);
                break;
        }
    }
	
	/// <summary>
	/// The debug line starts hidden; Update can toggle it later in debug builds.
	/// </summary>
	void Start()
	{
		if(debugRedLine != null)
		{
			debugRedLine.SetActive(false);
		}
	}
	#endregion
}
