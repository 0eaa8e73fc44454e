using System;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Sends unhandled exceptions and the engine's error log to DebugLogger. Nothing is uploaded to
/// the address given to Init: no log server exists for it.
/// </summary>
public static class ExceptHandler
{
    private static bool s_installed;
    [ThreadStatic]
    private static bool s_forwarding;

    public static void Init(string url)
    {
        if (s_installed)
        {
            return;
        }
        s_installed = true;
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        Application.logMessageReceived += OnLogMessage;
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Exception exception = e.ExceptionObject as Exception;
        if (exception != null)
        {
            DebugLogger.LogException(exception);
        }
        else
        {
            DebugLogger.LogError("[ExceptHandler] unhandled: " + e.ExceptionObject);
        }
    }

    private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        DebugLogger.LogException(e.Exception);
        e.SetObserved();
    }

    private static void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        if (type != LogType.Error && type != LogType.Exception)
        {
            return;
        }
        // DebugLogger writes to the same log, which would call back here.
        if (s_forwarding)
        {
            return;
        }
        s_forwarding = true;
        try
        {
            DebugLogger.LogError("[ExceptHandler] " + type + ": " + condition + "\n" + stackTrace);
        }
        finally
        {
            s_forwarding = false;
        }
    }
}
