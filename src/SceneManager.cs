/*
 * Switches Unity scenes through an intermediate "empty" scene and shows a transfer layer with load
 * progress. It also holds room data that persists across scenes. ChangeScene resets Progress and
 * starts a coroutine on the singleton. The coroutine disposes loaded assets, raises ExitScene,
 * loads the empty scene and unloads the previous scene's bundle. It then loads the target bundle
 * asynchronously and raises EnterScene. loadScene opens the transfer layer before changing, while
 * ChangeLoginScene skips that step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneManager : ManagerTemplateBase<SceneManager>
{
    /// <summary>
    /// Static, so the same room data survives scene changes and is read through roomData.
    /// </summary>
    private static RoomData GameRoomData = new RoomData();
    private TransferLayer transLayer;
    public bool isFishValueLoaded = false;

    public static float Progress { get; protected set; }
    public static Camera SceneCamera { get; protected set; }

    public static string LastSceneName { get; protected set; }

    public static RoomData roomData
    {
        get { return GameRoomData; }
    }

    public class RoomData
    {
        public string type;//1普通 2竞技
        // 是否是召回场
        public bool isFightRoom = false;

        public EnterRoomData enterRoomData;
        public String batteryRate;//全部场次倍率选填
        public List<MatchList> matchLists;//	报名列表
    }

    public class MatchList
    {
        public string matchEndTime;
        public int matchId;//比赛id
        public string matchSignEndTime;//报名结束时间
        public string matchStartTime;//"2021-01-15 15:15:00.000"
        public int matchType;
        public int roomId;
        public string signConditon;//	报名条件
        public int signMark;
    }
    protected override void InitManager()
    {

    }

    /// <summary>
    /// These match LastSceneName + "To" + scene; for example "LoginScene" + "To" + "HomeScene"
    /// gives LoginSceneToHomeScene.
    /// </summary>
    public const string LOGIN_TO_HOME = "LoginSceneToHomeScene";
    public const string HOME_TO_LOGIN = "HomeSceneToLoginScene";
    public const string HOME_TO_GAME = "HomeSceneToGameScene";
    public const string GAME_TO_HOME = "GameSceneToHomeScene";

    public static void ChangeLoginScene()
    {
        // Skips beforeSceneLoading, so progress goes to whichever transfer layer was assigned
        // last; transLayer must already be set.
        ChangeScene("LoginScene");
    }


    public void EnterHomeScene()
    {
        loadScene("HomeScene");
    }

    private void loadScene(string scene, Action onLaunched = null, Action completeCbk = null)
    {
        beforeSceneLoading(scene);
        ChangeScene(scene);
    }

    /// <summary>
    /// 进入场景前
    /// </summary>
    /// <param name="scene"></param>
    private void beforeSceneLoading(string scene)
    {
        // LastSceneName here still holds the currently loaded scene, because it is only cleared
        // and reset inside the change coroutine.
        switch (LastSceneName + "To" + scene)
        {
            case LOGIN_TO_HOME:
                transLayer = GUIManager.Open<TransferLayer>("TransferLayer", "TransferLayer").SetTips("LOGIN_TO_HOME");
                break;
            case HOME_TO_GAME:
                transLayer = GUIManager.Open<TransferLayer>("TransferLayer", "TransferLayer").SetTips("prepare");
                break;
            // Leaves transLayer pointing at the earlier layer, which ChangeSceneInternal still
            // updates.
            case HOME_TO_LOGIN:
                break;
            default:
                transLayer = GUIManager.Open<TransferLayer>("TransferLayer", "TransferLayer").SetTips("default");
                break;
        }

    }

    /// <summary>
    /// 处理进入房间失败
    /// </summary>
    public static void onEnterRoomFail()
    {
        //未获取到房间服务器入口 
        AlertUtils.Instance.OpenFloatAlert("获取房间入口失败");
    }


    public static void ChangeScene(string sceneName)
    {
        Progress = 0.0f;
        // Static entry point; the coroutine runs on the singleton instance.
        Instance.StartCoroutine(Instance.ChangeToEmptyScene(sceneName));
    }

    /// <summary>
    /// 切换为zero场景然后在切换到sceneName
    /// </summary>
    /// <param name="sceneName"></param>
    /// <param name="isServerScene"></param>
    /// <returns></returns>
    private IEnumerator ChangeToEmptyScene(string sceneName, bool isServerScene = false)
    {
        AssetLoadManager.OnDispose();
        // Waits one frame after disposing assets, before leaving the scene.
        yield return null;
        // LastSceneName is still the old scene here, since UnLoadLastSceneAsset clears it below.
        GameEventManager.RaiseEvent(GameEventTypes.ExitScene, LastSceneName);
        UnityEngine.SceneManagement.SceneManager.LoadScene("empty");
        UnLoadLastSceneAsset();
        yield return ChangeSceneInternal(sceneName);
        GameEventManager.RaiseEvent(GameEventTypes.EnterScene, sceneName);
    }


    private IEnumerator ChangeSceneInternal(string sceneName)
    {
        // Set before loading, so the next change can find and unload this scene's bundle.
        LastSceneName = sceneName;
        // For example, "HomeScene" gives "scene/scene_homescene.bundle".
        string resPath = string.Format("scene/scene_{0}.bundle", sceneName.ToLower());
        AssetLoadOperation operation = AssetLoadManager.LoadLevelAsync(resPath, sceneName, false);
        // Reports progress once per frame until the operation completes.
        while (!operation.IsDone())
        {
            Progress = operation.Progress;
            transLayer.SetProgress(Progress, string.Empty);
            yield return null;
        }
        // The loop exits without reporting completion, so 1.0 is pushed explicitly.
        Progress = 1.0f;
        transLayer.SetProgress(Progress, string.Empty);
    }

    private static void PlayBGM(int audioID)
    {
        if (SceneCamera == null)
            return;
    }

    private void Update()
    {

    }

    private void UnLoadLastSceneAsset()
    {
        if (!string.IsNullOrEmpty(LastSceneName))
        {
            string resPath = string.Format("scene/scene_{0}.bundle", LastSceneName.ToLower());
            AssetLoadManager.UnLoadAssetBundle(resPath, true);
            // Cleared so a repeated unload does nothing until ChangeSceneInternal sets the next
            // name.
            LastSceneName = "";
        }
    }


}
