// Stand-in for the Unity engine: Resources.Load (files next to the game) and AssetBundle (a bundle is a JSON file listing its assets; art loads as blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".json", ".txt", ".xml", ".bytes", ".csv", ".lua" };

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>
        /// Reads Resources/&lt;path&gt;.* next to the game's assembly: text files load as TextAsset; for art types
        /// (Texture2D, Sprite, AudioClip) an existing file loads as a blank placeholder. Null when nothing is there.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path);
            if (file == null)
            {
                return null;
            }
            Type type = systemTypeInstance;
            if (type == null || type == typeof(Object))
            {
                bool text = Array.IndexOf(TextExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
                type = text ? typeof(TextAsset) : typeof(Texture2D);
            }
            // A type that Placeholder does not list, such as GameObject or ScriptableObject, comes
            // back null even when the file exists, while Unity loads the stored asset of that
            // type.
            return Placeholder(type, Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
        }

        private static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            string stem = Path.GetFileName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (string f in Directory.GetFiles(dir, stem + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(f) == stem)
                {
                    return f;
                }
            }
            return null;
        }

        /// <summary>A blank stand-in for an art asset of the given type (null for types that are not art).</summary>
        internal static Object Placeholder(Type type, string name, byte[] image)
        {
            Object result = null;
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                Texture2D tex = new Texture2D(4, 4);
                tex.LoadImage(image);
                result = tex;
            }
            else if (type == typeof(Sprite))
            {
                Sprite s = Sprite.Placeholder(name);
                s.texture.LoadImage(image);
                result = s;
            }
            else if (type == typeof(AudioClip))
            {
                result = AudioClip.Placeholder(name);
            }
            else if (type == typeof(Material))
            {
                result = new Material();
            }
            else if (type == typeof(TextAsset))
            {
                result = new TextAsset(image);
            }
            if (result != null)
            {
                result.name = name;
            }
            return result;
        }
    }

    /// <summary>
    /// An asset bundle file is JSON: {"assets":[{"name":"dan","type":"GameObject","components":["Spine.Unity.SkeletonAnimation"],
    /// "children":[...]},{"name":"coin","type":"AudioClip"},{"name":"cfg","type":"TextAsset","text":"..."}]}.
    /// A GameObject asset is a template kept out of the scene, to be Instantiate'd.
    /// </summary>
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private readonly List<JObject> entries = new List<JObject>();
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private string path;

        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            string full = Path.GetFullPath(path);
            foreach (AssetBundle b in loaded)
            {
                if (b.path == full)
                {
                    Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
            }
            AssetBundle bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path);
            bundle.path = full;
            try
            {
                JToken list = JObject.Parse(File.ReadAllText(path))["assets"];
                bundle.entries.AddRange(list == null ? new JObject[0] : list.Children<JObject>());
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to read asset bundle " + path + ": " + e.Message);
                return null;
            }
            loaded.Add(bundle);
            return bundle;
        }

        /// <summary>The bundle is loaded on the next frame.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            EngineLoop.AddJob(() =>
            {
                request.Finish(LoadFromFile(path));
                return true;
            });
            return request;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle b in loaded.ToArray())
            {
                b.Unload(unloadAllObjects);
            }
        }

        public Object LoadAsset(string name, Type type)
        {
            JObject entry = Find(name);
            if (entry == null || isDestroyed)
            {
                return null;
            }
            type = type ?? typeof(Object);
            string key = entry["type"] != null ? (string)entry["name"] : (string)entry["name"] + "|" + type.FullName;
            Object asset;
            if (!assets.TryGetValue(key, out asset) || asset == null)
            {
                asset = Create(entry, type);
                assets[key] = asset;
            }
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        /// <summary>The asset is ready on the next frame.</summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            EngineLoop.AddJob(() =>
            {
                request.Finish(LoadAsset(name, type));
                return true;
            });
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object o in assets.Values)
                {
                    if (o is GameObject)
                    {
                        EngineLoop.DestroyNow(o);
                    }
                    else if (o != null)
                    {
                        o.isDestroyed = true;
                    }
                }
            }
            assets.Clear();
            loaded.Remove(this);
            isDestroyed = true;
        }

        /// <summary>By the listed name, case-insensitively, or by an asset path whose file name is the listed name.</summary>
        private JObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string stem = Path.GetFileNameWithoutExtension(name);
            foreach (JObject e in entries)
            {
                string n = (string)e["name"];
                if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase) || string.Equals(n, stem, StringComparison.OrdinalIgnoreCase))
                {
                    return e;
                }
            }
            return null;
        }

        private static Object Create(JObject entry, Type requested)
        {
            string name = (string)entry["name"];
            string typeName = (string)entry["type"];
            Type type = typeName == null ? (requested == typeof(Object) ? typeof(Texture2D) : requested) : ResolveType(typeName);
            if (type == null)
            {
                Debug.LogError("Asset bundle: unknown type " + typeName + " of asset " + name);
                return null;
            }
            if (type == typeof(GameObject))
            {
                return BuildPrefab(entry, null);
            }
            if (type == typeof(TextAsset))
            {
                TextAsset text = new TextAsset((string)entry["text"] ?? "");
                text.name = name;
                return text;
            }
            Object art = Resources.Placeholder(type, name, null);
            if (art != null)
            {
                return art;
            }
            // Any other Object type is made empty by its constructor, so no stored field values
            // are filled in, unlike a Unity bundle, which deserializes them with the asset.
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
            {
                Object o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                return o;
            }
            return null;
        }

        private static GameObject BuildPrefab(JObject node, Transform parent)
        {
            GameObject go = new GameObject((string)node["name"] ?? "GameObject", false);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            JArray components = node["components"] as JArray;
            if (components != null)
            {
                foreach (JToken c in components)
                {
                    Type t = ResolveType((string)c);
                    if (t == null)
                    {
                        Debug.LogError("Asset bundle: unknown component " + c + " on " + go.name);
                    }
                    else
                    {
                        go.AddComponent(t);
                    }
                }
            }
            if (node["active"] != null && !(bool)node["active"])
            {
                go.SetActive(false);
            }
            JArray children = node["children"] as JArray;
            if (children != null)
            {
                foreach (JToken child in children)
                {
                    if (child is JObject)
                    {
                        BuildPrefab((JObject)child, go.transform);
                    }
                }
            }
            return go;
        }

        /// <summary>A full type name across the loaded assemblies; a short name is tried in UnityEngine.</summary>
        internal static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Type t = typeof(Object).Assembly.GetType("UnityEngine." + name) ?? Type.GetType(name);
            if (t != null)
            {
                return t;
            }
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(name);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; private set; }

        internal void Finish(AssetBundle bundle)
        {
            assetBundle = bundle;
            Complete();
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; private set; }

        internal void Finish(Object loadedAsset)
        {
            asset = loadedAsset;
            Complete();
        }
    }
}
