/*
 * Creates Spine skeleton animations from asset bundles and places them in FairyGUI graphs. Play
 * and PreLoadObj both go through CreateSpineObject. It instantiates from a cached prefab when one
 * exists and otherwise loads the bundle in a coroutine. CreateSpine instead builds a
 * SkeletonAnimation from skeletonDatas, which only PreLoadSpineAssert fills. Clear destroys the
 * cached prefabs and unloads the load operations kept for them.
 */
using FairyGUI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpineManager : ManagerTemplateBase<SpineManager>
{
    private Dictionary<string, Spine.Unity.SkeletonDataAsset> skeletonDatas = new Dictionary<string, Spine.Unity.SkeletonDataAsset>();
    /// <summary>
    /// Holds loaded prefabs by object name. They are added only when LoadSpineObj runs without a
    /// callback.
    /// </summary>
    private Dictionary<string, GameObject> skeletonAnimations = new Dictionary<string, GameObject>();
    private bool isPreLoad;
    //已加载的动画
    private List<AssetBundleLoadAssetOperation> loadOps = new List<AssetBundleLoadAssetOperation>();


    /// <summary>
    /// 初始化管理器
    /// </summary>
    protected override void InitManager()
    {

    }


    /// <summary>
    /// 根据骨骼名创建动画（先预加载骨骼文件）
    /// </summary>
    public Spine.Unity.SkeletonAnimation CreateSpine(string skeletonname)
    {
        // Returns null unless the skeleton data was loaded earlier by PreLoadSpineAssert.
        if (skeletonDatas.ContainsKey(skeletonname))
        {
            var skeletonAnimation = Spine.Unity.SkeletonAnimation.NewSkeletonAnimationGameObject(skeletonDatas[skeletonname]);
            skeletonAnimation.gameObject.name = skeletonname;
            skeletonAnimation.Initialize(false);
            return skeletonAnimation;
        }
        return null;
    }

    public void Play(GGraph graph, string spineName, string animName = null, float scale = 1, bool loop = false, Action<Spine.Unity.SkeletonAnimation> callback = null)
    {
        // A null graph returns before any loading starts.
        if (graph == null)
            return;
        CreateSpineObject(spineName, (GameObject obj) =>
        {
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one * scale;
            var skAnim = obj.GetComponent<Spine.Unity.SkeletonAnimation>();
            // Sets the animation on track 0. With no name given, the skeleton shows whatever its
            // default state is.
            if (!string.IsNullOrEmpty(animName))
                skAnim.state.SetAnimation(0, animName, loop);
            // Wrapping lets the FairyGUI graph host the Unity GameObject as its native content.
            var goWrapper = new GoWrapper(obj);
            graph.SetNativeObject(goWrapper);
            callback?.Invoke(skAnim);
        });
    }
        
        public void PreLoadObj(string spineName, Action<GameObject> callback)
    {
        CreateSpineObject(spineName, (GameObject obj) =>
        {
            obj.transform.localPosition = Vector3.zero;
            // Scaled by 100, unlike Play, which uses the caller's scale (default 1).
            obj.transform.localScale = Vector3.one * 100;
            callback?.Invoke(obj);
        });
    }


    /// <summary>
    ///  预加载骨骼动画文件（同步)
    /// </summary>
    private void PreLoadSpineAssert(string skeletonname)
    {

        // Lowercases the name for the bundle path; LoadSpineObj uses the name unchanged.
        string resPath = string.Format("spine/{0}.bundle", skeletonname.ToLower());
        Spine.Unity.SkeletonDataAsset skeletonData = AssetLoadManager.LoadAsset<Spine.Unity.SkeletonDataAsset>(resPath,skeletonname + "_SkeletonData");
        if (null == skeletonData)
            return;
        skeletonData.GetSkeletonData(false);

        // Add throws if this skeleton name was already loaded.
        skeletonDatas.Add(skeletonname, skeletonData);
        // Passing false unloads the bundle but keeps the loaded skeleton data in use.
        AssetLoadManager.UnLoadAssetBundle(resPath,false);
    }

    private void CreateSpineObject(string objectname, Action<GameObject> callback = null)
    {
        if (skeletonAnimations.ContainsKey(objectname))
        {
            callback(UnityEngine.Object.Instantiate(skeletonAnimations[objectname]));
            return;
        }
        // Play and PreLoadObj always pass a callback, so through them nothing is cached, and each
        // call loads the bundle again.
        StartCoroutine(LoadSpineObj(objectname, callback));
    }

    private IEnumerator LoadSpineObj(string objectname, Action<GameObject> callback = null)
    {
        string resPath = string.Format("spine/{0}.bundle", objectname);
        var request = AssetLoadManager.LoadAssetAsync(resPath, objectname, typeof(GameObject));
        yield return request;
        // On failure the error is logged and the callback is never invoked.
        if (request == null || !request.IsDone() || request.GetAsset<GameObject>() == null)
        {
            Debug.LogErrorFormat("error：spine [{0}] not find model [{1}]", objectname, resPath);
            yield break;
        }
        var o = request.GetAsset<GameObject>();
        // With a callback, the caller gets a new instance and the prefab is not kept. Without one,
        // the prefab and its request are kept for CreateSpineObject and Clear.
        if (callback != null)
        {
            var go = UnityEngine.Object.Instantiate(o);
            callback(go);
        }
        else
        {
            // Add throws if a prefab with this name is already cached.
            skeletonAnimations.Add(objectname, o);
            loadOps.Add(request);
        }

    }


    /// <summary>
    ///  预加载骨骼动画文件（同步)
    /// </summary>
    private void PreLoadSpineAssertSync(string skeletonname)
    {
    }


    private void Update()
    {

    }

    private void Clear()
    {
        var it = skeletonAnimations.GetEnumerator();
        while (it.MoveNext())
        {
            UnityEngine.Object.Destroy(it.Current.Value);
        }
        skeletonAnimations.Clear();
        for (var i = 0; i < loadOps.Count; i++)
        {
            // Unloads each kept request only after the prefabs taken from it are destroyed above.
            loadOps[i].Unload();
        }
        loadOps.Clear();
    }
}
