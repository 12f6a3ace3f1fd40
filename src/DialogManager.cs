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

	private List<string> _menuOptions;

	private readonly Dictionary<string, TextAsset> _loadedAssets = new Dictionary<string, TextAsset>();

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

	public int PrintableTextPixels(string source, int kerning = 1)
	{
		int num = 0;
		int num2 = 0;
		for (int i = 0; i < source.Length; i++)
		{
			switch (source[i])
			{
			case '<':
				num2++;
				break;
			case '>':
				num2--;
				break;
			default:
				if (num2 < 1)
				{
					num += dialogTypewriter.portraitTextObject.spriteSheet.GetWidthOfChar(source[i]) + kerning;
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
		return num;
	}

	public static int PrintableTextLength(string source)
	{
		int num = 0;
		int num2 = 0;
		for (int i = 0; i < source.Length; i++)
		{
			switch (source[i])
			{
			case '<':
				num2++;
				break;
			case '>':
				num2--;
				break;
			default:
				if (num2 < 1)
				{
					num++;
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
		return num;
	}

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
		char[] array = source.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", " ")
			.Replace("  ", " ")
			.Replace("<setText", "\n<setText")
			.ToCharArray();
		int num = 0;
		int num2 = array.Length;
		while (num < num2)
		{
			int num3 = ((!Utils.FastSubstring(source, num, -1).Contains("profileBox")) ? 0 : 36);
			int num6 = num;
			while (num3 < lineWidth && num < num2)
			{
				switch (array[num])
				{
				case '<':
				{
					if (array[num + 1] == 'm' && array[num + 2] == 'e' && array[num + 3] == 'n' && array[num + 4] == 'u')
					{
						while (num < num2)
						{
							if (array[num] == '<' && array[num + 1] == '/' && array[num + 2] == 'm' && array[num + 3] == 'e' && array[num + 4] == 'n' && array[num + 5] == 'u')
							{
								num += 7;
								break;
							}
							num++;
						}
						break;
					}
					int num4 = 1;
					while (num4 > 0)
					{
						num++;
						switch (array[num])
						{
						case '<':
							num4++;
							break;
						case '>':
							num4--;
							break;
						}
					}
					break;
				}
				case '\n':
					num3 = 0;
					break;
				default:
					num3 += dialogTypewriter.portraitTextObject.spriteSheet.GetWidthOfChar(array[num]) + kerning;
					break;
				}
				num++;
			}
			if (num >= num2)
			{
				continue;
			}
			int num7 = num;
			while (num > 0 && array[num] != ' ' && array[num] != '\n')
			{
				if (array[num] == '>')
				{
					int num5 = 1;
					while (num5 > 0 && num > 1)
					{
						num--;
						switch (array[num])
						{
						case '<':
							num5--;
							break;
						case '>':
							num5++;
							break;
						}
					}
				}
				num--;
			}
			if (num <= num6)
			{
				// no break on this line (a word wider than the line, or text without spaces): break where it overflows
				num = num7;
				array = new string(array).Insert(num, " ").ToCharArray();
				num2++;
			}
			array[num] = '\n';
		}
		return new string(array);
	}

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
		dialogTypewriter.TimePerCharacter = 0.05f;
		dialogTypewriter.SetText(prepend + text, 0f, false, false, rollover);
		_showingDialog = true;
	}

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
			MatchCollection matchCollection2 = regex.Matches(text);
			string text2 = string.Empty;
			if (matchCollection2.Count != 0)
			{
				bool flag = false;
				bool flag2 = false;
				string[] array = text.Split('\n');
				foreach (string text3 in array)
				{
					if (text3.Equals("scene"))
					{
						flag = true;
						break;
					}
				}
				array = text.Split('\n');
				foreach (string text4 in array)
				{
					if (text4.Equals("dialog"))
					{
						flag2 = true;
						break;
					}
				}
				string key = (flag ? '%'.ToString() : string.Empty) + (flag2 ? '#'.ToString() : string.Empty) + "CYC_" + matchCollection2[0].Groups[1].Value.Split(' ')[0] + _currDialog + _currNode;
				int num = -1;
				do
				{
					num = (int)Memory.Get(key, "[Memory Value Not Defined]");
					Memory.Set(key, (float)(((int)Memory.Get(key, "[Memory Value Not Defined]") + 1) % matchCollection2.Count));
				}
				while (num < 0 || num >= matchCollection2.Count);
				text2 = matchCollection2[num].Groups[1].Value;
			}
			dialog = dialog.Replace(text, text2);
		}
	}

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
			MatchCollection matchCollection2 = regex.Matches(text);
			string text2 = string.Empty;
			if (matchCollection2.Count != 0)
			{
				bool flag = false;
				bool flag2 = false;
				string[] array = text.Split('\n');
				foreach (string text3 in array)
				{
					if (text3.Equals("scene"))
					{
						flag = true;
						break;
					}
				}
				array = text.Split('\n');
				foreach (string text4 in array)
				{
					if (text4.Equals("dialog"))
					{
						flag2 = true;
						break;
					}
				}
				string key = (flag ? '%'.ToString() : string.Empty) + (flag2 ? '#'.ToString() : string.Empty) + "SEQ_" + matchCollection2[0].Groups[1].Value.Split(' ')[0] + _currDialog + _currNode;
				int num = (int)Memory.Get(key, "[Memory Value Not Defined]");
				Memory.Set(key, (float)Mathf.Clamp((int)Memory.Get(key, "[Memory Value Not Defined]") + 1, 0, matchCollection2.Count - 1));
				text2 = matchCollection2[num].Groups[1].Value;
			}
			dialog = dialog.Replace(text, text2);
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
			MatchCollection matchCollection2 = regex.Matches(text);
			string text2 = string.Empty;
			if (matchCollection2.Count != 0)
			{
				text2 = matchCollection2[(int)(UnityEngine.Random.value * 1000f % (float)matchCollection2.Count)].Groups[1].Value;
			}
			dialog = dialog.Replace(text, text2);
		}
	}

	public bool ParseMenuFromDialog(ref string dialog)
	{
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
			dialog = Utils.FastSubstring(dialog, 0, dialog.IndexOf("<menu>"));
			text = Utils.FastSubstring(text, text.IndexOf("<menu>"), text.Length - dialog.Length);
		}
		else
		{
			return false;
		}
		Regex regex = new Regex("<menu>([\\s\\w\\W]*)</menu>");
		MatchCollection matchCollection = regex.Matches(text);
		if (matchCollection.Count == 0)
		{
			return false;
		}
		regex = new Regex("\\[\\[([\\s\\w\\W]*?)\\]\\]");
		matchCollection = regex.Matches(text);
		for (int i = 0; i < matchCollection.Count; i++)
		{
			_menuOptions.Add(matchCollection[i].Groups[1].Value);
		}
		return true;
	}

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

	public void dialogMenuOptionChosen(string optionText)
	{
		if (optionText.Contains("|"))
		{
			optionText = optionText.Split('|')[1];
		}
		LoadNode(optionText);
	}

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
