/*
 * Nine-byte payload: a 1-byte place followed by two 4-byte Int32 fields.
 */
using System;

public class CannonPropData
{ 
    public byte place;
    public Int32 propId;
    public Int32 propTime;
}
