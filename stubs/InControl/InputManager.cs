// Stand-in for the InControl input library: its InputManager (per-frame update and device events) and the driver behaviour.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        // Raised once per frame after every live action set has read the keyboard.
        public static event Action<ulong, float> OnUpdate;
        // No controller is ever attached here: these are never raised.
        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;
        public static event Action<InputDevice> OnActiveDeviceChanged;

        // The only device: the keyboard.
        public static readonly InputDevice ActiveDevice = new InputDevice("Keyboard");

        // The engine key of each library key (by name; Key0..Key9 are Alpha0..Alpha9).
        internal static readonly Dictionary<Key, KeyCode> KeyCodes = new Dictionary<Key, KeyCode>();

        static readonly List<PlayerActionSet> actionSets = new List<PlayerActionSet>();
        static InControlManager manager;
        static ulong updateTick;

        static InputManager()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                string name = key.ToString();
                if (name.Length == 4 && name.StartsWith("Key"))
                    name = "Alpha" + name[3];
                if (Enum.TryParse(name, out KeyCode code))
                    KeyCodes[key] = code;
            }
        }

        // A new action set is updated every frame from now on; the first one creates the driver.
        internal static void AttachPlayerActionSet(PlayerActionSet actionSet)
        {
            actionSets.Add(actionSet);
            if (manager == null)
            {
                GameObject go = new GameObject("InControl");
                UnityEngine.Object.DontDestroyOnLoad(go);
                manager = go.AddComponent<InControlManager>();
            }
        }

        internal static void DetachPlayerActionSet(PlayerActionSet actionSet)
        {
            actionSets.Remove(actionSet);
        }

        internal static void Update()
        {
            updateTick++;
            foreach (PlayerActionSet actionSet in actionSets.ToArray())
                actionSet.Update();
            if (OnUpdate != null)
                OnUpdate(updateTick, Time.unscaledDeltaTime);
        }
    }

    // The behaviour that drives InputManager.Update each frame (on the "InControl" object, kept across scenes).
    public class InControlManager : MonoBehaviour
    {
        void Update()
        {
            InputManager.Update();
        }
    }
}
