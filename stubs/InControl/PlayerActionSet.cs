// Stand-in for the InControl input library: PlayerActionSet (actions, their bindings, listening, save and load).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        public InputDevice Device { get; set; }
        public BindingListenOptions ListenOptions = new BindingListenOptions();
        public ReadOnlyCollection<PlayerAction> Actions { get; private set; }

        readonly List<PlayerAction> actions = new List<PlayerAction>();
        readonly List<PlayerTwoAxisAction> twoAxisActions = new List<PlayerTwoAxisAction>();
        internal PlayerAction listenWithAction;

        protected PlayerActionSet()
        {
            Actions = actions.AsReadOnly();
            Device = InputManager.ActiveDevice;
            InputManager.AttachPlayerActionSet(this);
        }

        protected PlayerAction CreatePlayerAction(string name)
        {
            PlayerAction action = new PlayerAction(name, this);
            actions.Add(action);
            return action;
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            PlayerTwoAxisAction action = new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
            twoAxisActions.Add(action);
            return action;
        }

        // The set is no longer updated.
        public void Destroy()
        {
            InputManager.DetachPlayerActionSet(this);
        }

        internal void Update()
        {
            foreach (PlayerAction action in actions)
                action.Update();
            foreach (PlayerTwoAxisAction action in twoAxisActions)
                action.Update();
        }

        internal bool HasBinding(BindingSource binding)
        {
            return actions.Any(action => action.HasBinding(binding));
        }

        // One line per action: Name=Type:Name;Type:Name (e.g. KeyboardUse=KeyBindingSource:Space;KeyBindingSource:Return).
        public string Save()
        {
            // InControl's Save returns base64-encoded binary data instead of these text lines, so
            // a string saved by InControl cannot be read by this Load, nor can InControl read this
            // one.
            StringBuilder data = new StringBuilder();
            foreach (PlayerAction action in actions)
                data.Append(action.Name).Append('=').Append(string.Join(";", action.bindings.Select(b => b.BindingSourceType + ":" + b.Name))).Append('\n');
            return data.ToString();
        }

        // Restores the bindings of every action named in data made by Save().
        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data))
                return;
            foreach (string line in data.Split('\n'))
            {
                int split = line.IndexOf('=');
                PlayerAction action = split < 0 ? null : actions.Find(a => a.Name == line.Substring(0, split));
                if (action == null)
                    continue;
                action.bindings.Clear();
                foreach (string entry in line.Substring(split + 1).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = entry.Split(':');
                    if (parts[0] == BindingSourceType.KeyBindingSource.ToString())
                        action.AddBinding(new KeyBindingSource(parts[1].Split('+').Select(k => (Key)Enum.Parse(typeof(Key), k)).ToArray()));
                    else
                        action.AddBinding(new DeviceBindingSource((InputControlType)Enum.Parse(typeof(InputControlType), parts[1])));
                }
            }
        }
    }
}
