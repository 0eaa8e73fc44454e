using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Event bus keyed by GameEventTypes. A raise calls the handlers registered at its start, in the
/// order they were registered; a handler removed during the raise is not called after that.
/// </summary>
public class GameEventManager : MonoBehaviourSingleton<GameEventManager>
{
    private static readonly object[] s_noArgs = new object[0];

    private readonly Dictionary<GameEventTypes, List<GameEventCallback>> m_handlers =
        new Dictionary<GameEventTypes, List<GameEventCallback>>();

    /// <summary>
    /// Registering the same handler twice for one event keeps one entry.
    /// </summary>
    public static void RegisterEvent(GameEventTypes eventType, GameEventCallback callback)
    {
        Dictionary<GameEventTypes, List<GameEventCallback>> handlers = Instance.m_handlers;
        List<GameEventCallback> list;
        if (!handlers.TryGetValue(eventType, out list))
        {
            list = new List<GameEventCallback>();
            handlers.Add(eventType, list);
        }
        if (!list.Contains(callback))
        {
            list.Add(callback);
        }
    }

    /// <summary>
    /// Removing a handler that is not registered does nothing.
    /// </summary>
    public static void UnregisterEvent(GameEventTypes eventType, GameEventCallback callback)
    {
        // No instance means no handlers; an unregister in a teardown must not create one.
        if (!HasInstance)
        {
            return;
        }
        List<GameEventCallback> list;
        if (Instance.m_handlers.TryGetValue(eventType, out list))
        {
            list.Remove(callback);
        }
    }

    public static void RaiseEvent(GameEventTypes eventType, params object[] args)
    {
        if (!HasInstance)
        {
            return;
        }
        List<GameEventCallback> list;
        if (!Instance.m_handlers.TryGetValue(eventType, out list) || list.Count == 0)
        {
            return;
        }
        if (args == null)
        {
            args = s_noArgs;
        }

        // A copy, because handlers register and unregister while the raise runs.
        GameEventCallback[] handlers = list.ToArray();
        for (int i = 0; i < handlers.Length; i++)
        {
            if (list.Contains(handlers[i]))
            {
                handlers[i](eventType, args);
            }
        }
    }
}
