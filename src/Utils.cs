/*
 * Static helpers for the text and tag system. InvokeToTarget runs a named tag on a target: for
 * four known types it matches the name in a switch and calls the method directly, passing the
 * first parameter as a TagCheckResult; other names and types go through reflection. The other
 * methods parse RGBA colors from 0–255 text, turn act numbers into display names, and provide
 * string, vector and path extensions.
 */
using UnityEngine;
using System.IO;
using System.Reflection;
using System.Text;

public static class Utils {
	public const string DEFAULT_ASSET_PATH = "/app0/";

	/// <summary>
	/// Returns null when methodName is null or empty. A matched switch case, or a reflection lookup
	/// that finds nothing, returns the TagCheckResult. A reflected call returns the invoked
	/// method's own result.
	/// </summary>
	public static object InvokeToTarget(string methodName, object target, object[] parameters, BindingFlags binding) {
		if (!string.IsNullOrEmpty(methodName)) {
			TagCheckResult tagCheckResult = null;
			if (parameters != null && parameters.Length > 0) {
				// The as cast gives null, rather than throwing, when the first parameter is some
				// other type; it is also null when parameters is null or empty.
				tagCheckResult = (parameters[0] as TagCheckResult);
			}
			// A null target throws here.
			System.Type type = target.GetType();
			// The type check is exact, so a subclass of any of these types skips the switch and is
			// handled by reflection.
			if (type == typeof(RagePixelText))
			{
				// These cases call the methods without a reflection lookup and pass only the
				// TagCheckResult, not the full parameters array; PopColor, EndTextCollider and
				// PopKerning take nothing.
				switch (methodName)
				{
				case "AddColor":
					(target as RagePixelText).AddColor(tagCheckResult);
					break;
				case "PopColor":
					(target as RagePixelText).PopColor();
					break;
				case "AddTextCollider":
					(target as RagePixelText).AddTextCollider(tagCheckResult);
					break;
				case "EndTextCollider":
					(target as RagePixelText).EndTextCollider();
					break;
				case "SetLightbarColor":
					(target as RagePixelText).SetLightbarColor(tagCheckResult);
					break;
				case "RevertLightbarColor":
					(target as RagePixelText).RevertLightbarColor(tagCheckResult);
					break;
				case "AddKerning":
					(target as RagePixelText).AddKerning(tagCheckResult);
					break;
				case "PopKerning":
					(target as RagePixelText).PopKerning();
					break;
				case "Split":
					(target as RagePixelText).Split(tagCheckResult);
					break;
				default:
				{
					// GetMethod uses the caller's binding flags and throws AmbiguousMatchException
					// if several overloads match; if it finds nothing, the tag is ignored.
					MethodInfo method = target.GetType().GetMethod(methodName, binding);
					if (method != null)
					{
						// Invoke throws TargetParameterCountException if parameters does not fit
						// the method; a void method returns null here.
						return method.Invoke(target, parameters);
					}
					break;
				}
				}
			}
			else if (type == typeof(TextMenu))
			{
				// Each TextMenu case forwards the TagCheckResult only; the default falls back to
				// reflection in the same way as the other types.
				switch (methodName)
				{
				case "GoToMainMenu":
					(target as TextMenu).GoToMainMenu(tagCheckResult);
					break;
				case "UnPause":
					(target as TextMenu).UnPause(tagCheckResult);
					break;
				case "LoadSaveFile":
					(target as TextMenu).LoadSaveFile(tagCheckResult);
					break;
				case "LoadAuto":
					(target as TextMenu).LoadAuto(tagCheckResult);
					break;
				case "Deselect":
					(target as TextMenu).Deselect(tagCheckResult);
					break;
				case "Quit":
					(target as TextMenu).Quit(tagCheckResult);
					break;
				case "UnlockGame":
					(target as TextMenu).UnlockGame(tagCheckResult);
					break;
				case "AdvanceLanguage":
					(target as TextMenu).AdvanceLanguage(tagCheckResult);
					break;
				case "LeftRight":
					(target as TextMenu).LeftRight(tagCheckResult);
					break;
				case "Select":
					(target as TextMenu).Select(tagCheckResult);
					break;
				case "Reselect":
					(target as TextMenu).Reselect(tagCheckResult);
					break;
				case "UpDown":
					(target as TextMenu).UpDown(tagCheckResult);
					break;
				case "AddField":
					(target as TextMenu).AddField(tagCheckResult);
					break;
				case "AddToggle":
					(target as TextMenu).AddToggle(tagCheckResult);
					break;
				case "AddSlider":
					(target as TextMenu).AddSlider(tagCheckResult);
					break;
				case "SetLabel":
					(target as TextMenu).SetLabel(tagCheckResult);
					break;
				case "NoClick":
					(target as TextMenu).NoClick(tagCheckResult);
					break;
				case "PrintVariable":
					(target as TextMenu).PrintVariable(tagCheckResult);
					break;
				default:
				{
					MethodInfo method = target.GetType().GetMethod(methodName, binding);
					if (method != null)
					{
						return method.Invoke(target, parameters);
					}
					break;
				}
				}
			}
			else if (type == typeof(Typewriter))
			{
				// Some tag names share one handler: EnableBleepBloops and DisableBleepBloops run
				// the talk-bit methods, and Keyboard and JPKeyboard both run JPKeyboard.
				switch (methodName)
				{
				case "AddTextTag":
					(target as Typewriter).AddTextTag(tagCheckResult);
					break;
				case "SetVariable":
					(target as Typewriter).SetVariable(tagCheckResult);
					break;
				case "SetTextTag":
					(target as Typewriter).SetTextTag(tagCheckResult);
					break;
				case "SetColor":
					(target as Typewriter).SetColor(tagCheckResult);
					break;
				case "SendMessageToTarget":
					(target as Typewriter).SendMessageToTarget(tagCheckResult);
					break;
				case "ProfileBox":
					(target as Typewriter).ProfileBox(tagCheckResult);
					break;
				case "PlayAnimation":
					(target as Typewriter).PlayAnimation(tagCheckResult);
					break;
				case "StopAnimation":
					(target as Typewriter).StopAnimation(tagCheckResult);
					break;
				case "PlaySound":
					(target as Typewriter).PlaySound(tagCheckResult);
					break;
				case "StopSound":
					(target as Typewriter).StopSound(tagCheckResult);
					break;
				case "PlayMusic":
					(target as Typewriter).PlayMusic(tagCheckResult);
					break;
				case "StopMusic":
					(target as Typewriter).StopMusic(tagCheckResult);
					break;
				case "PlayVO":
					(target as Typewriter).PlayVO(tagCheckResult);
					break;
				case "StopVO":
					(target as Typewriter).StopVO(tagCheckResult);
					break;
				case "EnableVO":
					(target as Typewriter).EnableVO(tagCheckResult);
					break;
				case "DisableVO":
					(target as Typewriter).DisableVO(tagCheckResult);
					break;
				case "EnableVODelay":
					(target as Typewriter).EnableVODelay(tagCheckResult);
					break;
				case "DisableVODelay":
					(target as Typewriter).DisableVODelay(tagCheckResult);
					break;
				case "EnableTalkBits":
					(target as Typewriter).EnableTalkBits(tagCheckResult);
					break;
				case "DisableTalkBits":
					(target as Typewriter).DisableTalkBits(tagCheckResult);
					break;
				case "EnableBleepBloops":
					(target as Typewriter).EnableTalkBits(tagCheckResult);
					break;
				case "DisableBleepBloops":
					(target as Typewriter).DisableTalkBits(tagCheckResult);
					break;
				case "End":
					(target as Typewriter).End(tagCheckResult);
					break;
				case "ShowObject":
					(target as Typewriter).ShowObject(tagCheckResult);
					break;
				case "HideObject":
					(target as Typewriter).HideObject(tagCheckResult);
					break;
				case "RefreshSetMenu":
					(target as Typewriter).RefreshSetMenu(tagCheckResult);
					break;
				case "EndDialog":
					(target as Typewriter).EndDialog(tagCheckResult);
					break;
				case "EndMenu":
					(target as Typewriter).EndMenu(tagCheckResult);
					break;
				case "GoToNodeOrDialog":
					(target as Typewriter).GoToNodeOrDialog(tagCheckResult);
					break;
				case "LoadSet":
					(target as Typewriter).LoadSet(tagCheckResult);
					break;
				case "PrintVariable":
					(target as Typewriter).PrintVariable(tagCheckResult);
					break;
				case "EnableTalk":
					(target as Typewriter).EnableTalk(tagCheckResult);
					break;
				// DisableTalk, UpperStop and LowerStop take no argument, so the TagCheckResult is
				// not passed to them.
				case "DisableTalk":
					(target as Typewriter).DisableTalk();
					break;
				case "GoToMainMenu":
					(target as Typewriter).GoToMainMenu(tagCheckResult);
					break;
				case "GoToSplashIntro":
					(target as Typewriter).GoToSplashIntro(tagCheckResult);
					break;
				case "SelectionMenu":
					(target as Typewriter).SelectionMenu(tagCheckResult);
					break;
				case "SetMenuText":
					(target as Typewriter).SetMenuText(tagCheckResult);
					break;
				case "Scroll":
					(target as Typewriter).Scroll(tagCheckResult);
					break;
				case "Keyboard":
					(target as Typewriter).JPKeyboard(tagCheckResult);
					break;
				case "JPKeyboard":
					(target as Typewriter).JPKeyboard(tagCheckResult);
					break;
				case "AdvanceAct":
					(target as Typewriter).AdvanceAct(tagCheckResult);
					break;
				case "PopulateDrinks":
					(target as Typewriter).PopulateDrinks(tagCheckResult);
					break;
				case "UnlockGame":
					(target as Typewriter).UnlockGame(tagCheckResult);
					break;
				case "AddInventory":
					(target as Typewriter).AddInventory(tagCheckResult);
					break;
				case "RemoveInventory":
					(target as Typewriter).RemoveInventory(tagCheckResult);
					break;
				case "ReplaceInventory":
					(target as Typewriter).ReplaceInventory(tagCheckResult);
					break;
				case "Move":
					(target as Typewriter).Move(tagCheckResult);
					break;
				case "ChasePuzzle":
					(target as Typewriter).ChasePuzzle(tagCheckResult);
					break;
				case "MaintenancePuzzle":
					(target as Typewriter).MaintenancePuzzle(tagCheckResult);
					break;
				case "Maze":
					(target as Typewriter).Maze(tagCheckResult);
					break;
				case "Glyph":
					(target as Typewriter).Glyph(tagCheckResult);
					break;
				case "SetDrink":
					(target as Typewriter).SetDrink(tagCheckResult);
					break;
				case "DrinkDrink":
					(target as Typewriter).DrinkDrink(tagCheckResult);
					break;
				case "AddDrink":
					(target as Typewriter).AddDrink(tagCheckResult);
					break;
				case "CycleDrinks":
					(target as Typewriter).CycleDrinks(tagCheckResult);
					break;
				case "Shake":
					(target as Typewriter).Shake(tagCheckResult);
					break;
				case "Cap":
					(target as Typewriter).Cap(tagCheckResult);
					break;
				case "Upper":
					(target as Typewriter).Upper(tagCheckResult);
					break;
				case "UpperStop":
					(target as Typewriter).UpperStop();
					break;
				case "Lower":
					(target as Typewriter).Lower(tagCheckResult);
					break;
				case "LowerStop":
					(target as Typewriter).LowerStop();
					break;
				case "LockState":
					(target as Typewriter).LockState(tagCheckResult);
					break;
				case "UnlockState":
					(target as Typewriter).UnlockState(tagCheckResult);
					break;
				case "ResetLockedMemory":
					(target as Typewriter).ResetLockedMemory(tagCheckResult);
					break;
				case "MusicTuner":
					(target as Typewriter).MusicTuner(tagCheckResult);
					break;
				case "SFXTuner":
					(target as Typewriter).SFXTuner(tagCheckResult);
					break;
				case "ZapGrid":
					(target as Typewriter).ZapGrid(tagCheckResult);
					break;
				case "Callback":
					(target as Typewriter).Callback(tagCheckResult);
					break;
				case "AddTarget":
					(target as Typewriter).AddTarget(tagCheckResult);
					break;
				case "PreloadFile":
					(target as Typewriter).PreloadFile(tagCheckResult);
					break;
				case "Doors":
					(target as Typewriter).Doors(tagCheckResult);
					break;
				case "RunCutscene":
					(target as Typewriter).RunCutscene(tagCheckResult, false);
					break;
				case "GameOver":
					(target as Typewriter).GameOver(tagCheckResult);
					break;
				case "RichPresence":
					(target as Typewriter).RichPresence(tagCheckResult);
					break;
				case "Quit":
					(target as Typewriter).Quit(tagCheckResult);
					break;
				case "ReportAch":
					(target as Typewriter).ReportAch(tagCheckResult);
					break;
				case "BlockInput":
					(target as Typewriter).BlockInput(tagCheckResult);
					break;
				case "UnblockInput":
					(target as Typewriter).UnblockInput(tagCheckResult);
					break;
				case "Save":
					(target as Typewriter).Save(tagCheckResult);
					break;
				case "SaveAuto":
					(target as Typewriter).SaveAuto(tagCheckResult);
					break;
				default:
				{
					MethodInfo method = target.GetType().GetMethod(methodName, binding);
					if (method != null)
					{
						return method.Invoke(target, parameters);
					}
					break;
				}
				}
			}
			else if (type == typeof(SetTag))
			{
				// Continue and NewGame take no argument; every other SetTag case receives the
				// TagCheckResult.
				switch (methodName)
				{
				case "LoadDialog":
					(target as SetTag).LoadDialog(tagCheckResult);
					break;
				case "SetVariable":
					(target as SetTag).SetVariable(tagCheckResult);
					break;
				case "LoadSet":
					(target as SetTag).LoadSet(tagCheckResult);
					break;
				case "Continue":
					(target as SetTag).Continue();
					break;
				case "NewGame":
					(target as SetTag).NewGame();
					break;
				case "ShowObject":
					(target as SetTag).ShowObject(tagCheckResult);
					break;
				case "HideObject":
					(target as SetTag).HideObject(tagCheckResult);
					break;
				case "RefreshSetMenu":
					(target as SetTag).RefreshSetMenu(tagCheckResult);
					break;
				case "Scroll":
					(target as SetTag).Scroll(tagCheckResult);
					break;
				case "SetScrollValues":
					(target as SetTag).SetScrollValues(tagCheckResult);
					break;
				case "AdvanceAct":
					(target as SetTag).AdvanceAct(tagCheckResult);
					break;
				case "PlayMusic":
					(target as SetTag).PlayMusic(tagCheckResult);
					break;
				case "SendMessageToTarget":
					(target as SetTag).SendMessageToTarget(tagCheckResult);
					break;
				case "CheckVariableForTags":
					(target as SetTag).CheckVariableForTags(tagCheckResult);
					break;
				case "ProfileBox":
					(target as SetTag).ProfileBox(tagCheckResult);
					break;
				case "PlayAnimation":
					(target as SetTag).PlayAnimation(tagCheckResult);
					break;
				case "Warp":
					(target as SetTag).Warp(tagCheckResult);
					break;
				default:
				{
					MethodInfo method = target.GetType().GetMethod(methodName, binding);
					if (method != null)
					{
						return method.Invoke(target, parameters);
					}
					break;
				}
				}
			}
			else
			{
				// Any other type goes straight to reflection; if no method is found, nothing runs
				// and the TagCheckResult is returned.
				MethodInfo method = target.GetType().GetMethod(methodName, binding);
				if (method != null)
				{
					return method.Invoke(target, parameters);
				}
			}
			// Reached after every direct call and every failed reflection lookup.
			return tagCheckResult;
		}
		return null;
	}
	
