using UnityEngine;

/// <summary>
/// Singleton MonoBehaviour kept across scene loads. Instance creates it on first use: a GameObject
/// named after T (the name UnitySendMessage reaches it by) carrying T. OnCreateInstance runs once,
/// when the instance is set up.
/// </summary>
/// <typeparam name="T">The class itself.</typeparam>
public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
{
    private static T s_instance;

    private bool m_created;

    /// <summary>
    /// The live instance, created when there is none. A destroyed instance reads as null through
    /// UnityEngine.Object's ==, so a new one is created after it.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                CreateInstance();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// True while a live instance exists; reading it never creates one.
    /// </summary>
    public static bool HasInstance
    {
        get { return s_instance != null; }
    }

    /// <summary>
    /// Creates the instance unless a live one exists, and returns it.
    /// </summary>
    public static T CreateInstance()
    {
        if (s_instance != null)
        {
            return s_instance;
        }

        GameObject go = new GameObject(typeof(T).Name);
        DontDestroyOnLoad(go);
        // Awake runs inside AddComponent and sets the instance; the call below covers an engine
        // that defers Awake.
        T instance = go.AddComponent<T>();
        instance.SetUpInstance();
        return s_instance;
    }

    protected virtual void Awake()
    {
        SetUpInstance();
    }

    /// <summary>
    /// Called once, when this object becomes the instance.
    /// </summary>
    protected virtual void OnCreateInstance()
    {
    }

    protected virtual void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    private void SetUpInstance()
    {
        if (s_instance != null && s_instance != this)
        {
            // A second instance, for example one added by hand, removes itself.
            DebugLogger.LogWarning("[MonoBehaviourSingleton]: a second " + typeof(T).Name + " destroys itself");
            Destroy(this);
            return;
        }

        s_instance = (T)this;
        if (!m_created)
        {
            m_created = true;
            OnCreateInstance();
        }
    }
}
