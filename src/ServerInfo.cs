using UnityEngine;

/// <summary>
/// Every bool flag defaults to false when unset, so such a server reads as closed and not under
/// review.
/// </summary>
public class ServerInfo
{
    /// <summary>
    /// 服务器ID
    /// </summary>
    public int sid;

    /// <summary>
    /// 服务器展示名字
    /// </summary>
    public string sname;

    /// <summary>
    /// 访问IP
    /// </summary>
    public string s_ip;

    /// <summary>
    /// 端口
    /// </summary>
    public int s_port;

    /// <summary>
    /// 排序id
    /// </summary>
    public int idx;

    /// <summary>
    /// 服务器开启状态
    /// </summary>
    public bool open_status;

    /// <summary>
    /// 服务器热门状态
    /// </summary>
    public bool is_hot;

    /// <summary>
    /// 服务器是否新服
    /// </summary>
    public bool is_new;

    /// <summary>
    /// 是否推荐
    /// </summary>
    public bool is_rec;

    /// <summary>
    /// 是否审核服
    /// </summary>
    public bool is_review;

    public string nation;
}
