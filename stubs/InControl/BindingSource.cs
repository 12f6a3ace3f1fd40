// Stand-in for the InControl input library: binding sources (keyboard keys, controller controls) and the listen options.
using System;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public abstract class BindingSource
    {
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
        public abstract BindingSourceType BindingSourceType { get; }
        public abstract bool IsPressed { get; }

        public static bool operator ==(BindingSource a, BindingSource b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(BindingSource a, BindingSource b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            BindingSource source = other as BindingSource;
            return !ReferenceEquals(source, null) && source.BindingSourceType == BindingSourceType && source.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }

    // One key, or keys held together (all of them must be down).
    public class KeyBindingSource : BindingSource
    {
        public readonly Key[] Keys;

        public KeyBindingSource(params Key[] keys)
        {
            Keys = keys;
        }

        public override string Name { get { return string.Join("+", Keys); } }
        public override string DeviceName { get { return "Keyboard"; } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.KeyBindingSource; } }

        public override bool IsPressed
        {
            get { return Keys.Length > 0 && Keys.All(key => InputManager.KeyCodes.TryGetValue(key, out KeyCode code) && Input.GetKey(code)); }
        }
    }

    // A control of a controller. No controller is attached here, so it is never pressed.
    public class DeviceBindingSource : BindingSource
    {
        public readonly InputControlType Control;

        public DeviceBindingSource(InputControlType control)
        {
            Control = control;
        }

        public override string Name { get { return Control.ToString(); } }
        public override string DeviceName { get { return "Controller"; } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.DeviceBindingSource; } }
        public override bool IsPressed { get { return false; } }
    }

    public class BindingListenOptions
    {
        public bool IncludeUnknownControllers;
        // 0: no limit; otherwise the oldest bindings go to make room.
        public uint MaxAllowedBindings;
        // Return false to ignore the binding found (listening goes on unless stopped).
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
    }
}
