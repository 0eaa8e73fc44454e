using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// The patch download queue: EnqueueRequest adds files to a batch, Start downloads them one after
/// the other with HttpRequest (resuming files already partly on disk). Bytes are counted as they
/// arrive on the download threads; the queue moves on, finishes or fails on the engine loop, in
/// Update. With SERVER_URL set, downloads go to that address as all other requests do.
/// </summary>
public class HttpRequestManager : MonoBehaviourSingleton<HttpRequestManager>
{
    static readonly object s_lock = new object();
    static readonly Queue<HttpRequest> s_queue = new Queue<HttpRequest>();
    static bool s_batchOpen;
    static bool s_running;
    static long s_totalSize;
    static long s_loadedSize;
    static volatile bool s_isDone;
    static volatile bool s_isError;
    static string s_errorMessage;
    // Set by the current download's callbacks, on its thread.
    static volatile bool s_currentFinished;
    static string s_currentError;

    public static bool isDone
    {
        get { return s_isDone; }
    }

    public static bool isError
    {
        get { return s_isError; }
    }

    public static string errorMessage
    {
        get { return s_errorMessage; }
    }

    /// <summary>
    /// Bytes the batch still had to fetch when it was queued.
    /// </summary>
    public static long totalSize
    {
        get { return Interlocked.Read(ref s_totalSize); }
    }

    /// <summary>
    /// Bytes fetched since Start.
    /// </summary>
    public static long loadedSize
    {
        get { return Interlocked.Read(ref s_loadedSize); }
    }

    protected override void OnCreateInstance()
    {
        // A new engine run starts with no download in flight.
        s_running = false;
        s_batchOpen = false;
        OpenBatch();
        s_batchOpen = false;
    }

    /// <summary>
    /// Queues baseUrl/fileinfo.name for download into saveDir.
    /// </summary>
    public static void EnqueueRequest(RequestFileInfo fileinfo, string baseUrl, string saveDir)
    {
        OpenBatch();
        if (fileinfo == null)
        {
            Fail("[HttpRequestManager]: a patch is missing from the patch list");
            return;
        }
        try
        {
            HttpRequest request = new HttpRequest(fileinfo, RedirectUrl(baseUrl), saveDir);
            Interlocked.Add(ref s_totalSize, Math.Max(0L, request.filesize));
            s_queue.Enqueue(request);
        }
        catch (Exception e)
        {
            Fail("[HttpRequestManager]: " + e.Message);
        }
    }

    /// <summary>
    /// Downloads the queued files; isDone turns true after the last one, isError on a failure.
    /// </summary>
    public static void Start()
    {
        if (!HasInstance)
        {
            CreateInstance();
        }
        s_batchOpen = false;
        if (s_isError || s_running)
        {
            return;
        }
        s_isDone = false;
        s_running = true;
        StartNext();
    }

    static void OpenBatch()
    {
        if (s_batchOpen || s_running)
        {
            return;
        }
        s_batchOpen = true;
        ClearQueue();
        Interlocked.Exchange(ref s_totalSize, 0);
        Interlocked.Exchange(ref s_loadedSize, 0);
        s_isDone = false;
        s_isError = false;
        s_errorMessage = null;
    }

    static void Fail(string message)
    {
        DebugLogger.LogError(message);
        s_errorMessage = message;
        s_isError = true;
        s_running = false;
        ClearQueue();
    }

    static void ClearQueue()
    {
        // Queued requests hold their files open.
        while (s_queue.Count > 0)
        {
            s_queue.Dequeue().Dispose();
        }
    }

    static void StartNext()
    {
        if (s_queue.Count == 0)
        {
            s_running = false;
            s_isDone = true;
            return;
        }
        HttpRequest request = s_queue.Dequeue();
        lock (s_lock)
        {
            s_currentFinished = false;
            s_currentError = null;
        }
        request.Start(OnProgress, OnComplete, OnError);
    }

    static void OnProgress(int bytesRead)
    {
        Interlocked.Add(ref s_loadedSize, bytesRead);
    }

    static void OnComplete()
    {
        s_currentFinished = true;
    }

    static void OnError(string message)
    {
        lock (s_lock)
        {
            s_currentError = message ?? "download failed";
        }
        s_currentFinished = true;
    }

    /// <summary>
    /// With SERVER_URL set, the scheme, host and port of url become SERVER_URL's.
    /// </summary>
    static string RedirectUrl(string url)
    {
        string server = Environment.GetEnvironmentVariable("SERVER_URL");
        Uri target;
        Uri original;
        if (string.IsNullOrEmpty(server) || !Uri.TryCreate(server, UriKind.Absolute, out target)
            || !Uri.TryCreate(url, UriKind.Absolute, out original))
        {
            return url;
        }
        return target.GetLeftPart(UriPartial.Authority) + original.PathAndQuery;
    }

    void Update()
    {
        if (!s_running || !s_currentFinished)
        {
            return;
        }
        string error;
        lock (s_lock)
        {
            error = s_currentError;
        }
        if (error != null)
        {
            Fail(error);
            return;
        }
        StartNext();
    }
}
