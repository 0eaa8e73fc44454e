/*
 * Twenty-one-byte payload: a 1-byte place and five 4-byte Int32 fields.
 */
using System;

/// <summary>
/// 击中人鱼射击者
/// </summary>
public class MermaidAwardData
{
    public byte place;
    public Int32 imageNum;
    public Int32 gainCoins;
    public Int32 poolRate;
    public Int32 awardRate;
    public Int32 coins;
}
