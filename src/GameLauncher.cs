/*
 * Scene entry component. It publishes itself as a static instance, passes the inspector debug
 * level to the logger, survives scene loads and creates EngineLauncher. It also holds the user id,
 * the access token and the URL scheme choice.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class GameLauncher : MonoBehaviour
{
    public static GameLauncher Instance;
    public bool isPublished;
    public int userid;
    public string token="";

    public ProtocolEnum Protocol;

    public string prefixProtocol
    {
        get
        {
            // HTTPS yields the secure scheme. Any other value, HTTP included, yields plain http.
            switch (Protocol)
            {
                case ProtocolEnum.HTTP:
                    return "http://";
                case ProtocolEnum.HTTPS:
                    return "https://";
                default:
                    return "http://";
            }
        }
    }
    [EnumFlags]
    public DebugLevel debugLevel;

    void Awake()
    {
        Instance = this;

        DebugLogger.debugLevel = debugLevel;

        DontDestroyOnLoad(this);
        MonoBehaviourSingleton<EngineLauncher>.CreateInstance();

    }
    public enum ProtocolEnum
    {
        /// <summary>
        /// http
        /// </summary>
        HTTP,
        /// <summary>
        /// https
        /// </summary>
        HTTPS
    }
}

/// <summary>
/// Marker attribute with no members, applied to debugLevel.
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute { }
