/*
 * Drives application startup as a singleton that GameLauncher creates. Awake sets runtime options,
 * and Start creates the scene-independent managers and starts local data loading. Update then
 * polls the state machine. From VERSION it moves to CFGLOAD right away in unpublished builds, or
 * once updating is done. From CFGLOAD it moves to LOGIN once local data is ready, creating the
 * remaining managers and opening the first UI. A reconnect event shows an alert whose confirm
 * button tears down all UI.
 */
using UnityEngine;

public class EngineLauncher : MonoBehaviourSingleton<EngineLauncher>
{
    protected override void Awake()
    {
        base.Awake();

        // Keeps running when the app loses focus, caps the frame rate at 60 and stops the screen
        // from sleeping.
        Application.runInBackground = true;
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        FairyGUI.UIConfig.defaultFont = "defaultTTF";
    }

    // Start is called before the first frame update
    void Start()
    {
        InitInstance();
    }

    // Update is called once per frame
    void Update()
    {
        switch (GameStateManager.CurrentStateType)
        {
            case StateEnum.VERSION:
                {
                    // GameUpdaterManager is created only in published builds, so unpublished
                    // builds must not wait on it.
                    if (!GameLauncher.Instance.isPublished)
                    {
                        GameStateManager.ChangeState(StateEnum.CFGLOAD);
                        return;
                    }

                    if (GameUpdaterManager.isDone)
                    {
                        GameStateManager.ChangeState(StateEnum.CFGLOAD);

                    }
                    break;
                }
            case StateEnum.CFGLOAD:
                {
                    //加载本地缓存配置

                    if (LocalDataManager.Instance.isDone)
                    {
                        // The state is switched to LOGIN first, and then the scene-level managers
                        // are created and the Qidong UI opens.
                        GameStateManager.ChangeState(StateEnum.LOGIN);
                        DoNext();
                    }
                    break;
                }
        }
    }
    void DoNext()
    {
        MonoBehaviourSingleton<SpineManager>.CreateInstance();
        MonoBehaviourSingleton<AudioManager>.CreateInstance();
        MonoBehaviourSingleton<SceneManager>.CreateInstance();
        MonoBehaviourSingleton<GameManager>.CreateInstance();
        // ProxyManager is reached through Instance and then loaded, rather than being created with
        // CreateInstance like its neighbours.
        MonoBehaviourSingleton<ProxyManager>.Instance.load();
        GUIManager.Open("Qidong", "Qidong");
    }

    /// <summary>
    /// 管理类不依赖于场景，所以直接放到这边初始化了
    /// </summary>
    void InitInstance()
    {
        ExceptHandler.Init(@"");
        // Creation order matters: GUIManager must exist before PreLoadAssetBundle is called below.
        MonoBehaviourSingleton<GameStateManager>.CreateInstance();
        MonoBehaviourSingleton<WebRequestManager>.CreateInstance();
        MonoBehaviourSingleton<HttpRequestManager>.CreateInstance();
        MonoBehaviourSingleton<ZipAssetManager>.CreateInstance();
        if (GameLauncher.Instance.isPublished)
            MonoBehaviourSingleton<GameUpdaterManager>.CreateInstance();

        MonoBehaviourSingleton<GameEventManager>.CreateInstance();

        MonoBehaviourSingleton<AssetLoadManager>.CreateInstance();
        MonoBehaviourSingleton<GUIManager>.CreateInstance();
        MonoBehaviourSingleton<IconManager>.CreateInstance();

        //需要设置加载路径
        GUIManager.PreLoadAssetBundle();


        // Starts local config loading. Update polls its isDone flag while in CFGLOAD.
        LocalDataManager.Instance.Init();
        AddApplicationListener();

    }
    void AddApplicationListener()
    {
        var appGO = new GameObject();
        appGO.name = "appGameObject";
        appGO.AddComponent<DontDestoryComponent>();

        //添加一个fps面板
        appGO.AddComponent<FPSDisplay>();
        // Paired with the unregister in OnDestroy.
        GameEventManager.RegisterEvent(GameEventTypes.ReConnect, MessageCallBack);
    }

    /// <summary>
    /// Each ReConnect event shows one alert, and confirming it destroys all open UI.
    /// </summary>
    void MessageCallBack(GameEventTypes eventType, params object[] args)
    {
        AlertUtils.Instance.OpenOneButtonAlert(@"与服务器断开链接，请重新登录", @"确定", false, () =>
        {
            GUIManager.DestroyAll();
        });
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEventManager.UnregisterEvent(GameEventTypes.ReConnect, MessageCallBack);
    }
}
