// Stand-in for the InControl input library: OneAxisInputControl and PlayerAction (a named action with its bindings).
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public class OneAxisInputControl
    {
        public float Value { get; private set; }
        float lastValue;

        public bool IsPressed { get { return Value != 0f; } }
        public bool WasPressed { get { return Value != 0f && lastValue == 0f; } }
        public bool WasReleased { get { return Value == 0f && lastValue != 0f; } }
        public bool HasChanged { get { return (Value != 0f) != (lastValue != 0f); } }

        protected void UpdateWithValue(float value)
        {
            lastValue = Value;
            Value = value;
        }
    }

    public class PlayerAction : OneAxisInputControl
    {
        public string Name { get; private set; }
        public PlayerActionSet Owner { get; private set; }
        internal readonly List<BindingSource> bindings = new List<BindingSource>();

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
        }

        public void AddDefaultBinding(InputControlType control)
        {
            AddBinding(new DeviceBindingSource(control));
        }

        public void AddDefaultBinding(params Key[] keys)
        {
            AddBinding(new KeyBindingSource(keys));
        }

        internal void AddBinding(BindingSource binding)
        {
            if (!bindings.Contains(binding))
                bindings.Add(binding);
        }

        internal bool HasBinding(BindingSource binding)
        {
            return bindings.Contains(binding);
        }

        // The next key that goes down is offered as a new binding (see BindingListenOptions).
        public void ListenForBinding()
        {
            Owner.listenWithAction = this;
        }

        public void StopListeningForBinding()
        {
            if (Owner.listenWithAction == this)
                Owner.listenWithAction = null;
        }

        public bool IsListeningForBinding { get { return Owner.listenWithAction == this; } }

        internal void Update()
        {
            bool pressed = false;
            foreach (BindingSource binding in bindings)
                pressed |= binding.IsPressed;
            // Value here is only ever 0 or 1, whereas InControl passes on analog amounts from
            // sticks and triggers.
            UpdateWithValue(pressed ? 1f : 0f);
            if (IsListeningForBinding)
                DetectBinding();
        }

        /// <summary>
        /// Here the only thing that can become a binding is a single keyboard key going down this
        /// frame, never a key combination, a controller control or a mouse button as in InControl;
        /// a key already bound on this action or its set is always rejected, and listening goes on.
        /// </summary>
        void DetectBinding()
        {
            BindingSource found = null;
            foreach (KeyValuePair<Key, KeyCode> key in InputManager.KeyCodes)
            {
                if (Input.GetKeyDown(key.Value))
                {
                    found = new KeyBindingSource(key.Key);
                    break;
                }
            }
            if (found == null)
                return;
            BindingListenOptions options = Owner.ListenOptions;
            if (options.OnBindingFound != null && !options.OnBindingFound(this, found))
                return;
            if (HasBinding(found) || Owner.HasBinding(found))
            {
                if (options.OnBindingRejected != null)
                    options.OnBindingRejected(this, found, HasBinding(found) ? BindingSourceRejectionType.DuplicateBindingOnAction : BindingSourceRejectionType.DuplicateBindingOnActionSet);
                return;
            }
            StopListeningForBinding();
            if (options.MaxAllowedBindings > 0)
            {
                while (bindings.Count >= options.MaxAllowedBindings)
                    bindings.RemoveAt(0);
            }
            bindings.Add(found);
            if (options.OnBindingAdded != null)
                options.OnBindingAdded(this, found);
        }
    }
}
