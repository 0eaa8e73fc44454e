using System;

/// <summary>
/// 一局中玩家竞猜的结果
/// </summary>
public class DiceGuessData
{
    /// <summary>
    /// The body is a single 4-byte Int32.
    /// </summary>
    public Int32 coins;
}
