using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

/// <summary>
/// The patch unzip queue: Enqueue names the archives, StartUnZips extracts them in that order from
/// zipDir into destDir, one entry per frame on the engine loop. message is the entry being
/// extracted, or the reason when isError.
/// </summary>
public class ZipAssetManager : MonoBehaviourSingleton<ZipAssetManager>
{
    static readonly List<RequestFileInfo> s_files = new List<RequestFileInfo>();
    static readonly Queue<string> s_archives = new Queue<string>();
    static ZipFile s_zip;
    static int s_entryIndex;
    static string s_destDir;
    static bool s_overwrite;
    static bool s_running;

    public static bool isDone { get; private set; }
    public static bool isError { get; private set; }
    public static string message { get; private set; }
    /// <summary>
    /// Uncompressed bytes of every entry of the queued archives.
    /// </summary>
    public static long totalSize { get; private set; }
    public static long loadedSize { get; private set; }

    protected override void OnCreateInstance()
    {
        // A new engine run starts with an empty queue.
        CloseZip();
        s_archives.Clear();
        s_files.Clear();
        s_running = false;
        isDone = false;
        isError = false;
    }

    public static void Enqueue(RequestFileInfo fileinfo)
    {
        // Files queued during a run are dropped, since StartUnZips has already moved the list into
        // s_archives.
        if (s_running)
        {
            return;
        }
        // The queue starts afresh after a finished run.
        if (isDone || isError)
        {
            s_files.Clear();
            isDone = false;
            isError = false;
        }
        s_files.Add(fileinfo);
    }

    /// <summary>
    /// Extracts the queued archives from zipDir into destDir, replacing files already there when
    /// overwrite is set (otherwise they are kept).
    /// </summary>
    public static void StartUnZips(string zipDir, string destDir, bool overwrite)
    {
        // Update needs a live instance to extract anything.
        if (!HasInstance)
        {
            CreateInstance();
        }
        CloseZip();
        s_archives.Clear();
        isDone = false;
        isError = false;
        message = string.Empty;
        loadedSize = 0;
        totalSize = 0;
        s_destDir = destDir;
        s_overwrite = overwrite;

        // This pass opens every archive before anything is extracted, so one missing or unreadable
        // archive fails the whole batch with nothing written.
        foreach (RequestFileInfo fileinfo in s_files)
        {
            if (fileinfo == null)
            {
                Fail("a patch is missing from the patch list");
                return;
            }
            string path = Path.Combine(zipDir, fileinfo.name);
            try
            {
                using (ZipFile zip = new ZipFile(path))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        // Entries of unknown size report -1 and are left out of totalSize.
                        if (entry.IsFile && entry.Size > 0)
                        {
                            totalSize += entry.Size;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Fail(fileinfo.name + ": " + e.Message);
                return;
            }
            s_archives.Enqueue(path);
        }
        // A later StartUnZips with no new Enqueue calls finds no archives and sets isDone on the
        // next frame.
        s_files.Clear();
        Directory.CreateDirectory(destDir);
        s_running = true;
    }

    static void Fail(string reason)
    {
        DebugLogger.LogError("[ZipAssetManager]: " + reason);
        CloseZip();
        s_archives.Clear();
        s_files.Clear();
        message = reason;
        isError = true;
        s_running = false;
    }

    static void CloseZip()
    {
        if (s_zip != null)
        {
            s_zip.Close();
            s_zip = null;
        }
    }

    void Update()
    {
        if (!s_running)
        {
            return;
        }
        try
        {
            // Each frame does one step: it opens the next archive, closes a finished one, or
            // extracts one entry. An archive with no entries still costs a frame.
            if (s_zip == null)
            {
                if (s_archives.Count == 0)
                {
                    s_running = false;
                    isDone = true;
                    return;
                }
                s_zip = new ZipFile(s_archives.Dequeue());
                s_entryIndex = 0;
            }
            if (s_entryIndex >= s_zip.Count)
            {
                CloseZip();
                return;
            }
            ZipEntry entry = s_zip[s_entryIndex++];
            message = entry.Name;
            Extract(s_zip, entry);
        }
        catch (Exception e)
        {
            // Files extracted before the failure stay in destDir.
            Fail(e.Message);
        }
    }

    static void Extract(ZipFile zip, ZipEntry entry)
    {
        string target = Path.Combine(s_destDir, entry.Name);
        if (entry.IsDirectory)
        {
            Directory.CreateDirectory(target);
            return;
        }
        if (!entry.IsFile)
        {
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        // A kept file still counts toward loadedSize, so the progress can reach totalSize.
        if (File.Exists(target) && !s_overwrite)
        {
            loadedSize += Math.Max(0L, entry.Size);
            return;
        }
        using (Stream input = zip.GetInputStream(entry))
        using (FileStream output = File.Create(target))
        {
            input.CopyTo(output);
        }
        loadedSize += Math.Max(0L, entry.Size);
    }
}
