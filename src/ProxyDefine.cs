/// <summary>
/// sdk与服务器通信协议
/// </summary>

public enum ProxyDefine
{
    /// <summary>
    /// Every value is explicit, so adding or reordering members never shifts existing codes.
    /// </summary>
    GET_DEVICE_INFO = 1, // 获取企业id
    SHARE = 2, // 分享
    SHOW_REWARD_AD = 3,
    ON_LOGIN = 5, // 登录
    UPDATE = 6, // 更新
    BIND_WECHAT = 7, //微信绑定
    CHECK_PERMISSION = 8, // 检查权限
    RES_SEND_REGISIT_CODE = 10001,  // 注册验证码
    RES_REGISIT = 10002,  // 注册
    RES_VISITOR_LOGIN = 10003,  // 游客登录
    RES_PHONE_LOGIN = 10006,  // 手机号登录
    RES_LOG_OUT = 100013,  //  账户退出
    RES_PAY = 100014,  //  充值
    APPLE_PAY_RES = 100022,  // ios 充值功能
    KICKOUT = 996, //踢人
    RES_COPYTEXT = 997,  // 复制文本到剪切版
    RES_GET_DEVICE = 998,  // 设备信息


}
