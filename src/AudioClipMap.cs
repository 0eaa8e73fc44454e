using UnityEngine;

/// <summary>
/// 音效
/// </summary>
public class AudioClipMap
{
    /// <summary>
    /// A const value is copied into calling code when it is compiled.
    /// </summary>
    public const string Coin = "audio-coin";
}
