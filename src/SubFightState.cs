/// <summary>
/// Values are implicit from 0, so SubFightStateStory is the default.
/// </summary>
public enum SubFightState
{
	SubFightStateStory,		// 剧情
	SubFightStateNPCCreate,	// 刷新波次
	SubFightStateHeroBorn,	// 主角出生
	SubFightStateNormalFight,// 非boss波次
	SubFightStateSpecialFight,// boss波次
	SubFightStateGameOver,	// 巡处结束
	SubFightStateReBorn		// 重生
}
