/*
 * Describes one input condition to match: either a button action, which may require release after
 * a press, or a stick action bounded by LessThanTarget and MoreThanTarget. The constructor used
 * decides which kind it is through IsStickEvent.
 */
using UnityEngine;

public class InputActionEvent
{
    public ROMBindings.InputActions TargetAction;
    public bool RequiresRelease = false;
    public bool WasPressed = false;
    public bool IsStickEvent = false;
    public float LessThanTarget;
    public float MoreThanTarget;

    public InputActionEvent(ROMBindings.InputActions inAction, bool inRequiresRelease)
    {
        TargetAction = inAction;
        RequiresRelease = inRequiresRelease;
    }

    public InputActionEvent(ROMBindings.InputActions inAction, float inLessThan, float inMoreThan)
    {
        TargetAction = inAction;
        IsStickEvent = true;
        LessThanTarget = inLessThan;
        MoreThanTarget = inMoreThan;
    }
}
