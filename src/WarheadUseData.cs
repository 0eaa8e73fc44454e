/*
 * A place byte, then five big-endian Int32 fields, for 21 bytes in total.
 */
using System;


public class WarheadUseData
{
    public byte place;
    public Int32 propId;
    public Int32 fishId;
    public Int32 fishOrder;
    public Int32 gainCoins;
    public Int32 coins;
}