	/// <summary>
	/// Needs at least three items or indexing throws; a fourth item is read as alpha, and any
	/// further items are ignored.
	/// </summary>
	public static Color ParseColor(string[] source) {
		if (source.Length > 3) {
			return ParseColor(source[0], source[1], source[2], source[3]);
		}
		return ParseColor(source[0], source[1], source[2], null);
	}
	
	/// <summary>
	/// Scales 0–255 integers to 0–1: "255","128","0" gives (1, 0.502, 0, 1), with alpha opaque when
	/// omitted. Any unparsable channel gives magenta, and values outside 0–255 are not clamped.
	/// </summary>
	public static Color ParseColor(string red, string green, string blue, string alpha) {
		int redValue = 255;
		int greenValue = 255;
		int blueValue = 255;
		int alphaValue = 255;
		// TryParse writes 0 to its out value on failure, so the starting 255 matters only for
		// alpha when alpha is null or empty.
		bool parsed = int.TryParse(red, out redValue);
		// The && short-circuits, so once a channel fails the later ones are not parsed and the
		// result is magenta.
		parsed = (parsed && int.TryParse(green, out greenValue));
		parsed = (parsed && int.TryParse(blue, out blueValue));
		if (!string.IsNullOrEmpty(alpha)) {
			parsed = (parsed && int.TryParse(alpha, out alphaValue));
		}
		if (parsed) {
			return new Color(redValue / 255f, greenValue / 255f, blueValue / 255f, alphaValue / 255f);
		}
		return Color.magenta;
	}
	
