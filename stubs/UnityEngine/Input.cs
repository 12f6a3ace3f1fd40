// Stand-in for the Unity engine: Input, the legacy keyboard and mouse state, fed by the host each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        // Mouse button n is kept as KeyCode.Mouse0 + n, as Unity's GetKey(KeyCode.Mouse0) reads it.
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _releaseAtEndFrame = new HashSet<KeyCode>();
        static string _text = "";

        public static Vector3 mousePosition { get; private set; }

        public static bool anyKey { get { return _held.Count > 0; } }
        public static bool anyKeyDown { get { return _down.Count > 0; } }

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        // Characters typed this frame.
        public static string inputString { get { return _text; } }

        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }

        // "Horizontal" and "Vertical" come from the arrow keys and WASD (-1, 0 or 1).
        public static float GetAxis(string axisName)
        {
            if (axisName == "Horizontal")
                return Direction(KeyCode.RightArrow, KeyCode.D) - Direction(KeyCode.LeftArrow, KeyCode.A);
            if (axisName == "Vertical")
                return Direction(KeyCode.UpArrow, KeyCode.W) - Direction(KeyCode.DownArrow, KeyCode.S);
            return 0f;
        }

        static float Direction(KeyCode arrow, KeyCode letter)
        {
            return GetKey(arrow) || GetKey(letter) ? 1f : 0f;
        }

        // Host API (not Unity's): the Player and the tests act as the devices.

        // The key goes down and is held this frame, and is released at the end of the frame.
        public static void PressKey(KeyCode key)
        {
            SetKey(key, true);
            _releaseAtEndFrame.Add(key);
            AddText(CharOf(key));
        }

        // Held across frames until set to false; down on the first frame.
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && _held.Add(key))
                _down.Add(key);
            else if (!held)
                _held.Remove(key);
        }

        public static void SetMousePosition(Vector3 position) { mousePosition = position; }

        public static void SetMouseButton(int button, bool held) { SetKey(KeyCode.Mouse0 + button, held); }

        // Down this frame, up the next.
        public static void Click(int button)
        {
            SetKey(KeyCode.Mouse0 + button, true);
            _releaseAtEndFrame.Add(KeyCode.Mouse0 + button);
        }

        public static void AddText(string text) { _text += text; }

        // Called by Engine.Step at the end of every frame.
        public static void EndFrame()
        {
            _down.Clear();
            _text = "";
            foreach (KeyCode key in _releaseAtEndFrame)
                SetKey(key, false);
            _releaseAtEndFrame.Clear();
        }

        // The character a key types (lower case, as without shift), or "" for keys that type none.
        static string CharOf(KeyCode key)
        {
            if (key >= KeyCode.A && key <= KeyCode.Z) return ((char)('a' + (key - KeyCode.A))).ToString();
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return ((char)('0' + (key - KeyCode.Alpha0))).ToString();
            if (key == KeyCode.Space) return " ";
            if (key == KeyCode.Backspace) return "\b";
            if (key == KeyCode.Return) return "\n";
            return "";
        }
    }
}
