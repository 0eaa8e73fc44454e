/*
 * Runs the fight scene state. Enter subscribes to scene and room-entry events, starts loading
 * GameScene and looks up the TransferLayer view. Update then feeds that view's progress bar with
 * SceneManager.Progress each frame. Exit destroys the fight object and removes the handlers.
 * Room-entry messages store the received EnterRoomData on SceneManager.roomData.
 */
using UnityEngine;

public class FightWorldState : IState
{
    public static Transform[] Layer = new Transform[51];
    GameObject fightObj;
    TransferLayer transLayer;

    private int sceneid = -1;

    public FightWorldState()
    {
    }

    public void Enter(params object[] args)
    {
        GameEventManager.RegisterEvent(GameEventTypes.EnterScene, OnEnterScene);
        GameEventManager.RegisterEvent(GameEventTypes.ExitScene, OnExitScene);

        GameEventManager.RegisterEvent(GameEventTypes.EnterRoomMsg, onEnterRoomMsg);

        // The subscriptions come first so the handlers are in place for any EnterScene event that
        // the scene load raises.
        SceneManager.ChangeScene("GameScene");

        transLayer = GUIManager.GetView<TransferLayer>("TransferLayer");
    }

    public void Exit()
    {
        GameObject.Destroy(fightObj);

        GameEventManager.UnregisterEvent(GameEventTypes.EnterScene, OnEnterScene);
        GameEventManager.UnregisterEvent(GameEventTypes.ExitScene, OnExitScene);
        GameEventManager.UnregisterEvent(GameEventTypes.ErrorCodeMsg, onGameErrorMsg);

        // 进入房间信息
        GameEventManager.UnregisterEvent(GameEventTypes.EnterRoomMsg, onEnterRoomMsg);
    }

    private void OnExitScene(GameEventTypes eventType, params object[] args)
    {
    }

    private void OnEnterScene(GameEventTypes eventType, params object[] args)
    {
        // EnterScene is raised for every scene, so only GameScene reaches OnLoad. args[0] is cast
        // to string, so a non-string first argument throws here.
        if ((string)args[0] != "GameScene")
            return;

        OnLoad();
    }

    
    public void Update()
    {
        if (transLayer != null)
        {
            // Each frame copies the scene loader's progress onto the transfer view with an empty
            // caption, and is skipped while the view lookup is null.
            transLayer.SetProgress(SceneManager.Progress, string.Empty);
        }
    }

    public void LateUpdate()
    { }

    // 场景加载完成
    void OnLoad()
    {
    }

    // 进入房间信息
    void onEnterRoomMsg(GameEventTypes eventType, params object[] args)
    {
        setBackground();


        // The as cast stores null instead of throwing when args[0] is not an EnterRoomData.
        SceneManager.roomData.enterRoomData = args[0] as EnterRoomData;
    }

    // 游戏错误消息
    void onGameErrorMsg(GameEventTypes eventType, params object[] args)
    {
        ErrorCodeData data = args[0] as ErrorCodeData;
        switch (data.code)
        {
            case 11: // 动作操作被禁止
            case 48: // 不在观战范围
            case 57: // 不能潜水
            case 82: // 活动准备时疯狂切换将会被禁止一段时间！
                break;
        }
    }

    void setBackground()
    {
    }
}
