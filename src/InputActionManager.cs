/*
 * Builds the binding set when the component is enabled, applies bindings saved in PlayerPrefs, and
 * saves again whenever a binding is added. On each InControl update it raises two static events:
 * InputUpdate for every action that changed or is held, and ThumbstickMovementUpdate for one of
 * eight stick directions outside a dead zone. The direction event is raised with true on every
 * update while a direction is held, and with false when the stick returns to the dead zone or
 * switches direction. heldMovementDirection keeps the direction between updates so that its
 * release can be reported. The static singleton refers to this component only while it is enabled.
 */
using InControl;

using UnityEngine;



public class InputActionManager : MonoBehaviour
{
    /// <summary>
    /// The bindings for this input manager
    /// </summary>
    public ROMBindings bindings;

    public delegate void InputActionDelegate(PlayerAction inAction);
    public static event InputActionDelegate InputUpdate;

    public delegate void ThumbstickMovementDelegate(ROMBindings.InputActions inAction, bool wasPressed, PlayerTwoAxisAction inPlayerAction);
    public static event ThumbstickMovementDelegate ThumbstickMovementUpdate;

    private ROMBindings.InputActions thisUpdateMovementDirection = ROMBindings.InputActions.None;
    private ROMBindings.InputActions heldMovementDirection = ROMBindings.InputActions.None;

    void OnEnable()
    {
        // Defaults are built first and saved data is then loaded over them, so any action without
        // saved data keeps its default binding.
        bindings = ROMBindings.CreateWithDefaultBindings();
        LoadBindings();
        // Each binding added by rebinding is written to PlayerPrefs straight away under the same
        // key that LoadBindings reads.
        bindings.ListenOptions.OnBindingAdded += (action, binding) => SaveBindings();
        InControl.InputManager.OnUpdate += HandleInputUpdate;
        singleton = this;
        Debug.Log("Bindings Created");
    }

    void OnDisable()
    {
        InControl.InputManager.OnUpdate -= HandleInputUpdate;
        // The update handler is removed before the bindings are destroyed, so no further input
        // update touches them.
        bindings.Destroy();
        singleton = null;
    }

    private string SaveData;

    /// <summary>
    /// Save bindings, this method is a parter of the accompanying LoadBindings()
    /// </summary>
    private void SaveBindings()
    {
        SaveData = bindings.Save();
        PlayerPrefs.SetString("ROMBindings", SaveData);
    }

    /// <summary>
    /// Load bindings previously saved with SaveBindings()
    /// </summary>
    private void LoadBindings()
    {
        if (PlayerPrefs.HasKey("ROMBindings"))
        {
            SaveData = PlayerPrefs.GetString("ROMBindings");
            bindings.Load(SaveData);
        }
    }

    /// <summary>
    /// Gets the name of the current input device
    /// </summary>
    public string GetInputTypeName()
    {
        return bindings.Device.Name;
    }

