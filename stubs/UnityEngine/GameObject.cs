// Stand-in for the Unity engine: GameObject, a node of the scene tree holding a Transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool inScene;       // false for prefab templates loaded by Resources
        internal bool dontDestroy;   // on a root: survives scene loads
        readonly Transform _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type type in components)
                AddComponent(type);
        }

        // A new root object of the scene, or (inScene false) a detached one for a template or a copy.
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            _transform = new Transform();
            Attach(_transform);
            if (inScene)
            {
                this.inScene = true;
                Engine.roots.Add(this);
            }
        }

        public Transform transform { get { return _transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get { return _activeSelf && ((object)_transform._parent == null || _transform._parent.gameObject.activeInHierarchy); }
        }

        // Unity's old name: reads activeInHierarchy, writes activeSelf.
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        // Awake/OnEnable or OnDisable run at once for the scripts whose state changes.
        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            _activeSelf = value;
            Engine.Refresh(this);
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // Components named by [RequireComponent] come first; Awake and OnEnable run at once if the object is active.
        public Component AddComponent(Type type)
        {
            // This stub never checks [DisallowMultipleComponent], so a second copy of such a
            // script is added, unlike Unity, which refuses it.
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type0) == null)
                    AddComponent(require.m_Type0);
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            FillDefaults(component, type, 0);
            Attach(component);
            if (inScene)
            {
                Engine.live.Add(component);
                component.UpdateState();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T)
                    return (T)(object)c;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T)
                    found.Add((T)(object)c);
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        // This object and its descendants, depth first; inactive ones only if asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            if (includeInactive || activeInHierarchy)
                CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go._transform.children)
            {
                if (includeInactive || child.gameObject._activeSelf)
                    CollectInChildren(child.gameObject, includeInactive, found);
            }
        }

        // This object or the nearest ancestor with one (active objects only).
        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null && t.gameObject.activeInHierarchy)
                    return found;
            }
            return default(T);
        }

        // An active scene object by name, or by path "a/b" (a leading "/" means a root object).
        public static GameObject Find(string name)
        {
            bool rootOnly = name.StartsWith("/");
            string[] parts = (rootOnly ? name.Substring(1) : name).Split(new[] { '/' }, 2);
            foreach (GameObject root in Engine.roots)
            {
                GameObject found = Search(root._transform, parts, rootOnly);
                if (found != null)
                    return found;
            }
            return null;
        }

        static GameObject Search(Transform t, string[] parts, bool rootOnly)
        {
            if (!t.gameObject._activeSelf)
                return null;
            if (t.name == parts[0])
            {
                Transform hit = parts.Length == 1 ? t : t.Find(parts[1]);
                if (hit != null && hit.gameObject.activeInHierarchy)
                    return hit.gameObject;
            }
            if (rootOnly)
                return null;
            foreach (Transform child in t.children)
            {
                GameObject found = Search(child, parts, false);
                if (found != null)
                    return found;
            }
            return null;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver, false); }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver, true); }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options, false); }

        // Calls the method on every script of this object (private ones too); inactive objects get nothing.
        void SendMessage(string methodName, object value, SendMessageOptions options, bool hasValue)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in components.ToArray())
                {
                    if (c is MonoBehaviour && !c.destroyed)
                        received |= Engine.Call(c, methodName, hasValue ? new[] { value } : null);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
