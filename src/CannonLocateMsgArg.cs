/*
 * A 1-byte place, then a counted list of 8-byte targets.
 */
using System;
using System.Collections.Generic;

public class CannonLocateTarget
{
    public Int32 fishId;
    public Int32 fishOrder;
}

public class CannonLocateData
{
    public byte place;
    public List<CannonLocateTarget> targets;
}
