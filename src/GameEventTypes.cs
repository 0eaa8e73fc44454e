using XLua;

/// <summary>
/// 游戏事件类型
/// </summary>
[LuaCallCSharp(GenFlag.No)]
public enum GameEventTypes
{
    #region game message

    /// <summary>
    /// None is 0, the default for an unassigned GameEventTypes field or array element.
    /// </summary>
    None = 0,

    #region 渔场消息
    /// <summary>
    /// Codes here are explicit and sparse. Keep each number unchanged and distinct from every other
    /// member, since C# accepts duplicate enum values without error.
    /// </summary>
    EnterRoomMsg = 1,	//进入房间
    ErrorCodeMsg = 2,	//收到协议错误
    RefreshFishMsg = 3,	//刷新场上所有鱼
    ChangeRoomMsg = 4,	//切换房间
    CannonFireMsg = 5,	//炮台开火
    BulletHitFishMsg = 6,	//子弹击中鱼，打死鱼
    PingMsg = 7, //网络延迟
    CannonLevelMsg = 8,//炮座等级变化消息
    PropertyChangeMsg = 9,//通知属性变化
    CannonPropMsg = 10,//炮弹道具变化消息
    PropsChangeMsg = 11,//物品背包变化消息（非游戏内道具）
    CannonLocateMsg = 12,//定位炮座位置消息
    ExitRoomMsg = 14,	//退出房间
    CannonBrokenMsg = 15,//炮台故障
    CannonSkinMsg = 16,//皮肤切换
    WarheadUseMsg = 20,//弹头使用结果
    DrillCannonDropMsg = 37,//钻头炮出现
    DrillBulletHitFishMsg = 38, //钻头炮子弹击到鱼
    DrillCannonFireMsg = 39,//钻头炮开火反馈
    DiceGuessMsg = 41, //猜骰子反馈
    DiceAwardMsg = 42, //骰子开奖通知
    FortunateMsg = 46, // 鱼击中拉奖反馈
    PearlExchangeMsg = 47, //珍珠兑换反馈
    MermaidAwardMsg = 48, //美人鱼中彩金通知
    CannonUpgradeMsg = 49, //炮台升级
    BombCannonDropMsg = 50,	//炸弹炮掉落
    BombCannonFireMsg = 51,	//炸弹炮开火
    BombBulletHitFishMsg = 52,	//炸弹炮子弹命中鱼
    BombTimeoutMsg = 54,	//玩战士（炸弹炮）失败退出通知
    #endregion

    #region 网络消息
    EngineConnectedToServer = 111,
    breakoff = 112,
    EngineConnectServerFailed = 113,
    LoginResult = 114,
    CreateResult = 115,
    ReConnect = 116,
    #endregion

    #region 游戏脚本事件
    /// <summary>
    /// Script events use 151–159, below the 200 floor of the custom events.
    /// </summary>
    ExitScene = 151,	//当前进入游戏的游戏场景被退出（切换游戏）
    EnterScene = 152,  //场景加载完毕并切换
    EntityCreated = 153, //entity创建完成
    EntityDestroy = 154, //entity销毁
    UIOpen = 155, //ui打开
    UIClose = 156, //ui关闭
    GetEvent = 157, //收到名为“GetEvent”的Lua事件
    GetMessage = 158, //收到供Lua层传给LuaPlayer的数据
    GetPhoto = 159, //要将GetPhoto的结果传给LuaPlayer
    #endregion
    #endregion

    #region 游戏自定义事件

    // 此枚举类型必须从200开始，200以内的用于占位。
    CustomEventStart = 200,

    /// <summary>
    /// 刮完卡。
    /// </summary>
    EVENT_GUAKA_FINISH = 201,


    /// <summary>
    /// 收到牌
    /// </summary>
    EVENT_RECEIVE_CARD = 202,

    /// <summary>
    /// 通知所有登录界面弹窗关闭
    /// </summary>
    EVENT_LOGIN_POPUP_ALL_CLOSE = 203,

    /// <summary>
    /// 请求显示登陆界面
    /// </summary>
    show_login_pop = 204,
    /// <summary>
    /// From here values are implicit and count on from show_login_pop = 204: fish_caught is 205 and
    /// EVENT_BIND_WECHAT is 224. Inserting a member renumbers all that follow.
    /// </summary>
    fish_caught,
    EVENT_REFRESH_ACCOUNT,              //账户信息更改
    EVENT_REFRESH_WQUIPMENT,            //武器信息更改
    EVENT_USERINFO_CHANGE,              //用户信息变化
    EVENT_COINS_CHANGE,                 //金币更改
    EVENT_JEWELS_CHANGE,                //钻石更改
    EVENT_REFRESH_BATTERY,             //电量信息更改
    EVENT_VIPLEVEL_CHANGE,              //会员等级变化
    EVENT_CANNONLEVEL_CHANGE,           //炮座等级变化
    EVENT_CANNON_UPGRADE,               //炮台升级
    EVENT_PEARLS_CHANGE,                //珍珠更改
    EVENT_PROPS_CHANGE,                 //道具更改
    EVENT_USER_LOGOUT,                  //账户退出
    EVENT_PHONECHARGE_CHANGE,           //话费红包更改
    signin,                            //签到
    EVENT_REFRESH_POKER_NUMBER,         //刷新扑克牌
    EVENT_REFRESH_ONE_POKER,
    refreshContent,                   //刷新活动面板
    refreshTask,                     //刷新任务面板
    /// <summary>
    /// The implicit run must stay below 300, or a later member takes the same value as
    /// ON_BEAT_HTTP_RECEIVED.
    /// </summary>
    EVENT_BIND_WECHAT, //绑定微信账户


    #endregion

    #region 游戏自定义事件 - HTTP驱动相关
    // http driver 发出来的消息
    ON_BEAT_HTTP_RECEIVED = 300,

    /// <summary>
    /// LUA通知
    /// </summary>
    lua1 = 301,

    /// <summary>
    /// LUA通知
    /// </summary>
    lua2 = 302,

    /// <summary>
    /// LUA通知
    /// </summary>
    lua3 = 303,

    /// <summary>
    /// LUA通知
    /// </summary>
    lua4 = 304,

    /// <summary>
    /// LUA通知
    /// </summary>
    lua5 = 305,

    /// <summary>
    /// LUA通知
    /// </summary>
    lua6 = 306,

    /// <summary>
    /// LUA通知
    /// </summary>
    lua7 = 307,

    /// <summary>
    /// LUA通知
    /// </summary>
    lua8 = 308,

    /// <summary>
    /// 换订单号广播
    /// </summary>
    lua9 = 309,
    #endregion

}
