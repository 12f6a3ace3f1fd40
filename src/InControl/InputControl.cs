using InControl;
using UnityEngine;

namespace InControl
{
    //
    // Summary:
    //     This interface is used for special input listening where the bound source is
    //     not reserved.
    public interface BindingSourceListener
    {
        //
        // Summary:
        //     Reset the listener.
        void Reset();
        //
        // Summary:
        //     Listens for binding inputs.
        //
        // Parameters:
        //   listenOptions:
        //     The listen options in effect.
        //
        //   device:
        //     The input device to listen on.
        BindingSource Listen(BindingListenOptions listenOptions, InputDevice device);
    }
    //
    // Summary:
    //     A list of the different reject types that might occur when listening for bindings.
    public enum BindingSourceRejectionType
    {
        //
        // Summary:
        //     Binding was accepted.
        None = 0,
        //
        // Summary:
        //     Binding was rejected because it's already added to some action.
        DuplicateBindingOnAction = 1,
        //
        // Summary:
        //     Binding was rejected because it's already added to some other action.
        DuplicateBindingOnActionSet = 2
    }
    //
    // Summary:
    //     Enumerates the different types of binding sources.
    public enum BindingSourceType
    {
        //
        // Summary:
        //     No type.
        None = 0,
        //
        // Summary:
        //     Device input, e.g., a joystick or keyboard.
        DeviceBindingSource = 1,
        //
        // Summary:
        //     Keyboard key with any modifiers.
        KeyBindingSource = 2,
        //
        // Summary:
        //     Mouse button or scroll wheel.
        MouseBindingSource = 3,
        //
        // Summary:
        //     Reports a binding that was recognized but is unsupported on the current platform.
        UnknownDeviceBindingSource = 4
    }
    //
    // Summary:
    //     Used to specify the axis where drags may occur.
    public enum DragAxis
    {
        //
        // Summary:
        //     Allows drags to occur on both the horizontal and vertical axes.
        Both = 0,
        //
        // Summary:
        //     Allows drags to occur on the horizontal axis only.
        Horizontal = 1,
        //
        // Summary:
        //     Allows drags to occur on the vertical axis only.
        Vertical = 2
    }
    //
    // Summary:
    //     This interface is intended for reasonably sophisticated input controls only.
    public interface IInputControl
    {
        //
        // Summary:
        //     Returns <c>true</c> if the control state has changed during the last update.
        bool HasChanged { get; }
        //
        // Summary:
        //     Returns <c>true</c> if the control state is currently active.
        bool IsPressed { get; }
        //
        // Summary:
        //     Returns <c>true</c> if the control state has just turned on during the last update.
        bool WasPressed { get; }
        //
        // Summary:
        //     Returns <c>true</c> if the control state has just turned off during the last update.
        bool WasReleased { get; }
        //
        // Summary:
        //     Clears the control's input state.
        void ClearInputState();
    }
}
