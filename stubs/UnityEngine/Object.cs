// Stand-in for the Unity engine: Object, the base of everything the engine owns (lifetime, ==null when destroyed, copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;

        int _id = ++lastId;
        string _name = "";
        internal bool destroyed;

        public HideFlags hideFlags;

        // A component shares its object's name.
        public string name
        {
            get { return NameHolder._name; }
            set { NameHolder._name = value; }
        }

        internal virtual Object NameHolder { get { return this; } }

        public int GetInstanceID() { return _id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return (object)a == (object)b;
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        // Destroyed at the end of the frame; a GameObject takes its children with it.
        public static void Destroy(Object obj)
        {
            if (obj != null)
                Engine.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
                Engine.DestroyNow(obj);
        }

        // The object's root survives scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component)
                go = ((Component)target).gameObject;
            if (go != null)
                go.transform.root.gameObject.dontDestroy = true;
        }

        public static Object Instantiate(Object original) { return Clone(original, null, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null); }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        // Objects active in the scene (or their components), depth first from the roots.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject root in Engine.roots)
                Collect(root.transform, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, List<T> found) where T : Object
        {
            GameObject go = t.gameObject;
            if (!go._activeSelf)
                return;
            if (go is T)
                found.Add(go as T);
            foreach (Component c in go.components)
            {
                if (c is T)
                    found.Add(c as T);
            }
            foreach (Transform child in t.children)
                Collect(child, found);
        }

        // A copy of the whole hierarchy (or of a plain asset); references inside the copied hierarchy point at the copy.
        static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if ((object)source == null && original is Component)
                source = ((Component)original).gameObject;
            if ((object)source == null)
            {
                ConstructorInfo copyConstructor = original.GetType().GetConstructor(new[] { original.GetType() });
                Object asset = copyConstructor != null ? (Object)copyConstructor.Invoke(new object[] { original }) : (Object)original.MemberwiseClone();
                asset._id = ++lastId;
                asset.name = original.name + "(Clone)";
                return asset;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, null, map);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = position ?? source.transform.position;
            copy.transform.rotation = rotation ?? source.transform.rotation;
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
                    if (pair.Key is Behaviour)
                        ((Behaviour)pair.Value)._enabled = ((Behaviour)pair.Key)._enabled;
                }
            }
            Engine.Enter(copy);
            return original is Component ? (Object)map[original] : copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name, false);
            go._activeSelf = source._activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localScale = source.transform.localScale;
            go.transform.rotation = source.transform.rotation;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                Component added = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(added);
                map[c] = added;
            }
            if (parent != null)
            {
                go.transform._parent = parent;
                parent.children.Add(go.transform);
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        // Copies the fields Unity's serializer would keep (public or [SerializeField], of a serializable type);
        // the others keep the new instance's initialisers.
        static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type))
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
        }

        // The fields Unity's serializer keeps, declared on the type and its bases below the engine's own.
        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serializable(f.FieldType))
                        yield return f;
                }
            }
        }

        // Like Unity's serializer, leaves no serialized field null: strings become "", arrays and lists empty,
        // plain [Serializable] classes new instances (nested up to depth 7).
        internal static void FillDefaults(object target, Type type, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type))
            {
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType.IsValueType)
                    continue;
                if (f.FieldType == typeof(string))
                    f.SetValue(target, string.Empty);
                else if (f.FieldType.IsArray)
                    f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (typeof(IList).IsAssignableFrom(f.FieldType))
                    f.SetValue(target, Activator.CreateInstance(f.FieldType));
                else if (depth < 7 && f.FieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    object plain = Activator.CreateInstance(f.FieldType, true);
                    FillDefaults(plain, f.FieldType, depth + 1);
                    f.SetValue(target, plain);
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray)
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Serializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly)
                return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType && t.Namespace?.StartsWith("System") != true;
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
                return null;
            object mapped;
            if (value is Object)
                return map.TryGetValue(value, out mapped) ? mapped : value;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || t.Assembly == typeof(Object).Assembly)
                return value;
            if (value is Array)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                    copy.SetValue(CopyValue(source.GetValue(i), map, depth), i);
                return copy;
            }
            if (value is IList)
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                    list.Add(CopyValue(item, map, depth));
                return list;
            }
            // A plain [Serializable] class or struct is copied field by field; Unity stops nesting at depth 7.
            if (depth >= 7)
                return null;
            object plain = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, plain, t, map, depth + 1);
            return plain;
        }
    }
}
