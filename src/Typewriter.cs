/*
 * Types dialogue text into a text object one character at a time and runs markup tags embedded in
 * that text. Callers hand strings to SetText or AddText, and QueueTyping snapshots the current
 * settings into a TypeCall. RunTypeQueue starts one Type coroutine at a time. Type reveals
 * characters, paces them and dispatches each tag through the table BuildTags fills to the handler
 * methods below. Those handlers share text and writerIndex with Type, often cutting text at
 * writerIndex and queuing the rest. HandleInput sets goToSet, which skips pauses and releases
 * holds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using System.Globalization;
using System.Linq;

public class Typewriter : InputHandler
{
    /// <summary>
    /// Base seconds waited after each revealed character, before QueueTyping scales it by text
    /// speed. AddTextTag, SetTextTag and ClearText reset TimePerCharacter to this value.
    /// </summary>
    public const float DEFAULT_TIME_PER_CHARACTER = 0.05f;

    /// <summary>
    /// Seconds after startDelayTime during which HasDelay makes HandleInput ignore every input.
    /// With a start at t=10, presses are ignored until t=10.5.
    /// </summary>
    public static readonly float SKIP_DELAY = 0.5f;
    /// <summary>
    /// Speed factor used with textSpeed in QueueTyping. At the default textSpeed of 2, a
    /// per-character time of 0.05 becomes 0.05 / (2 * 1.1) ≈ 0.0227 s.
    /// </summary>
    public static readonly float SPEED_MOD = 1.1f;

    /// <summary>
    /// Bounds that the textSpeed setter clamps to. For example, a requested speed of 5 is stored as
    /// 3.5.
    /// </summary>
    public static readonly float TEXT_SPEED_MIN = 0.5f;
    public static readonly float TEXT_SPEED_DEFAULT = 2f;
    public static readonly float TEXT_SPEED_MAX = 3.5f;

    /// <summary>
    /// Left unassigned, so it holds the float default of 0 and the screenShake setter clamps to the
    /// range 0 to 1.
    /// </summary>
    public static readonly float SCREENSHAKE_MIN;
    public static readonly float SCREENSHAKE_MAX = 1f;
    public static readonly float SCREENSHAKE_DEFAULT = 1f;

    /// <summary>
    /// Persisted in Memory under "textSpeed" and read as 2 when unset. The setter clamps before
    /// storing, so only the getter's default can bypass the range.
    /// </summary>
    public static float textSpeed
    {
        get { return (float)Memory.Get("textSpeed", TEXT_SPEED_DEFAULT); }
        set { Memory.Set("textSpeed", Mathf.Clamp(value, TEXT_SPEED_MIN, TEXT_SPEED_MAX), false, false); }
    }

    /// <summary>
    /// When true, HandleInput no longer lets TAP skip text (SELECT still does), and SetTextTag
    /// ignores its "hold" component.
    /// </summary>
    public static bool textAdvance
    {
        get { return (bool)Memory.Get("textAdvance", Memory.UNDEFINED_STRING); }
        set {Memory.Set("textAdvance", value, false, false); }
    }

    /// <summary>
    /// Stored and clamped like textSpeed. Shake reads a separate Memory key, "screenShakeEnabled",
    /// and not this value.
    /// </summary>
    public static float screenShake
    {
        get { return (float)Memory.Get("screenShake", SCREENSHAKE_DEFAULT); }
        set {Memory.Set("screenShake", Mathf.Clamp(value, SCREENSHAKE_MIN, SCREENSHAKE_MAX), false, false); }
    }

    public bool Cutscene;
    public bool AutowrapText;

    /// <summary>
    /// The object every queued call types into. QueueTyping drops calls entirely while this is
    /// null.
    /// </summary>
    public RagePixelText portraitTextObject;
    /// <summary>
    /// Optional second text object. The Text getter reads it in preference to the portrait object,
    /// and ClearText empties it too.
    /// </summary>
    public RagePixelText rolloverTextObject;

    public GameObject slideBar;
    public GameObject slideMap;

    /// <summary>
    /// Positions added to the centred or scrolled text position in Type. Awake fills each one from
    /// its object's world position when it is left at zero.
    /// </summary>
    public Vector3 portraitTextOffset;
    public Vector3 rolloverTextOffset;

    /// <summary>
    /// Full string being revealed, tags included. writerIndex is the position of the next character
    /// to show. Tag handlers cut text at writerIndex and queue the remainder, which later calls
    /// append back on.
    /// </summary>
    private string text = string.Empty;
    private int writerIndex = 0;

    /// <summary>
    /// Queue gates. RunTypeQueue and Type both wait while a call is typing or holding, or while
    /// takeInput is false, such as while a keyboard menu is open.
    /// </summary>
    public bool typing = false;
    public bool holding = false;
    public bool takeInput = true;

    /// <summary>
    /// Layout options copied into each TypeCall when it is queued. Type also tests the live fields
    /// when it decides whether to reposition at all.
    /// </summary>
    public bool centerX;
    public bool centerY;
    public bool scrollUp;

    /// <summary>
    /// Set by Type from each call. AddText passes it on so continuation text keeps the mode, and
    /// CanDisplayRollover returns true whenever it is set.
    /// </summary>
    public bool isRollover = false;
    public bool isPortrait = false;
    /// <summary>
    /// Skip signal raised by HandleInput. While it is true, Type drops per-character waits and
    /// delays, and several handlers skip delays or animations. It also releases holds and is the
    /// press EndTypingHelper waits for.
    /// </summary>
    public bool goToSet = false;

    /// <summary>
    /// Case rules that Type applies by rewriting characters in text as it reveals them. nextCharCap
    /// uppercases exactly one character and then clears itself, after any lock has been applied.
    /// </summary>
    public bool lockLowercase = false;
    public bool lockUppercase = false;
    public bool nextCharCap = false;

    /// <summary>
    /// Profile-box animation names. talkAnim plays while characters are revealed, and when a call
    /// finishes, stopAnim replaces it if talkAnim is still current.
    /// </summary>
    public string talkAnim = "talk";
    public string stopAnim = "stop";

    /// <summary>
    /// Per-call talking flag set by the "talk" component of AddText and SetText tags. textSound is
    /// the sound HandleInput plays on a skip.
    /// </summary>
    public bool talk = false;
    public string textSound = "text";

    /// <summary>
    /// Name of the last voice clip PlayVO started. StopVO and the next PlayVO stop it by this name.
    /// </summary>
    public string VOstop_name;
    /// <summary>
    /// Once set, EnableTalk picks the "none" talk folder while VO is enabled, the hold prompt sound
    /// is skipped, and PlaySound may use "vovolume".
    /// </summary>
    public bool VOcommenced = false;
    /// <summary>
    /// Raised by every skip press. SetTextTag reads it so an "interrupt" component holds only when
    /// the player skipped, and then resets it.
    /// </summary>
    public bool interruptSkip = false;

    /// <summary>
    /// staticTalk keeps the talk animation from starting. tempTalkAnim lets a ProfileBox animation
    /// tagged "talk" stand in for it until that animation stops. alwaysTalk makes every timed,
    /// non-immediate character talk.
    /// </summary>
    public bool staticTalk = false;
    public bool tempTalkAnim = false;
    public bool alwaysTalk = false;

    /// <summary>
    /// While true, the next SELECT or TAP only clears this flag and does not skip. ClearText sets
    /// it by default.
    /// </summary>
    public bool ignoreNextSet = false;
    /// <summary>
    /// Blocks skipping in HandleInput. Each Type call overwrites it from its TypeCall, and holds
    /// and keyboard completions clear it.
    /// </summary>
    public bool NoSkip { get; set; }
    /// <summary>
    /// Makes HandleInput ignore all input, and it changes which delay formula QueueTyping applies.
    /// </summary>
    public bool decorative = false;
    /// <summary>
    /// Turns off punctuation pauses and the rule that punctuation and whitespace don't talk.
    /// </summary>
    public bool noCharacterDelay = false;

    /// <summary>
    /// Time when the current text's delay ends. HasDelay adds SKIP_DELAY to it.
    /// </summary>
    public float startDelayTime = 0f;

    /// <summary>
    /// One-shot action run and cleared by the Callback tag or by EndDialog, whichever comes first.
    /// </summary>
    public Action onFinishCallback = null;
    /// <summary>
    /// When set, Type waits after revealing a character until the profile box stops playing this
    /// animation, then clears it.
    /// </summary>
    public string waitAnim = string.Empty;
    /// <summary>
    /// Clip index from FindClipForSound. -1 means there is nothing to wait for. Type waits while
    /// that clip plays, then resets it to -1.
    /// </summary>
    public int waitAudio = -1;
    /// <summary>
    /// Unscaled per-character seconds. It is read when each call is queued, so changing it only
    /// affects later calls.
    /// </summary>
    public float TimePerCharacter = DEFAULT_TIME_PER_CHARACTER;

    /// <summary>
    /// Built on first Awake and passed to Tag.CheckTags in both Type and ParseBlock.
    /// </summary>
    private List<Tag> tags = null;
    /// <summary>
    /// runningQueue is true while a RunTypeQueue coroutine is draining typeQueue. QueueTyping
    /// starts a new one only when it is false, and ClearText resets it after stopping coroutines.
    /// </summary>
    private Queue<TypeCall> typeQueue = new Queue<TypeCall>();
    /// <summary>
    /// The End tag notifies DialogManager only while this is set, and EndTypingHelper clears it
    /// after notifying.
    /// </summary>
    public bool callbackDialogManagerOnFinish = false;
    bool runningQueue = false;

    /* CONSTRUCTOR */
    // ==============================
    public Typewriter()
    {
        NoSkip = false;
    }
    
    public string Text
    {
        get
        {
            // Reads the displayed text, not the queued text. Because the setter only queues,
            // reading right after an assignment can still return the previous content.
            return ( null != rolloverTextObject ? rolloverTextObject.Text : portraitTextObject.Text );
        }
        set
        {
            SetText( value );
        }
    }

    /// <summary>
    /// Builds the tag table, captures default offsets, sets the blink style, and queues the
    /// portrait object's existing content so any tags in it run and it is typed out. Then it defers
    /// to the base class.
    /// </summary>
    public override void Awake()
    {
        if (tags == null)
        {
            BuildTags();
        }

        if(portraitTextObject != null)
        {
            if(portraitTextOffset == Vector3.zero)
            {
                portraitTextOffset = portraitTextObject.transform.position;
            }

            portraitTextObject.blinkStyle = RagePixelText.BlinkStyle.cycle;
            // Re-queues the inspector text. Type clears the object before typing, so the text
            // reappears character by character.
            SetText(portraitTextObject.Text);
        }

        if (rolloverTextObject != null)
        {
            if (rolloverTextOffset == Vector3.zero)
            {
                rolloverTextOffset = rolloverTextObject.transform.position;
            }

            rolloverTextObject.blinkStyle = RagePixelText.BlinkStyle.cycle;
        }

        base.Awake();
    }

    /// <summary>
    /// Each Tag gets its markup name, the handler method name run when the tag opens, a close
    /// handler name, and the checker method name. Only talk, upper and lower have close handlers,
    /// and Close passes no result, so those handlers take no parameters. Several names share a
    /// handler: add and addText, keyboard and jpKeyboard, and the BleepBloops pair with the
    /// TalkBits pair. Renaming a handler means updating its string here.
    /// </summary>
    private void BuildTags()
    {
        tags = new List<Tag>();
        tags.Add(new Tag("add", "AddTextTag", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("addText", "AddTextTag", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("set", "SetVariable", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("setText", "SetTextTag", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("setColor", "SetColor", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("sendMessage", "SendMessageToTarget", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("profileBox", "ProfileBox", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playAnim", "PlayAnimation", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("stopAnim", "StopAnimation", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playSound", "PlaySound", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("stopSound", "StopSound", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playMusic", "PlayMusic", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("stopMusic", "StopMusic", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("playVO", "PlayVO", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("stopVO", "StopVO", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("enableVO", "EnableVO", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("disableVO", "DisableVO", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("enableVODelay", "EnableVODelay", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("disableVODelay", "DisableVODelay", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("enableTalkBits", "EnableTalkBits", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("disableTalkBits", "DisableTalkBits", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("enableBleepBloops", "EnableTalkBits", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("disableBleepBloops", "DisableTalkBits", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("end", "End", null, "CheckTagString"));
        tags.Add(new Tag("show", "ShowObject", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("hide", "HideObject", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("refresh", "RefreshSetMenu", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("endDialog", "EndDialog", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("endMenu", "EndMenu", null, "CheckTagString"));
        tags.Add(new Tag("say", "Say", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("gotoDialog", "GoToNodeOrDialog", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("loadSet", "LoadSet", null, "CheckTagStringWithParameters"));
        // "$" is checked as a bare token, and PrintVariable receives the variable name as the
        // first component.
        tags.Add(new Tag("$", "PrintVariable", null, "CheckTagToken"));
        tags.Add(new Tag("talk", "EnableTalk", "DisableTalk", "CheckTagStringWithParameters"));
        tags.Add(new Tag("stopTalk", "DisableTalk", null, "CheckTagString"));
        tags.Add(new Tag("goToMainMenu", "GoToMainMenu", null, "CheckTagString"));
        tags.Add(new Tag("goToSplashIntro", "GoToSplashIntro", null, "CheckTagString"));
        tags.Add(new Tag("selectionMenu", "SelectionMenu", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("customTextMenu", "SetMenuText", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("scroll", "Scroll", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("keyboard", "JPKeyboard", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("jpKeyboard", "JPKeyboard", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("richPresence", "RichPresence", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("advanceAct", "AdvanceAct", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("populateDrinks", "PopulateDrinks", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("purchase", "UnlockGame", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("addInventory", "AddInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("removeInventory", "RemoveInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("replaceInventory", "ReplaceInventory", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("move", "Move", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("chasePuzzle", "ChasePuzzle", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("maintenancePuzzle", "MaintenancePuzzle", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("maze", "Maze", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("glyph", "Glyph", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("setDrink", "SetDrink", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("drinkDrink", "DrinkDrink", null, "CheckTagString"));
        tags.Add(new Tag("addDrink", "AddDrink", null, "CheckTagString"));
        tags.Add(new Tag("cycleDrinks", "CycleDrinks", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("shake", "Shake", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("cap", "Cap", null, "CheckTagString"));
        tags.Add(new Tag("upper", "Upper", "UpperStop", "CheckTagString"));
        tags.Add(new Tag("lower", "Lower", "LowerStop", "CheckTagString"));
        tags.Add(new Tag("lock", "LockState", null, "CheckTagString"));
        tags.Add(new Tag("unlock", "UnlockState", null, "CheckTagString"));
        tags.Add(new Tag("resetLockedMemory", "ResetLockedMemory", null, "CheckTagString"));
        tags.Add(new Tag("musicPlayer", "MusicTuner", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("sfxPlayer", "SFXTuner", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("zapGrid", "ZapGrid", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("callback", "Callback", null, "CheckTagString"));
        tags.Add(new Tag("addTarget", "AddTarget", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("preloadFile", "PreloadFile", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("doors", "Doors", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("runCutscene", "RunCutscene", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("gameOver", "GameOver", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("quit", "Quit", null, "CheckTagString"));
        tags.Add(new Tag("reportAch", "ReportAch", null, "CheckTagString"));

        tags.Add(new Tag("blockInput", "BlockInput", null, "CheckTagString"));
        tags.Add(new Tag("unblockInput", "UnblockInput", null, "CheckTagString"));
        tags.Add(new Tag("save", "Save", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("auto-save", "SaveAuto", null, "CheckTagString"));
    }

    /// <summary>
    /// Saves only when a name field is present. The slot is optional and is -1 when absent.
    /// int.Parse throws on a non-numeric slot.
    /// </summary>
    public void Save(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("name"))
        {
            string name = fields.Evaluated["name"];
            int slotNum = fields.Evaluated.ContainsKey("slot") ? int.Parse(fields.Evaluated["slot"], NumberStyles.Number, CultureInfo.InvariantCulture) : -1;
            SceneManager.Instance.SaveGame(SaveSlotType.STANDARD, name, null, slotNum);
        }
    }

    public void SaveAuto(TagCheckResult result)
    {
        // Autosaves go to the fixed Memory.AUTO_SAVE_SLOT with no name.
        SceneManager.Instance.SaveGame(SaveSlotType.AUTO, null, null, Memory.AUTO_SAVE_SLOT);
    }

    public void BlockInput(TagCheckResult result)
    {
        // Sets the global input block; UnblockInput clears it.
        InputManager.Blocked = true;
    }

    public void UnblockInput(TagCheckResult result)
    {
        InputManager.Blocked = false;
    }

    /// <summary>
    /// Stores the input-block choice on SceneManager, then launches the named cutscene with a
    /// callback. By default the callback starts the EX credits skip when the "EX" component is
    /// present, or fades to the main menu otherwise. Either way it marks cutsceneSkipping first,
    /// and it does nothing if skipping is already set. A "macro" field naming a $ variable replaces
    /// that callback with parsing the variable's unquoted string. A macro without "$" is ignored.
    /// </summary>
    public void RunCutscene(TagCheckResult result, bool inputBlock = false)
    {
        SceneManager.Instance.cutsceneInputBlock = inputBlock;
        TagFieldResult fields = result.Fields;
        if(fields.Evaluated.ContainsKey("name"))
        {
            string name = fields.Evaluated["name"];
            Action callback = () => {
                if(!SceneManager.Instance.cutsceneSkipping)
                {
                    if (fields.Components.Contains("EX"))
                    {
                        Debug.Log("======CREDITS SKIP TO EX");
                        SceneManager.Instance.cutsceneSkipping = true;
                        SceneManager.Instance.StartCreditsEXSkip();
                    }
                    else
                    {
                        Debug.Log("======CREDITS SKIP TO MAINMENU");
                        SceneManager.Instance.cutsceneSkipping = true;
                        SceneManager.Instance.FadeToMainMenu("MainMenu", true, true, true, false);
                    }
                }
            };

            // The closure captures fields, so the component test runs against this tag when the
            // callback fires.
            if (fields.Evaluated.ContainsKey("macro"))
            {
                string macro = fields.Evaluated["macro"];
                if(macro.StartsWith("$"))
                {
                    macro = (string)Memory.Get(macro);
                    macro = Utils.StripQuotes(macro);
                    callback = () => {
                        SceneManager.Instance.ParseString(macro);
                    };
                }
            }

            SceneManager.Instance.LaunchCutscene(name, callback);
        }
    }

    /// <summary>
    /// Marks game over before running the cutscene with input blocked.
    /// </summary>
    public void GameOver(TagCheckResult result)
    {
        SceneManager.Instance.gameOver = true;
        RunCutscene(result, true);
    }

    public void Cap(TagCheckResult result)
    {
        nextCharCap = true;
    }

    public void Upper(TagCheckResult result)
    {
        // Clears the opposite lock so at most one case lock is active.
        lockLowercase = false;
        lockUppercase = true;
    }

    public void UpperStop()
    {
        // Close handlers end only their own lock, so closing upper after a lower tag has no
        // effect.
        lockUppercase = false;
    }

    public void Lower(TagCheckResult result)
    {
        lockUppercase = false;
        lockLowercase = true;
    }

    public void LowerStop()
    {
        lockLowercase = false;
    }

    /// <summary>
    /// Pauses typing by splitting the text. The unrevealed tail is removed from text and re-queued
    /// as appended text with the given delay. Type's next loop check then finds writerIndex at the
    /// end and finishes the current call. For example, typing "Hi. Bye" pauses after '.': text
    /// becomes "Hi." and " Bye" is queued. During an allowed skip the delay and TimePerCharacter
    /// are zeroed, which also speeds every later queued call.
    /// </summary>
    public void Delay(float delay)
    {
        string newText = text.FastSubstring(writerIndex);
        text = text.FastSubstring(0, writerIndex);
        // Cleared so the first press after the pause can skip again.
        ignoreNextSet = false;

        if(goToSet && !NoSkip)
        {
            delay = 0;
            TimePerCharacter = 0;
        }

        AddText(newText, delay);
    }

    /// <summary>
    /// Opens the keyboard menu and resumes typing after input. The prompt's newline count times the
    /// text leading becomes the vertical offset, so a two-line prompt yields 2 * textLeading.
    /// maxLength is -1 when absent and 0 when unparsable.
    /// </summary>
    public void Keyboard(TagCheckResult result)
    {
        TagFieldResult fields = result.CheckedTag.GetFieldsFromTag(result.TagString);
        int prompt = 0;
        if (fields.Evaluated.ContainsKey("prompt"))
        {
            SceneManager.Instance.keyboard.prompt = fields.Evaluated["prompt"];
            string testPrompt = fields.Evaluated["prompt"];
            prompt = testPrompt.Count(x => x == '\n');
        }
        SceneManager.Instance.keyboard.showNumbers = fields.Components.Contains("numbers");
        if (fields.Evaluated.ContainsKey("maxLength"))
        {
            int parsedInt;
            int.TryParse(fields.Evaluated["maxLength"], NumberStyles.Number, CultureInfo.InvariantCulture, out parsedInt);
            SceneManager.Instance.keyboard.maxLength = parsedInt;
        }
        else
        {
            SceneManager.Instance.keyboard.maxLength = -1;
        }
        // Skips the character at writerIndex, as AddTextTag does by incrementing first. The
        // remainder is typed after the keyboard completes.
        string newText = text.FastSubstring(writerIndex + 1);
        text = text.FastSubstring(0, writerIndex);
        SetText(string.Empty, immediate: true);
        // On completion, the trimmed input is stored under the output name, with its length under
        // output + "_length". "abc " stores "abc" and "3". Talk and NoSkip are then reset and the
        // saved remainder is queued.
        SceneManager.Instance.keyboard.onComplete = delegate (string input)
        {
            takeInput = true;
            if (fields.Evaluated.ContainsKey("output"))
            {
                input = input.Trim();
                Memory.Set(fields.Evaluated["output"] + "_length", input.Length.ToString());
                Memory.Set(fields.Evaluated["output"], input);
            }
            talk = false;
            NoSkip = false;
            QueueTyping(newText);
        };
        if (fields.Components.Contains("upper"))
        {
            SceneManager.Instance.keyboard.style = KeyboardMenu.ShiftStyle.UPPER;
        }
        else if (fields.Components.Contains("lower"))
        {
            SceneManager.Instance.keyboard.style = KeyboardMenu.ShiftStyle.LOWER;
        }
        else
        {
            SceneManager.Instance.keyboard.style = KeyboardMenu.ShiftStyle.ALL;
        }
        if (fields.Components.Contains("linebreak"))
        {
            SceneManager.Instance.keyboard.linebreak = true;
        }
        else
        {
            SceneManager.Instance.keyboard.linebreak = false;
        }
        string entry = string.Empty;
        if (fields.Evaluated.ContainsKey("entry"))
        {
            entry = fields.Evaluated["entry"];
            if (entry.StartsWith("$"))
            {
                entry = (string)Memory.Get(entry);
            }
            entry = Utils.StripQuotes(entry);
        }
        // Blocks global input and pauses the queue through takeInput until the completion callback
        // restores takeInput.
        InputManager.Blocked = true;
        takeInput = false;
        SceneManager.Instance.keyboard.canCancel = false;
        SceneManager.Instance.keyboard.Create(entry, SceneManager.Instance.keyboard.showNumbers ? prompt * portraitTextObject.textLeading : prompt * portraitTextObject.textLeading);
    }

    /// <summary>
    /// Opens the alternate keyboard with defaults of 10 characters, "Text: " and "english". The
    /// component checks run in sequence, so later ones win: pronouns beats savesEN, which beats
    /// savesJP, japanese and onlyRomaji. "$block_pause" stays true until input completes. The
    /// remainder after the tag is held back and queued afterwards, as in Keyboard.
    /// </summary>
    public void JPKeyboard(TagCheckResult result)
    {
        TagFieldResult fields = result.CheckedTag.GetFieldsFromTag(result.TagString);

        int maxLen = 10;

        bool pronouns = false;
        string prompt = "Text: ";

        string encoding = "english";

        Memory.Set("$block_pause", true);

       
        if (fields.Evaluated.ContainsKey("prompt"))
        {
            prompt = fields.Evaluated["prompt"];
        }
        if (fields.Components.Contains("onlyRomaji"))
        {
            encoding = "onlyRomaji";
        }
        if (fields.Components.Contains("japanese"))
        {
            encoding = "japanese";
        }
        if (fields.Components.Contains("savesJP"))
        {
            encoding = "savesJP";
        }
        if (fields.Components.Contains("savesEN"))
        {
            encoding = "savesEN";
        }

        if (fields.Components.Contains("pronouns"))
        {
            encoding = "pronouns";
            pronouns = true;
        }

        string newText = text.FastSubstring(writerIndex + 1);
        text = text.FastSubstring(0, writerIndex);
        SetText(string.Empty, immediate: true);
        // Declared as null first so the lambda can refer to itself and unsubscribe after its first
        // run. This keeps later keyboards from also resuming this text.
        BetterKeyboardMenu.BetterKeyboardStringEvent keyboardEvent = null;
        keyboardEvent = (input) =>
        {
            // Unblocks global input and the queue, then stores the trimmed input and its length as
            // Keyboard does.
            InputManager.Blocked = false;
            takeInput = true;
            Memory.Set("$block_pause", false);

            if (fields.Evaluated.ContainsKey("output"))
            {
                input = input.Trim();
                Memory.Set(fields.Evaluated["output"] + "_length", input.Length.ToString());
                Memory.Set(fields.Evaluated["output"], input);
            }
            talk = false;
            NoSkip = false;

            QueueTyping(newText);
            BetterKeyboardMenu.KeyboardCompleted -= keyboardEvent;
        };
        BetterKeyboardMenu.KeyboardCompleted += keyboardEvent;

        if (fields.Evaluated.ContainsKey("maxLength"))
        {
            int parsedInt;
            // TryParse writes 0 on failure, so an unparsable maxLength overrides the default of 10
            // with 0.
            int.TryParse(fields.Evaluated["maxLength"], NumberStyles.Number, CultureInfo.InvariantCulture, out parsedInt);
            maxLen = parsedInt;
        }

        InputManager.Blocked = true;
        takeInput = false;


        SceneManager.Instance.JPKeyboard.Create(maxLen, prompt, encoding, pronouns);
    }


    public void Quit(TagCheckResult result)
    {
        // Advances the flush enumerator a single step; any later steps don't run before the
        // application quits.
        Memory.FlushToStorage().MoveNext();
        Application.Quit();
    }

    /// <summary>
    /// Continues the current text with a new appended call. The index first moves past the
    /// character at writerIndex, then the remainder is cut off and re-queued with addLine true, so
    /// it joins what is already shown. TimePerCharacter resets before an optional override. As an
    /// example, "delay" 1 at textSpeed 2 is queued as 1 / (2 * 1.1) ≈ 0.45 s. "clips" changes the
    /// talk folder at once.
    /// </summary>
    public void AddTextTag(TagCheckResult result)
    {
        writerIndex++;
        TimePerCharacter = DEFAULT_TIME_PER_CHARACTER;

        string newText = text.FastSubstring(writerIndex);
        text = text.FastSubstring(0, writerIndex);
        ignoreNextSet = false;

        TagFieldResult fields = result.CheckedTag.GetFieldsFromTag(result.TagString);
        float delay = 0;

        talk = false;

        bool hold = false;
        if (fields.Components.Contains("talk"))
        {
            talk = true;
        }
        if(fields.Evaluated.ContainsKey("clips"))
        {
            AudioManager.Instance.SetTalkFolder(fields.Evaluated["clips"]);
        }
        // The delay isn't parsed while a skip is active, so skipped text never waits.
        if(fields.Evaluated.ContainsKey("delay") && !goToSet)
        {
            float.TryParse(fields.Evaluated["delay"].Trim(),NumberStyles.Number,CultureInfo.InvariantCulture, out delay);
        }
        if(fields.Components.Contains("hold"))
        {
            hold = true;
        }
        if (fields.Evaluated.ContainsKey("timePerCharacter"))
        {
            float tpc;
            if (float.TryParse(fields.Evaluated["timePerCharacter"].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out tpc))
            {
                TimePerCharacter = tpc;
            }
        }

        // "continue" ends the current skip so the rest types normally. Because the delay was
        // already left at 0 during the skip, only TimePerCharacter survives the check below.
        if(fields.Components.Contains("continue"))
        {
            goToSet = false;
        }

        if (goToSet && !NoSkip)
        {
            delay = 0;
            TimePerCharacter = 0;
        }

        // "immediate" is read from result.Fields, while the other options come from the fields
        // parsed from TagString.
        QueueTyping(newText, delay, true, result.Fields.Components.Contains("immediate"), isRollover, false, fields.Components.Contains("noSkip"), hold);
    }
   

    /// <summary>
    /// Writes every evaluated field to Memory under its own key. A value starting with '$' copies
    /// that variable's current string; any other value is stored literally. The "force" and "perma"
    /// components apply to all keys in the tag. For example, set a=$b stores b's value in a.
    /// </summary>
    public void SetVariable(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        foreach(string key in fields.Evaluated.Keys)
        {
            if (fields.Evaluated[key].Length > 0 && fields.Evaluated[key][0] == '$')
            {
                Memory.Set(key, (string)Memory.Get(fields.Evaluated[key]), fields.Components.Contains("force"), fields.Components.Contains("perma"));
            }
            else
            {
                Memory.Set(key, fields.Evaluated[key], fields.Components.Contains("force"), fields.Components.Contains("perma"));
            }
        }
    }

    /// <summary>
    /// Starts continuous talking until DisableTalk, ClearText or a "noTalk" SetText runs. "static"
    /// suppresses the talk animation. "anim" replaces talkAnim and stops the current profile
    /// animation so the new one can start. "stop" replaces stopAnim and plays it at once while a
    /// skip is active. The talk folder is "none" when VO is enabled and has begun, otherwise
    /// "clips" or "default".
    /// </summary>
    public void EnableTalk(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Components.Contains("static"))
        {
            staticTalk = true;
        }
        else
        {
            staticTalk = false;
        }

        if (fields.Evaluated.ContainsKey("anim"))
        {
            talkAnim = fields.Evaluated["anim"];
            if (SceneManager.Instance.profileBox.IsPlaying())
            {
                SceneManager.Instance.profileBox.Stop();
            }
        }
        if (fields.Evaluated.ContainsKey("stop"))
        {
            stopAnim = fields.Evaluated["stop"];
            if (goToSet)
            {
                SceneManager.Instance.profileBox.PlayAnimation(stopAnim);
            }
        }

        if (AudioManager.Instance.VOEnabled && VOcommenced)
        {
            AudioManager.Instance.SetTalkFolder("none");
        }
        else if (fields.Evaluated.ContainsKey("clips"))
        {
            AudioManager.Instance.SetTalkFolder(fields.Evaluated["clips"]);
        }
        else
        {
            AudioManager.Instance.SetTalkFolder("default");
        }

        alwaysTalk = true;
    }

    /// <summary>
    /// Close handler for the talk tag and open handler for stopTalk. It clears both talk flags and
    /// silences talk audio.
    /// </summary>
    public void DisableTalk()
    {
        alwaysTalk = false;
        talk = false;
        AudioManager.Instance.StopTalking();
    }

    /// <summary>
    /// Replaces the shown text with the remainder after this tag. SetText queues with addLine
    /// false, so Type empties the object and restarts writerIndex at 0. "auto" sets a 240 maximum
    /// width. "hold" waits for a press unless textAdvance is on. "interrupt" waits only if the
    /// player skipped the previous text.
    /// </summary>
    public void SetTextTag(TagCheckResult result)
    {
        TimePerCharacter = DEFAULT_TIME_PER_CHARACTER;

        writerIndex++;
        string newText = text.FastSubstring(writerIndex);
        text = text.FastSubstring(0, writerIndex);

        TagFieldResult fields = result.CheckedTag.GetFieldsFromTag(result.TagString);

        talk = false;
        float delay = 0;

        bool auto = fields.Components.Contains("auto");

        bool hold = false;

        if (fields.Components.Contains("interrupt") && interruptSkip)
        {
            hold = true;
        }

        // The else means a delay is parsed only when "hold" is absent or textAdvance is on. A hold
        // zeroes the delay in Type anyway.
        if (fields.Components.Contains("hold") && !textAdvance)
        {
            hold = true;
        }
        else if (fields.Evaluated.ContainsKey("delay"))
        {
            float.TryParse(fields.Evaluated["delay"],NumberStyles.Number,CultureInfo.InvariantCulture, out delay);
        }

        interruptSkip = false;

        if (fields.Components.Contains("talk"))
        {
            talk = true;
        }
        else if(fields.Components.Contains("noTalk"))
        {
            talk = false;
            alwaysTalk = false;
        }
        if (fields.Evaluated.ContainsKey("talkFolder"))
        {
            AudioManager.Instance.SetTalkFolder(fields.Evaluated["talkFolder"]);
        }
        if (fields.Evaluated.ContainsKey("timePerCharacter"))
        {
            float tpc;
            if (float.TryParse(fields.Evaluated["timePerCharacter"], NumberStyles.Number, CultureInfo.InvariantCulture, out tpc))
            {
                TimePerCharacter = tpc;
            }
        }

        if (fields.Components.Contains("continue"))
        {
            goToSet = false;
        }

        // SetText also sets startDelayTime from this raw, unscaled delay. With "delay" 2, input is
        // ignored for 2 + 0.5 = 2.5 s.
        SetText(newText, delay, result.Fields.Components.Contains("immediate"), auto: auto, isNoSkip:fields.Components.Contains("noSkip"), hold: hold);
    }

    /// <summary>
    /// Replaces the first occurrence of the tag in text with the variable's unquoted value, then
    /// sets writerIndex to where the tag began, so typing continues at the inserted value's first
    /// character.
    /// </summary>
    public void PrintVariable(TagCheckResult print)
    {
        string insert = (string)Memory.Get(print.Fields.Components[0]);
        insert = Utils.StripQuotes(insert);

        // A $LIST_ variable holds a comma list. Tabs and newlines are removed, blank entries are
        // dropped and one entry is picked at random. With Random.value 0.4237 and three entries,
        // 423 % 3 = 0 selects the first. A single leading space is then removed.
        if (print.Fields.Components[0].StartsWith("$LIST_"))
        {
            insert = insert.Replace("\t", string.Empty);
            insert = insert.Replace("\n", string.Empty);
            string[] splitStrings = insert.Split(',');
            List<string> splitList = new List<string>();

            foreach (string s in splitStrings)
            {
                if (s.Trim().Length >0 )
                {
                    splitList.Add(s);
                }
            }
            insert = splitList[(int)((UnityEngine.Random.value * 1000) % splitList.Count)];
            if(insert[0] == ' ')
            {
                insert = insert.FastSubstring(1);
            }
        }

        writerIndex = text.IndexOf(print.TagString);
        text = text.ReplaceFirst(print.TagString, insert);
    }

    /// <summary>
    /// "cardName" shows a time card and marks the load as coming from a title card. "path" loads
    /// that set, with optional start coordinates (0 when absent or unparsable), a continuation
    /// dialog path and node, and extra setup markup.
    /// </summary>
    public void LoadSet(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        bool cardLoad = false;
        if(fields.Evaluated.ContainsKey("cardName"))
        {
            SceneManager.Instance.ShowTimeCard(result.Fields.Evaluated["cardName"]);
            cardLoad = true;
        }
        if(fields.Evaluated.ContainsKey("path"))
        {
            float startX = 0, startY = 0;
            string extraSetup = string.Empty;

            if (fields.Evaluated.ContainsKey("x"))
            {
                float.TryParse(fields.Evaluated["x"], NumberStyles.Number, CultureInfo.InvariantCulture, out startX);
            }
            if (fields.Evaluated.ContainsKey("y"))
            {
                float.TryParse(fields.Evaluated["y"], NumberStyles.Number, CultureInfo.InvariantCulture, out startY);
            }

            string continueNode = string.Empty, continuePath = string.Empty;
            if(fields.Evaluated.ContainsKey("continueNode"))
            {
                continueNode = fields.Evaluated["continueNode"];
            }
            if (fields.Evaluated.ContainsKey("continuePath"))
            {
                continuePath = fields.Evaluated["continuePath"];
            }

            if(fields.Evaluated.ContainsKey("additionalSetup"))
            {
                // Brackets and bars stand in for < > = so markup can sit inside a tag field:
                // "[end]" becomes "<end>". The '$' lookup runs after this conversion.
                extraSetup = fields.Evaluated["additionalSetup"].Replace("[", "<").Replace("]", ">").Replace("|", "=");
                if (extraSetup.StartsWith("$"))
                {
                    extraSetup = (string)Memory.Get(extraSetup);
                }
            }

            SceneManager.Instance.LoadSet(fields.Evaluated["path"], setupPath: continuePath, setupNode: continueNode, additionalSetup: extraSetup, x: startX, y: startY, fromTitleCard: cardLoad);
        }
    }

    /// <summary>
    /// Does nothing unless callbackDialogManagerOnFinish is set, and then defers to
    /// EndTypingHelper.
    /// </summary>
    public void End(TagCheckResult end)
    {
        if (callbackDialogManagerOnFinish)
        {
            StartCoroutine(EndTypingHelper());
        }
    }

    /// <summary>
    /// If a skip is active, that press is consumed. The coroutine then waits for the next press to
    /// set goToSet again and clears it and the blink string, so the press that finished the text
    /// doesn't also close it. Without a skip, DialogManager is told at once that typing finished.
    /// </summary>
    IEnumerator EndTypingHelper()
    {
        if (goToSet)
        {
            goToSet = false;
            while ( !goToSet ) yield return 0;
            goToSet = false;
            portraitTextObject.blinkString = string.Empty;
        }
        DialogManager dm = DialogManager.Instance;
        dm.finishedTyping();
        callbackDialogManagerOnFinish = false;
    }

    /// <summary>
    /// Resets the typewriter completely. StopAllCoroutines ends any Type, queue runner and pending
    /// end coroutine on this component before the queue and flags are reset. ignoreSetText defaults
    /// to true, so the next SELECT or TAP only clears ignoreNextSet instead of skipping fresh text.
    /// </summary>
    public void ClearText(bool ignoreSetText = true)
    {
        StopAllCoroutines();
        typeQueue.Clear();
        runningQueue = false;
        typing = false;
        holding = false;
        goToSet = false;
        text = string.Empty;
        portraitTextObject.SetText(string.Empty);
        if (null != rolloverTextObject)
        {
            rolloverTextObject.SetText(string.Empty);
        }
        TimePerCharacter = DEFAULT_TIME_PER_CHARACTER;
        alwaysTalk = false;
        ignoreNextSet = ignoreSetText;
    }

    public void EndMenu(TagCheckResult end)
    {
        // Finishes the dialog with false and true, without the cleanup EndDialog does.
        DialogManager.Instance.finishedDialog(false, true);
    }

    public void EndDialog(TagCheckResult end)
    {
        // Ending is deferred because the cleanup ends with ClearText, which stops every coroutine
        // here, including the Type that may be dispatching this tag.
        StartCoroutine(EndDialogNextFrame(end));
    }

    IEnumerator EndDialogNextFrame(TagCheckResult end)
    {
        yield return new WaitForEndOfFrame();

        // Resets voice state for the next dialog, runs the pending one-shot callback, and finishes
        // the dialog, keeping it when "preserve" is present.
        VOcommenced = false;
        Memory.Set("VODelay", false);

        if (onFinishCallback != null)
        {
            onFinishCallback();
            onFinishCallback = null;
        }

        DialogManager.Instance.finishedDialog(end.Fields.Components.Contains("preserve"),
                                              true
                                              );

        // refresh sets to enable new interactions
        if (null != SceneManager.Instance.setMenu)
        {
            SceneManager.Instance.setMenu.Reload(false);
        }

        // Passes false so the next press after the dialog ends isn't swallowed.
        ClearText(ignoreSetText: false);

        // Releases a locked Memory state only when Memory reports it should restore and
        // "$block_unlock" is false.
        if(Memory.ShouldRestore && !(bool)Memory.Get("$block_unlock"))
        {
            Memory.UnlockState();
        }
    }

    /// <summary>
    /// Runs and clears the one-shot callback mid-text, so EndDialog won't run it again.
    /// </summary>
    public void Callback(TagCheckResult result)
    {
        if (onFinishCallback != null)
        {
            onFinishCallback();
            onFinishCallback = null;
        }
    }

    /// <summary>
    /// True whenever rollover mode is on. Otherwise it is true only when nothing is typing, holding
    /// or queued and a portrait object exists.
    /// </summary>
    public bool CanDisplayRollover()
    {
        bool usesRollover = (null != portraitTextObject);
        return (!typing
                && !holding
                && !runningQueue
                && usesRollover)
                || isRollover;
    }

    /// <summary>
    /// Queues text that replaces what is shown. startDelayTime is recorded before the active check,
    /// so input is delayed even when nothing is queued.
    /// </summary>
    public void SetText(string newText, float delay = 0f, bool immediate = false, bool auto = false, bool rollover = false, bool isNoSkip = false, bool hold = false)
    {
        startDelayTime = delay + Time.time;

        if(!gameObject.activeSelf || shouldDestroy || gameObject == null)
        {
            return;
        }

        QueueTyping(newText, delay, false, immediate, rollover, auto, isNoSkip, hold);
    }

    /// <summary>
    /// Queues appended text, keeping the current rollover mode and NoSkip state.
    /// </summary>
    public void AddText(string newText, float delay = 0)
    {
        QueueTyping(newText, delay, true, false, isRollover, false, NoSkip);
    }

    /// <summary>
    /// Runs every tag in a string without typing it. Each '&lt;' that CheckTags accepts is opened
    /// or closed, and other characters are stepped over. The loop relies on CheckTags moving index
    /// forward whenever it returns true; otherwise the same '&lt;' would be examined forever.
    /// Handlers that cut text or move writerIndex act on the typewriter's own text, not on newText.
    /// </summary>
    public void ParseBlock(string newText)
    {
        int index = 0;
        if (newText.Length > 0)
        {
            do
            {
                char character = newText[index];
                TagCheckResult checkResult;
                if (character == '<' && Tag.CheckTags(tags, ref index, newText, out checkResult))
                {
                    switch (checkResult.Response)
                    {
                        case TagResponse.VALID_END:
                            checkResult.CheckedTag.Close(this);
                            break;
                        case TagResponse.VALID:
                            checkResult.CheckedTag.Open(this, checkResult);
                            break;
                    }
                    continue;
                }
                index++;
            } while (index < newText.Length);
        }
    }


    public void RaisePortraitBox() {
    }

    /// <summary>
    /// Snapshot of one queued request. Later changes to fields such as centerX or TimePerCharacter
    /// don't alter text that is already queued.
    /// </summary>
    private class TypeCall
    {
        public string NewText;
        public float Delay;
        public bool AddLine;
        public bool Immediate;
        public bool Rollover;
        public bool Portrait;
        public bool Auto;
        public float TimePerCharacter;
        public Vector3 TextOffset;
        public RagePixelText TextObject;
        public bool CenterX;
        public bool CenterY;
        public bool ScrollUp;
        public bool NoSkip;
        public bool Hold;
    }

    /// <summary>
    /// Builds a TypeCall from the arguments and current settings and starts the queue runner if
    /// none is active. Nothing is queued without a portrait object. Literal backslash-n pairs
    /// become real newlines.
    /// </summary>
    private void QueueTyping(string newText, float delay = 0f, bool addLine = false, bool immediate = false, bool rollover = false, bool auto = false, bool noSkip = false, bool hold = false)
    {
        RagePixelText thisObject;
        Vector3 thisOffset;
        bool thisPortrait = true;

        if(null == portraitTextObject)
        {
            return;
        }
        thisObject = portraitTextObject;
        thisOffset = portraitTextOffset;

        // For Japanese text, each mark is normalised to exactly one following space. The existing
        // space is removed first, then one is added back, so "、 " and "、" both become "、 ". For
        // example, "あ、い" becomes "あ、 い".
        if(LanguageManager.Localization == LocalizationCode.JP)
        {
            newText = newText.Replace("、 ", "、");
            newText = newText.Replace("、", "、 ");

            newText = newText.Replace("。 ", "。");
            newText = newText.Replace("。", "。 ");

            newText = newText.Replace("! ", "!");
            newText = newText.Replace("!", "! ");

            newText = newText.Replace("? ", "?");
            newText = newText.Replace("?", "? ");

            newText = newText.Replace("！ ", "！");
            newText = newText.Replace("！", "！ ");
            
        }

        // The per-character divisor uses 1.1, or 0.3 in Japanese. At textSpeed 2 that gives 0.05 /
        // 2.2 ≈ 0.023 s versus 0.05 / 0.6 ≈ 0.083 s per character. Delays always use SPEED_MOD.
        float jpSpd = SPEED_MOD;
        if(LanguageManager.Localization == LocalizationCode.JP)
        {
            jpSpd = 0.3f;
        }

        TypeCall call;
        // Without VODelay, decorative text keeps its raw delay, noSkip text waits 75% of it, and
        // other text divides it by textSpeed * 1.1. With VODelay, the formulas swap: decorative
        // text gets the noSkip or scaled delay and other text keeps the raw delay. In both cases
        // noSkip sets per-character time to 0.75 * TimePerCharacter, ignoring textSpeed.
        if (!(bool)Memory.Get("VODelay"))
        {
            call = new TypeCall()
            {
                NewText = newText.Replace("\\n", "\n"),
                Delay = (decorative) ? delay : (noSkip) ? 0.75f * delay : delay / (textSpeed * SPEED_MOD),
                AddLine = addLine,
                Immediate = immediate,
                Rollover = rollover,
                Portrait = thisPortrait,
                Auto = auto,
                CenterX = centerX,
                CenterY = centerY,
                ScrollUp = scrollUp,
                TimePerCharacter = (noSkip) ? 0.75f * TimePerCharacter : TimePerCharacter / (textSpeed * jpSpd),
                TextObject = thisObject,
                TextOffset = thisOffset,
                NoSkip = noSkip,
                Hold = hold
            };
        }
        else
        {
            call = new TypeCall()
            {
                NewText = newText.Replace("\\n", "\n"),
                Delay = (decorative) ? (noSkip) ? 0.75f * delay : delay / (textSpeed * SPEED_MOD) : delay,
                AddLine = addLine,
                Immediate = immediate,
                Rollover = rollover,
                Portrait = thisPortrait,
                Auto = auto,
                CenterX = centerX,
                CenterY = centerY,
                ScrollUp = scrollUp,
                TimePerCharacter = (noSkip) ? 0.75f * TimePerCharacter : TimePerCharacter / (textSpeed * jpSpd),
                TextObject = thisObject,
                TextOffset = thisOffset,
                NoSkip = noSkip,
                Hold = hold
            };
        }

        // A call queued while the runner is active is picked up by its loop, so a single runner
        // drains the queue.
        typeQueue.Enqueue(call);
        if(!runningQueue)
        {
            runningQueue = true;
            StartCoroutine(RunTypeQueue());
        }
    }

    IEnumerator RunTypeQueue()
    {
        // Waits for the running call to finish, then starts the next Type as its own coroutine.
        // Type sets holding or typing before its first yield, which keeps this loop from starting
        // two calls in one frame. If ClearText stops this coroutine, it resets runningQueue
        // itself.
        while(typeQueue.Count > 0 && runningQueue)
        {
            while ((typing || holding || !takeInput) && runningQueue) yield return 0;
            if (runningQueue && typeQueue.Count > 0)
            {
                // Dequeuing the last call ends this loop while Type still runs. A later
                // QueueTyping, for example from Delay, then starts a fresh runner, which waits on
                // typing.
                StartCoroutine(Type(typeQueue.Dequeue()));
            }
        }
        runningQueue = false;
    }

    /// <summary>
    /// Reveals one queued call. It waits its turn, optionally holds for a press, waits the delay,
    /// then appends or replaces text and reveals it character by character. Along the way it
    /// dispatches tags, applies case rules, paces output, drives talk audio and animation, and
    /// positions the object. It ends by setting the stop animation and clearing typing.
    /// </summary>
    IEnumerator Type(TypeCall call)
    {
        string newText = call.NewText;
        float delay = call.Delay;
        bool addLine = call.AddLine;
        bool immediate = call.Immediate;
        bool rollover = call.Rollover;
        bool portrait = call.Portrait;
        bool thisCenterX = call.CenterX;
        bool thisCenterY = call.CenterY;
        bool thisScrollUp = call.ScrollUp;
        bool auto = call.Auto;
        float thisTPC = call.TimePerCharacter;
        Vector3 thisOffset = call.TextOffset;
        RagePixelText thisObject = call.TextObject;

        int scrollUpOffset = 0;

        // Immediate calls and active skips don't wait for the previous call, so they can start
        // while it is still marked as typing.
        AudioManager.Instance.StopTalking();

        while ((typing || holding || !takeInput) && (!immediate && !goToSet)) yield return 0;

        // A replacing call clears any leftover skip, so a press that finished the previous text
        // doesn't also rush this one.
        if (!addLine)
        {
            goToSet = false;
        }

        // lock screen, then wait for click
        if (call.Hold && !immediate)
        {
            // The hold plays a prompt sound unless a skip released it or voice has begun.
            if(!goToSet && !VOcommenced)
            {
                AudioManager.Instance.PlaySound("back", 0.5f, false, 0, 0.5f);
            }

            SceneManager.Instance.profileBox.Idle();
            delay = 0;
            goToSet = false;

            // Trims trailing whitespace and newlines from the shown text and adds one space for
            // the blink string. "Hello \n" gives removeIndex 2 and shows "Hello ". The Trim check
            // keeps the loop from running past the start of whitespace-only text.
            int removeIndex = 0;
            string rawText = thisObject.Text;
            if (rawText.Trim().Length != 0)
            {
                while(char.IsWhiteSpace(rawText[rawText.Length-1 - removeIndex]) || rawText[rawText.Length-1 - removeIndex] == '\n')
                {
                    removeIndex++;
                }
            }
            thisObject.SetText(rawText.FastSubstring(0, rawText.Length - removeIndex) + " ");

            thisObject.blinkString = "Ω≈Ç≈";
            thisObject.blinkRate = 0.2f;
            // Holds always accept a press, whatever the previous NoSkip state.
            NoSkip = false;
            holding = true;
            // Waits for a press, hiding the text while the game is paused. Afterwards
            // startDelayTime restarts, so input is ignored for SKIP_DELAY after release.
            while (!goToSet && holding)
            {
                if (SceneManager.Instance.Paused)
                {
                    if (thisObject.gameObject.activeSelf)
                    {
                        thisObject.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (!thisObject.gameObject.activeSelf)
                    {
                        thisObject.gameObject.SetActive(true);
                    }
                }
                yield return new WaitForEndOfFrame();
            }
            holding = false;
            goToSet = false;
            startDelayTime = delay + Time.time;
        }
        thisObject.blinkString = string.Empty;
        // Auto-wrapped calls get a 240 maximum width; others get 0.
        thisObject.maxWidth = ((auto) ? 240 : 0);

        // Set before the delay, so the runner treats the delay as part of this call.
        typing = true;
        NoSkip = call.NoSkip;
        isRollover = rollover;
        isPortrait = portrait;
        
        float delayed = 0;
        // A delay shorter than one frame uses WaitForSeconds. Longer ones count frames so a press
        // can cut them short. A press during a replacing call's delay only ends the delay; for
        // appended text the skip stays active and the rest appears without waits.
        if (!goToSet)
        {
            if (delay < Time.deltaTime)
            {
                yield return new WaitForSeconds(delay);
            }
            else
            {
                while (delayed < delay && !goToSet)
                {
                    yield return new WaitForEndOfFrame();
                    delayed += Time.deltaTime;
                }
            }
            if (goToSet && !addLine)
            {
                goToSet = false;
            }
        }

        text = (addLine) ? text + newText : newText;

        // Appended text continues from the writerIndex where the previous call split it. Replacing
        // text starts from the beginning on an empty object.
        if (!addLine)
        {
            writerIndex = 0;
            thisObject.Text = string.Empty;
        }

        if (newText.Length > 0)
        {
            // Used to detect whether a character visibly changed the display, so whitespace and
            // tags don't trigger talk audio or animation.
            string lastText = thisObject.Text;
            do
            {
                // While paused, talk audio and the profile box stop and the text is hidden. Both
                // resume on unpause.
                if(SceneManager.Instance.Paused)
                {
                    AudioManager.Instance.StopTalking();
                    if(null != SceneManager.Instance.profileBox)
                    {
                        SceneManager.Instance.profileBox.Stop();
                    }
                    thisObject.gameObject.SetActive(false);
                    while(SceneManager.Instance.Paused)
                    {
                        yield return 0;
                    }
                    thisObject.gameObject.SetActive(true);
                    SceneManager.Instance.profileBox.Resume();
                }

                // Handlers such as Delay, AddTextTag and SetTextTag cut text down to writerIndex,
                // so this check ends the current call and leaves the remainder to the queued one.
                if (writerIndex >= text.Length)
                {
                    break;
                }

                char character = text[writerIndex];

                TagCheckResult result;
                // CheckTags advances writerIndex past the tag. No per-character wait follows, so a
                // run of tags executes in one frame.
                if (character == '<' && Tag.CheckTags(tags, ref writerIndex, text, out result))
                {
                    switch (result.Response)
                    {
                        case TagResponse.VALID_END:
                            result.CheckedTag.Close(this);
                            break;
                        case TagResponse.VALID:
                            result.CheckedTag.Open(this, result);
                            break;
                    }
                }
                else
                {
                    // Case rules rewrite the character inside text itself. nextCharCap runs after
                    // the locks, so a cap tag beats an active lowercase lock for one character.
                    if (character != '>')
                    {
                        if (lockUppercase)
                        {
                            StringBuilder textBuilder = new StringBuilder(text);
                            textBuilder[writerIndex] = Char.ToUpper(character);
                            text = textBuilder.ToString();
                        }
                        else if (lockLowercase)
                        {
                            StringBuilder textBuilder = new StringBuilder(text);
                            textBuilder[writerIndex] = Char.ToLower(character);
                            text = textBuilder.ToString();
                        }
                        if(nextCharCap)
                        {
                            nextCharCap = false;
                            StringBuilder textBuilder = new StringBuilder(text);
                            textBuilder[writerIndex] = Char.ToUpper(character);
                            text = textBuilder.ToString();
                        }
                    }
                    writerIndex++;

                    float time = 0f;

                    // With time fixed at 0, every character waits thisTPC seconds unless a skip is
                    // active, the call is immediate, or thisTPC is 0.
                    if (time < thisTPC && !goToSet && !immediate)
                    {
                        yield return new WaitForSeconds(thisTPC);
                    }

                    bool canTalk = true;
                    // Punctuation and whitespace don't trigger talk audio or the talk animation,
                    // except with noCharacterDelay or immediate calls, where every character may
                    // talk.
                    if (!noCharacterDelay && !immediate)
                    {
                        switch (character)
                        {
                            case ':':
                            case ';':
                            case '?':
                            case '\t':
                            case '\n':
                            case '\r':
                            case ',':
                            case '.':
                            case ' ':
                            case '!':
                            case '—':
                                canTalk = false;
                                break;
                            default:
                                break;
                        }
                    }

                    // Outside a skip, the waitAnim and waitAudio gates run here, after the pacing
                    // wait and before the character appears.
                    if(!goToSet)
                    {
                        while(!goToSet && !string.IsNullOrEmpty(waitAnim) && waitAnim == SceneManager.Instance.profileBox.CurrentAnimation() && SceneManager.Instance.profileBox.IsPlaying())
                        {
                            yield return new WaitForEndOfFrame();
                        }
                        waitAnim = string.Empty;

                        while (!goToSet && waitAudio != -1)
                        {
                            if(AudioManager.Instance.clipIsPlaying(waitAudio))
                            {
                                yield return new WaitForEndOfFrame();
                            }
                            else
                            {
                                waitAudio = -1;
                            }
                        }
                    }

                    // Talk effects apply only when the trimmed display changed. Unless staticTalk
                    // is set, the talk animation starts after any non-idle animation finishes.
                    // While a temporary talk animation plays, it is left alone and the flag clears
                    // once it stops.
                    if (talk || (alwaysTalk && !immediate && thisTPC > 0))
                    {
                        if (thisObject.Text.Trim() != lastText.Trim())
                        {
                            if (null != SceneManager.Instance.profileBox && !staticTalk && SceneManager.Instance.profileBox.CurrentAnimation() != talkAnim)
                            {
                                if(tempTalkAnim)
                                {
                                    if (!SceneManager.Instance.profileBox.IsPlaying())
                                    {
                                        tempTalkAnim = false;
                                    }
                                }
                                else
                                {
                                    while(SceneManager.Instance.profileBox.IsPlaying() && !SceneManager.Instance.profileBox.playIdles)
                                    {
                                        yield return new WaitForEndOfFrame();
                                    }
                                    if (canTalk)
                                    {
                                        SceneManager.Instance.profileBox.PlayAnimation(talkAnim);
                                    }
                                }
                            }
                            if (canTalk)
                            {
                                AudioManager.Instance.Talk();
                            }
                        }
                    }

                    lastText = thisObject.Text;
                    // Only now does the new character appear, so the waits above delay its
                    // display.
                    thisObject.Text = text.FastSubstring(0, writerIndex);

                    if (!goToSet && thisTPC != 0)
                    {
                        // For scroll-up text, each newline sets the offset to the object's full
                        // rendered height, truncated to an integer.
                        if (thisScrollUp)
                        {
                            if (character == '\n')
                            {
                                scrollUpOffset = (int)thisObject.GetComponent<Renderer>().bounds.extents.y * 2;
                            }
                        }
                        if (centerX || centerY || scrollUp)
                        {
                            // Centres by half the rendered size, truncated, plus the base offset.
                            // Extents of (40.7, 12.2) with centerX give an x of 40 plus offset.x.
                            thisObject.transform.localPosition = new Vector3((thisCenterX ? (int)thisObject.GetComponent<Renderer>().bounds.extents.x : 0), (thisCenterY ? (int)thisObject.GetComponent<Renderer>().bounds.extents.y : scrollUpOffset), 0) + thisOffset;
                        }
                    }

                    // Punctuation pauses go through Delay, so the remaining text becomes a new
                    // call. In English, '.', '?' and '!' use 22 times the per-character time. At
                    // textSpeed 2 that is 0.0227 * 22 = 0.5, which QueueTyping scales to 0.5 / 2.2
                    // ≈ 0.23 s. Japanese uses 2.5 and 1.5 multipliers.
                    if (!noCharacterDelay && !immediate && !goToSet)
                    {
                        if (LanguageManager.Localization == LocalizationCode.JP)
                        {
                            switch (character)
                            {
                                case '？':
                                case '。':
                                case '！':
                                case '?':
                                case '!':
                                    Delay(thisTPC * 2.5f);
                                    break;
                                case ';':
                                case ',':
                                case '—':
                                case ':':
                                case '.':
                                case '、':
                                    Delay(thisTPC * 1.5f);
                                    break;
                            }
                        }
                        else
                        {
                            switch (character)
                            {
                                case '?':
                                case '.':
                                case '!':
                                    Delay(thisTPC * 22);
                                    break;
                                case ';':
                                case ',':
                                case '—':
                                case ':':
                                    Delay(thisTPC * 12);
                                    break;
                            }
                        }
                    }
                }       
            } while (writerIndex < text.Length);
        }

        AudioManager.Instance.StopTalking();

        // Waits a frame, then swaps the talk animation for the stop animation if it is still
        // current.
        if (null != SceneManager.Instance.profileBox)
        {
            yield return new WaitForEndOfFrame();
            if (!string.IsNullOrEmpty(talkAnim) && SceneManager.Instance.profileBox.CurrentAnimation().Equals(talkAnim))
            {
                SceneManager.Instance.profileBox.PlayAnimation(stopAnim);
            }
        }

        // Releases the queue runner for the next call.
        typing = false;
    }

    /// <summary>
    /// Applies optional profile-box settings in this fixed order: idles, target, waitAnim,
    /// visibility, name, sprite, animation, stop or hide, pattern and colours. An idleRange that
    /// isn't exactly two values returns early, skipping everything after it. Idles without a range
    /// use 1 to 5.
    /// </summary>
    public void ProfileBox(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Components.Contains("clearIdle"))
        {
            SceneManager.Instance.profileBox.ClearIdle();
        }
        if(fields.Evaluated.ContainsKey("idleAnims") && fields.Evaluated.ContainsKey("idlePause"))
        {
            string[] idles = fields.Evaluated["idleAnims"].Trim().Split(',');
            string idlePause = fields.Evaluated["idlePause"];
            if (fields.Evaluated.ContainsKey("idleRange"))
            {
                float left = 0, right = 0;
                string[] idleRange = fields.Evaluated["idleRange"].Trim().Split(',');
                if (idleRange.Length != 2)
                {
                    return;
                }
                float.TryParse(idleRange[0],NumberStyles.Number,CultureInfo.InvariantCulture, out left);
                float.TryParse(idleRange[1], NumberStyles.Number, CultureInfo.InvariantCulture, out right);

                SceneManager.Instance.profileBox.SetIdles(idles, idlePause, left, right);
            }
            else
            {
                SceneManager.Instance.profileBox.SetIdles(idles, idlePause, 1, 5);
            }
        }
        if (fields.Evaluated.ContainsKey("target"))
        {
            SceneManager.Instance.profileBox.SetTarget(fields.Evaluated["target"]);
        }
        if (fields.Evaluated.ContainsKey("waitAnim"))
        {
            waitAnim = fields.Evaluated["waitAnim"];
        }
        if (fields.Components.Contains("idle"))
        {
            SceneManager.Instance.profileBox.Idle();
        }
        if(fields.Components.Contains("show"))
        {
            SceneManager.Instance.profileBox.Show();
        }
        if (fields.Evaluated.ContainsKey("name"))
        {
            // A name switches to the "lines" pattern and shows the name, resolving '$' variables.
            SceneManager.Instance.profileBox.SetPattern("lines");
            string showName = fields.Evaluated["name"];
            if(showName.StartsWith("$"))
            {
                showName = (string)Memory.Get(showName);
                showName = Utils.StripQuotes(showName);
            }
            SceneManager.Instance.profileBox.Show(showName);
        }
        if (fields.Evaluated.ContainsKey("sprite"))
        {
            // A sprite clears the target before it is set.
            SceneManager.Instance.profileBox.SetTarget(string.Empty);
            SceneManager.Instance.profileBox.SetSprite(fields.Evaluated["sprite"]);
        }
        // Animations are skipped during a skip. A comma list plays as a sequence.
        if (fields.Evaluated.ContainsKey("anim") && !goToSet)
        {
            string animName = fields.Evaluated["anim"];
            if (animName.Contains(","))
            {
                SceneManager.Instance.profileBox.PlayAnimations(animName.Split(','));
            }
            else
            {
                SceneManager.Instance.profileBox.PlayAnimation(animName);
            }

            // While talking, a "talk" animation acts as a temporary talk animation. Otherwise
            // typing waits for it: waitAnim gets the name with commas removed ("a,b" becomes
            // "ab"), and Delay(0) splits the text, so the next call's first character appears only
            // after the animation stops.
            if (talk || alwaysTalk)
            {
                if (fields.Components.Contains("talk"))
                {
                    tempTalkAnim = true;
                }
                else
                {
                    waitAnim = animName;
                    if(waitAnim.Contains(","))
                    {
                        waitAnim = waitAnim.Replace(",", string.Empty);
                    }
                    Delay(0);
                }
            }
        }
        if (fields.Components.Contains("stop"))
        {
            SceneManager.Instance.profileBox.Stop();
        }
        if (fields.Components.Contains("hide"))
        {
            SceneManager.Instance.profileBox.Hide();
        }
        if (fields.Evaluated.ContainsKey("pattern"))
        {
            SceneManager.Instance.profileBox.SetPattern(fields.Evaluated["pattern"]);
        }
        // "colorTime" is ignored during a skip, so colours change instantly. "highlight" sets a
        // second colour through SetColors.
        if (fields.Evaluated.ContainsKey("color"))
        {
            float duration = 0;
            if(fields.Evaluated.ContainsKey("colorTime") && !goToSet)
            {
                float.TryParse(fields.Evaluated["colorTime"],NumberStyles.Number,CultureInfo.InvariantCulture, out duration);
            }
            string colorString = fields.Evaluated["color"];
            if (colorString.StartsWith("$"))
            {
                colorString = (string)Memory.Get(colorString);
                colorString = Utils.StripQuotes(colorString);
            }
            Color col = Utils.ParseColor(colorString.Split(','));
            if (fields.Evaluated.ContainsKey("highlight"))
            {
                string highlightString = fields.Evaluated["highlight"];
                if (highlightString.StartsWith("$"))
                {
                    highlightString = (string)Memory.Get(highlightString);
                    highlightString = Utils.StripQuotes(highlightString);
                }
                Color high = Utils.ParseColor(highlightString.Split(','));
                SceneManager.Instance.profileBox.SetColors(col, high, duration);
            }
            else
            {
                SceneManager.Instance.profileBox.SetColor(col, duration);
            }
        }
        if (fields.Evaluated.ContainsKey("spriteColor"))
        {
            float duration = 0;
            if (fields.Evaluated.ContainsKey("colorTime") && !goToSet)
            {
                float.TryParse(fields.Evaluated["colorTime"],NumberStyles.Number,CultureInfo.InvariantCulture, out duration);
            }
            Color col = Utils.ParseColor(fields.Evaluated["spriteColor"].Split(','));
            SceneManager.Instance.profileBox.SetSpriteColor(col, duration);
        }
    }

    /// <summary>
    /// "noChildren" and "self" are passed through to SetObjectActive. "refresh" rebuilds the set
    /// menu afterwards.
    /// </summary>
    public void ShowObject(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        bool noChildren = fields.Components.Contains("noChildren");
        bool self = fields.Components.Contains("self");
        if (fields.Evaluated.ContainsKey("target"))
        {
            SceneManager.Instance.SetObjectActive(fields.Evaluated["target"], true, false, noChildren, self);
        }
        if (fields.Components.Contains("refresh"))
        {
            SceneManager.Instance.RefreshSetMenu();
        }
    }

    public void HideObject(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("target"))
        {
            // Unlike ShowObject, it passes no children or self options.
            SceneManager.Instance.SetObjectActive(fields.Evaluated["target"], false, false);
        }
        if (fields.Components.Contains("refresh"))
        {
            SceneManager.Instance.RefreshSetMenu();
        }
    }

    public void RefreshSetMenu(TagCheckResult result)
    {
        // Rebuilds the set menu, and pushes it when "push" is present.
        SceneManager.Instance.RefreshSetMenu();
        if (result.Fields.Components.Contains("push"))
        {
            SceneManager.Instance.PushSetMenu();
        }
    }

    /// <summary>
    /// A "path" field wins: the current dialog finishes and that file loads at the optional node. A
    /// node alone jumps within the current dialog, passing the "dirty" component. Either way the
    /// next press can skip again.
    /// </summary>
    public void GoToNodeOrDialog(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        string node = null;
        string dialog = null;
        if (fields.Evaluated.ContainsKey("node"))
        {
            node = fields.Evaluated["node"];
        }
        if (fields.Evaluated.ContainsKey("path"))
        {
            talk = false;
            dialog = fields.Evaluated["path"];
            DialogManager.Instance.finishedDialog();
            SceneManager.Instance.LoadDialog(dialog, node, null, false);
        }
        else if (node != null)
        {
            DialogManager.Instance.LoadNode(node, fields.Components.Contains("dirty"));
        }
        ignoreNextSet = false;
    }

    /// <summary>
    /// Requires both colour and target. The duration is 0 when absent or unparsable, and the
    /// comma-separated colour goes to ParseColor.
    /// </summary>
    public void SetColor(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("color") && fields.Evaluated.ContainsKey("target"))
        {
            float time = 0;
            if (fields.Evaluated.ContainsKey("duration"))
            {
                float.TryParse(fields.Evaluated["duration"],NumberStyles.Number,CultureInfo.InvariantCulture, out time);
            }
            Color col = Utils.ParseColor(fields.Evaluated["color"].Split(','));
            AnimationManager.Instance.SetColor(fields.Evaluated["target"], col, time);
        }
    }

    /// <summary>
    /// Collects item0, item1 and so on until the first missing index, so item0 and item2 yield only
    /// item0. Items are joined with newlines, with brackets and bars converted to markup as in
    /// LoadSet. The raw tag string is stored under "currTextMenu" before the menu text is set.
    /// </summary>
    public void SetMenuText(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        int cur = 0;
        string displayText = string.Empty;
        while(true)
        {
            if(fields.Evaluated.ContainsKey("item" + cur))
            {
                if(!string.IsNullOrEmpty(displayText))
                {
                    displayText += "\n";
                }
                displayText += fields.Evaluated["item" + cur].Replace('[', '<').Replace(']', '>').Replace('|', '=');
                cur++;
            }
            else
            {
                break;
            }
        }
        if(!string.IsNullOrEmpty(displayText))
        {
            Memory.Set("currTextMenu", result.TagString);
            SceneManager.Instance.SetMenuText(displayText);
        }
    }

    /// <summary>
    /// Requires an id. Unless "silent" is present, skipping is blocked until the next Type call
    /// resets NoSkip, so the popup's accompanying text can't be skipped.
    /// </summary>
    public void AddInventory(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        if (fields.Evaluated.ContainsKey("id"))
        {
            string message = null;
            string clip = null;

            if (fields.Evaluated.ContainsKey("clip"))
            {
                clip = fields.Evaluated["clip"];
            }

            if (fields.Evaluated.ContainsKey("message"))
            {
                message = fields.Evaluated["message"];
            }
            bool silent = fields.Components.Contains("silent");

            if(!silent)
            {
                NoSkip = true;
            }

            SceneManager.Instance.inventoryPopup.AddItem(
                fields.Evaluated["id"],
                message,
                clip,
                silent
                );
        }
    }

    /// <summary>
    /// Same rules as AddInventory, for removing an item.
    /// </summary>
    public void RemoveInventory(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        if (fields.Evaluated.ContainsKey("id"))
        {
            string message = null;
            string clip = null;

            if (fields.Evaluated.ContainsKey("clip"))
            {
                clip = fields.Evaluated["clip"];
            }

            if (fields.Evaluated.ContainsKey("message"))
            {
                message = fields.Evaluated["message"];
            }

            bool silent = fields.Components.Contains("silent");
            if (!silent)
            {
                NoSkip = true;
            }

            SceneManager.Instance.inventoryPopup.RemoveItem(
                fields.Evaluated["id"],
                message,
                clip,
                silent
            );
        }
    }

    /// <summary>
    /// Needs both an old and a new id, with the same optional message, clip and silent rules.
    /// </summary>
    public void ReplaceInventory(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        if (fields.Evaluated.ContainsKey("old") && fields.Evaluated.ContainsKey("new"))
        {
            string message = null;
            string clip = null;

            if (fields.Evaluated.ContainsKey("clip"))
            {
                clip = fields.Evaluated["clip"];
            }

            if (fields.Evaluated.ContainsKey("message"))
            {
                message = fields.Evaluated["message"];
            }

            bool silent = fields.Components.Contains("silent");
            if (!silent)
            {
                NoSkip = true;
            }

            SceneManager.Instance.inventoryPopup.ReplaceItem(
                fields.Evaluated["old"],
                fields.Evaluated["new"],
                message,
                clip,
                silent
            );
        }
    }

    /// <summary>
    /// Acts on every active object that matches the target, adding a PixelMover when missing.
    /// "clear" drops default looping and existing points first. "addPoint" takes "x,y", relative
    /// unless "absolute", and becomes a default looping point or an immediate move. A comma list in
    /// "anim" picks one at random. "pauseAtEnd" takes precedence over "play", which may set loop or
    /// once before resuming.
    /// </summary>
    public void Move(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("target"))
        {
            List<GameObject> objs = SceneManager.Instance.GetObject(fields.Evaluated["target"]);
            foreach (GameObject obj in objs)
            {
                if (null != obj && obj.activeInHierarchy)
                {
                    PixelMover mover = obj.GetComponent<PixelMover>();
                    if (null == mover)
                    {
                        mover = obj.AddComponent<PixelMover>();
                    }
                    if (fields.Components.Contains("clear"))
                    {
                        mover.loopDefault = false;
                        mover.Clear();
                    }
                    if (fields.Evaluated.ContainsKey("animSpeed"))
                    {
                        // On failure TryParse writes 0 into the mover's animSpeedMod, so a bad
                        // value zeroes it rather than leaving it unchanged.
                        float.TryParse(fields.Evaluated["animSpeed"], NumberStyles.Number, CultureInfo.InvariantCulture, out mover.animSpeedMod);
                    }
                    if (fields.Evaluated.ContainsKey("addPoint"))
                    {
                        float time = 0;
                        float rand = 0;
                        bool wait = fields.Components.Contains("wait");
                        string anims = string.Empty;
                        float z = 0;

                        bool relative = !fields.Components.Contains("absolute");

                        bool flipX = fields.Components.Contains("flipX");
                        bool flipY = fields.Components.Contains("flipY");

                        PixelMover.MovePoint point = new PixelMover.MovePoint();
                        string[] point_fieldValue = fields.Evaluated["addPoint"].Split(',');
                        float.TryParse(point_fieldValue[0], NumberStyles.Number, CultureInfo.InvariantCulture, out point.point.x);
                        float.TryParse(point_fieldValue[1], NumberStyles.Number, CultureInfo.InvariantCulture, out point.point.y);
                        if (fields.Evaluated.ContainsKey("time"))
                        {
                            float.TryParse(fields.Evaluated["time"], NumberStyles.Number, CultureInfo.InvariantCulture, out time);
                        }
                        if (fields.Evaluated.ContainsKey("randomTime"))
                        {
                            float.TryParse(fields.Evaluated["randomTime"], NumberStyles.Number, CultureInfo.InvariantCulture, out rand);
                        }
                        if (fields.Evaluated.ContainsKey("zDepth"))
                        {
                            float.TryParse(fields.Evaluated["zDepth"], NumberStyles.Number, CultureInfo.InvariantCulture, out z);
                        }
                        if (fields.Evaluated.ContainsKey("anim"))
                        {
                            anims = fields.Evaluated["anim"];
                        }

                        point.time = time;
                        point.randomTime = rand;
                        point.wait = wait;
                        point.zDepth = z;
                        point.relative = relative;
                        point.flipHorizontal = flipX;
                        point.flipVertical = flipY;

                        if (anims.Contains(","))
                        {
                            point.randomAnimations = anims.Split(',');
                        }
                        else
                        {
                            point.animationToPlay = anims;
                        }

                        if (fields.Components.Contains("default"))
                        {
                            mover.AddNewDefaultPoint(point);
                        }
                        else
                        {
                            mover.Move(point);
                        }
                    }
                    if (fields.Components.Contains("pause"))
                    {
                        mover.paused = true;
                    }
                    if(fields.Components.Contains("pauseAtEnd"))
                    {
                        mover.pauseAtLoopEnd = true;
                    }
                    else if (fields.Components.Contains("play"))
                    {
                        if (fields.Components.Contains("loop"))
                        {
                            mover.loopDefault = true;
                        }
                        else if (fields.Components.Contains("once"))
                        {
                            mover.loopDefault = false;
                        }
                        mover.Resume();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Has three modes. "clear" resets the puzzle. "generate" or "set" binds the static event
    /// callbacks, after regenerating for "generate". Any other use shows the widget, creating it if
    /// needed, and pushes it as a menu on the next frame.
    /// </summary>
    public void MaintenancePuzzle(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if(fields.Components.Contains("clear"))
        {
            MaintenanceChase.Clear();
        }
        else if (fields.Components.Contains("generate") || fields.Components.Contains("set"))
        {
            if(fields.Components.Contains("generate"))
            {
                MaintenanceChase.Generate();
            }

            // Every node field and the file are read with the indexer, so each must be present or
            // a KeyNotFoundException is thrown. Each event loads the same file at its own node.
            string file = fields.Evaluated["file"];
            string playerMoved = fields.Evaluated["playerMoved"];

            var playerCellAffected = fields.Evaluated["playerCellAffected"];
            var playerCellBlocked = fields.Evaluated["playerCellBlocked"];

            var dekkerFront = fields.Evaluated["dekkerFront"];
            var dekkerBack = fields.Evaluated["dekkerBack"];
            var dekkerLeft = fields.Evaluated["dekkerLeft"];
            var dekkerRight = fields.Evaluated["dekkerRight"];
            var dekkerMove = fields.Evaluated["dekkerMove"];


            MaintenanceChase.onPlayerMoves = () =>
            {
                SceneManager.Instance.LoadDialog(file, playerMoved);
            };

            MaintenanceChase.onPlayerCellAffected = ()=>
            {
                SceneManager.Instance.LoadDialog(file, playerCellAffected);
            };

            MaintenanceChase.onPlayerCellBlocked = ()=>
            {
                SceneManager.Instance.LoadDialog(file, playerCellBlocked);
            };

            MaintenanceChase.dekkerFront = () =>
            {
                SceneManager.Instance.LoadDialog(file, dekkerFront);
            };

            MaintenanceChase.dekkerBack = () =>
            {
                SceneManager.Instance.LoadDialog(file, dekkerBack);
            };

            MaintenanceChase.dekkerLeft = () =>
            {
                SceneManager.Instance.LoadDialog(file, dekkerLeft);
            };

            MaintenanceChase.dekkerRight = () =>
            {
                SceneManager.Instance.LoadDialog(file, dekkerRight);
            };

            MaintenanceChase.dekkerMove = () =>
            {
                SceneManager.Instance.LoadDialog(file, dekkerMove);
            };
        }

        else
        {
            MaintenanceChase c = MaintenanceChase.activeMenu;
            if (null == c)
            {
                c = (Instantiate(Resources.Load("Menus/MaintenanceWidget")) as GameObject).GetComponent<MaintenanceChase>();
            }

            // Parents the widget beside the GUI objects at the GUI offset plus its original
            // position, with z -15, snapped to whole units.
            Vector3 origPos = c.transform.position;
            c.transform.parent = SceneManager.Instance.guiObjects.transform.parent;
            c.transform.localPosition = new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, -15f) + origPos;
            c.transform.localPosition = Utils.SnapToInt(c.transform.localPosition);

            // "moveEnemy" turns off widget input and advances the enemy by the parsed amount (0 if
            // unparsable); otherwise input is enabled and the widget is displayed.
            if (fields.Evaluated.ContainsKey("moveEnemy"))
            {
                int val = 0;
                int.TryParse(fields.Evaluated["moveEnemy"], NumberStyles.Number, CultureInfo.InvariantCulture, out val);
                c.takeInput = false;
                c.UpdateEnemy(val);
            }
            else
            {
                c.takeInput = true;
                c.Display();
            }

            MaintenanceChase.activeMenu = c;

            MenuManager.PushMenuNextFrame(c);
        }
    }

    /// <summary>
    /// "close" pops and destroys the open chase widget, found by the "(Clone)" name Unity gives
    /// instantiated prefabs. Otherwise all five node fields are required, and a new widget loads
    /// its dialogue file at the matching node for each outcome.
    /// </summary>
    public void ChasePuzzle(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        if (fields.Components.Contains("close"))
        {
            Menu menu = MenuManager.NameToMenu("ChaseWidget(Clone)");
            if(null != menu)
            {
                MenuManager.PopMenuIf(menu);
                Destroy(menu.gameObject);
            }
            return;
        }

        string win = fields.Evaluated["win"];
        string trap = fields.Evaluated["trap"];
        string escape = fields.Evaluated["escape"];
        string fail = fields.Evaluated["fail"];
        string failResume = fields.Evaluated["failResume"];

        ChaseWidget newMenu = (Instantiate(Resources.Load("Menus/ChaseWidget")) as GameObject).GetComponent<ChaseWidget>();

        // The closures read tutorialDialogueFile when the event fires, so they use whatever file
        // the widget holds then.
        newMenu.onWin = () =>
        {
            SceneManager.Instance.LoadDialog(newMenu.tutorialDialogueFile, win);
        };

        newMenu.onTrapped = () =>
        {
            SceneManager.Instance.LoadDialog(newMenu.tutorialDialogueFile, trap);
        };

        newMenu.onEscape = () =>
        {
            SceneManager.Instance.LoadDialog(newMenu.tutorialDialogueFile, escape);
        };

        newMenu.onFail = () =>
        {
            SceneManager.Instance.LoadDialog(newMenu.tutorialDialogueFile, fail);
        };

        newMenu.onFailResume = () =>
        {
            SceneManager.Instance.LoadDialog(newMenu.tutorialDialogueFile, failResume);
        };

        // Placed under this object's parent, shifted by the GUI offset with z 85, and snapped.
        newMenu.transform.parent = this.transform.parent;
        newMenu.transform.localPosition += new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, 85f);
        newMenu.transform.localPosition = Utils.SnapToInt(newMenu.transform.localPosition);

        MenuManager.PushMenuNextFrame(newMenu);
    }

    /// <summary>
    /// "end" clears all targets. Otherwise a new grid is created at the GUI offset with z -25. With
    /// a path, each event callback is reset to null and set only when its node field exists, so
    /// handlers from an earlier grid don't carry over. The closures read the node fields when they
    /// fire.
    /// </summary>
    public void ZapGrid(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Components.Contains("end"))
        {
            TargetManager.Instance.Clear();
        }
        else
        {
            ZapWidget newMenu = (Instantiate(Resources.Load("Menus/ZapGrid")) as GameObject).GetComponent<ZapWidget>();

            newMenu.transform.parent = SceneManager.Instance.guiObjects.transform.parent;
            newMenu.transform.localPosition = new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, -25f);
            newMenu.transform.localPosition = Utils.SnapToInt(newMenu.transform.localPosition);

            if (fields.Evaluated.ContainsKey("path"))
            {
                string path = fields.Evaluated["path"];

                TargetManager.Instance.onClear = null;

                if (fields.Evaluated.ContainsKey("clearNode"))
                {
                    TargetManager.Instance.onClear = () =>
                    {
                        SceneManager.Instance.LoadDialog(path, fields.Evaluated["clearNode"]);
                    };
                }

                TargetManager.Instance.onHit = null;

                if (fields.Evaluated.ContainsKey("hitNode"))
                {
                    TargetManager.Instance.onHit = () =>
                    {
                        SceneManager.Instance.LoadDialog(path, fields.Evaluated["hitNode"]);
                    };
                }

                TargetManager.Instance.onKill = null;

                if (fields.Evaluated.ContainsKey("killNode"))
                {
                    TargetManager.Instance.onKill = () =>
                    {
                        SceneManager.Instance.LoadDialog(path, fields.Evaluated["killNode"]);
                    };
                }

                TargetManager.Instance.onFire = null;

                if (fields.Evaluated.ContainsKey("fireNode"))
                {
                    TargetManager.Instance.onFire = () =>
                    {
                        SceneManager.Instance.LoadDialog(path, fields.Evaluated["fireNode"]);
                    };
                }

                if(fields.Evaluated.ContainsKey("healthVariable"))
                {
                    newMenu.healthVariable = fields.Evaluated["healthVariable"];
                }

                if (fields.Evaluated.ContainsKey("chargeVariable"))
                {
                    newMenu.chargeVariable = fields.Evaluated["chargeVariable"];
                }

                TargetManager.Instance.onTargetHit = null;

                if(fields.Evaluated.ContainsKey("targetHitNode"))
                {
                    TargetManager.Instance.onTargetHit = () =>
                    {
                        SceneManager.Instance.LoadDialog(path, fields.Evaluated["targetHitNode"]);
                    };
                }
            }

            // The recharge flag and active state are set before Setup.
            newMenu.canRecharge = fields.Components.Contains("canRecharge");

            TargetManager.Instance.active = true;

            newMenu.Setup();
        }
    }

    public void AddTarget(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        // Registers the Target component of every object matching the "addTarget" field, skipping
        // objects without one.
        if (fields.Evaluated.ContainsKey("addTarget"))
        {
            List<GameObject> objs = SceneManager.Instance.GetObject(fields.Evaluated["addTarget"]);
            foreach (GameObject obj in objs)
            {
                if(null != obj)
                {
                    Target t = obj.GetComponent<Target>();
                    if(null != t)
                    {
                        TargetManager.Instance.RegisterTarget(t);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the highlight colour from split parameters and the confirm and toggle sound names of
    /// the set menu.
    /// </summary>
    public void SelectionMenu(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("color"))
        {
            Color col = Utils.ParseColor(result.CheckedTag.SplitParameters(fields.Evaluated["color"]));
            SceneManager.Instance.SetHighlightColor(col);
        }
        if (fields.Evaluated.ContainsKey("confirm"))
        {
            SceneManager.Instance.setMenu.confirmSound = fields.Evaluated["confirm"];
        }
        if (fields.Evaluated.ContainsKey("toggle"))
        {
            SceneManager.Instance.setMenu.toggleSound = fields.Evaluated["toggle"];
        }
    }

    /// <summary>
    /// The fade speed is the reciprocal of "time": time 4 gives 0.25. A time of zero or less, or an
    /// unparsable one (TryParse writes 0), keeps 1. Volume defaults to 1.
    /// </summary>
    public void PlayMusic(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        float volume = 1f;
        if (fields.Evaluated.ContainsKey("volume"))
        {
            float.TryParse(fields.Evaluated["volume"], NumberStyles.Number, CultureInfo.InvariantCulture, out volume);
        }
        if (fields.Evaluated.ContainsKey("name"))
        {
            float fadeSpeed = 1f;
            if (fields.Evaluated.ContainsKey("time"))
            {
                float time = 1f;
                float.TryParse(fields.Evaluated["time"], NumberStyles.Number, CultureInfo.InvariantCulture, out time);
                if (time > 0f)
                {
                    fadeSpeed = 1f / time;
                }
            }
            AudioManager.Instance.playMusic(fields.Evaluated["name"], volume, fadeSpeed, fields.Components.Contains("crossFade"), fields.Components.Contains("sync"), force: fields.Components.Contains("force"));
        }
    }


    public void StopMusic(TagCheckResult result)
    {
        // Passes the "force" component through.
        AudioManager.Instance.StopMusic(result.Fields.Components.Contains("force"));
    }

    /// <summary>
    /// Needs a target and a name to start an animation. "random" takes "low,high", or a single
    /// value as high with low 0. The play mode is the first component matched in the order loop,
    /// reverseLoop, pingPong, once, reverse, and -1 means none.
    /// </summary>
    public void PlayAnimation(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("target") && fields.Evaluated.ContainsKey("name"))
        {
            string target = fields.Evaluated["target"];
            string name = fields.Evaluated["name"];
            float time = 0;
            bool random = false;
            float rand_low = 0, rand_high = 0;
            string audioClip = null;
            if (fields.Evaluated.ContainsKey("duration"))
            {
                float.TryParse(fields.Evaluated["duration"], NumberStyles.Number, CultureInfo.InvariantCulture, out time);
            }
            if (fields.Evaluated.ContainsKey("random"))
            {
                random = true;
                string[] rand_values = fields.Evaluated["random"].Trim().Split(',');
                if (rand_values.Length > 1)
                {
                    float.TryParse(rand_values[0], NumberStyles.Number, CultureInfo.InvariantCulture, out rand_low);
                    float.TryParse(rand_values[1], NumberStyles.Number, CultureInfo.InvariantCulture, out rand_high);
                }
                else
                {
                    float.TryParse(rand_values[0], NumberStyles.Number, CultureInfo.InvariantCulture, out rand_high);
                }
            }
            if (fields.Evaluated.ContainsKey("audioClip"))
            {
                audioClip = fields.Evaluated["audioClip"];
            }
            RagePixelSprite.AnimationMode? mode = null;
            if (fields.Components.Contains("loop"))
            {
                mode = RagePixelSprite.AnimationMode.Loop;
            }
            else if (fields.Components.Contains("reverseLoop"))
            {
                mode = RagePixelSprite.AnimationMode.LoopReverse;
            }
            else if (fields.Components.Contains("pingPong"))
            {
                mode = RagePixelSprite.AnimationMode.PingPong;
            }
            else if (fields.Components.Contains("once"))
            {
                mode = RagePixelSprite.AnimationMode.PlayOnce;
            }
            else if (fields.Components.Contains("reverse"))
            {
                mode = RagePixelSprite.AnimationMode.PlayOnceReverse;
            }
            AnimationManager.Instance.NewAnimation(target, name, time, random, rand_low, rand_high, audioClip, !mode.HasValue ? -1 : (int)mode.Value, fields.Components.Contains("sync"), fields.Components.Contains("add"));
        }

        // Flips invert the current setting on every sprite with the target name rather than
        // setting it, and each mesh is refreshed. They need a target field but no name.
        if (fields.Components.Contains("flipX"))
        {
            string target = fields.Evaluated["target"];
            RagePixelSprite[] sprites = AnimationManager.Instance.FindSpritesWithName(target);
            foreach (RagePixelSprite sprite in sprites)
            {
                sprite.flipHorizontal = !sprite.flipHorizontal;
                sprite.refreshMesh();
            }
        }

        if (fields.Components.Contains("flipY"))
        {
            string target = fields.Evaluated["target"];
            RagePixelSprite[] sprites = AnimationManager.Instance.FindSpritesWithName(target);
            foreach (RagePixelSprite sprite in sprites)
            {
                sprite.flipVertical = !sprite.flipVertical;
                sprite.refreshMesh();
            }
        }
    }

    public void StopAnimation(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if(fields.Evaluated.ContainsKey("target"))
        {
            // Stops by target name only.
            AnimationManager.Instance.StopAnimation(fields.Evaluated["target"]);
        }
    }

    public void GoToMainMenu(TagCheckResult result)
    {
        // Uses the Japanese menu scene under JP localization. Music stops unless "continueMusic"
        // is present.
        SceneManager.Instance.FadeToMainMenu(LanguageManager.Localization == LocalizationCode.JP ? "JPMainMenu" : "MainMenu" , !result.Fields.Components.Contains("continueMusic"));
    }

    public void GoToSplashIntro(TagCheckResult result)
    {
        SceneManager.Instance.FadeToSplashIntro();
    }

    /// <summary>
    /// "wait" only records a clip index for Type to wait on and plays nothing. "single" skips
    /// playing when a clip for the sound already exists. "vovolume" replaces "volume" only while VO
    /// is enabled and has begun. "set" changes an existing clip's volume over the duration instead
    /// of playing. Otherwise all options, with duck defaulting to -1, go to PlaySound.
    /// </summary>
    public void PlaySound(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        if (fields.Evaluated.ContainsKey("wait"))
        {
            waitAudio = AudioManager.Instance.FindClipForSound(fields.Evaluated["wait"], false);
            return;
        }

        if (fields.Evaluated.ContainsKey("name"))
        {
            string name = fields.Evaluated["name"];
            string target3d = string.Empty;
            float volume = 1;
            float duration = 0;
            float delay = 0;
            bool rand = false;
            float volume_rand_low = 0, volume_rand_high = 0;
            float doppler_mod = 0;
            float duckTime = -1;
            bool loop = false;
            bool persist = false;
            if (fields.Components.Contains("single") && AudioManager.Instance.FindClipForSound(name, true) != -1)
            {
                return;
            }
            if (fields.Evaluated.ContainsKey("target3d"))
            {
                target3d = fields.Evaluated["target3d"];
            }
            if (fields.Evaluated.ContainsKey("vovolume") && AudioManager.Instance.VOEnabled && VOcommenced)
            {
                float.TryParse(fields.Evaluated["vovolume"], NumberStyles.Number, CultureInfo.InvariantCulture, out volume);
            }
            else if (fields.Evaluated.ContainsKey("volume"))
            {
                float.TryParse(fields.Evaluated["volume"], NumberStyles.Number, CultureInfo.InvariantCulture, out volume);
            }
            if (fields.Evaluated.ContainsKey("duration"))
            {
                float.TryParse(fields.Evaluated["duration"], NumberStyles.Number, CultureInfo.InvariantCulture, out duration);
            }
            if (fields.Evaluated.ContainsKey("delay"))
            {
                float.TryParse(fields.Evaluated["delay"], NumberStyles.Number, CultureInfo.InvariantCulture, out delay);
            }
            if (fields.Evaluated.ContainsKey("doppler"))
            {
                float.TryParse(fields.Evaluated["doppler"], NumberStyles.Number, CultureInfo.InvariantCulture, out doppler_mod);
            }
            if (fields.Evaluated.ContainsKey("random"))
            {
                rand = true;
                string[] rand_values = fields.Evaluated["random"].Trim().Split(',');
                if (rand_values.Length > 1)
                {
                    float.TryParse(rand_values[0], NumberStyles.Number, CultureInfo.InvariantCulture, out volume_rand_low);
                    float.TryParse(rand_values[1], NumberStyles.Number, CultureInfo.InvariantCulture, out volume_rand_high);
                }
                else
                {
                    float.TryParse(rand_values[0], NumberStyles.Number, CultureInfo.InvariantCulture, out volume_rand_high);
                }
            }
            if (fields.Evaluated.ContainsKey("duck"))
            {
                float.TryParse(fields.Evaluated["duck"], NumberStyles.Number, CultureInfo.InvariantCulture, out duckTime);
            }
            if (fields.Components.Contains("loop"))
            {
                loop = true;
            }
            if(fields.Components.Contains("persist"))
            {
                persist = true;
            }
            if (fields.Components.Contains("set"))
            {
                AudioManager.Instance.SetClipVolume(name, volume, duration, false);
                return;
            }
            AudioManager.Instance.PlaySound(name, volume, loop, duration, delay, rand, volume_rand_low, volume_rand_high, target3d, doppler_mod, duckTime, persist);
        }
    }

    public void StopSound(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("name"))
        {
            // Stops by the given name.
            AudioManager.Instance.StopSound(fields.Evaluated["name"]);
        }
    }

    public void StopVO(TagCheckResult result)
    {
        // Stops the last clip PlayVO started, if any.
        if (VOstop_name != null)
        {
            AudioManager.Instance.StopSound(VOstop_name);
        }
    }

    /// <summary>
    /// Marks voice as begun even when VO is disabled, then returns if it is. "wait" records a clip
    /// to wait on. A name first stops the previous voice clip, then plays with an optional path
    /// prefix ("a" with path "p" becomes "p/a"), following the same "single" and "set" rules as
    /// PlaySound.
    /// </summary>
    public void PlayVO(TagCheckResult result)
    {
        VOcommenced = true;

        if (!AudioManager.Instance.VOEnabled)
        {
            return;
        }

        TagFieldResult fields = result.Fields;

        if (fields.Evaluated.ContainsKey("wait"))
        {
            waitAudio = AudioManager.Instance.FindClipForSound(fields.Evaluated["wait"], false);
            return;
        }
        if (AudioManager.Instance.VOEnabled)
        {
            AudioManager.Instance.SetTalkFolder("none");
        }


        if (fields.Evaluated.ContainsKey("name"))
        {
            if(VOstop_name != null)
            {
                AudioManager.Instance.StopSound(VOstop_name);
            }

            string name = fields.Evaluated["name"];
            VOstop_name = fields.Evaluated["name"];
            string target3d = string.Empty;
            float volume = 1;
            float duration = 0;
            float delay = 0;
            float doppler_mod = 0;
            float duckTime = -1;
            bool loop = false;
            bool persist = false;

            if (fields.Evaluated.ContainsKey("path"))
            {
                name = fields.Evaluated["path"] + "/" + name;
            }

            if (fields.Components.Contains("single") && AudioManager.Instance.FindClipForSound(name, true) != -1)
            {
                return;
            }

            if (fields.Evaluated.ContainsKey("target3d"))
            {
                target3d = fields.Evaluated["target3d"];
            }
            if (fields.Evaluated.ContainsKey("volume"))
            {
                float.TryParse(fields.Evaluated["volume"], NumberStyles.Number, CultureInfo.InvariantCulture, out volume);
            }
            if (fields.Evaluated.ContainsKey("delay"))
            {
                float.TryParse(fields.Evaluated["delay"], NumberStyles.Number, CultureInfo.InvariantCulture, out delay);
            }
            if (fields.Evaluated.ContainsKey("doppler"))
            {
                float.TryParse(fields.Evaluated["doppler"], NumberStyles.Number, CultureInfo.InvariantCulture, out doppler_mod);
            }
            if (fields.Evaluated.ContainsKey("duck"))
            {
                float.TryParse(fields.Evaluated["duck"], NumberStyles.Number, CultureInfo.InvariantCulture, out duckTime);
            }
            if (fields.Components.Contains("loop"))
            {
                loop = true;
            }
            if (fields.Components.Contains("persist"))
            {
                persist = true;
            }
            if (fields.Components.Contains("set"))
            {
                AudioManager.Instance.SetClipVolume(name, volume, duration, true);
                return;
            }
            AudioManager.Instance.PlayVO(name, volume, loop, delay, target3d, doppler_mod, duckTime, persist);
        }
    }

    /// <summary>
    /// Ignores everything while input is off, decorative, within SKIP_DELAY, or paused. SELECT
    /// always counts, and TAP counts only without textAdvance. A press raises goToSet and
    /// interruptSkip when skipping is allowed and there is typing or text, with textSound if
    /// something is visible. ignoreNextSet clears after any such press. PAUSE pauses unless a
    /// NoSkip call is busy, or closes an open interaction or inventory menu.
    /// </summary>
    public override void HandleInput(InputEvent inputEvent)
    {
        if (!takeInput || decorative || HasDelay() || SceneManager.Instance.Paused)
        {
            return;
        }

        if (inputEvent.HasFlag(InputFlag.SELECT) || (inputEvent.HasFlag(InputFlag.TAP) && !textAdvance))
        {
            if(text != null)
            {
                if (!ignoreNextSet && !NoSkip && (typing || text.Trim().Length > 0))
                {
                    goToSet = true;
                    interruptSkip = true;
                    if (null != portraitTextObject && !string.IsNullOrEmpty(textSound))
                    {
                        if ( typing || !string.IsNullOrEmpty(portraitTextObject.Text.Trim()) )
                        {
                            AudioManager.Instance.PlaySound(textSound, 1.0f, false, 0, 0, false, 0, 0);
                        }
                    }
                }
            }
            ignoreNextSet = false;
        }
        if (inputEvent.HasFlag(InputFlag.PAUSE))
        {
            if (SceneManager.Instance.GameplayMenuActive(inputEvent))
            {
                // Pausing is refused only when a call is typing or holding and NoSkip is set; then
                // the "Type" sound plays instead.
                if ((!typing && !holding) || !NoSkip)
                {
                    SceneManager.Instance.PauseGame();
                }
                else
                {
                    AudioManager.Instance.PlaySound("Type", 0.5f);
                }
            }
            else
            {
                if (null != InteractionMenu.singleton && InteractionMenu.singleton.MenuIsOpen)
                {
                    InteractionMenu.singleton.Complete();
                }
                else if (null != InventoryMenu.singleton && InventoryMenu.singleton.isVisible)
                {
                    InventoryMenu.singleton.Complete(true);
                }
            }
        }
    }

    /// <summary>
    /// Scrolls the scene by "x,y" over "time" (1 by default), instantly with "instant". "lock" sets
    /// "scrollMemoryLocked". "unlock" clears it and, if it was set, scrolls instantly to a zero
    /// offset.
    /// </summary>
    public void Scroll(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        Vector2 offset = Vector2.zero;
        bool instant = false;
        float offset_time = 1.0f;

        if (fields.Evaluated.ContainsKey("time"))
        {
            float.TryParse(fields.Evaluated["time"],NumberStyles.Number,CultureInfo.InvariantCulture, out offset_time);
        }
        if (fields.Evaluated.ContainsKey("x"))
        {
            float.TryParse(fields.Evaluated["x"],NumberStyles.Number,CultureInfo.InvariantCulture, out offset.x);
        }
        if (fields.Evaluated.ContainsKey("y"))
        {
            float.TryParse(fields.Evaluated["y"],NumberStyles.Number,CultureInfo.InvariantCulture, out offset.y);
        }
        if (fields.Components.Contains("instant"))
        {
            instant = true;
        }
        if(fields.Components.Contains("lock"))
        {
            Memory.Set("scrollMemoryLocked", true);
        }
        else if(fields.Components.Contains("unlock"))
        {
            ScriptValue old = Memory.Get("scrollMemoryLocked");
            Memory.Set("scrollMemoryLocked", false );
            if((bool)old)
            {
                SceneManager.Instance.ScrollScene( Vector2.zero, true, offset_time );
            }
        }

        if (offset.x != 0 || offset.y != 0)
        {
            SceneManager.Instance.ScrollScene(offset, instant, offset_time);
        }
    }

    bool HasDelay()
    {
        // True until SKIP_DELAY has passed since startDelayTime. A SetText with delay 1 at t=5
        // ignores input until t=6.5.
        return (Time.time - startDelayTime) < SKIP_DELAY;
    }

    /// <summary>
    /// Finds the object by name and sends it the message, with "messageString" as the argument when
    /// present.
    /// </summary>
    public void SendMessageToTarget(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("target"))
        {
            string target = fields.Evaluated["target"];
            if (fields.Evaluated.ContainsKey("message"))
            {
                string message = fields.Evaluated["message"];
                if (fields.Evaluated.ContainsKey("messageString"))
                {
                    GameObject.Find(target).SendMessage(message, fields.Evaluated["messageString"]);
                }
                else
                {
                    GameObject.Find(target).SendMessage(message);
                }
            }
        }
    }

    protected override int InputFlags()
    {
        // The flags HandleInput checks.
        return (int)(InputFlag.SELECT | InputFlag.PAUSE | InputFlag.TAP);
    }

    /// <summary>
    /// Always advances the act. "set" then loads that set after a title card, with optional music
    /// and a volume that defaults to 0. "cardName" shows a time card.
    /// </summary>
    public void AdvanceAct(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        SceneManager.Instance.AdvanceAct();
        if (fields.Evaluated.ContainsKey("set"))
        {
            string music = null;
            float volume = 0;
            if (fields.Evaluated.ContainsKey("music"))
            {
                music = fields.Evaluated["music"];
            }
            if (fields.Evaluated.ContainsKey("volume"))
            {
                float.TryParse(fields.Evaluated["volume"], NumberStyles.Number, CultureInfo.InvariantCulture, out volume);
            }
            SceneManager.Instance.LoadTitleCardThenSet(fields.Evaluated["set"], music, volume);
        }
        if(fields.Evaluated.ContainsKey("cardName"))
        {
            SceneManager.Instance.ShowTimeCard(result.Fields.Evaluated["cardName"]);
        }
    }

    public void PopulateDrinks(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        if (fields.Evaluated.ContainsKey("node"))
        {
            // Builds the drink menu from the given node.
            DrinkManager.Instance.BuildDrinkMenu(fields.Evaluated["node"]);
        }
    }

    public void CycleDrinks(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        if(fields.Evaluated.ContainsKey("node") && fields.Evaluated.ContainsKey("count"))
        {
            int count = 1;
            // Needs both node and count. TryParse writes 0 on failure, overriding the initial 1.
            int.TryParse(fields.Evaluated["count"], NumberStyles.Number, CultureInfo.InvariantCulture, out count);
            DrinkManager.Instance.CycleDrinkMenu(fields.Evaluated["node"], count);
        }
    }

    /// <summary>
    /// Defaults to speed, distance and duration of 1. "set" disables blending. "shakeY" starts
    /// vertical without reset. "shakeXY" starts vertical with reset. Easing is the first match
    /// among in, out and inout. The shake runs only when "screenShakeEnabled" is true, which it is
    /// by default.
    /// </summary>
    public void Shake(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        float speed = 1;
        float distance = 1;
        float time = 1;
        bool startReset = true;
        bool startVertical = false;
        bool blend = true;
        if (fields.Evaluated.ContainsKey("speed"))
        {
            float.TryParse(fields.Evaluated["speed"], NumberStyles.Number, CultureInfo.InvariantCulture, out speed);
        }
        if (fields.Evaluated.ContainsKey("distance"))
        {
            float.TryParse(fields.Evaluated["distance"], NumberStyles.Number, CultureInfo.InvariantCulture, out distance);
        }
        if (fields.Evaluated.ContainsKey("duration"))
        {
            float.TryParse(fields.Evaluated["duration"], NumberStyles.Number, CultureInfo.InvariantCulture, out time);
        }
        if (fields.Components.Contains("set"))
        {
            blend = false;
        }
        if (fields.Components.Contains("shakeY"))
        {
            startReset = false;
            startVertical = true;
        }
        else if (fields.Components.Contains("shakeXY"))
        {
            startVertical = true;
        }

        ScreenShaker.ScreenShake.ShakeEasing easing = ScreenShaker.ScreenShake.ShakeEasing.NONE;
        if (fields.Components.Contains("in"))
        {
            easing = ScreenShaker.ScreenShake.ShakeEasing.EASE_IN;
        }
        else if (fields.Components.Contains("out"))
        {
            easing = ScreenShaker.ScreenShake.ShakeEasing.EASE_OUT;
        }
        else if (fields.Components.Contains("inout"))
        {
            easing = ScreenShaker.ScreenShake.ShakeEasing.EASE_INOUT;
        }

        if ((bool)Memory.Get("screenShakeEnabled", true))
        {
            ScreenShaker shaker = SceneManager.Instance.GetScreenShaker();
            shaker.AddScreenShake(speed, distance, time, startReset, startVertical, blend, easing);
        }
	}

    public void UnlockGame(TagCheckResult result)
    {
        // Requests the unlock.
        IAPManager.Instance.RequestUnlock();
    }

    /// <summary>
    /// Pauses the scene, which hides typed text and blocks HandleInput, then opens the music tuner
    /// beside this object, offset, snapped and raised 10 units. It is pushed immediately, unlike
    /// the puzzle widgets. "test" sets playAll.
    /// </summary>
    public void MusicTuner(TagCheckResult result)
    {
        SceneManager.Instance.Paused = true;
        MusicTuner newMenu = (Instantiate(Resources.Load("Menus/MusicTuner")) as GameObject).GetComponent<MusicTuner>();
        newMenu.transform.parent = transform.parent;
        newMenu.transform.position += new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, 0);
        newMenu.transform.localPosition = Utils.SnapToInt(newMenu.transform.localPosition);
        newMenu.transform.localPosition += Vector3.up * 10;
        if(result.Fields.Components.Contains("test"))
        {
            newMenu.playAll = true;
        }
        MenuManager.PushMenu(newMenu);
    }

    /// <summary>
    /// Same as MusicTuner with the SFX prefab and sfx set, but without snapping or raising.
    /// </summary>
    public void SFXTuner(TagCheckResult result)
    {
        SceneManager.Instance.Paused = true;
        MusicTuner newMenu = (Instantiate(Resources.Load("Menus/SFXTuner")) as GameObject).GetComponent<MusicTuner>();
        newMenu.transform.parent = transform.parent;
        newMenu.transform.position += new Vector3(SceneManager.Instance.guiObjects.offset.x, SceneManager.Instance.guiObjects.offset.y, 0);
        if (result.Fields.Components.Contains("test"))
        {
            newMenu.playAll = true;
        }
        newMenu.sfx = true;
        MenuManager.PushMenu(newMenu);
    }

    public bool Active()
    {
        // True while a call is revealing text or waiting on a hold.
        return typing || holding;
    }

    /// <summary>
    /// "draw" marks cell "x,y" on the map using the orientation in "$tunnelOrientation", keeping
    /// NORTH for "north" or any unmatched value. The map widget is created once, at the GUI offset
    /// plus (108, 50) with z 50. Without "draw", a maze is built with defaults "tunnel", 5 by 5 and
    /// cell size 10, reusing the shared generator.
    /// </summary>
    public void Maze(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;
        if (fields.Evaluated.ContainsKey("draw"))
        {
            string drawString = fields.Evaluated["draw"];
            string[] split = drawString.Split(',');
            MazeGenerator.MazeDirections dir = MazeGenerator.MazeDirections.NORTH;
            int drawX = 0;
            int drawY = 0;
            int.TryParse(split[0], NumberStyles.Number, CultureInfo.InvariantCulture, out drawX);
            int.TryParse(split[1], NumberStyles.Number, CultureInfo.InvariantCulture, out drawY);

            switch ((string)Memory.Get("$tunnelOrientation"))
            {
                case "north":
                    {
                        break;
                    }
                case "south":
                    {
                        dir = MazeGenerator.MazeDirections.SOUTH;
                        break;
                    }
                case "east":
                    {
                        dir = MazeGenerator.MazeDirections.EAST;
                        break;
                    }
                case "west":
                    {
                        dir = MazeGenerator.MazeDirections.WEST;
                        break;
                    }
            }

            if (null == SceneManager.Instance.mazeMap)
            {
                SceneManager.Instance.mazeMap = new GameObject().AddComponent<MapMazeWidget>();
                SceneManager.Instance.mazeMap.transform.parent = transform.parent;
                SceneManager.Instance.mazeMap.transform.localPosition = new Vector3(SceneManager.Instance.guiObjects.offset.x + 108f, SceneManager.Instance.guiObjects.offset.y + 50f, 50f);
            }

            SceneManager.Instance.mazeMap.Draw(drawX, drawY, dir, "tunnel", 5, 5, 13);
        }
        else
        {
            string name = "tunnel";
            int width = 5;
            int height = 5;
            int cellSize = 10;
            if (fields.Evaluated.ContainsKey("width"))
            {
                int.TryParse(fields.Evaluated["width"], NumberStyles.Number, CultureInfo.InvariantCulture, out width);
            }
            if (fields.Evaluated.ContainsKey("height"))
            {
                int.TryParse(fields.Evaluated["height"], NumberStyles.Number, CultureInfo.InvariantCulture, out height);
            }
            if (fields.Evaluated.ContainsKey("cellSize"))
            {
                int.TryParse(fields.Evaluated["cellSize"], NumberStyles.Number, CultureInfo.InvariantCulture, out cellSize);
            }
            if (fields.Evaluated.ContainsKey("name"))
            {
                name = fields.Evaluated["name"];
            }
            if (null == SceneManager.Instance.mg)
            {
                SceneManager.Instance.mg = new MazeGenerator();
            }
            MazeGenerator mg = SceneManager.Instance.mg;
            mg.BuildMaze(width, height, name);
            // The cell size is assigned after the maze is built.
            mg.cellSize = cellSize;
        }
    }

    /// <summary>
    /// "setup" requires "path" and, in order, startNode, successNode, correctNode, incorrectNode
    /// and timeFailNode. The first missing one returns, leaving earlier callbacks bound and Setup
    /// uncalled. Counts parse straight into the widget, with 0 on failure. "end" finishes the
    /// puzzle and "continue" resumes it.
    /// </summary>
    public void Glyph(TagCheckResult result)
    {

        if (SceneManager.Instance.gw == null)
        {
            Debug.LogWarning("--- Glyph Instance is Null");
            ((GameObject)Instantiate(Resources.Load("GlyphWidget"))).GetComponent<GlyphWidget>();
        }
        GlyphWidget gw = SceneManager.Instance.gw;

        TagFieldResult fr = result.Fields;
        if (fr.Components.Contains("setup"))
        {
            if (fr.Evaluated.ContainsKey("startNode") && fr.Evaluated.ContainsKey("path"))
            {
                if (fr.Evaluated.ContainsKey("numGlyphs"))
                {
                    int.TryParse(fr.Evaluated["numGlyphs"], NumberStyles.Number, CultureInfo.InvariantCulture, out gw.numGlyphs);
                }
                if (fr.Evaluated.ContainsKey("numSuccesses"))
                {
                    int.TryParse(fr.Evaluated["numSuccesses"], NumberStyles.Number, CultureInfo.InvariantCulture, out gw.totalSuccesses);
                }
                if (fr.Evaluated.ContainsKey("totalTime"))
                {
                    int.TryParse(fr.Evaluated["totalTime"], NumberStyles.Number, CultureInfo.InvariantCulture, out gw.totalTime);
                }

                // The closures read fr when they fire, loading the given path at each node.
                gw.onStart = () =>
                {
                    SceneManager.Instance.LoadDialog(fr.Evaluated["path"], fr.Evaluated["startNode"]);
                };
            }
            else
            {
                return;
            }

            if (fr.Evaluated.ContainsKey("successNode") && fr.Evaluated.ContainsKey("path"))
            {
                gw.onSuccess = () =>
                {
                    SceneManager.Instance.LoadDialog(fr.Evaluated["path"], fr.Evaluated["successNode"]);
                };
            }
            else
            {
                return;
            }

            if (fr.Evaluated.ContainsKey("correctNode") && fr.Evaluated.ContainsKey("path"))
            {
                gw.onCorrect = () =>
                {
                    SceneManager.Instance.LoadDialog(fr.Evaluated["path"], fr.Evaluated["correctNode"]);
                };
            }
            else
            {
                return;
            }


            if (fr.Evaluated.ContainsKey("incorrectNode") && fr.Evaluated.ContainsKey("path"))
            {
                gw.onIncorrect = () =>
                {
                    SceneManager.Instance.LoadDialog(fr.Evaluated["path"], fr.Evaluated["incorrectNode"]);
                };
            }
            else
            {
                return;
            }

            if (fr.Evaluated.ContainsKey("timeFailNode") && fr.Evaluated.ContainsKey("path"))
            {
                gw.onTimeFail = () =>
                {
                    SceneManager.Instance.LoadDialog(fr.Evaluated["path"], fr.Evaluated["timeFailNode"]);
                };
            }
            else
            {
                return;
            }

            if(fr.Evaluated.ContainsKey("successesRemainingVariable"))
            {
                gw.numSuccessesRemainingVariable = fr.Evaluated["successesRemainingVariable"];
            }

            gw.Setup();
		}
		else if (fr.Components.Contains("end"))
		{
            gw.Finish();
		}
        else if(fr.Components.Contains("continue"))
        {
            gw.Continue();
        }


    }

    public void PreloadFile(TagCheckResult result)
    {
        if (result.Fields.Evaluated.ContainsKey("path"))
        {
            // Preloads the dialog file at "path".
            DialogManager.Instance.PreLoadTextAsset(result.Fields.Evaluated["path"]);
        }
    }

    public void SetDrink(TagCheckResult result)
    {
        TagFieldResult fields = result.Fields;

        int DrinkID = 0;
        // The drink id comes from the field named after the tag itself, and is 0 when unparsable.
        int.TryParse(fields.Evaluated["setDrink"], NumberStyles.Number, CultureInfo.InvariantCulture, out DrinkID);

        DrinkManager.Instance.SetDrink(DrinkID);
    }

    /// <summary>
    /// Counts each drink name once. The first time "$drink_name" is drunk, its flag is set and the
    /// counter rises by one, with the result written to both achievement variables. A counter of 2
    /// becomes 3, and repeat drinks change nothing.
    /// </summary>
    public void DrinkDrink(TagCheckResult result)
    {
        string drinkName = (string)Memory.Get("$drink_name");
        if (!(bool)Memory.Get("$achPersist_" + drinkName))
        {
            Memory.Set("$achPersist_" + drinkName, true);
            float drinkAchProgress = (float)Memory.Get("$ach_tooSophisticated");
            drinkAchProgress++;
            Memory.Set("$ach_tooSophisticated", drinkAchProgress);
            Memory.Set("$ach_sophisticatedTaste", drinkAchProgress);
        }
    }

    public void AddDrink(TagCheckResult result)
    {
        // Adds the current drink.
        DrinkManager.Instance.AddDrink();
    }

    public void Doors(TagCheckResult result)
    {
        // Both open and close may run in one tag, open first, each honouring "immediate".
        if (result.Fields.Components.Contains("open") && null != SceneManager.Instance.guiObjects)
        {
            SceneManager.Instance.guiObjects.doors.Open(result.Fields.Components.Contains("immediate"));
        }
        if (result.Fields.Components.Contains("close") && null != SceneManager.Instance.guiObjects)
        {
            SceneManager.Instance.guiObjects.doors.Close(result.Fields.Components.Contains("immediate"));
        }
    }

    public void LockState(TagCheckResult result)
    {
        // Locks the Memory state; EndDialog or UnlockState can release it.
        Memory.LockState();
    }

    public void UnlockState(TagCheckResult result)
    {
        Memory.UnlockState();
    }

    public void ResetLockedMemory(TagCheckResult result)
    {
        // Releases the lock and restores the locked Memory state.
        Memory.UnlockAndRestore();
    }

    public void ReportAch(TagCheckResult result)
    {
        // Forces an achievement update.
        AchievementManager.Instance.ForceUpdate = true;
    }

    public void EnableVO(TagCheckResult result)
    {
        // Turns voice on at full volume; DisableVO turns it off at zero.
        AudioManager.Instance.VOEnabled = true;
        AudioManager.Instance.VOVolume = 1f;
    }

    public void DisableVO(TagCheckResult result)
    {
        AudioManager.Instance.VOEnabled = false;
        AudioManager.Instance.VOVolume = 0f;
    }

    public void EnableTalkBits(TagCheckResult result)
    {
        // Re-enables talk clips. EnableTalk checks this flag before picking the talk folder, and
        // DisableTalkBits sets it again.
        VOcommenced = false;
    }

    public void DisableTalkBits(TagCheckResult result)
    {
        VOcommenced = true;
    }

    public void EnableVODelay(TagCheckResult result)
    {
        // QueueTyping reads this flag to choose its delay formula, and EndDialog resets it.
        Memory.Set("VODelay", true);
    }

    public void DisableVODelay(TagCheckResult result)
    {
        Memory.Set("VODelay", false);
    }

    public void RichPresence(TagCheckResult result)
    {
    }
}
