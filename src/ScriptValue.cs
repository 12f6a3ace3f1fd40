/*
 * The value of one Memory variable as Memory.Get returns it: the raw stored text plus the key it
 * was read from. Memory stores everything as text (bools as "true"/"false", numbers and enum
 * values in the invariant culture), so the conversions here parse that text back. A value that is
 * undefined, empty or does not parse converts to the type's zero: false, 0, LocalizationCode.EN,
 * Node.State.blank. The string conversion is implicit so that Memory.UNDEFINED can be passed
 * where Memory.Get takes its string default, and two values compare equal when their text does.
 */
using System;
using System.Globalization;
using UnityEngine;

public class ScriptValue
{
    private readonly string _value;
    private readonly string _key;

    public ScriptValue(string value, string key)
    {
        _value = value ?? string.Empty;
        _key = key;
    }

    /// <summary>
    /// The raw stored text; Memory.IsUndefined compares it with Memory.UNDEFINED_STRING.
    /// </summary>
    public override string ToString()
    {
        return _value;
    }

    /// <summary>
    /// Maintenance chase node states are stored by number (Memory.Set with a State) or by name.
    /// </summary>
    public MaintenanceChase.Node.State ToState()
    {
        MaintenanceChase.Node.State state;
        if (Enum.TryParse(_value, true, out state) && Enum.IsDefined(typeof(MaintenanceChase.Node.State), state))
        {
            return state;
        }
        float number;
        if (TryParseFloat(out number) && Enum.IsDefined(typeof(MaintenanceChase.Node.State), (int)number))
        {
            return (MaintenanceChase.Node.State)(int)number;
        }
        WarnIfDefined("State");
        return MaintenanceChase.Node.State.blank;
    }

    public static implicit operator string(ScriptValue scriptValue)
    {
        return ReferenceEquals(scriptValue, null) ? null : scriptValue._value;
    }

    /// <summary>
    /// "true"/"false" in any case; a number counts as true when it is not zero.
    /// </summary>
    public static explicit operator bool(ScriptValue scriptValue)
    {
        bool result;
        if (bool.TryParse(scriptValue._value, out result))
        {
            return result;
        }
        float number;
        if (scriptValue.TryParseFloat(out number))
        {
            return number != 0f;
        }
        scriptValue.WarnIfDefined("bool");
        return false;
    }

    public static explicit operator float(ScriptValue scriptValue)
    {
        float result;
        if (scriptValue.TryParseFloat(out result))
        {
            return result;
        }
        scriptValue.WarnIfDefined("float");
        return 0f;
    }

    /// <summary>
    /// Integers are stored through Memory.Set(string, float), so a stored fraction is truncated
    /// the way a float to int cast truncates it.
    /// </summary>
    public static explicit operator int(ScriptValue scriptValue)
    {
        int result;
        if (int.TryParse(scriptValue._value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }
        float number;
        if (scriptValue.TryParseFloat(out number))
        {
            return (int)number;
        }
        scriptValue.WarnIfDefined("int");
        return 0;
    }

    /// <summary>
    /// Memory stores a LocalizationCode lowercased ("en"), Configuration and LanguageManager by its
    /// name ("EN"); both parse.
    /// </summary>
    public static explicit operator LocalizationCode(ScriptValue scriptValue)
    {
        LocalizationCode code;
        if (Enum.TryParse(scriptValue._value, true, out code) && Enum.IsDefined(typeof(LocalizationCode), code))
        {
            return code;
        }
        scriptValue.WarnIfDefined("LocalizationCode");
        return LocalizationCode.EN;
    }

    public static bool operator ==(ScriptValue a, ScriptValue b)
    {
        return string.Equals((string)a, (string)b);
    }

    public static bool operator !=(ScriptValue a, ScriptValue b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        ScriptValue other = obj as ScriptValue;
        return !ReferenceEquals(other, null) && _value == other._value;
    }

    public override int GetHashCode()
    {
        return _value.GetHashCode();
    }

    private bool TryParseFloat(out float result)
    {
        return float.TryParse(_value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
    }

    /// <summary>
    /// An undefined or empty variable quietly reads as zero; stored text that is not of the asked
    /// type is worth a warning, naming the variable.
    /// </summary>
    private void WarnIfDefined(string type)
    {
        if (_value.Length > 0 && _value != Memory.UNDEFINED_STRING)
        {
            Debug.LogWarning("Memory variable " + _key + " = \"" + _value + "\" is not a " + type);
        }
    }
}
