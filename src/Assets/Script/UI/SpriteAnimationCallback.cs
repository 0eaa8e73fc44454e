namespace Assets.Script.UI
{
    /// <summary>
    /// 播放完毕回调
    /// </summary>
    public delegate void SpriteAnimationCallback();
}
