/*
 * Three-byte payload: a 1-byte place and a 2-byte Int16 skinId.
 */
using System;

public class CannonSkinData
{
    public byte place;
    public Int16 skinId;
}
