using System;
using FairyGUI;
using UnityEngine;

/// <summary>
/// Base of every window. GUIManager creates the subclass named after the component, sets its
/// contentPane and data, then drives the lifecycle: OnCreate once, OnShown on every show (Window),
/// OnStart once after the first show, OnUpdate every frame while shown, OnClose on Close, OnHide on
/// every hide (Window) and OnDestroy on Destroy.
/// </summary>
public class GUIBase : Window
{
    /// <summary>
    /// Run by GUIManager.Destroy after the view is gone.
    /// </summary>
    internal Action<object> onClosed;

    /// <summary>
    /// Walks a '/'-separated path of child names from the content pane, for example
    /// "meiribang/paiming". Returns null when a segment is missing.
    /// </summary>
    public GObject FindChildren(string path)
    {
        GObject current = contentPane;
        if (current == null || string.IsNullOrEmpty(path))
        {
            return null;
        }
        foreach (string segment in path.Split('/'))
        {
            GComponent com = current as GComponent;
            current = com != null ? com.GetChild(segment) : null;
            if (current == null)
            {
                Debug.Log(string.Format("[GUIBase] {0}: no child \"{1}\" (path \"{2}\")", name, segment, path));
                return null;
            }
        }
        return current;
    }

    public T FindChildren<T>(string path) where T : GObject
    {
        return FindChildren(path) as T;
    }

    /// <summary>
    /// Adds callback to the target's FairyGUI listener of that type (onClick is OnClick, onTouchBegin
    /// is onTouchBegin, and so on).
    /// </summary>
    public void SetEventListener(GObject target, EventListenerType type, EventCallback1 callback)
    {
        GetListener(target, type).Add(callback);
    }

    public void SetEventListener(string path, EventListenerType type, EventCallback1 callback)
    {
        SetEventListener(FindChildren(path), type, callback);
    }

    private static EventListener GetListener(GObject target, EventListenerType type)
    {
        if (type == EventListenerType.onClick)
        {
            return target.OnClick;
        }
        // The other values carry FairyGUI's event names (OnGearStop is onGearStop).
        string name = type.ToString();
        return target.GetEventListener(char.ToLowerInvariant(name[0]) + name.Substring(1));
    }

    protected virtual void OnCreate()
    {
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnUpdate()
    {
    }

    protected virtual void OnClose()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    // Entry points for GUIManager, which cannot call the protected virtuals itself.
    internal void CallCreate()
    {
        OnCreate();
    }

    internal void CallStart()
    {
        OnStart();
    }

    internal void CallUpdate()
    {
        OnUpdate();
    }

    internal void CallClose()
    {
        OnClose();
    }

    internal void CallDestroy()
    {
        OnDestroy();
    }
}