	/// <summary>
	/// Stores the lowercase RuntimePlatform name under $PLATFORM; for example, WindowsPlayer
	/// becomes "windowsplayer".
	/// </summary>
	public static void SetUpPlatform() {
		Memory.Set("$PLATFORM", Application.platform.ToString().ToLower(), false, false);
	}
	
	/// <summary>
	/// 0 is Prologue, 1 to 6 are chapters, 7 is Epilogue and 8 is Endless; any other value,
	/// including a negative one, gives "MAX".
	/// </summary>
	public static string ActNameFromInt(int act) {
		switch (act) {
		case 0:
			return "Prologue";
		case 1:
			return "Chapter 1";
		case 2:
			return "Chapter 2";
		case 3:
			return "Chapter 3";
		case 4:
			return "Chapter 4";
		case 5:
			return "Chapter 5";
		case 6:
			return "Chapter 6";
		case 7:
			return "Epilogue";
		case 8:
			return "Endless";
		default:
			return "MAX";
		}
	}
	
	/// <summary>
	/// Uses the same numbering as ActNameFromInt, but returns Japanese labels when the localization
	/// is JP; every other localization gets the English labels.
	/// </summary>
	public static string SaveFileActName(int act) {
		if (LanguageManager.Localization == LocalizationCode.JP) {
			switch (act) {
			case 0:
				return "プロローグ";
			case 1:
				return "チャプター1";
			case 2:
				return "チャプター2";
			case 3:
				return "チャプター3";
			case 4:
				return "チャプター4";
			case 5:
				return "チャプター5";
			case 6:
				return "チャプター6";
			case 7:
				return "エピローグ";
			case 8:
				return "エンドレス";
			default:
				return "MAX";
			}
		}
		switch (act) {
		case 0:
			return "Prologue";
		case 1:
			return "Chapter 1";
		case 2:
			return "Chapter 2";
		case 3:
			return "Chapter 3";
		case 4:
			return "Chapter 4";
		case 5:
			return "Chapter 5";
		case 6:
			return "Chapter 6";
		case 7:
			return "Epilogue";
		case 8:
			return "Endless";
		default:
			return "MAX";
		}
	}
	
