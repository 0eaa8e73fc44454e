using UnityEngine;

/// <summary>
/// 层级枚举，对应Prefab setup tools中增加的层级
/// </summary>
public enum LayerEnum
{
    /// <summary>
    /// 登陆队列面板层级
    /// </summary>
    Loading = 0,

    /// <summary>
    /// 消息条层级
    /// </summary>
    MessageLablel = 2,

    /// <summary>
    /// 新手指引引导层级
    /// </summary>
    Guide = 4,

    /// <summary>
    /// 窗口面板层级
    /// </summary>
    Popup = 5,

    /// <summary>
    /// 财富信息层级
    /// </summary>
    AccountInfo = 6,
}
