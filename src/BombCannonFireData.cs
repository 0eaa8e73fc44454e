/*
 * Nine-byte payload: a 1-byte place, then the 4-byte Int32 fields x and y.
 */
using System;

public class BombCannonFireData
{
    public byte place;
    public Int32 x;
    public Int32 y;
}
