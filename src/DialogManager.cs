using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class DialogManager : Manager
{
	private static DialogManager _instance;

	public Typewriter dialogTypewriter;

	public TextMenu _dialogMenu;

	private bool _showingDialog;

	private bool _hasMenu;

	/// <summary>
	/// Filled by ParseMenuFromDialog and read later by finishedTyping, so it holds the options of
	/// the passage shown last.
	/// </summary>
	private List<string> _menuOptions;

	/// <summary>
	/// Keys are full Resources paths that include the localization code, so each language caches
	/// its own assets until ClearAssetCache.
	/// </summary>
	private readonly Dictionary<string, TextAsset> _loadedAssets = new Dictionary<string, TextAsset>();

	/// <summary>
	/// _currDialog and _currNode are part of every cycle and sequence counter key, so the counters
	/// are kept per dialog node.
	/// </summary>
	private string _currDialog;

	private string _currNode;

	private Tale _currentTale;

	private TalePointer _currentTalePointer;

	public TextMenu DialogMenu
	{
		get
		{
			return _dialogMenu;
		}
		set
		{
			_dialogMenu = value;
			_dialogMenu.DisableOnPause = true;
		}
	}

	public static DialogManager Instance
	{
		get
		{
			return Manager.GetInstance<DialogManager>(ref _instance);
		}
		private set
		{
		}
	}

	public bool Showing
	{
		get
		{
			return _showingDialog;
		}
		private set
		{
		}
	}

	protected override void Init()
	{
	}

	// The dialog manager comes with each GUI; the one loaded last is the instance.
	void Awake()
	{
		_instance = this;
	}

	public void ShowInfo(string infoString)
	{
		dialogTypewriter.SetText(infoString);
	}

	public void ClearAssetCache()
	{
		_loadedAssets.Clear();
	}

	/// <summary>
	/// Parses the file on every call, since only the asset is cached; it returns false when the
	/// asset is missing or the node (null meaning "Root") is absent.
	/// </summary>
	public bool CheckDialog(string dialogFileName, string node)
	{
		string key = "Dialogs/" + LanguageManager.LocalizationString + "/" + dialogFileName;
		TextAsset textAsset = null;
		if (_loadedAssets.ContainsKey(key))
		{
			textAsset = _loadedAssets[key];
		}
		else
		{
			textAsset = Resources.Load(key) as TextAsset;
			if (textAsset != null)
			{
				_loadedAssets.Add(key, textAsset);
			}
		}
		if (textAsset == null)
		{
			return false;
		}
		Tale tale = Tale.ParseTaleFile(textAsset.text);
		if (node == null)
		{
			node = "Root";
		}
		return tale.HasPassage(node);
	}

	/// <summary>
	/// The fields are always updated, but with noUpdate the Memory keys are left unchanged. A null
	/// node leaves _currNode null while Memory stores "Root". If the asset is missing, the Memory
	/// keys are cleared and nothing is shown, and the previous tale stays loaded.
	/// </summary>
	public void LoadDialog(string dialogFileName, string node = null, bool clearLocals = true, string prepend = null, bool pushMenu = true, bool noUpdate = false, bool rollover = false)
	{
		if (!noUpdate)
		{
			Memory.Set("currDialog", dialogFileName);
			Memory.Set("currNode", (node != null) ? node : "Root");
		}
		_currDialog = dialogFileName;
		_currNode = node;
		if (clearLocals)
		{
			Memory.ClearDialogLocals();
		}
		string key = "Dialogs/" + LanguageManager.LocalizationString + "/" + dialogFileName;
		TextAsset textAsset = null;
		if (_loadedAssets.ContainsKey(key))
		{
			textAsset = _loadedAssets[key];
		}
		else
		{
			textAsset = Resources.Load(key) as TextAsset;
			if (textAsset != null)
			{
				_loadedAssets.Add(key, textAsset);
			}
		}
		if (null == textAsset || textAsset.text == null)
		{
			Memory.Set("currDialog", string.Empty);
			Memory.Set("currNode", string.Empty);
			return;
		}
		_currentTale = Tale.ParseTaleFile(textAsset.text);
		_currentTalePointer = _currentTale.CreatePointer((node != null) ? node : "Root");
		showCurrentDialog(prepend, rollover, pushMenu);
	}

	public void PreLoadTextAsset(string path)
	{
		StartCoroutine(PreLoadTextAssetRoutine(path));
	}

	/// <summary>
	/// Runs asynchronously and polls each frame; it checks the cache again after loading because a
	/// synchronous LoadDialog may have cached the same path in the meantime.
	/// </summary>
	private IEnumerator PreLoadTextAssetRoutine(string path)
	{
		string filePath = "Dialogs/" + LanguageManager.LocalizationString + "/" + path;
		if (_loadedAssets.ContainsKey(filePath))
		{
			yield break;
		}
		ResourceRequest request = Resources.LoadAsync<TextAsset>(filePath);
		while (!request.isDone)
		{
			yield return new WaitForEndOfFrame();
		}
		TextAsset ta = request.asset as TextAsset;
		if (ta != null && !_loadedAssets.ContainsKey(filePath))
		{
			_loadedAssets.Add(filePath, ta);
		}
	}

	public void PrintText(string text, bool immediate = false, bool rollover = false)
	{
		dialogTypewriter.ClearText();
		dialogTypewriter.SetText(text, 0f, immediate, false, rollover);
	}

	/// <summary>
	/// Adds the glyph width plus kerning for each character outside &lt;...&gt; tags, and
	/// whitespace adds nothing. In a C# switch the placement of default does not matter, so
	/// whitespace still reaches its own empty case.
	/// </summary>
	public int PrintableTextPixels(string source, int kerning = 1)
	{
		int pixels = 0;
		int tagDepth = 0;
		for (int i = 0; i < source.Length; i++)
		{
			switch (source[i])
			{
			case '<':
				tagDepth++;
				break;
			case '>':
				tagDepth--;
				break;
			default:
				if (tagDepth < 1)
				{
					pixels += dialogTypewriter.portraitTextObject.spriteSheet.GetWidthOfChar(source[i]) + kerning;
				}
				break;
			case '\n':
			case '\r':
			case '\t':
			case '\v':
			case '\f':
			case ' ':
				break;
			}
		}
		return pixels;
	}

	/// <summary>
	/// Counts visible non-whitespace characters outside tags: "Hi &lt;b&gt;yo&lt;/b&gt;" gives 4.
	/// </summary>
	public static int PrintableTextLength(string source)
	{
		int length = 0;
		int tagDepth = 0;
		for (int i = 0; i < source.Length; i++)
		{
			switch (source[i])
			{
			case '<':
				tagDepth++;
				break;
			case '>':
				tagDepth--;
				break;
			default:
				if (tagDepth < 1)
				{
					length++;
				}
				break;
			case '\n':
			case '\r':
			case '\t':
			case '\v':
			case '\f':
			case ' ':
				break;
			}
		}
		return length;
	}

	/// <summary>
	/// Returns short texts (fewer than 30 printable characters) unchanged. Otherwise it flattens
	/// line breaks to spaces, starts each &lt;setText on a new line, then walks the characters and
	/// adds up glyph widths until the line reaches lineWidth (240 when wrapping is enabled and no
	/// width is given). At that point it turns the last space before the overflow into a newline.
	/// With 6 px glyphs and kerning 1, a line fills after about 35 characters.
	/// </summary>
	private string FormatTextForWrap(string source, int lineWidth = 0, int kerning = 1)
	{
		if (PrintableTextLength(source) < 30 || PrintableTextPixels(source) < lineWidth)
		{
			return source;
		}
		if (lineWidth < 1 && null != SceneManager.Instance && SceneManager.Instance.WordwrapEnabled)
		{
			lineWidth = 240;
		}
		char[] chars = source.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", " ")
			.Replace("  ", " ")
			.Replace("<setText", "\n<setText")
			.ToCharArray();
		int index = 0;
		int length = chars.Length;
		while (index < length)
		{
			// Reserves 36 pixels at the start of the line when the source from this index onward
			// contains "profileBox".
			int linePixels = ((!Utils.FastSubstring(source, index, -1).Contains("profileBox")) ? 0 : 36);
			int lineStart = index;
			while (linePixels < lineWidth && index < length)
			{
				switch (chars[index])
				{
				case '<':
				{
					// A <menu> block is skipped whole, up to its 7-character closing tag, so menu
					// options never count toward line width or get broken.
					if (chars[index + 1] == 'm' && chars[index + 2] == 'e' && chars[index + 3] == 'n' && chars[index + 4] == 'u')
					{
						while (index < length)
						{
							if (chars[index] == '<' && chars[index + 1] == '/' && chars[index + 2] == 'm' && chars[index + 3] == 'e' && chars[index + 4] == 'n' && chars[index + 5] == 'u')
							{
								index += 7;
								break;
							}
							index++;
						}
						break;
					}
					// Other tags, nested ones included, are stepped over without adding width.
					int tagDepth = 1;
					while (tagDepth > 0)
					{
						index++;
						switch (chars[index])
						{
						case '<':
							tagDepth++;
							break;
						case '>':
							tagDepth--;
							break;
						}
					}
					break;
				}
				case '\n':
					linePixels = 0;
					break;
				default:
					linePixels += dialogTypewriter.portraitTextObject.spriteSheet.GetWidthOfChar(chars[index]) + kerning;
					break;
				}
				index++;
			}
			// The text ended before the line filled, so this ends the outer loop with no break
			// inserted.
			if (index >= length)
			{
				continue;
			}
			int overflowIndex = index;
			// Walks back to the nearest space or newline and jumps over whole tags, so a line
			// break never lands inside a tag.
			while (index > 0 && chars[index] != ' ' && chars[index] != '\n')
			{
				if (chars[index] == '>')
				{
					int tagDepth = 1;
					while (tagDepth > 0 && index > 1)
					{
						index--;
						switch (chars[index])
						{
						case '<':
							tagDepth--;
							break;
						case '>':
							tagDepth++;
							break;
						}
					}
				}
				index--;
			}
			if (index <= lineStart)
			{
				// no break on this line (a word wider than the line, or text without spaces): break where it overflows
				index = overflowIndex;
				chars = new string(chars).Insert(index, " ").ToCharArray();
				length++;
			}
			// The space found is replaced by the newline, so no extra character is added in the
			// usual case.
			chars[index] = '\n';
		}
		return new string(chars);
	}

	/// <summary>
	/// The order matters: the menu is parsed after the tag expansions so that its options are
	/// final, and _hasMenu is what finishedTyping later acts on. The menu is pushed only if it is
	/// not already active, and a passage that begins with &lt;endMenu&gt; never pushes it.
	/// </summary>
	public void showCurrentDialog(string prepend = null, bool rollover = false, bool pushMenu = true)
	{
		string text = _currentTalePointer.GetCurrentPassage().RunLogic();
		if (SceneManager.Instance.WordwrapEnabled && dialogTypewriter.AutowrapText)
		{
			text = FormatTextForWrap(text);
		}
		ParseCycleString(ref text);
		ParseSequenceString(ref text);
		ParseRandomString(ref text);
		_hasMenu = ParseMenuFromDialog(ref text);
		dialogTypewriter.callbackDialogManagerOnFinish = true;
		dialogTypewriter.ClearText();
		// A passage containing <cutscene> cannot be skipped by the player.
		dialogTypewriter.NoSkip = text.Contains("<cutscene>");
		if (text.Trim().StartsWith("<endMenu>"))
		{
			pushMenu = false;
		}
		if (pushMenu && MenuManager.ActiveMenu() != DialogMenu)
		{
			MenuManager.PushMenuNextFrame(DialogMenu);
		}
		dialogTypewriter.holding = false;
		dialogTypewriter.TimePerCharacter = Typewriter.DEFAULT_TIME_PER_CHARACTER;
		dialogTypewriter.SetText(prepend + text, 0f, false, false, rollover);
		_showingDialog = true;
	}

	/// <summary>
	/// For each &lt;cycle&gt; block the options are the [...] contents. The counter key joins
	/// optional scene and dialog prefixes (set when a line of the block is exactly "scene" or
	/// "dialog"), "CYC_", the first word of the first option, and the current dialog and node. Each
	/// showing reads the stored index and stores the next one modulo the option count. With 3
	/// options and 2 stored, option 2 is shown and 0 is stored. The loop repeats until the value
	/// read is in range.
	/// </summary>
	public void ParseCycleString(ref string dialog)
	{
		string text = dialog;
		Regex regex = new Regex("<cycle>([\\s\\w\\W]*?)</cycle>");
		MatchCollection matchCollection = regex.Matches(text);
		if (matchCollection.Count == 0)
		{
			return;
		}
		for (int i = 0; i < matchCollection.Count; i++)
		{
			text = matchCollection[i].Groups[0].Value;
			regex = new Regex("\\[([\\s\\w\\W]*?)\\]");
			MatchCollection options = regex.Matches(text);
			string choice = string.Empty;
			if (options.Count != 0)
			{
				bool sceneLocal = false;
				bool dialogLocal = false;
				string[] lines = text.Split('\n');
				foreach (string line in lines)
				{
					if (line.Equals("scene"))
					{
						sceneLocal = true;
						break;
					}
				}
				lines = text.Split('\n');
				foreach (string line in lines)
				{
					if (line.Equals("dialog"))
					{
						dialogLocal = true;
						break;
					}
				}
				string key = (sceneLocal ? Memory.SCENE_LOCAL_PREFIX.ToString() : string.Empty) + (dialogLocal ? Memory.DIALOG_LOCAL_PREFIX.ToString() : string.Empty) + "CYC_" + options[0].Groups[1].Value.Split(' ')[0] + _currDialog + _currNode;
				int index = -1;
				do
				{
					index = (int)Memory.Get(key, Memory.UNDEFINED_STRING);
					Memory.Set(key, (float)(((int)Memory.Get(key, Memory.UNDEFINED_STRING) + 1) % options.Count));
				}
				while (index < 0 || index >= options.Count);
				choice = options[index].Groups[1].Value;
			}
			// Replaces every identical copy of the block in the dialog with the chosen option, or
			// with empty text when the block has no options.
			dialog = dialog.Replace(text, choice);
		}
	}

	/// <summary>
	/// Built like ParseCycleString with a "SEQ_" key, but the counter is clamped at the last option
	/// instead of wrapping: with 3 options, successive showings give 0, 1, 2, 2, 2.
	/// </summary>
	public void ParseSequenceString(ref string dialog)
	{
		string text = dialog;
		Regex regex = new Regex("<sequence>([\\s\\w\\W]*?)</sequence>");
		MatchCollection matchCollection = regex.Matches(text);
		if (matchCollection.Count == 0)
		{
			return;
		}
		for (int i = 0; i < matchCollection.Count; i++)
		{
			text = matchCollection[i].Value;
			regex = new Regex("\\[([\\s\\w\\W]*?)\\]");
			MatchCollection options = regex.Matches(text);
			string choice = string.Empty;
			if (options.Count != 0)
			{
				bool sceneLocal = false;
				bool dialogLocal = false;
				string[] lines = text.Split('\n');
				foreach (string line in lines)
				{
					if (line.Equals("scene"))
					{
						sceneLocal = true;
						break;
					}
				}
				lines = text.Split('\n');
				foreach (string line in lines)
				{
					if (line.Equals("dialog"))
					{
						dialogLocal = true;
						break;
					}
				}
				string key = (sceneLocal ? Memory.SCENE_LOCAL_PREFIX.ToString() : string.Empty) + (dialogLocal ? Memory.DIALOG_LOCAL_PREFIX.ToString() : string.Empty) + "SEQ_" + options[0].Groups[1].Value.Split(' ')[0] + _currDialog + _currNode;
				int index = (int)Memory.Get(key, Memory.UNDEFINED_STRING);
				Memory.Set(key, (float)Mathf.Clamp((int)Memory.Get(key, Memory.UNDEFINED_STRING) + 1, 0, options.Count - 1));
				choice = options[index].Groups[1].Value;
			}
			dialog = dialog.Replace(text, choice);
		}
	}

	public void ParseRandomString(ref string dialog)
	{
		string text = dialog;
		Regex regex = new Regex("<random>([\\s\\w\\W]*?)</random>");
		MatchCollection matchCollection = regex.Matches(text);
		if (matchCollection.Count == 0)
		{
			return;
		}
		for (int i = 0; i < matchCollection.Count; i++)
		{
			text = matchCollection[i].Groups[0].Value;
			regex = new Regex("\\[([\\s\\w\\W]*?)\\]");
			MatchCollection options = regex.Matches(text);
			string choice = string.Empty;
			if (options.Count != 0)
			{
				// Scales the random value to 0–1000 and takes it modulo the option count; a value
				// of 0.5 with 3 options picks 500 % 3 = 2.
				choice = options[(int)(UnityEngine.Random.value * 1000f % options.Count)].Groups[1].Value;
			}
			dialog = dialog.Replace(text, choice);
		}
	}

	public bool ParseMenuFromDialog(ref string dialog)
	{
		// For Japanese text, each of these punctuation marks ends up followed by exactly one space
		// (any existing space is removed first, then one is added), which gives the word-wrapper
		// places to break.
		if (LanguageManager.Localization == LocalizationCode.JP)
		{
			dialog = dialog.Replace("、 ", "、");
			dialog = dialog.Replace("、", "、 ");
			dialog = dialog.Replace("。 ", "。");
			dialog = dialog.Replace("。", "。 ");
			dialog = dialog.Replace("! ", "!");
			dialog = dialog.Replace("!", "! ");
			dialog = dialog.Replace("? ", "?");
			dialog = dialog.Replace("?", "? ");
			dialog = dialog.Replace("！ ", "！");
			dialog = dialog.Replace("！", "！ ");
		}
		string text = dialog;
		if (_menuOptions != null)
		{
			_menuOptions.Clear();
		}
		else
		{
			_menuOptions = new List<string>();
		}
		if (dialog.Contains("<menu>"))
		{
			// Splits at the first <menu>: the dialog keeps the text before it, and text keeps
			// everything from <menu> to the end.
			dialog = Utils.FastSubstring(dialog, 0, dialog.IndexOf("<menu>"));
			text = Utils.FastSubstring(text, text.IndexOf("<menu>"), text.Length - dialog.Length);
		}
		else
		{
			return false;
		}
		// The greedy match needs a closing </menu>; without one, no menu is reported even though
		// the dialog was already cut.
		Regex regex = new Regex("<menu>([\\s\\w\\W]*)</menu>");
		MatchCollection matchCollection = regex.Matches(text);
		if (matchCollection.Count == 0)
		{
			return false;
		}
		// Each [[...]] inside the menu block becomes one option, in order.
		regex = new Regex("\\[\\[([\\s\\w\\W]*?)\\]\\]");
		matchCollection = regex.Matches(text);
		for (int i = 0; i < matchCollection.Count; i++)
		{
			_menuOptions.Add(matchCollection[i].Groups[1].Value);
		}
		return true;
	}

	/// <summary>
	/// Reached through the typewriter once typing ends, because showCurrentDialog sets
	/// callbackDialogManagerOnFinish. Typewriter input stays off while the options are shown; the
	/// selection callback loads the chosen node, turns input back on and clears the menu text.
	/// </summary>
	public void finishedTyping()
	{
		dialogTypewriter.ClearText();
		if (_hasMenu)
		{
			string text = string.Empty;
			for (int i = 0; i < _menuOptions.Count; i++)
			{
				text = text + _menuOptions[i] + ((i < _menuOptions.Count - 1) ? "\n" : string.Empty);
			}
			DialogMenu.UpdateCreationTime();
			dialogTypewriter.takeInput = false;
			DialogMenu.SetMenuText(text, delegate(string selection)
			{
				dialogMenuOptionChosen(selection);
				dialogTypewriter.takeInput = true;
				DialogMenu.SetMenuText(string.Empty);
			});
		}
	}

	/// <summary>
	/// Unlike the dialog flow, this pushes the menu at once and pops it again after the selection
	/// has been handled.
	/// </summary>
	public void showMenu(string menu, Action<string> callback, bool ignoreTags = false)
	{
		MenuManager.PushMenu(DialogMenu);
		dialogTypewriter.takeInput = false;
		dialogTypewriter.ClearText();
		DialogMenu.UpdateCreationTime();
		DialogMenu.SetMenuText(menu, delegate(string selection)
		{
			callback(selection);
			dialogTypewriter.takeInput = true;
			DialogMenu.SetMenuText(string.Empty);
			MenuManager.PopMenuIf(DialogMenu);
		}, ignoreTags);
	}

	/// <summary>
	/// With preserveKeys the Memory keys keep the dialog and node, which LoadDialog can later
	/// reuse.
	/// </summary>
	public void finishedDialog(bool preserveKeys = false, bool popMenu = true)
	{
		if (popMenu)
		{
			MenuManager.PopMenuIf(DialogMenu);
		}
		if (!preserveKeys)
		{
			Memory.Set("currNode", string.Empty);
			Memory.Set("currDialog", string.Empty);
		}
		_showingDialog = false;
	}

	/// <summary>
	/// Options written as "label|node" jump to the part after the first bar: "Leave|Exit" loads
	/// "Exit", and text without a bar is used as the node name itself.
	/// </summary>
	public void dialogMenuOptionChosen(string optionText)
	{
		if (optionText.Contains("|"))
		{
			optionText = optionText.Split('|')[1];
		}
		LoadNode(optionText);
	}

	/// <summary>
	/// With dirty, the tale is refreshed and a new pointer is made. Otherwise the pointer moves
	/// only to a node it contains, and an unknown node still updates Memory and _currNode but shows
	/// nothing.
	/// </summary>
	public void LoadNode(string node, bool dirty = false)
	{
		Memory.Set("currNode", node);
		_currNode = node;
		if (dirty)
		{
			_currentTale.Refresh();
			_currentTalePointer = _currentTale.CreatePointer((node != null) ? node : "Root");
			showCurrentDialog(null, false, false);
		}
		else if (_currentTalePointer != null && _currentTalePointer.ContainsNode(node))
		{
			_currentTalePointer.MovePointerTo(node);
			showCurrentDialog(null, false, false);
		}
	}
}
