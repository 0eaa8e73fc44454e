/*
 * Loads DragonBones armature prefabs from one asset bundle per name and instantiates them. Play
 * can also wrap the instance into a FairyGUI GGraph and start an animation on it. A prefab is
 * cached in skeletonAnimations only when it is loaded with no callback, which is the preload path.
 * Later requests for a cached name get a synchronous copy of that prefab, while other requests
 * each start their own async load coroutine. loadOps keeps the load operations behind the cached
 * prefabs, so Clear can destroy the cached objects and unload their bundles together.
 */
using DragonBones;
using FairyGUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DragonBonesManager : ManagerTemplateBase<DragonBonesManager>
{
    List<AssetBundleLoadAssetOperation> loadOps = new List<AssetBundleLoadAssetOperation>();
    Dictionary<string, GameObject> skeletonAnimations = new Dictionary<string, GameObject>();

    protected override void InitManager()
    {
    }

    /// <summary>
    /// 加载龙骨动画
    /// </summary>
    /// <param name="objectname">预制物体的名字</param>
    /// <param name="callback">加载完毕后返回的结果</param>
    public void CreateDragonObject(string objectname, System.Action<GameObject> callback = null)
    {
        //如果已经加载过相同的物体 则直接复制物体
        if (skeletonAnimations.ContainsKey(objectname))
        {
            // For a cached name with no callback, the call does nothing.
            if (callback != null)
            {
                callback(GameObject.Instantiate(skeletonAnimations[objectname]));
                return;
            }
        }
        else
        {
            // A name not yet cached is loaded again on every call that has a callback, because
            // only callback-free loads are cached.
            StartCoroutine(LoadDragonObj(objectname, callback));
        }
    }

    IEnumerator LoadDragonObj(string objectname, System.Action<GameObject> callback = null)
    {
        // The bundle path and asset name both come from objectname; for example "hero" loads asset
        // "hero" from "dragon/hero.bundle".
        string resPath = $"dragon/{objectname}.bundle";
        AssetBundleLoadAssetOperation request = AssetLoadManager.LoadAssetAsync(resPath, objectname, typeof(GameObject));
        yield return request;

        // On failure the error is logged and the callback is never invoked.
        if (request == null || !request.IsDone() || request.GetAsset<GameObject>() == null)
        {
            Debug.LogErrorFormat("error：spine [{0}] not find model [{1}]", objectname, resPath);
            yield break;
        }
        GameObject skeletonAnimation = request.GetAsset<GameObject>();

        if (callback != null)
        {
            // Callers with a callback get a fresh instance, and the loaded prefab is not kept.
            GameObject dragon = Object.Instantiate(skeletonAnimation);
            callback?.Invoke(dragon);
        }
        else
        {
            // Dictionary.Add throws on a duplicate key, so two overlapping preloads of one name
            // raise an exception in the second coroutine.
            skeletonAnimations.Add(objectname, skeletonAnimation);
            loadOps.Add(request);
        }
    }
    /// <summary>
    /// 预加载龙骨资源
    /// </summary>
    /// <param name="name"></param>
    private void PreLoadDragonAssert(string name)
    {
        // Passing no callback takes the caching branch of LoadDragonObj.
        CreateDragonObject(name);
    }

    /// <summary>
    /// 在指定节点上播放龙骨动画
    /// </summary>
    /// <param name="graph">想要在其上播放龙骨动画的 GGraph 节点</param>
    /// <param name="dragonName">龙骨文件名</param>
    /// <param name="animName">想要播放的动画的名字</param>
    /// <param name="scale">想要播放更大型或者更小型的龙骨动画时才传此参数</param>
    /// <param name="playTimes">播放次数</param>
    /// <param name="callback">回调，从这里获取 UnityArmatureComponent组件，在其他地方播放或者停止龙骨动画</param>
    public void Play(GGraph graph, string dragonName, string animName = null, float scale = 1f, int playTimes = -1, System.Action<UnityArmatureComponent> callback = null)
    {
        if (graph == null)
        {
            return;
        }
        CreateDragonObject(dragonName, obj =>
        {
            obj.transform.localPosition = Vector3.zero;
            // Scale is multiplied by 100 before it reaches FairyGUI; for example, scale 0.5 gives
            // a local scale of 50.
            obj.transform.localScale = Vector3.one * 100f * scale;
            UnityArmatureComponent armatureComponent = obj.GetComponent<UnityArmatureComponent>();
            armatureComponent.animation.Play(animName, playTimes);
            // GoWrapper lets FairyGUI display the GameObject inside the graph; the armature
            // component goes to the callback only after it is placed there.
            GoWrapper wrapper = new GoWrapper(obj);
            graph.SetNativeObject(wrapper);
            callback?.Invoke(armatureComponent);
        });
    }

    /// <summary>
    /// 获取最后一个播放的动画的名称（cocos 里基本废弃）
    /// </summary>
    /// <param name="com"></param>
    public string GetLastAnimation(UnityArmatureComponent com)
    {
        return com.animation.lastAnimationName;
    }

    /// <summary>
    /// 停止某个龙骨动画的播放
    /// 如果是循环播放的龙骨动画，则最后停止在最后一帧，非循环的动画不受这个影响
    /// 一般这个方法仅用于停止循环播放的龙骨动画
    /// </summary>
    /// <param name="amu"></param>
    /// <param name="animation"></param>
    public void Stop(UnityArmatureComponent amu, string animation = null)
    {
        if (null == amu)
        {
            return;
        }
        amu.animation.Stop(animation);
    }

    public UnityArmatureComponent GetDragonBoneByName(string name)
    {
        // Builds from data already registered in UnityFactory, without the bundle cache above.
        return UnityFactory.factory.BuildArmatureComponent(name, "", "", "", null, false);
    }

    /// <summary>
    /// 隐藏龙骨动画
    /// </summary>
    public void SetVisible(string name, bool visible)
    {

    }

    private void Clear()
    {
        var dragonEnumerator = skeletonAnimations.GetEnumerator();
        while (dragonEnumerator.MoveNext())
        {
            // Destroys the cached prefabs first, then unloads the operations that loaded them.
            GameObject.Destroy(dragonEnumerator.Current.Value);
        }
        skeletonAnimations.Clear();

        for (int i = 0; i < loadOps.Count; i++)
        {
            loadOps[i].Unload();
        }
        loadOps.Clear();
    }
}
