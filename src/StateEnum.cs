/// <summary>
/// 全局状态
/// </summary>
public enum StateEnum : int
{
    /// <summary>
    /// 无状态
    /// </summary>
    NONE = 0,

    /// <summary>
    /// 版本检查
    /// </summary>
    VERSION,

    /// <summary>
    /// 国服检查
    /// </summary>
    ACTIVITY,

    /// <summary>
    /// 配置加载
    /// </summary>
    CFGLOAD,

    /// <summary>
    /// 服务器列表
    /// </summary>
    SERVER,

    /// <summary>
    /// 登录
    /// </summary>
    LOGIN,

    /// <summary>
    /// 进入主界面
    /// </summary>
    WORLD,

    /// <summary>
    /// 战斗
    /// </summary>
    FIGHT,

    /// <summary>
    /// 测试
    /// </summary>
    TEST,
}
