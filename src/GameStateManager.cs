using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's state machine. It starts in VERSION when the instance is created; ChangeState runs
/// Exit of the old state, then Enter of the new one with the args. Update and LateUpdate are
/// passed to the current state every frame. It also hosts the states' coroutines.
/// </summary>
public class GameStateManager : MonoBehaviourSingleton<GameStateManager>
{
    private readonly Dictionary<StateEnum, IState> m_states = new Dictionary<StateEnum, IState>();
    private IState m_current;
    private StateEnum m_currentType = StateEnum.NONE;

    public static StateEnum CurrentStateType
    {
        get { return Instance.m_currentType; }
    }

    public static void ChangeState(StateEnum state, params object[] args)
    {
        Instance.SwitchTo(state, args);
    }

    protected override void OnCreateInstance()
    {
        m_states[StateEnum.VERSION] = new VersionState();
        m_states[StateEnum.CFGLOAD] = new CfgLoadState();
        m_states[StateEnum.LOGIN] = new LoginState();
        m_states[StateEnum.WORLD] = new WorldState();
        m_states[StateEnum.FIGHT] = new FightWorldState();
        SwitchTo(StateEnum.VERSION, null);
    }

    private void SwitchTo(StateEnum state, object[] args)
    {
        IState next;
        if (!m_states.TryGetValue(state, out next))
        {
            DebugLogger.LogError("GameState " + state + " has no state class");
            return;
        }

        DebugLogger.Log("GameState " + m_currentType + " -> " + state);
        if (m_current != null)
        {
            m_current.Exit();
        }
        m_current = next;
        m_currentType = state;
        // ChangeState(x, null) hands a null array; states read their args as an array.
        next.Enter(args ?? new object[0]);
    }

    void Update()
    {
        if (m_current != null)
        {
            m_current.Update();
        }
    }

    void LateUpdate()
    {
        if (m_current != null)
        {
            m_current.LateUpdate();
        }
    }
}
