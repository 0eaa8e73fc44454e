/*
 * Five-byte payload: a 1-byte place, then a 4-byte Int32 level.
 */
using System;

public class CannonLevelData
{    
    public byte place;
    public Int32 level;
}
