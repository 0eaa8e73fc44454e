using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Timer callback; args are the extra arguments given when the timer was added.
/// </summary>
public delegate void TimerCallback(params object[] args);

/// <summary>
/// Keyed timers on the engine's clock (Time.deltaTime). The first call comes one interval after the
/// timer is added. Adding a key that exists replaces the old timer; callbacks may add and remove
/// timers while timers run.
/// </summary>
public class TimerManager : MonoBehaviourSingleton<TimerManager>
{
    private class Timer
    {
        public string key;
        public float interval;
        public float elapsed;
        public TimerCallback callback;
        public object[] args;
        // Calls left, or -1 for a timer that repeats until removed.
        public long remaining;
        public bool paused;
        public bool removed;
    }

    private static readonly object[] s_noArgs = new object[0];

    private readonly Dictionary<string, Timer> m_timers = new Dictionary<string, Timer>();
    // Timers in the order they were added, so that they fire in that order.
    private readonly List<Timer> m_order = new List<Timer>();

    /// <summary>
    /// Calls callback every interval seconds until the key is removed.
    /// </summary>
    public void AddRepeatTimer(string key, float interval, TimerCallback callback, params object[] args)
    {
        AddTimer(key, interval, callback, -1, args);
    }

    /// <summary>
    /// Calls callback once, delay seconds from now, then removes the key.
    /// </summary>
    public void AddOnceTimer(string key, float delay, TimerCallback callback, params object[] args)
    {
        AddTimer(key, delay, callback, 1, args);
    }

    /// <summary>
    /// Calls callback count times, once every interval seconds, then removes the key.
    /// </summary>
    public void AddCountTimer(string key, float interval, TimerCallback callback, uint count)
    {
        if (count == 0)
        {
            RemoveTimer(key);
            return;
        }
        AddTimer(key, interval, callback, count, null);
    }

    /// <summary>
    /// Removing a key that does not exist does nothing.
    /// </summary>
    public void RemoveTimer(string key)
    {
        Timer timer;
        if (m_timers.TryGetValue(key, out timer))
        {
            m_timers.Remove(key);
            timer.removed = true;
        }
    }

    /// <summary>
    /// Removes every timer whose key starts with prefix.
    /// </summary>
    public void ClearTimerWithPrefix(string prefix)
    {
        List<string> keys = new List<string>();
        foreach (string key in m_timers.Keys)
        {
            if (key.StartsWith(prefix, System.StringComparison.Ordinal))
            {
                keys.Add(key);
            }
        }
        foreach (string key in keys)
        {
            RemoveTimer(key);
        }
    }

    /// <summary>
    /// A paused timer keeps its elapsed time and neither counts nor fires until resumed.
    /// </summary>
    public void PauseTimer(string key, bool pause)
    {
        Timer timer;
        if (m_timers.TryGetValue(key, out timer))
        {
            timer.paused = pause;
        }
    }

    private void AddTimer(string key, float interval, TimerCallback callback, long count, object[] args)
    {
        RemoveTimer(key);
        Timer timer = new Timer();
        timer.key = key;
        timer.interval = interval;
        timer.callback = callback;
        timer.args = args ?? s_noArgs;
        timer.remaining = count;
        m_timers.Add(key, timer);
        m_order.Add(timer);
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;
        // The count is read once: timers added by a callback start on the next frame.
        int count = m_order.Count;
        for (int i = 0; i < count; i++)
        {
            Timer timer = m_order[i];
            if (timer.removed || timer.paused)
            {
                continue;
            }
            timer.elapsed += deltaTime;
            if (timer.elapsed < timer.interval)
            {
                continue;
            }
            // One call per frame at most; time beyond one interval carries over to the next frame.
            timer.elapsed -= timer.interval;
            if (timer.remaining > 0 && --timer.remaining == 0)
            {
                RemoveTimer(timer.key);
            }
            timer.callback(timer.args);
        }
        m_order.RemoveAll(t => t.removed);
    }
}