    /// <summary>
    /// With no InputUpdate subscriber this returns early, which also skips the thumbstick handling
    /// below even when ThumbstickMovementUpdate has subscribers.
    /// </summary>
    void HandleInputUpdate(ulong updateTick, float deltaTime)
    {
        if (bindings == null || InputUpdate == null)
        {
            return;
        }

        foreach (PlayerAction action in bindings.Actions)
        {
            
            // HasChanged covers the update in which a button is released, and IsPressed makes a
            // held button publish again on every update.
            if (action.HasChanged || action.IsPressed)
            {
                // If this action was pressed, or an input change on it, 
                // publish it as an event.
                InputUpdate(action);
            }
        }

        // Thumbstick Movements.
        float deadZoneAmount = 0.4f;
        if(ThumbstickMovementUpdate != null)
        {
            // Reset so that, after the checks below, None means the stick lay inside the dead zone
            // on both axes in this update.
            thisUpdateMovementDirection = ROMBindings.InputActions.None;

            // This thumbstick input block is so verbose because we allow all 8 movements to be 
            // passed as inputs.

            // Determining our shift amount, ie determining the direction we are pointing.
            if (bindings.ThumbstickMovement.Y > -deadZoneAmount && bindings.ThumbstickMovement.Y < deadZoneAmount)
            {
                // Y inside the band between -0.4 and 0.4 picks a pure horizontal move, e.g. X =
                // 0.9 and Y = 0.2 gives MoveRight, while X = 0.3 and Y = 0.2 gives nothing.
                if (bindings.ThumbstickMovement.X < -deadZoneAmount)
                {
                    DoMovementDirection(ROMBindings.InputActions.MoveLeft, bindings.ThumbstickMovement);
                }
                else if (bindings.ThumbstickMovement.X > deadZoneAmount)
                {
                    DoMovementDirection(ROMBindings.InputActions.MoveRight, bindings.ThumbstickMovement);
                }
            }
            else if (bindings.ThumbstickMovement.X > -deadZoneAmount && bindings.ThumbstickMovement.X < deadZoneAmount)
            {
                if (bindings.ThumbstickMovement.Y < -deadZoneAmount)
                {
                    DoMovementDirection(ROMBindings.InputActions.MoveDown, bindings.ThumbstickMovement);
                }
                else if (bindings.ThumbstickMovement.Y > deadZoneAmount)
                {
                    DoMovementDirection(ROMBindings.InputActions.MoveUp, bindings.ThumbstickMovement);
                }
            }
            else if (bindings.ThumbstickMovement.X < -deadZoneAmount)
            {
                // Both axes outside the band give a diagonal, e.g. X = -0.5 and Y = 0.6 gives
                // MoveUpLeft.
                if (bindings.ThumbstickMovement.Y < -deadZoneAmount)
                {
                    DoMovementDirection(ROMBindings.InputActions.MoveDownLeft, bindings.ThumbstickMovement);
                }
                else if (bindings.ThumbstickMovement.Y > deadZoneAmount)
                {
                    DoMovementDirection(ROMBindings.InputActions.MoveUpLeft, bindings.ThumbstickMovement);
                }
            }
            else if (bindings.ThumbstickMovement.X > deadZoneAmount)
            {
                if (bindings.ThumbstickMovement.Y < -deadZoneAmount)
                {
                    DoMovementDirection(ROMBindings.InputActions.MoveDownRight, bindings.ThumbstickMovement);
                }
                else if (bindings.ThumbstickMovement.Y > deadZoneAmount)
                {
                    DoMovementDirection(ROMBindings.InputActions.MoveUpRight, bindings.ThumbstickMovement);
                }
            }
            // The stick is centred: the held direction is reported as released; when nothing was
            // held this still sends None with false on each update.
            if (thisUpdateMovementDirection == ROMBindings.InputActions.None)
            {
                ThumbstickMovementUpdate(heldMovementDirection, false, bindings.ThumbstickMovement);
                heldMovementDirection = ROMBindings.InputActions.None;
            }
            else if (thisUpdateMovementDirection != heldMovementDirection)
            {
                // On a switch, such as from MoveRight to MoveUpRight, only the old direction gets
                // a release here, because DoMovementDirection has already sent the new one as
                // pressed.
                if (heldMovementDirection != ROMBindings.InputActions.None)
                {
                    ThumbstickMovementUpdate(heldMovementDirection, false, bindings.ThumbstickMovement);
                }
                heldMovementDirection = thisUpdateMovementDirection;
            }
        }
    }

    /// <summary>
    /// Records the direction found in this update, which HandleInputUpdate compares with the held
    /// direction afterwards, and raises the pressed event at once.
    /// </summary>
    private void DoMovementDirection(ROMBindings.InputActions inMovementAction, PlayerTwoAxisAction inPlayerAction)
    {
        thisUpdateMovementDirection = inMovementAction;
        ThumbstickMovementUpdate(inMovementAction, true, inPlayerAction);
    }

    public static InputActionManager singleton;
}
