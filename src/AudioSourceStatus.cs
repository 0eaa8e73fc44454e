/// <summary>
/// 代码移自Pf.AudioSourceStatus，请修改时注意是否对Pf.*也修改的必要性
/// </summary>
public enum AudioSourceStatus
{
    /// <summary>
    /// Values are implicit from 0, so reordering changes PLAYING, PAUSE and STOP.
    /// </summary>
    PLAYING,
    PAUSE,
    STOP
}
