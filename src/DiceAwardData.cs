/*
 * Thirteen-byte payload: two Int32 fields, a 1-byte place, then the Int32 userId.
 */
using System;

/// <summary>
/// 一局中玩家竞猜的结果
/// </summary>
public class DiceAwardData
{
    public Int32 gainCoins;
    public Int32 coins;
    public byte place;
    public Int32 userId;
}
