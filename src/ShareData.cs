/// <summary>
/// sharePlat and shareContentType are plain ints, so any number is accepted here.
/// </summary>
public class ShareData
{
    /// <summary>
    /// 分享平台
    /// </summary>
    public int sharePlat;
    /// <summary>
    /// 分享内容类型
    /// </summary>
    public int shareContentType;
    /// <summary>
    /// 分享内容图标
    /// </summary>
    public string iconUrl;
    /// <summary>
    /// 分享地址
    /// </summary>
    public string contentUrl;
    /// <summary>
    /// 分享标题
    /// </summary>
    public string title;
    /// <summary>
    /// 分享描述
    /// </summary>
    public string description;
}
