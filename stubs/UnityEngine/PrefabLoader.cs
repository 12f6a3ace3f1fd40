// Stand-in for the Unity engine: reads a prefab file (<path>.prefab.json) into a GameObject template outside the scene.
// {"name":"X","active":true,"position":[x,y,z],"scale":[x,y,z],"components":[{"type":"Class","field":value}],"children":[...]}
// Values: numbers, bools, strings, enums by name, vectors and colours as arrays, arrays and lists of these, nested
// objects for plain classes, {"ref":"child/path"} for an object or component of this prefab, {"asset":"path"} for a resource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    internal static class PrefabLoader
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static GameObject Load(string file)
        {
            JsonDocumentOptions options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), options))
            {
                // Fields are set once the whole tree exists, so references can point anywhere in it.
                List<KeyValuePair<Component, JsonElement>> fills = new List<KeyValuePair<Component, JsonElement>>();
                GameObject root = Build(document.RootElement, null, fills, file);
                if (!document.RootElement.TryGetProperty("name", out _))
                    root.name = Path.GetFileName(file).Replace(".prefab.json", "");
                foreach (KeyValuePair<Component, JsonElement> fill in fills)
                {
                    foreach (JsonProperty property in fill.Value.EnumerateObject())
                    {
                        if (property.Name != "type")
                            Set(fill.Key, property, root, file);
                    }
                }
                return root;
            }
        }

        static GameObject Build(JsonElement node, Transform parent, List<KeyValuePair<Component, JsonElement>> fills, string file)
        {
            JsonElement value;
            GameObject go = new GameObject(node.TryGetProperty("name", out value) ? value.GetString() : "GameObject", false);
            if (node.TryGetProperty("active", out value))
                go._activeSelf = value.GetBoolean();
            if (parent != null)
                go.transform.SetParent(parent, false);
            if (node.TryGetProperty("position", out value))
                go.transform.localPosition = (Vector3)Convert(value, typeof(Vector3), go, file);
            if (node.TryGetProperty("scale", out value))
                go.transform.localScale = (Vector3)Convert(value, typeof(Vector3), go, file);
            if (node.TryGetProperty("components", out value))
            {
                foreach (JsonElement entry in value.EnumerateArray())
                {
                    string typeName = entry.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    if (type == null)
                    {
                        Debug.LogWarning(file + ": no component class " + typeName);
                        continue;
                    }
                    // One that [RequireComponent] already added is taken rather than a second made.
                    Component component = type == typeof(Transform) ? go.transform
                        : go.components.FirstOrDefault(c => c.GetType() == type && !fills.Any(f => f.Key == c)) ?? go.AddComponent(type);
                    fills.Add(new KeyValuePair<Component, JsonElement>(component, entry));
                }
            }
            if (node.TryGetProperty("children", out value))
            {
                foreach (JsonElement child in value.EnumerateArray())
                    Build(child, go.transform, fills, file);
            }
            return go;
        }

        // A component class by name (or full name), in any loaded assembly.
        static Type FindType(string name)
        {
            Type found;
            if (types.TryGetValue(name, out found))
                return found;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                found = assembly.GetTypes().FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t));
                if (found != null)
                    break;
            }
            types[name] = found;
            return found;
        }

        // Sets a field (public or private, on the class or a base) or else a settable property.
        static void Set(object target, JsonProperty property, GameObject root, string file)
        {
            // Any instance field of that name is filled, public or private, with or without
            // [SerializeField], unlike Unity's serializer, which fills only public or
            // [SerializeField] fields.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(property.Name, Members);
                if (field != null)
                {
                    field.SetValue(target, Convert(property.Value, field.FieldType, root, file));
                    return;
                }
                // Unity's serializer never sets properties; here a writable property of that name
                // is set when no field in that class matches.
                PropertyInfo prop = t.GetProperty(property.Name, Members);
                if (prop != null && prop.CanWrite)
                {
                    prop.SetValue(target, Convert(property.Value, prop.PropertyType, root, file));
                    return;
                }
            }
            Debug.LogWarning(file + ": " + target.GetType().Name + " has no field " + property.Name);
        }

        static object Convert(JsonElement value, Type type, GameObject root, string file)
        {
            JsonElement inner;
            switch (value.ValueKind)
            {
                case JsonValueKind.Null:
                    return null;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return value.GetBoolean();
                case JsonValueKind.String:
                    return type.IsEnum ? Enum.Parse(type, value.GetString(), true) : value.GetString();
                case JsonValueKind.Number:
                    if (type.IsEnum)
                        return Enum.ToObject(type, value.GetInt64());
                    return type == typeof(object) ? value.GetDouble() : System.Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
                case JsonValueKind.Array:
                    if (type.IsArray)
                    {
                        Array array = Array.CreateInstance(type.GetElementType(), value.GetArrayLength());
                        int i = 0;
                        foreach (JsonElement item in value.EnumerateArray())
                            array.SetValue(Convert(item, type.GetElementType(), root, file), i++);
                        return array;
                    }
                    if (typeof(IList).IsAssignableFrom(type))
                    {
                        IList list = (IList)Activator.CreateInstance(type);
                        foreach (JsonElement item in value.EnumerateArray())
                            list.Add(Convert(item, type.GetGenericArguments()[0], root, file));
                        return list;
                    }
                    // A vector, colour or rect: the constructor taking that many floats.
                    object[] numbers = value.EnumerateArray().Select(n => (object)n.GetSingle()).ToArray();
                    ConstructorInfo constructor = type.GetConstructors().First(c => c.GetParameters().Length == numbers.Length
                        && c.GetParameters().All(p => p.ParameterType == typeof(float)));
                    return constructor.Invoke(numbers);
            }
            if (value.TryGetProperty("ref", out inner))
            {
                string path = inner.GetString();
                Transform target = path == "" ? root.transform : root.transform.Find(path);
                if (target == null)
                {
                    Debug.LogWarning(file + ": no child " + path);
                    return null;
                }
                if (type.IsAssignableFrom(typeof(GameObject)))
                    return target.gameObject;
                return target.gameObject.GetComponent(type);
            }
            if (value.TryGetProperty("asset", out inner))
            {
                string path = inner.GetString();
                if (path.StartsWith("Resources/"))
                    path = path.Substring("Resources/".Length);
                bool wantsComponent = typeof(Component).IsAssignableFrom(type);
                Object asset = Resources.Load(path, wantsComponent ? typeof(GameObject) : type);
                return wantsComponent && asset != null ? ((GameObject)asset).GetComponent(type) : asset;
            }
            // A plain class or struct, field by field.
            object plain = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            Object.FillDefaults(plain, type, 1);
            foreach (JsonProperty property in value.EnumerateObject())
                Set(plain, property, root, file);
            return plain;
        }
    }
}
