/// <summary>
/// Steps of the resource update (GameUpdaterManager). None, the default, means waiting.
/// </summary>
public enum UpdaterState
{
    None = 0,
    LocalChecking,
    RemoteChecking,
    LoadServerList,
    LoadPatches,
    ResReady,
    DownLoading,
    DownLoadPause,
    DownEnded,
    UnPacking,
    UnPackEnded,
    Complete,
    Error,
}
