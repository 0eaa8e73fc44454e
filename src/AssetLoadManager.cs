using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// An asynchronous load that a coroutine can yield, shaped like WebRequestOperation: it waits
/// until IsDone. Update returns false once the operation needs no more polling.
/// </summary>
public abstract class AssetLoadOperation : WebRequestOperation
{
}

/// <summary>
/// An asynchronous asset load from a bundle. Unload releases this load's hold on the bundle and,
/// when it was the last, unloads the bundle with its loaded objects; UnLoadFalse keeps them.
/// </summary>
public abstract class AssetBundleLoadAssetOperation : AssetLoadOperation
{
    public abstract T GetAsset<T>() where T : Object;
    public abstract void Unload();
    public abstract void UnLoadFalse();
}

/// <summary>
/// Loads one asset: waits for its bundle, then loads the asset from it.
/// </summary>
public class AssetBundleLoadAssetFullOperation : AssetBundleLoadAssetOperation
{
    private readonly string m_bundleName;
    private readonly string m_assetName;
    private readonly Type m_type;
    private AssetBundleRequest m_request;
    private string m_error;
    private bool m_released;

    public AssetBundleLoadAssetFullOperation(string bundleName, string assetName, Type type)
    {
        m_bundleName = bundleName;
        m_assetName = assetName;
        m_type = type;
    }

    public string BundleName
    {
        get { return m_bundleName; }
    }

    /// <summary>
    /// Polled until done, so that OnDispose sees the bundle as in use while the asset loads.
    /// </summary>
    public override bool Update()
    {
        if (m_request != null || m_error != null)
        {
            return !IsDone();
        }
        string error;
        LoadedAssetBundle bundle = AssetLoadManager.GetLoadedAssetBundle(m_bundleName, out error);
        if (bundle != null)
        {
            m_request = bundle.assetBundle.LoadAssetAsync(m_assetName, m_type);
            if (m_request == null)
            {
                m_error = "[AssetLoadManager]: cannot load " + m_assetName + " from " + m_bundleName;
            }
            return !IsDone();
        }
        if (error != null)
        {
            m_error = error;
            return false;
        }
        return true;
    }

    public override bool IsDone()
    {
        if (m_error != null)
        {
            return true;
        }
        return m_request != null && m_request.isDone;
    }

    public override float Progress
    {
        get { return m_request != null ? m_request.progress : 0f; }
    }

    public override T GetAsset<T>()
    {
        if (m_request != null && m_request.isDone)
        {
            return m_request.asset as T;
        }
        return null;
    }

    public override void Unload()
    {
        Release(true);
    }

    public override void UnLoadFalse()
    {
        Release(false);
    }

    private void Release(bool unloadAllLoadedObjects)
    {
        // A load holds its bundle once; only the first release counts.
        if (m_released)
        {
            return;
        }
        m_released = true;
        AssetLoadManager.UnLoadAssetBundle(m_bundleName, unloadAllLoadedObjects);
    }
}

/// <summary>
/// Loads a scene: its bundle first when there is one, then the scene itself.
/// </summary>
public class AssetLevelLoadOperation : AssetLoadOperation
{
    private readonly string m_bundleName;
    private readonly string m_levelName;
    private readonly bool m_additive;
    private readonly bool m_hasBundle;
    private AsyncOperation m_operation;
    private string m_error;

    public AssetLevelLoadOperation(string bundleName, string levelName, bool additive, bool hasBundle)
    {
        m_bundleName = bundleName;
        m_levelName = levelName;
        m_additive = additive;
        m_hasBundle = hasBundle;
    }

    public override bool Update()
    {
        if (m_operation != null || m_error != null)
        {
            return false;
        }
        if (m_hasBundle)
        {
            string error;
            LoadedAssetBundle bundle = AssetLoadManager.GetLoadedAssetBundle(m_bundleName, out error);
            if (bundle == null)
            {
                if (error == null)
                {
                    return true;
                }
                m_error = error;
                return false;
            }
        }
        m_operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(m_levelName,
            m_additive ? UnityEngine.SceneManagement.LoadSceneMode.Additive : UnityEngine.SceneManagement.LoadSceneMode.Single);
        if (m_operation == null)
        {
            m_error = "scene " + m_levelName + " cannot be loaded";
        }
        return false;
    }

    public override bool IsDone()
    {
        if (m_error != null)
        {
            return true;
        }
        return m_operation != null && m_operation.isDone;
    }

    /// <summary>
    /// The bundle takes the first tenth of the bar, the scene the rest.
    /// </summary>
    public override float Progress
    {
        get
        {
            if (m_operation == null)
            {
                return 0f;
            }
            return m_operation.isDone ? 1f : 0.1f + 0.9f * m_operation.progress;
        }
    }
}

