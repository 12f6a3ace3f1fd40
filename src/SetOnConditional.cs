/*
 * Base of the set components that change their object from Memory conditions. Each
 * ConditionalItem compares one variable with a value; the component's condition holds when every
 * item holds. SceneManager calls Check on each one while it builds a set's lists, and reads the
 * items directly for the PREVIEW_FROM_MENU condition when it shows a set as a save preview.
 * Subclasses decide what Check changes (ActiveOnConditional sets the object active).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class SetOnConditional : MonoBehaviour
{
    [Serializable]
    public class ConditionalItem
    {
        public string variable;
        /// <summary>
        /// "true" or "false" compares the variable as a bool, so an unset variable counts as
        /// false; any other text must equal the stored text.
        /// </summary>
        public string value = Memory.BOOLEAN_TRUE;

        public bool EvaluatesTo()
        {
            ScriptValue current = Memory.Get(variable);
            bool expected;
            if (bool.TryParse(value, out expected))
            {
                return (bool)current == expected;
            }
            return current.ToString() == value;
        }
    }

    public List<ConditionalItem> conditionals = new List<ConditionalItem>();

    public IEnumerable<ConditionalItem> Conditionals
    {
        get { return conditionals; }
    }

    /// <summary>
    /// True when every item holds (and when there are none).
    /// </summary>
    public bool EvaluatesTo()
    {
        foreach (ConditionalItem item in conditionals)
        {
            if (!item.EvaluatesTo())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Applies the condition to the object; returns whether it holds.
    /// </summary>
    public virtual bool Check()
    {
        return EvaluatesTo();
    }
}
