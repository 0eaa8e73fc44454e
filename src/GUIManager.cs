using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;

/// <summary>
/// Opens, closes and destroys the windows. A view is created from ui://package/component as the
/// GUIBase subclass named after the component and is kept under the component name until it is
/// destroyed. Raises UIOpen and UIClose with that name.
/// </summary>
public class GUIManager : MonoBehaviourSingleton<GUIManager>
{
    /// <summary>
    /// The package that the other packages' components and the alerts draw on.
    /// </summary>
    public const string CommonPackage = "Common";

    private static readonly Dictionary<string, GUIBase> views = new Dictionary<string, GUIBase>();
    private static GUIManager live;

    /// <summary>
    /// Adds the Common package and registers the item and font extensions.
    /// </summary>
    public static void PreLoadAssetBundle()
    {
        AddPackage(CommonPackage);
        GUIExtension.InitItemExtensions();
        GUIExtension.InitFontExtensions();
    }

    /// <summary>
    /// Adds ui package Resources/UI/&lt;name&gt; (adding it again does nothing).
    /// </summary>
    public static void AddPackage(string name)
    {
        UIPackage.AddPackage("UI/" + name);
    }

    /// <summary>
    /// Shows the view named component and returns it at once. A new view gets its content pane and
    /// data, then OnCreate, Show (OnShown) and OnStart. A view that is already open gets the new data
    /// and is shown again (OnHide, OnShown). Either way UIOpen follows. onClosed runs when the view
    /// is destroyed.
    /// </summary>
    public static GUIBase Open(string package, string component, object data = null, Action<object> onClosed = null)
    {
        return Open(package, component, typeof(GUIBase), data, onClosed);
    }

    public static T Open<T>(string package, string component, object data = null, Action<object> onClosed = null) where T : GUIBase
    {
        return Open(package, component, typeof(T), data, onClosed) as T;
    }

    private static GUIBase Open(string package, string component, Type fallback, object data, Action<object> onClosed)
    {
        // The manager's Update drives OnUpdate.
        CreateInstance();

        GUIBase view;
        if (views.TryGetValue(component, out view))
        {
            view.data = data;
            if (onClosed != null)
            {
                view.onClosed = onClosed;
            }
            if (view.isShowing)
            {
                view.Hide();
            }
            view.Show();
            GameEventManager.RaiseEvent(GameEventTypes.UIOpen, component);
            return view;
        }

        AddPackage(CommonPackage);
        AddPackage(package);
        GObject obj = UIPackage.CreateObject(package, component);
        if (obj == null || obj.asCom == null)
        {
            throw new ArgumentException("GUIManager.Open: no component ui://" + package + "/" + component);
        }

        view = (GUIBase)Activator.CreateInstance(ViewType(component, fallback), true);
        view.name = component;
        view.contentPane = obj.asCom;
        view.data = data;
        view.onClosed = onClosed;
        views[component] = view;
        try
        {
            view.CallCreate();
        }
        catch
        {
            Forget(component, view);
            throw;
        }
        // OnCreate may have destroyed the view already.
        if (!IsOpen(component, view))
        {
            return view;
        }
        view.Show();
        if (IsOpen(component, view))
        {
            view.CallStart();
        }
        GameEventManager.RaiseEvent(GameEventTypes.UIOpen, component);
        return view;
    }

    /// <summary>
    /// The class named after the component in this assembly, if it is a GUIBase; otherwise fallback.
    /// </summary>
    private static Type ViewType(string component, Type fallback)
    {
        Type type = typeof(GUIManager).Assembly.GetType(component);
        if (type != null && typeof(GUIBase).IsAssignableFrom(type) && !type.IsAbstract)
        {
            return type;
        }
        return fallback;
    }

    /// <summary>
    /// The view kept under name (hidden after Close), or null once it is destroyed.
    /// </summary>
    public static GUIBase GetView(string name)
    {
        GUIBase view;
        return name != null && views.TryGetValue(name, out view) ? view : null;
    }

    public static T GetView<T>(string name) where T : GUIBase
    {
        return GetView(name) as T;
    }

    /// <summary>
    /// Hides a shown view and keeps it: OnHide, OnClose, then UIClose. The flag is accepted for the
    /// callers and has no effect.
    /// </summary>
    public static void Close(string name, bool flag = true)
    {
        Close(GetView(name));
    }

    public static void Close(GUIBase view)
    {
        if (view == null || !view.isShowing)
        {
            return;
        }
        view.Hide();
        view.CallClose();
        GameEventManager.RaiseEvent(GameEventTypes.UIClose, view.name);
    }

    /// <summary>
    /// Removes the view: OnHide and OnClose if it is shown, OnDestroy, Dispose, UIClose, then the
    /// callback given to Open (with the view).
    /// </summary>
    public static void Destroy(string name)
    {
        Destroy(GetView(name));
    }

    public static void Destroy(GUIBase view)
    {
        if (view == null)
        {
            return;
        }
        string name = view.name;
        if (!IsOpen(name, view))
        {
            return;
        }
        views.Remove(name);
        if (view.isShowing)
        {
            view.Hide();
            view.CallClose();
        }
        view.CallDestroy();
        view.Dispose();
        GameEventManager.RaiseEvent(GameEventTypes.UIClose, name);
        Action<object> callback = view.onClosed;
        view.onClosed = null;
        callback?.Invoke(view);
    }

    public static void DestroyAll()
    {
        DestroyAllExcept(null);
    }

    /// <summary>
    /// Destroys every view whose name is not in keep.
    /// </summary>
    public static void DestroyAllExcept(List<string> keep)
    {
        foreach (GUIBase view in new List<GUIBase>(views.Values))
        {
            if (keep == null || !keep.Contains(view.name))
            {
                Destroy(view);
            }
        }
    }

    private static bool IsOpen(string name, GUIBase view)
    {
        GUIBase kept;
        return name != null && views.TryGetValue(name, out kept) && ReferenceEquals(kept, view);
    }

    private static void Forget(string name, GUIBase view)
    {
        if (IsOpen(name, view))
        {
            views.Remove(name);
        }
    }

    /// <summary>
    /// Runs OnUpdate on every shown view, each frame.
    /// </summary>
    private void Update()
    {
        foreach (KeyValuePair<string, GUIBase> pair in new List<KeyValuePair<string, GUIBase>>(views))
        {
            if (!IsOpen(pair.Key, pair.Value) || !pair.Value.isShowing)
            {
                continue;
            }
            try
            {
                pair.Value.CallUpdate();
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[GUIManager] {0}.OnUpdate: {1}", pair.Key, e);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        if (live == null)
        {
            live = this;
        }
    }

    /// <summary>
    /// The manager goes with the engine (EngineLoop.Reset): forget the views.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (ReferenceEquals(live, this))
        {
            live = null;
            views.Clear();
        }
    }
}
