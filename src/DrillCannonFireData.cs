/*
 * Thirteen-byte payload: the Int32 overTime, a 1-byte place, then an 8-byte double rotation.
 */
using System;

public class DrillCannonFireData
{
    public Int32 overTime;
    public byte place;
    public double rotation;
}
