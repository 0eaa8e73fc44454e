/*
 * Reward notice: a counted list of 9-byte FortunateInfo entries, each a place byte and two Int32
 * fields.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 热带鱼奖励通知
/// </summary>
public class FortunateInfo
{
    public byte place;
    public Int32 userId;
    public Int32 gainPearl;
}
public class FortunateData
{
    public List<FortunateInfo> infos;
}
