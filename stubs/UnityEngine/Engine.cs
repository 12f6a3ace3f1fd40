// Stand-in for the Unity engine: the frame loop the host drives (Engine.Step once a frame) and the engine's bookkeeping.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        // Every frame is exactly this long (times Time.timeScale for game time), so runs repeat exactly.
        public static float FrameTime = 1f / 60f;

        // Set by Application.Quit(); the host stops stepping.
        public static bool QuitRequested;

        // Root objects of the scene in creation order (prefab templates are never here).
        internal static readonly List<GameObject> roots = new List<GameObject>();
        // Components of scene objects in creation order: the receivers of the frame's messages.
        internal static readonly List<Component> live = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<MonoBehaviour.Invocation> invokes = new List<MonoBehaviour.Invocation>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        // Counts the coroutine phases; a coroutine is resumed only by a phase that began after it yielded.
        internal static int tick;

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static bool silent;

        // One frame, in Unity's order.
        public static void Step()
        {
            Time.Advance(FrameTime);
            SceneManagement.SceneManager.LoadPending();
            foreach (Component c in live.ToArray())
            {
                if (!c.destroyed && !c.started && c.enabledState)
                {
                    c.started = true;
                    Call(c, "Start");
                }
            }
            if (Time.timeScale > 0f)
            {
                Send("FixedUpdate");
                Resume(0);
            }
            Send("Update");
            Resume(1);
            foreach (MonoBehaviour.Invocation i in invokes.ToArray())
            {
                if (i.due <= Time.now && invokes.Remove(i) && !Call(i.owner, i.method))
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
            Send("LateUpdate");
            Resume(2);
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch)
                    DestroyNow(o);
            }
            live.RemoveAll(c => c.destroyed);
            Input.EndFrame();
        }

        // Steps frames until that much time has passed (counted in frames, so it ends even while timeScale is 0).
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames; i++)
                Step();
        }

        // Destroys every object (OnDisable/OnDestroy run once more; objects those create are dropped silently)
        // and clears all pending work, loaded assets and time, for a fresh start.
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray())
                DestroyNow(root);
            silent = true;
            foreach (GameObject root in roots.ToArray())
                DestroyNow(root);
            silent = false;
            roots.Clear();
            live.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            SceneManagement.SceneManager.LoadPending(true);
            Resources.ClearCache();
            Time.Reset();
            QuitRequested = false;
        }

        static void Send(string message)
        {
            foreach (Component c in live.ToArray())
            {
                if (!c.destroyed && c.started && c.enabledState)
                    Call(c, message);
            }
        }

        // Resumes the coroutines whose wait is over: phase 0 after FixedUpdate, 1 after Update, 2 at the end of the frame.
        static void Resume(int phase)
        {
            int now = ++tick;
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.tick >= now)
                    continue;
                object wait = c.current;
                bool ready;
                if (wait is WaitForFixedUpdate)
                    ready = phase == 0;
                else if (wait is WaitForEndOfFrame)
                    ready = phase == 2;
                else if (phase != 1 || wait is Coroutine)
                    ready = false;
                else if (wait is WaitForSeconds)
                    ready = Time.now >= c.resumeTime;
                else if (wait is AsyncOperation)
                    ready = ((AsyncOperation)wait).isDone;
                else
                    ready = c.frame < Time.frameCount;
                if (ready)
                    c.Advance();
            }
        }

        // The method a message or SendMessage calls: declared on the type or a base (private too), the most derived
        // first; with argCount parameters, or none when given an argument (the receiver may ignore it).
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            MethodInfo found;
            if (methods.TryGetValue((type, name, argCount), out found))
                return found;
            for (Type t = type; found == null && t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && (n == argCount || (n == 0 && argCount == 1)) && (found == null || n == argCount))
                        found = m;
                }
            }
            methods[(type, name, argCount)] = found;
            return found;
        }

        // Calls a message on the component if its type has it; a returned IEnumerator runs as a coroutine.
        // An exception is logged, so one failing script doesn't stop the frame. False if there is no such method.
        internal static bool Call(Component target, string name, object[] args = null)
        {
            if (silent)
                return false;
            MethodInfo m = FindMethod(target.GetType(), name, args == null ? 0 : args.Length);
            if (m == null)
                return false;
            object[] pass = m.GetParameters().Length == 0 ? null : new object[] { args != null && args.Length > 0 ? args[0] : null };
            try
            {
                object result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, pass, null);
                if (result is System.Collections.IEnumerator && target is MonoBehaviour)
                    ((MonoBehaviour)target).StartCoroutine((System.Collections.IEnumerator)result);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        // Awake/OnEnable/OnDisable for the object and its children as their state now requires.
        internal static void Refresh(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                c.UpdateState();
            foreach (Transform child in go.transform.children.ToArray())
                Refresh(child.gameObject);
        }

        // Puts a detached hierarchy (a fresh copy) into the scene as a root object and wakes it.
        internal static void Enter(GameObject root)
        {
            MarkInScene(root);
            roots.Add(root);
            Refresh(root);
        }

        static void MarkInScene(GameObject go)
        {
            go.inScene = true;
            foreach (Component c in go.components)
            {
                if (!(c is Transform))
                    live.Add(c);
            }
            foreach (Transform child in go.transform.children)
                MarkInScene(child.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed)
                return;
            GameObject go = o as GameObject;
            Component component = o as Component;
            if (go != null)
            {
                DestroyTree(go);
                Transform parent = go.transform._parent;
                if ((object)parent != null)
                    parent.children.Remove(go.transform);
                else
                    roots.Remove(go);
            }
            else if (component != null)
            {
                if (component is Transform)
                    return;
                Kill(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                o.destroyed = true;
            }
        }

        // Parent first, so its OnDestroy still sees its children.
        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                Kill(c);
            foreach (Transform child in go.transform.children.ToArray())
                DestroyTree(child.gameObject);
            go.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c.destroyed)
                return;
            if (c.enabledState)
            {
                c.enabledState = false;
                Call(c, "OnDisable");
            }
            if (c.awoken)
                Call(c, "OnDestroy");
            c.destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
            }
        }
    }
}
