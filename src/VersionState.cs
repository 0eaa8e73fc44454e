/*
 * A version-check state whose only action is closing the LoadingLayer view on exit.
 */
using UnityEngine;

public class VersionState : IState
{
    public void Enter(params object[] args)
    {
    }

    public void Exit()
    {
        GUIManager.Close("LoadingLayer");
    }

    public void LateUpdate()
    { }

    public void Update()
    { }
}
