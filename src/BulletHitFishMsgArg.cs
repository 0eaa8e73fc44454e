/*
 * Payload classes for a bullet hitting a fish and for property and prop changes. The byte codec
 * reads each field in order. Each List field is a 2-byte count followed by its elements: 12 bytes
 * per propertys entry and 8 bytes per propInfos entry. The three Object fields at the end of
 * BulletHitFishData take no bytes and decode as null.
 */
using System;
using System.Collections.Generic;
using XLua;

/// <summary>
/// The XLua attribute exposes the class to Lua code.
/// </summary>
[LuaCallCSharp(GenFlag.No)]
public class propInfos
{
    public Int32 propId;
    public Int32 propNum;
}
[LuaCallCSharp(GenFlag.No)]
public class propertys
{ 
    public Int32 propertyType;
    public Int32 changeValue;
    public Int32 value;
}


[LuaCallCSharp(GenFlag.No)]
public class PropertyChangeData
{
    public List<propertys> propertys; // propertys
    public List<propInfos> propInfos; // propInfos
}

public class props
{
    public Int32 propId;
}

public class BulletHitFishData
{
    public byte place;
    public Int32 fishId;
    public Int32 fishOrder;
    public Int32 level;
    public Int32 gainCoins;
    public byte isCaught;
    public Int32 coins;
    public Int32 jewels;
    public List<props> props; // props
    public Int32 crystalAdd;
    public Int32 crystalTotal;
    public Int32 shots;
    public Int32 score;
    /// <summary>
    /// Like any string field, stone arrives as a 2-byte length followed by one big-endian UTF-16
    /// unit per character.
    /// </summary>
    public string stone;
    public Int32 stoneID;
    public Int32 stoneNum;
    public Int32 stoneScore;
    public Int32 stoneScoreAdd;
    public Int32 tortoiseScore;
    public Int32 crystalScore;
    public Int32 crystalScoreAdd;
    public Object fish;
    public Object battery;
    public Object position;
}
