/*
 * Seventeen bytes on the wire; the Object fields fish and battery take no bytes and decode as
 * null.
 */
using System;

/// <summary>
/// 钻头正在投放
/// </summary>
public class DrillCannonDropData
{
    public Int32 overTime;
    public Int32 drillId;
    public byte place;
    public Int32 fishId;
    public Int32 fishOrder;
    public Object fish;
    public Object battery;
}
