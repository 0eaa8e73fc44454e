/*
 * Drives the home world. Enter subscribes to scene events and asks SceneManager to load the home
 * scene, and entering HomeScene opens HomeLayer. Leaving HomeScene or exiting the state stops all
 * coroutines on GameStateManager, and Exit removes both handlers.
 */
using UnityEngine;

public class WorldState : IState
{
    TransferLayer transLayer = null;

    public void Enter(params object[] args)
    {
        // 切换场景
        GameEventManager.RegisterEvent(GameEventTypes.ExitScene, OnExitScene);
        GameEventManager.RegisterEvent(GameEventTypes.EnterScene, OnEnterScene);
        MonoBehaviourSingleton<SceneManager>.Instance.EnterHomeScene();
    }

    public void Exit()
    {
        GameEventManager.UnregisterEvent(GameEventTypes.ExitScene, OnExitScene);
        GameEventManager.UnregisterEvent(GameEventTypes.EnterScene, OnEnterScene);
        MonoBehaviourSingleton<GameStateManager>.Instance.StopAllCoroutines();
    }

    private void OnExitScene(GameEventTypes eventType, params object[] args)
    {
        // Scene events arrive for every scene, so the name in args[0] limits both handlers to
        // HomeScene.
        if ((string)args[0] != "HomeScene")
            return;
        MonoBehaviourSingleton<GameStateManager>.Instance.StopAllCoroutines();
    }
    private void OnEnterScene(GameEventTypes eventType, params object[] args)
    {
        if ((string)args[0] != "HomeScene")
            return;
        GUIManager.Open("HomeLayer", "HomeLayer");
    }

    public void Update()
    {
    }

    public void LateUpdate()
    { }

    void MainScene()
    {
    }
}
