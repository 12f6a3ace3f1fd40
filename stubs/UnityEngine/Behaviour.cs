// Stand-in for the Unity engine: Behaviour, a component that can be switched on and off.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool _enabled = true;

        // OnEnable/OnDisable run when the change matters (the object is active).
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                UpdateState();
            }
        }

        internal override bool SelfEnabled { get { return _enabled; } }
    }
}
