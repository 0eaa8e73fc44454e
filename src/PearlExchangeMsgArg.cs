/*
 * Pearl exchange payload: a 1-byte place, then a counted list of 12-byte PearlCount entries.
 */
using System;
using System.Collections.Generic;

public class PearlCount
{
    public Int32 propId;
    public Int32 addCount;
    public Int32 propCount;
}

public class PearlExchangeData
{
    public byte place;
    public List<PearlCount> count;
}
