using System.IO;
using UnityEngine;

/// <summary>
/// Paths of the resource update.
/// </summary>
public static class Utility
{
    /// <summary>
    /// Name of the folder under persistentDataPath that update patches unzip into and that
    /// AssetLoadManager reads bundles from before the streaming assets.
    /// </summary>
    public const string PlatformName = "Android";

    public static string persistentDataPath
    {
        get { return Application.persistentDataPath; }
    }

    /// <summary>
    /// The streaming assets folder as a URL for UnityWebRequest (file://).
    /// </summary>
    public static string streamingAsset
    {
        get { return "file://" + Application.streamingAssetsPath; }
    }

    /// <summary>
    /// Target folder of WebRequestManager's file downloads.
    /// </summary>
    public static string downloadDir
    {
        get { return Path.Combine(Application.persistentDataPath, "download"); }
    }

    /// <summary>
    /// Deletes everything inside dir and keeps dir itself, so files can be written there at once.
    /// A missing dir is fine.
    /// </summary>
    public static void DeleteDir(string dir)
    {
        if (!Directory.Exists(dir))
        {
            return;
        }
        foreach (string file in Directory.GetFiles(dir))
        {
            File.Delete(file);
        }
        foreach (string sub in Directory.GetDirectories(dir))
        {
            Directory.Delete(sub, true);
        }
    }
}
