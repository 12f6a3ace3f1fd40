// Stand-in for the Unity engine: Resources, assets loaded by path from the repository's Resources/ folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static string _rootPath;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        // The Resources folder; by default the one next to Game.sln, found upwards from the working directory
        // or else from the program's folder.
        public static string RootPath
        {
            get
            {
                if (_rootPath == null)
                    _rootPath = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory);
                return _rootPath;
            }
            set { _rootPath = value; }
        }

        static string FindRoot(string start)
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "Resources")) && File.Exists(Path.Combine(dir.FullName, "Game.sln")))
                    return Path.Combine(dir.FullName, "Resources");
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        // The first asset at that path (any extension; a prefab first) of the type asked for; null if none.
        public static Object Load(string path, Type type)
        {
            path = path.Replace('\\', '/');
            string folder = Folder(Path.GetDirectoryName(path));
            if (folder == null)
                return null;
            string file = Path.GetFileName(path);
            IEnumerable<string> matches = Directory.GetFiles(folder)
                .Where(f => Path.GetFileName(f).Equals(file, StringComparison.OrdinalIgnoreCase)
                    || Path.GetFileNameWithoutExtension(f).Equals(file, StringComparison.OrdinalIgnoreCase)
                    || Path.GetFileName(f).Equals(file + ".prefab.json", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(f => f, StringComparer.Ordinal);
            foreach (string match in matches)
            {
                Object asset = Asset(match);
                if (type.IsInstanceOfType(asset))
                    return asset;
            }
            return null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Load(path, typeof(T))); }

        // Every asset of that type in the folder and its subfolders, by file name.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Folder(path);
            if (folder == null)
                return new T[0];
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(Asset).OfType<T>().ToArray();
        }

        internal static void ClearCache() { cache.Clear(); }

        // The folder at that path under RootPath; each name matched ignoring case, as Unity's paths are.
        static string Folder(string path)
        {
            string dir = RootPath;
            if (dir == null || !Directory.Exists(dir))
                return null;
            foreach (string part in (path ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(dir, part);
                if (!Directory.Exists(next))
                    next = Directory.GetDirectories(dir).FirstOrDefault(d => Path.GetFileName(d).Equals(part, StringComparison.OrdinalIgnoreCase));
                if (next == null)
                    return null;
                dir = next;
            }
            return dir;
        }

        // Loaded once per file: a prefab template, a placeholder clip or texture, or the text of any other file.
        static Object Asset(string file)
        {
            Object asset;
            if (cache.TryGetValue(file, out asset))
                return asset;
            string name = Path.GetFileNameWithoutExtension(file);
            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (file.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase))
                asset = PrefabLoader.Load(file);
            else if (extension == ".ogg" || extension == ".wav" || extension == ".mp3")
                asset = new AudioClip(name, 0.5f);
            else if (extension == ".png")
                asset = new Texture2D(1, 1) { name = name };
            else
                asset = new TextAsset(File.ReadAllText(file)) { name = name };
            cache[file] = asset;
            return asset;
        }
    }
}
