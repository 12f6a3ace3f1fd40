/*
 * Shared enums and constants: input event bit flags, save slot kinds, script operators,
 * localization codes, message widths, tag check names and tag results, plus an interface for
 * printing tokens.
 */
using System;
using UnityEngine;

/// <summary>
/// Each member is a single bit, so events combine with | and are tested flag by flag.
/// </summary>
[Flags]
public enum InputFlag
{
    NONE            = 0,
    SELECT          = 1 << 0,
    UP              = 1 << 1,
    DOWN            = 1 << 2,
    LEFT            = 1 << 3,
    RIGHT           = 1 << 4,
    PAUSE           = 1 << 5,
    TAP             = 1 << 6,
    HOLD            = 1 << 7,
    RELEASE         = 1 << 8,
    DRAG_BEGIN      = 1 << 9,
    DRAG_UPDATE     = 1 << 10,
    DRAG_END        = 1 << 11,
    SWIPE           = 1 << 12,
    MOVE            = 1 << 13,
    MOUSE_DOWN      = 1 << 14,
    BACK            = 1 << 15,
    LEFT_SHOULDER   = 1 << 16,
    RIGHT_SHOULDER  = 1 << 17,
    LEFT_TRIGGER = 1 << 18,
    LEFT_TRIGGER_HOLD = 1 << 19,
    RIGHT_TRIGGER = 1 << 20,
    RIGHT_TRIGGER_HOLD = 1 << 21,
    BACK_NO_KB      = 1 << 22,
    SPECIAL         = 1 << 23,
    NO_KB_MOUSE     = 1 << 24,
    CON_MOUSE       = 1 << 25,

    /// <summary>
    /// (1 &lt;&lt; 24) - 1 sets bits 0 to 23, so ALL includes SPECIAL but not NO_KB_MOUSE or
    /// CON_MOUSE.
    /// </summary>
    ALL = (1 << 24) - 1
}

public enum SaveSlotType
{
    CONTINUE,
    AUTO,
    QUICK,
    EX,
    STANDARD
}

public enum OperatorType
{
    MUL,
    ADD,
    DIV,
    SUB,
    CONCAT //String
}

public enum LocalizationCode
{
    EN,
    JP,
    ES
}

/// <summary>
/// The values are the widths in pixels, 240 by default and 190 on mobile.
/// </summary>
public enum MessageWidthInPixels
{
    DEFAULT = 240,
    MOBILE  = 190
}

public struct TagValidation
{
    public const string STANDARD = "CheckTagString";
    public const string PARAMETERIZED = "CheckTagStringWithParameters";
    public const string TOKEN = "CheckTagToken";
}

public enum TagResponse
{
    VALID,
    VALID_END,
    INVALID
}

public interface Token
{
    string printToken();
}
