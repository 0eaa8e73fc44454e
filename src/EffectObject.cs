/*
 * Manages one bullet effect instance. The constructor derives a bundle path from the source
 * object's name, then either instantiates a prefab already in EffectManager.resourceprefeb or
 * starts an async load. Update polls that load each frame and, once it finishes, instantiates the
 * prefab under FightWorldState layer 50. Update then invokes the onLoad callback once and lets the
 * trigger run its dead timer. Start supplies the callback and quality and shows the model if it
 * already exists. Show, Hide and Reset toggle the instance for reuse, and Destroy releases both
 * the load operation and the instance.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class EffectObject
{
    //特效实体
    public GameObject gameObject;

    private Transform transform;

    //大炮实体
    public GameObject modelGo;

    //大炮Transform
    public Transform modelTrans;

    //大炮渲染器
    private Renderer[] renderers;

    //是否已经销毁
    public bool Expired;

    private AssetBundleLoadAssetOperation assetLoadOperation;

    //子弹对应的AssetBundle名字
    private string assetBundleName;

    //效果等级
    private EffectRuntimeQuality runtimeQuality;

    //实例化子弹的回调
    private Action<EffectObject> onLoadCallback;

    //子弹的id
    public string EffectID
    {
        get;
        protected set;
    }

    //子弹是否加载完毕
    public bool IsLoaded
    {
        get
        {
            return modelGo != null;
        }
    }

    //子弹实例
    public GameObject Model
    {
        get
        {
            return modelGo;
        }
    }

    public Vector3 startposition;

    public float rotation;

    public GameObject battery;

    public EffectTrigger trigger;

    public int cannonLevel;

    public bool isJiGuang;

    const string effectBundlePath = "bullet/{0}.bundle";

    public EffectObject(GameObject can, GameObject _target = null)
    {
        battery = can;
        EffectID = can.name;
        // The bundle path is lowercased but the asset name keeps its case; for example, "Cannon01"
        // loads asset "Cannon01" from "bullet/cannon01.bundle".
        assetBundleName = string.Format(effectBundlePath, EffectID.ToLower());

        // Keys in the shared prefab table are full bundle paths, not effect ids.
        if (EffectManager.resourceprefeb.ContainsKey(assetBundleName))
        {
            InstantiateModel(EffectManager.resourceprefeb[assetBundleName], true);
        }
        else
        {
            assetLoadOperation = AssetLoadManager.LoadAssetAsync(assetBundleName, EffectID, typeof(GameObject));
        }
    }

    /// <summary>
    /// 开始下一阶段的初始化
    /// </summary>
    /// <param name="onLoad"></param>
    /// <param name="quality"></param>
    public void Start(GameObject obj, Action<EffectObject> onLoad, EffectRuntimeQuality quality, GameObject _target = null)
    {
        battery = obj;
        onLoadCallback = onLoad;
        runtimeQuality = quality;

        // If loading is still running, nothing is shown here; InstantiateModel activates the model
        // when it is created.
        if (null != modelGo)
        {
            Show();
        }
    }

    /// <summary>
    /// 立即停止
    /// </summary>
    public void StopImmediate()
    {
        Hide();
    }

    /// <summary>
    /// 释放特效
    /// </summary>
    public void Destroy()
    {
        if (assetLoadOperation != null)
        {
            assetLoadOperation.Unload();
            assetLoadOperation = null;
        }
        if (modelGo != null)
        {
            GameObject.Destroy(modelGo);
            modelGo = null;
        }
    }

    /// <summary>
    /// 显示炮弹
    /// </summary>
    public void Show()
    {
        modelTrans.localPosition = startposition;
        // Keeps the x and y angles and sets z to the negated rotation; rotation 30 gives z = -30.
        modelTrans.localEulerAngles = new Vector3(modelTrans.localEulerAngles.x, modelTrans.localEulerAngles.y, -rotation);
        // Show reads modelTrans above, so it must only run after a model exists.
        if (modelGo != null && !modelGo.activeSelf)
        {
            modelGo.SetActive(true);
        }
    }


    /// <summary>
    /// 隐藏炮弹
    /// </summary>
    public void Hide()
    {
        if (modelGo != null && modelGo.activeSelf)
        {
            modelGo.SetActive(false);
        }
    }

    /// <summary>
    /// 特效逻辑更新
    /// </summary>
    public void Update()
    {
        //如果没有加载完成 调用加载流程继续加载
        if (modelGo == null)
        {
            // Returning early holds back the load callback until a model exists.
            CheckLoading();
            return;
        }
        //加载回调
        if (onLoadCallback != null && modelGo != null)
        {
            onLoadCallback(this);
            // Cleared so the callback runs once per Start, which can set it again.
            onLoadCallback = null;
        }
        //不在注视范围内 执行死亡逻辑
        if (trigger != null && trigger.isDead)
        {
            // Once isDead is set, the trigger runs its own recovery timer each frame.
            trigger.DeadUpdate();
        }
    }

    /// <summary>
    /// 动画update
    /// </summary>
    public void LateUpdate()
    {
        if (modelGo == null)
        {
            return;
        }
        UpdatePosition();
    }

    /// <summary>
    /// 更新特效位置信息
    /// </summary>
    void UpdatePosition()
    {

    }

    /// <summary>
    /// 加载Prefab
    /// </summary>
    void CheckLoading()
    {
        // Returns until the operation finishes, so loading is polled once per Update.
        if (assetLoadOperation == null || !assetLoadOperation.IsDone())
        {
            return;
        }

        GameObject objectInstance = assetLoadOperation.GetAsset<GameObject>();

        if (objectInstance == null)
        {
            // After a failed load the operation is dropped, so later polls return early and
            // modelGo stays null.
            assetLoadOperation.Unload();
            assetLoadOperation = null;
            return;
        }
        InstantiateModel(objectInstance, false);
    }

    /// <summary>
    /// 实例化模型,后续就可以平滑进入更新流程了
    /// </summary>
    /// <param name="prefab"></param>
    private void InstantiateModel(GameObject prefab, bool have)
    {
        modelGo = GameObject.Instantiate(prefab);
        modelGo.SetActive(true);
        modelTrans = modelGo.transform;
        // The model is parented before ResetPRS so the position, rotation and scale reset apply in
        // the layer's local space.
        modelTrans.SetParent(FightWorldState.Layer[50]);
        TransformMisc.ResetPRS(modelTrans);
        modelTrans.localScale = Vector3.one * 100;
        // Uses startposition as it is at load time; Show sets it again later.
        modelTrans.localPosition = startposition;
    }

    //矛头回收
    public void Reset()
    {
        Expired = false;
        // trigger must be assigned before Reset, since it is dereferenced here.
        trigger.OnReset();
        Hide();
        if (isJiGuang)
            isJiGuang = false;
    }

    /// <summary>
    /// 播放特效Action
    /// </summary>
    /// <param name="action"></param>
    public void PlayAction(string action)
    {
        if (modelGo == null)
        {
            return;
        }

        // Finds the first Animator on the model or any of its children.
        Animator animator = modelGo.GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.Play(action);
        }
    }
}
