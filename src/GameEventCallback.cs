using XLua;

/// <summary>
/// 游戏事件回调委托
/// </summary>
/// <param name="eventType">事件类型</param>
/// <param name="args">参数</param>
[CSharpCallLua]
public delegate void GameEventCallback(GameEventTypes eventType, object[] args);
