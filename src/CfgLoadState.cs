/*
 * A state-machine state whose enter, exit and update hooks do nothing.
 */
using UnityEngine;

public class CfgLoadState : IState
{
    public void Enter(params object[] args)
    { }

    public void Exit()
    { }

    public void Update()
    { }

    public void LateUpdate()
    { }
}
