// Stand-in for the InControl input library: InputDevice, the controller control names and the keyboard keys.
namespace InControl
{
    public class InputDevice
    {
        public string Name { get; protected set; }

        public InputDevice(string name)
        {
            Name = name;
        }
    }

    public enum InputControlType
    {
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        Action1,
        Action2,
        Start,
        Menu,
        Options
    }

    // Keyboard keys a binding can name or a listening action can pick up.
    public enum Key
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        Return, Escape, Space, Backspace, Tab, Delete,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }
}
