/*
 * Hit result payload: a 1-byte place, two 4-byte Int32 fields, then fishIds as a length-prefixed
 * string.
 */
using System;

public class BombBulletHitFishData
{    
    public byte place;
    public Int32 gainCoins;
    public Int32 coins;
    public string fishIds;
}
