using UnityEngine;

/// <summary>
/// 输出级别
/// </summary>
public enum DebugLevel
{
    //什么都不输出
    None = 0,
    //打印所有级别
    All = ~0,
    //打印Info级别
    Info = 1 << 1,
    //打印Debug级别
    Debug = 1 << 2,
    //打印Wraning级别
    Wraning = 1 << 3,
    //打印Error级别
    Error = 1 << 4,
    //打印Exception级别
    Exception = 1 << 5,
}


/// <summary>
/// 兼容原Debug的Log接口，起到开关的作用
/// </summary>
public static class DebugLogger
{
    /// <summary>
    /// Debug输出级别
    /// </summary>
    public static DebugLevel debugLevel = DebugLevel.None;

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="message"></param>
    public static void Log(object message)
    {
        // Each method tests one bit of debugLevel. debugLevel defaults to None, so nothing logs
        // until it is set. Info is 2, Debug 4, Wraning 8, Error 16 and Exception 32; All is ~0 and
        // sets every bit.
        if ((debugLevel & DebugLevel.Info) == 0) return;
        Debug.unityLogger.Log(message);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="context"></param>
    public static void Log(object message, UnityEngine.Object context)
    {
        if ((debugLevel & DebugLevel.Info) == 0) return;
        Debug.unityLogger.Log(message, context);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="message"></param>
    public static void LogDebug(object message)
    {
        // LogDebug writes at the plain Log type; only the Debug bit sets it apart from Log.
        if ((debugLevel & DebugLevel.Debug) == 0) return;
        Debug.unityLogger.Log(message);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="context"></param>
    public static void LogDebug(object message, UnityEngine.Object context)
    {
        if ((debugLevel & DebugLevel.Debug) == 0) return;
        Debug.unityLogger.Log(message, context);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="message"></param>
    public static void LogError(object message)
    {
        // Setting Error | Exception, value 48, enables only the LogError, LogErrorFormat and
        // LogException methods.
        if ((debugLevel & DebugLevel.Error) == 0) return;
        Debug.unityLogger.Log(LogType.Error, message);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="context"></param>
    public static void LogError(object message, UnityEngine.Object context)
    {
        if ((debugLevel & DebugLevel.Error) == 0) return;
        Debug.unityLogger.Log(LogType.Error, message, context);
    }


    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="format"></param>
    /// <param name="args"></param>
    public static void LogFormat(string format, params object[] args)
    {
        // The check runs before formatting, so disabled calls never format their arguments.
        if ((debugLevel & DebugLevel.Info) == 0) return;
        Debug.unityLogger.LogFormat(LogType.Log, format, args);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="format"></param>
    /// <param name="args"></param>
    public static void LogFormat(UnityEngine.Object context, string format, params object[] args)
    {
        if ((debugLevel & DebugLevel.Info) == 0) return;
        Debug.unityLogger.LogFormat(LogType.Log, context, format, args);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="format"></param>
    /// <param name="args"></param>
    public static void LogDebugFormat(string format, params object[] args)
    {
        if ((debugLevel & DebugLevel.Debug) == 0) return;
        Debug.unityLogger.LogFormat(LogType.Log, format, args);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="format"></param>
    /// <param name="args"></param>
    public static void LogDebugFormat(UnityEngine.Object context, string format, params object[] args)
    {
        if ((debugLevel & DebugLevel.Debug) == 0) return;
        Debug.unityLogger.LogFormat(LogType.Log, context, format, args);
    }


    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="message"></param>
    public static void LogWarning(object message)
    {
        // Warnings are gated by the Wraning bit, value 8.
        if ((debugLevel & DebugLevel.Wraning) == 0) return;
        Debug.unityLogger.Log(LogType.Warning, message);
    }

    /// <summary>
    /// Writes a warning on the Unity Logger.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="context"></param>
    public static void LogWarning(object message, UnityEngine.Object context)
    {
        if ((debugLevel & DebugLevel.Wraning) == 0) return;
        Debug.unityLogger.Log(LogType.Warning, message, context);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="exception"></param>
    public static void LogException(System.Exception exception)
    {
        // Exceptions have their own bit, 32, separate from Error.
        if ((debugLevel & DebugLevel.Exception) == 0) return;
        Debug.unityLogger.LogException(exception);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="exception"></param>
    /// <param name="context"></param>
    public static void LogException(System.Exception exception, UnityEngine.Object context)
    {
        if ((debugLevel & DebugLevel.Exception) == 0) return;
        Debug.unityLogger.LogException(exception, context);
    }

    /// <param name="format"></param>
    /// <param name="args"></param>
    public static void LogErrorFormat(string format, params object[] args)
    {
        if ((debugLevel & DebugLevel.Error) == 0) return;
        Debug.unityLogger.LogFormat(LogType.Error, format, args);
    }

    /// <param name="context"></param>
    /// <param name="format"></param>
    /// <param name="args"></param>
    public static void LogErrorFormat(UnityEngine.Object context, string format, params object[] args)
    {
        if ((debugLevel & DebugLevel.Error) == 0) return;
        Debug.unityLogger.LogFormat(LogType.Error, context, format, args);
    }

    /// <summary>
    /// Writes on the Unity Logger.
    /// </summary>
    /// <param name="format"></param>
    /// <param name="args"></param>
    public static void LogWarningFormat(string format, params object[] args)
    {
        if ((debugLevel & DebugLevel.Wraning) == 0) return;
        Debug.unityLogger.LogFormat(LogType.Warning, format, args);
    }

    /// <summary>
    /// Writes a warning on the Unity Logger.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="format"></param>
    /// <param name="args"></param>
    public static void LogWarningFormat(UnityEngine.Object context, string format, params object[] args)
    {
        if ((debugLevel & DebugLevel.Wraning) == 0) return;
        Debug.unityLogger.LogFormat(LogType.Warning, context, format, args);
    }
}
