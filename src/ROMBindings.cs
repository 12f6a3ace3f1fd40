/*
 * Defines the game's named player actions and their default controller and keyboard bindings on
 * top of InControl's PlayerActionSet. The constructor creates each action under the name of its
 * enum member and joins the four thumbstick actions into one two-axis action.
 * CreateWithDefaultBindings adds the default bindings, fills InputControlTypeLookup, sets the
 * listen options used when rebinding, hooks device events to keep CurrentInputDevice current, and
 * fills ActionNameLookup from the enum names.
 */
using UnityEngine;
using InControl;


public class ROMBindings : PlayerActionSet
{
    /// <summary>
    /// The diagonal members have no PlayerAction of their own; they only appear as directions that
    /// InputActionManager derives from ThumbstickMovement.
    /// </summary>
    public enum InputActions
    {
        None,
        MoveLeft,
        MoveRight,
        MoveUp,
        MoveDown,
        KeyboardMoveLeft,
        KeyboardMoveRight,
        KeyboardMoveUp,
        KeyboardMoveDown,
        MoveUpLeft,
        MoveDownLeft,
        MoveUpRight,
        MoveDownRight,

        ThumbstickMovement,
        ThumbstickLeft,
        ThumbstickRight,
        ThumbstickUp,
        ThumbstickDown,

        Use,
        KeyboardUse,

        Back,

        OpenMenu
    }

    public PlayerAction MoveLeft;
    public PlayerAction MoveRight;
    public PlayerAction MoveUp;
    public PlayerAction MoveDown;

    public PlayerAction KeyboardMoveLeft;
    public PlayerAction KeyboardMoveRight;
    public PlayerAction KeyboardMoveUp;
    public PlayerAction KeyboardMoveDown;

    public PlayerAction ThumbstickLeft;
    public PlayerAction ThumbstickRight;
    public PlayerAction ThumbstickUp;
    public PlayerAction ThumbstickDown;

    public PlayerAction Use;
    public PlayerAction KeyboardUse;
    public PlayerTwoAxisAction ThumbstickMovement;

    ////
    ///  Non-movement actions
    ////
    public PlayerAction Back;
    public PlayerAction OpenMenu;

    public InputDevice CurrentInputDevice;

    // Lookup of all of the differnet input actions, used the key the in-game reaction.
    public System.Collections.Generic.Dictionary<string, InputActions> ActionNameLookup = new System.Collections.Generic.Dictionary<string, InputActions>();

    /// <summary>
    /// Maps an action to one control type; movement actions map to left stick directions even
    /// though their default binding is the D-pad, and keyboard actions have no entry, so reading
    /// them with the indexer throws KeyNotFoundException.
    /// </summary>
    public System.Collections.Generic.Dictionary<PlayerAction, InputControlType> InputControlTypeLookup = new System.Collections.Generic.Dictionary<PlayerAction, InputControlType>();

    public ROMBindings()
    {
        // Action names come from the enum's ToString, the same strings ActionNameLookup uses as
        // keys, so renaming an enum member also renames its action.
        MoveLeft = CreatePlayerAction(InputActions.MoveLeft.ToString());
        MoveRight = CreatePlayerAction(InputActions.MoveRight.ToString());
        MoveUp = CreatePlayerAction(InputActions.MoveUp.ToString());
        MoveDown = CreatePlayerAction(InputActions.MoveDown.ToString());

        KeyboardMoveLeft = CreatePlayerAction(InputActions.KeyboardMoveLeft.ToString());
        KeyboardMoveRight = CreatePlayerAction(InputActions.KeyboardMoveRight.ToString());
        KeyboardMoveUp = CreatePlayerAction(InputActions.KeyboardMoveUp.ToString());
        KeyboardMoveDown = CreatePlayerAction(InputActions.KeyboardMoveDown.ToString());

        ThumbstickLeft = CreatePlayerAction(InputActions.ThumbstickLeft.ToString());
        ThumbstickRight = CreatePlayerAction(InputActions.ThumbstickRight.ToString());
        ThumbstickUp = CreatePlayerAction(InputActions.ThumbstickUp.ToString());
        ThumbstickDown = CreatePlayerAction(InputActions.ThumbstickDown.ToString());
        // The arguments run negative X, positive X, negative Y, positive Y, so Y is positive for
        // up, which matches the MoveUp check against a Y above the dead zone in
        // InputActionManager.
        ThumbstickMovement = CreateTwoAxisPlayerAction(ThumbstickLeft, ThumbstickRight, ThumbstickDown, ThumbstickUp); 

        Use = CreatePlayerAction(InputActions.Use.ToString());
        KeyboardUse = CreatePlayerAction(InputActions.KeyboardUse.ToString());

        Back = CreatePlayerAction(InputActions.Back.ToString());

        OpenMenu = CreatePlayerAction(InputActions.OpenMenu.ToString());
    }

    public static ROMBindings CreateWithDefaultBindings()
    {
        ROMBindings newBindings = new ROMBindings();
        // Bind controlles.

        // Movement.
        newBindings.MoveLeft.AddDefaultBinding(InputControlType.DPadLeft);
        // The lookup records the left stick direction rather than the D-pad control bound on the
        // line above.
        newBindings.InputControlTypeLookup.Add(newBindings.MoveLeft, InputControlType.LeftStickLeft);

        newBindings.MoveRight.AddDefaultBinding(InputControlType.DPadRight);
        newBindings.InputControlTypeLookup.Add(newBindings.MoveRight, InputControlType.LeftStickRight);

        newBindings.MoveUp.AddDefaultBinding(InputControlType.DPadUp);
        newBindings.InputControlTypeLookup.Add(newBindings.MoveUp, InputControlType.LeftStickUp);

        newBindings.MoveDown.AddDefaultBinding(InputControlType.DPadDown);
        newBindings.InputControlTypeLookup.Add(newBindings.MoveDown, InputControlType.LeftStickDown);

        // Keyboard synonyms.
        newBindings.KeyboardMoveLeft.AddDefaultBinding(Key.LeftArrow);
        // Arrow keys are bound to separate keyboard actions, not to MoveLeft and the others, so
        // controller and keyboard movement reach subscribers as different actions.
        newBindings.KeyboardMoveRight.AddDefaultBinding(Key.RightArrow);
        newBindings.KeyboardMoveUp.AddDefaultBinding(Key.UpArrow);
        newBindings.KeyboardMoveDown.AddDefaultBinding(Key.DownArrow);

        // Thumbsticks, bound to the left stick.
        newBindings.ThumbstickLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
        newBindings.InputControlTypeLookup.Add(newBindings.ThumbstickLeft, InputControlType.LeftStickLeft);

        newBindings.ThumbstickRight.AddDefaultBinding(InputControlType.LeftStickRight);
        newBindings.InputControlTypeLookup.Add(newBindings.ThumbstickRight, InputControlType.LeftStickRight);

        newBindings.ThumbstickUp.AddDefaultBinding(InputControlType.LeftStickUp);
        newBindings.InputControlTypeLookup.Add(newBindings.ThumbstickUp, InputControlType.LeftStickUp);

        newBindings.ThumbstickDown.AddDefaultBinding(InputControlType.LeftStickDown);
        newBindings.InputControlTypeLookup.Add(newBindings.ThumbstickDown, InputControlType.LeftStickDown);

        newBindings.Use.AddDefaultBinding(InputControlType.Action1);
        newBindings.InputControlTypeLookup.Add(newBindings.Use, InputControlType.Action1);

        newBindings.KeyboardUse.AddDefaultBinding(Key.Space);
        // Space and Return both trigger KeyboardUse; this action has no InputControlTypeLookup
        // entry.
        newBindings.KeyboardUse.AddDefaultBinding(Key.Return);

        newBindings.Back.AddDefaultBinding(InputControlType.Action2);
        newBindings.InputControlTypeLookup.Add(newBindings.Back, InputControlType.Action2);

        // OpenMenu accepts Start, Options, Menu or Escape, while the lookup below records only
        // Start.
        newBindings.OpenMenu.AddDefaultBinding(InputControlType.Start);
        newBindings.OpenMenu.AddDefaultBinding(InputControlType.Options);
        newBindings.OpenMenu.AddDefaultBinding(InputControlType.Menu);
        newBindings.OpenMenu.AddDefaultBinding(Key.Escape);

        newBindings.InputControlTypeLookup.Add(newBindings.OpenMenu, InputControlType.Start);

        // Up till now, is all buttons and keys based on controller, and keyboard defaults.
        newBindings.ListenOptions.IncludeUnknownControllers = true;
        // During rebinding each action may hold up to four bindings, and controllers that
        // InControl does not recognise can also be bound.
        newBindings.ListenOptions.MaxAllowedBindings = 4;
        newBindings.ListenOptions.OnBindingFound = (action, binding) => {
            // Escape is refused as a new binding and ends listening, so pressing it cancels the
            // rebind rather than assigning the key.
            if (binding == new KeyBindingSource(Key.Escape))
            {
                action.StopListeningForBinding();
                return false; // Do not accept this binding.
            }
            return true;
        };
        newBindings.ListenOptions.OnBindingAdded += ( action, binding ) =>
        {
            Debug.Log("Binding added... " + binding.DeviceName + ": " + binding.Name);
        };
        newBindings.ListenOptions.OnBindingRejected += (action, binding, reason) =>
        {
            Debug.Log("Binding rejected... " + reason);
        };

        // These lambdas are not stored, so they stay subscribed to InControl's static events; each
        // call of this method adds three more handlers, each writing to its own instance.
        InControl.InputManager.OnDeviceAttached += (inputDevice) =>
        {
            newBindings.CurrentInputDevice = inputDevice;
            Debug.Log("Attached: " + inputDevice.Name);

        };

        InControl.InputManager.OnDeviceDetached += (inputDevice) =>
        {
            // Detaching any device clears CurrentInputDevice, even when that device was not the
            // current one.
            newBindings.CurrentInputDevice = null;
            Debug.Log("Detached: " + inputDevice.Name);

        };

        InControl.InputManager.OnActiveDeviceChanged += (inputDevice) =>
        {
            newBindings.CurrentInputDevice = inputDevice;
            Debug.Log("Active device changed to: " + inputDevice.Name);
        };

        // Each enum member, including None and the diagonals, is keyed once by its name; names
        // within one enum are distinct, so Add never meets a duplicate key.
        foreach (InputActions action in System.Enum.GetValues(typeof(InputActions)))
        {
            newBindings.ActionNameLookup.Add(action.ToString(), action);
        }

        Debug.Log("DEFAULT BINDINGS ADDED");

        return newBindings;
    }
}