/// <summary>
/// Asset bundles by path ("spine/dan.bundle"), counted by their users. A bundle is read from the
/// update folder (persistentDataPath/PlatformName, where update patches unzip) when it holds the
/// file, otherwise from the streaming assets. Each LoadAsset, LoadAsset&lt;T&gt; and LoadAssetAsync
/// holds the bundle once; UnLoadAssetBundle releases one hold and unloads the bundle at the last.
/// </summary>
public class AssetLoadManager : MonoBehaviourSingleton<AssetLoadManager>
{
    static Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
    static Dictionary<string, AssetBundleLoadTask> m_LoadTasks = new Dictionary<string, AssetBundleLoadTask>();
    static Dictionary<string, string> m_LoadErrors = new Dictionary<string, string>();
    static List<AssetLoadOperation> m_InProgressOperations = new List<AssetLoadOperation>();
    static List<string> m_keysToRemove = new List<string>();

    protected override void OnCreateInstance()
    {
        // Bundles belong to the engine that is running; a fresh manager starts with none.
        m_LoadedAssetBundles.Clear();
        m_LoadTasks.Clear();
        m_LoadErrors.Clear();
        m_InProgressOperations.Clear();
    }

    /// <summary>
    /// The file a bundle is read from: the update folder's copy when there is one.
    /// </summary>
    public static string GetBundlePath(string assetBundleName)
    {
        string updated = Path.Combine(Utility.persistentDataPath, Utility.PlatformName, assetBundleName);
        if (File.Exists(updated))
        {
            return updated;
        }
        return Path.Combine(Application.streamingAssetsPath, assetBundleName);
    }

    /// <summary>
    /// Loads an asset at once; null when the bundle or the asset is missing.
    /// </summary>
    public static Object LoadAsset(string assetBundleName, string assetName, Type type)
    {
        LoadedAssetBundle bundle = LoadAssetBundleSync(assetBundleName);
        if (bundle == null)
        {
            return null;
        }
        Object asset = bundle.assetBundle.LoadAsset(assetName, type);
        if (asset == null)
        {
            DebugLogger.LogError(string.Format("[AssetLoadManager]: {0} has no {1} {2}", assetBundleName, type.Name, assetName));
        }
        return asset;
    }

    public static T LoadAsset<T>(string assetBundleName, string assetName) where T : Object
    {
        return LoadAsset(assetBundleName, assetName, typeof(T)) as T;
    }

    /// <summary>
    /// Starts an asset load; the operation is done when the asset is loaded or has failed
    /// (GetAsset then gives null).
    /// </summary>
    public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
    {
        EnsureRunning();
        LoadAssetBundle(assetBundleName);
        AssetBundleLoadAssetOperation operation = new AssetBundleLoadAssetFullOperation(assetBundleName, assetName, type);
        m_InProgressOperations.Add(operation);
        return operation;
    }

    /// <summary>
    /// Loads a scene from its bundle. A scene whose bundle file does not exist is loaded by name.
    /// </summary>
    public static AssetLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
    {
        EnsureRunning();
        bool hasBundle = File.Exists(GetBundlePath(assetBundleName));
        if (hasBundle)
        {
            LoadAssetBundle(assetBundleName);
        }
        else
        {
            DebugLogger.LogDebug("[AssetLoadManager]: no bundle " + assetBundleName + ", loading scene " + levelName + " by name");
        }
        AssetLoadOperation operation = new AssetLevelLoadOperation(assetBundleName, levelName, isAdditive, hasBundle);
        m_InProgressOperations.Add(operation);
        return operation;
    }

