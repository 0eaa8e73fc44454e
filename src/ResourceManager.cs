/*
 * Loads GameObject prefabs from asset bundles and gives the caller a fresh instance each time.
 * LoadResource checks a name-keyed cache first. On a miss, a coroutine loads the asset
 * asynchronously and keeps it, inactive and far from the origin, as the cached template. It then
 * instantiates a copy for the callback. OnDispose destroys the cached templates and empties the
 * cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 资源加载管理器
/// </summary>
public class ResourceManager : ManagerTemplateBase<ResourceManager>
{
    private Dictionary<string, GameObject> objPrefabs;
    private Dictionary<string, List<string>> preloadfish;
    public ResourceManager()
    {
        objPrefabs = new Dictionary<string, GameObject>();
        preloadfish = new Dictionary<string, List<string>> {
            {"room1",new List<string>{"fish_huafeiyu","fish_jiguangyu","fish_xiabing" } },
              {"room2",new List<string>{"fish_bomb","fish_jinli","fish_diamonds" } },
              {"room3",new List<string>{"fish_bomb","fish_randcrystal","fish_jinli" } },
               {"room4",new List<string>{"fish_jinli"} }
            };
    }

    protected override void InitManager()
    {

    }

    /// <summary>
    /// 获取目录下的预制体
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    public void LoadResource(string path, string name, Action<GameObject> callback)
    {
        // The cache is keyed by name alone, so a later call with a different path but the same
        // name gets the cached prefab.
        if (objPrefabs.ContainsKey(name))
        {
            callback(GameObject.Instantiate(objPrefabs[name]));
			return;
        }
        // Two calls for the same name before the first load finishes both load. The check before
        // Add keeps the first template.
        StartCoroutine( LoadResourceInner(path,name, callback));
    }

    private IEnumerator LoadResourceInner(string path, string name, Action<GameObject> callback)
    {
        AssetBundleLoadAssetOperation request = AssetLoadManager.LoadAssetAsync(path, name, typeof(GameObject));
        yield return request;
        // On a failed load the callback is never called, so callers get no signal.
        if (request == null || !request.IsDone())
        {
            DebugLogger.LogDebugFormat("error：path [{0}] not find name [{1}]", path, name);
            yield break;
        }
        GameObject o = request.GetAsset<GameObject>();
        if (null == o)
        {
            DebugLogger.LogDebugFormat("prefab{0} = null ", name);
            yield break;
        }
        // Instantiate copies the active state, so each returned instance starts inactive at (1000,
        // 1000, 1000) and the caller must activate it.
        o.transform.localPosition = Vector3.one * 1000;
        o.SetActive(false);
        request.UnLoadFalse();
        if (!objPrefabs.ContainsKey(name)){
            objPrefabs.Add(name, o);
        }
        
        callback(GameObject.Instantiate(o));
    }

    /// <summary>
    /// 清理
    /// </summary>
    public void OnDispose()
    {
        foreach (var o in objPrefabs)
        {
            GameObject.Destroy(o.Value);
        }
        objPrefabs.Clear();
    }

    public void PreLoad(string room)
    {
    }
}
