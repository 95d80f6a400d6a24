// Stand-in for Unity's Resources, TextAsset and ScriptableObject (engine not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return Activator.CreateInstance<T>();
        }
    }

    public static class Resources
    {
        private static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Host-facing: the folder text assets are read from.
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        // Host-facing: makes Load(path) return this asset (a prefab, a sprite, ...).
        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
        }

        internal static void Reset()
        {
            assets.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (assets.TryGetValue(path, out asset) && systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (string extension in textExtensions)
                {
                    string file = Path.Combine(Folder, path + extension);
                    if (File.Exists(file))
                    {
                        asset = new TextAsset(File.ReadAllBytes(file));
                        asset.name = Path.GetFileName(path);
                        return asset;
                    }
                }
            }
            if (systemTypeInstance.IsAbstract || typeof(GameObject).IsAssignableFrom(systemTypeInstance)
                || typeof(Component).IsAssignableFrom(systemTypeInstance) || typeof(TextAsset).IsAssignableFrom(systemTypeInstance)
                || systemTypeInstance.GetConstructor(Type.EmptyTypes) == null)
            {
                return null;
            }
            // Art is not here: a blank placeholder named after the path, the same one on each load.
            string key = path + "#" + systemTypeInstance.FullName;
            if (!assets.TryGetValue(key, out asset))
            {
                asset = (Object)Activator.CreateInstance(systemTypeInstance);
                asset.name = Path.GetFileName(path);
                assets[key] = asset;
            }
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is freed, and registered assets and placeholders stay cached; Unity frees
            // assets that are no longer referenced.
            return new AsyncOperation();
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            // Newtonsoft also fills public properties and skips private [SerializeField] fields,
            // while Unity's JsonUtility reads only serializable fields.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}