	/// <summary>
	/// Removes one pair of quotes only when both ends have one: "\"abc\"" gives abc, "\"\"" gives
	/// an empty string, and a single quote character is left as is. Null throws on Length.
	/// </summary>
	public static string StripQuotes(string entry) {
		if (entry.Length > 1 && entry[0] == '"' && entry[entry.Length - 1] == '"') {
			entry = entry.Substring(1, entry.Length - 2);
		}
		return entry;
	}
	
	/// <summary>
	/// The search is ordinal, so it is exact and ignores culture: "a-b-c".ReplaceFirst("-", "+")
	/// gives "a+b-c". An empty search matches at 0, so replace is put in front.
	/// </summary>
	public static string ReplaceFirst(this string text, string search, string replace) {
		int index = text.IndexOf(search, System.StringComparison.Ordinal);
		if (index < 0) {
			return text;
		}
		return text.Substring(0, index) + replace + text.Substring(index + search.Length);
	}

	/// <summary>
	/// The int cast truncates toward zero, so (1.7, -1.7, 0) becomes (1, -1, 0), not the nearest
	/// whole numbers.
	/// </summary>
	public static Vector3 SnapToInt(this Vector3 pos) {
		return new Vector3((int)pos.x, (int)pos.y, (int)pos.z);
	}
	
	/// <summary>
	/// A length of 0 or less, including the default -1, takes the rest of the text:
	/// "hello".FastSubstring(1) gives "ello" and FastSubstring(1, 3) gives "ell". An out-of-range
	/// start or length makes Append throw ArgumentOutOfRangeException.
	/// </summary>
	public static string FastSubstring(this string text, int startIndex, int length = -1)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(text, startIndex, (length <= 0) ? (text.Length - startIndex) : length);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Same result as textA + charA; a null textA gives just the character.
	/// </summary>
	public static string FastConcat(string textA, char charA)
	{
		return string.Concat(textA, charA);
	}
	
	/// <summary>
	/// Always uses forward slashes: on Windows, Path.Combine("a", "b") gives a\b, which becomes
	/// a/b. If path2 is rooted, Path.Combine returns path2 alone.
	/// </summary>
	public static string PathCombine(string path1, string path2)
	{
		return Path.Combine(path1, path2).Replace("\\", "/");
	}

	/// <summary>
	/// Returns the file name unchanged, with no folder added.
	/// </summary>
	public static string GetStreamedAssetPath(string filename) {
		return filename;
	}
}
