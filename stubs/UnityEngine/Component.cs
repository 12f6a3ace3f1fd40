// Stand-in for the Unity engine: Component, anything attached to a GameObject (with the engine's lifecycle state).
namespace UnityEngine
{
    public class Component : Object
    {
        internal bool awoken;        // Awake has run
        internal bool enabledState;  // OnEnable has run and OnDisable not since: active in hierarchy and enabled
        internal bool started;       // Start has run

        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        internal override Object NameHolder { get { return (object)gameObject != null ? gameObject : (Object)this; } }

        internal virtual bool SelfEnabled { get { return true; } }

        // Sends Awake (first time the object is active), then OnEnable or OnDisable as the state now requires;
        // a script's coroutines stop when its object goes inactive.
        internal void UpdateState()
        {
            if (destroyed || !gameObject.inScene)
                return;
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Engine.Call(this, "Awake");
                if (destroyed)
                    return;
                active = gameObject.activeInHierarchy;
            }
            if (!active && this is MonoBehaviour)
                ((MonoBehaviour)this).StopAllCoroutines();
            bool on = active && SelfEnabled;
            if (on == enabledState)
                return;
            enabledState = on;
            Engine.Call(this, on ? "OnEnable" : "OnDisable");
        }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }
}