    /// <summary>
    /// Releases one hold on a bundle; at the last, unloads it (with its loaded objects when
    /// unloadAllLoadedObjects). An unknown bundle is ignored.
    /// </summary>
    public static void UnLoadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects)
    {
        LoadedAssetBundle bundle;
        if (m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle))
        {
            if (--bundle.referencedCount <= 0)
            {
                m_LoadedAssetBundles.Remove(assetBundleName);
                if (bundle.assetBundle != null)
                {
                    bundle.assetBundle.Unload(unloadAllLoadedObjects);
                }
            }
            return;
        }
        AssetBundleLoadTask task;
        if (m_LoadTasks.TryGetValue(assetBundleName, out task))
        {
            // Still loading: it is unloaded when it arrives if no hold is left.
            task.referencedCount--;
        }
    }

    /// <summary>
    /// Before a scene change: unloads every bundle that no load in progress waits for, keeping the
    /// objects already loaded from them, and forgets old load errors.
    /// </summary>
    public static void OnDispose()
    {
        HashSet<string> waitedFor = new HashSet<string>();
        foreach (AssetLoadOperation operation in m_InProgressOperations)
        {
            AssetBundleLoadAssetFullOperation assetOperation = operation as AssetBundleLoadAssetFullOperation;
            if (assetOperation != null && !assetOperation.IsDone())
            {
                waitedFor.Add(assetOperation.BundleName);
            }
        }
        m_keysToRemove.Clear();
        foreach (KeyValuePair<string, LoadedAssetBundle> pair in m_LoadedAssetBundles)
        {
            if (!waitedFor.Contains(pair.Key))
            {
                m_keysToRemove.Add(pair.Key);
            }
        }
        foreach (string key in m_keysToRemove)
        {
            LoadedAssetBundle bundle = m_LoadedAssetBundles[key];
            m_LoadedAssetBundles.Remove(key);
            if (bundle.assetBundle != null)
            {
                bundle.assetBundle.Unload(false);
            }
        }
        m_keysToRemove.Clear();
        m_LoadErrors.Clear();
    }

    /// <summary>
    /// The loaded bundle, or null with error set when it failed, or null without error while it is
    /// still loading.
    /// </summary>
    public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
    {
        if (m_LoadErrors.TryGetValue(assetBundleName, out error))
        {
            return null;
        }
        LoadedAssetBundle bundle;
        if (TryGetLoaded(assetBundleName, out bundle))
        {
            return bundle;
        }
        if (!m_LoadTasks.ContainsKey(assetBundleName))
        {
            // Unloaded before this load got to it (OnDispose): load it again.
            LoadAssetBundle(assetBundleName);
        }
        return null;
    }

    static void EnsureRunning()
    {
        // The Update below drives the loads.
        if (!HasInstance)
        {
            CreateInstance();
        }
    }

    /// <summary>
    /// Holds a bundle once more, queueing its load when it is neither loaded nor loading.
    /// </summary>
    static void LoadAssetBundle(string assetBundleName)
    {
        m_LoadErrors.Remove(assetBundleName);
        LoadedAssetBundle bundle;
        if (TryGetLoaded(assetBundleName, out bundle))
        {
            bundle.referencedCount++;
            return;
        }
        AssetBundleLoadTask task;
        if (m_LoadTasks.TryGetValue(assetBundleName, out task))
        {
            task.referencedCount++;
            return;
        }
        m_LoadTasks.Add(assetBundleName, new AssetBundleLoadTask(assetBundleName, new string[0]));
    }

    /// <summary>
    /// A bundle unloaded behind the manager's back (the engine unloading all) is forgotten.
    /// </summary>
    static bool TryGetLoaded(string assetBundleName, out LoadedAssetBundle bundle)
    {
        if (!m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle))
        {
            return false;
        }
        if (bundle.assetBundle == null)
        {
            m_LoadedAssetBundles.Remove(assetBundleName);
            bundle = null;
            return false;
        }
        return true;
    }

    static LoadedAssetBundle LoadAssetBundleSync(string assetBundleName)
    {
        LoadedAssetBundle bundle;
        if (TryGetLoaded(assetBundleName, out bundle))
        {
            bundle.referencedCount++;
            return bundle;
        }

        int referencedCount = 1;
        AssetBundle assetBundle = null;
        AssetBundleLoadTask task;
        if (m_LoadTasks.TryGetValue(assetBundleName, out task))
        {
            // A load in progress is taken over, with its holds.
            referencedCount += task.referencedCount;
            if (task.request != null && task.request.isDone)
            {
                assetBundle = task.request.assetBundle;
            }
            m_LoadTasks.Remove(assetBundleName);
        }
        if (assetBundle == null)
        {
            string path = GetBundlePath(assetBundleName);
            if (File.Exists(path))
            {
                assetBundle = AssetBundle.LoadFromFile(path);
            }
        }
        if (assetBundle == null)
        {
            DebugLogger.LogError("[AssetLoadManager]: cannot load bundle " + assetBundleName);
            return null;
        }
        bundle = new LoadedAssetBundle(assetBundle);
        bundle.referencedCount = referencedCount;
        m_LoadedAssetBundles.Add(assetBundleName, bundle);
        return bundle;
    }

    void Update()
    {
        m_keysToRemove.Clear();
        foreach (KeyValuePair<string, AssetBundleLoadTask> pair in m_LoadTasks)
        {
            AssetBundleLoadTask task = pair.Value;
            if (task.request == null)
            {
                string path = GetBundlePath(pair.Key);
                if (!File.Exists(path))
                {
                    m_LoadErrors[pair.Key] = "[AssetLoadManager]: no bundle file " + pair.Key;
                    m_keysToRemove.Add(pair.Key);
                    continue;
                }
                task.request = AssetBundle.LoadFromFileAsync(path);
            }
            if (task.request == null || task.request.isDone)
            {
                AssetBundle assetBundle = task.request != null ? task.request.assetBundle : null;
                m_keysToRemove.Add(pair.Key);
                if (assetBundle == null)
                {
                    m_LoadErrors[pair.Key] = "[AssetLoadManager]: cannot load bundle " + pair.Key;
                }
                else if (task.referencedCount <= 0)
                {
                    // Every holder let go while it loaded.
                    assetBundle.Unload(true);
                }
                else
                {
                    LoadedAssetBundle bundle = new LoadedAssetBundle(assetBundle);
                    bundle.referencedCount = task.referencedCount;
                    m_LoadedAssetBundles[pair.Key] = bundle;
                }
            }
        }
        foreach (string key in m_keysToRemove)
        {
            if (m_LoadErrors.ContainsKey(key))
            {
                DebugLogger.LogError(m_LoadErrors[key]);
            }
            m_LoadTasks.Remove(key);
        }
        m_keysToRemove.Clear();

        for (int i = 0; i < m_InProgressOperations.Count;)
        {
            if (!m_InProgressOperations[i].Update())
            {
                m_InProgressOperations.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
    }
}
