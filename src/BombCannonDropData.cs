/*
 * Seventeen-byte payload made of four 4-byte Int32 fields and a 1-byte place.
 */
using System;

public class BombCannonDropData
{
    public Int32 overTime;
    public Int32 bombId;
    public byte place;
    public Int32 fishId;
    public Int32 fishOrder;    
}
