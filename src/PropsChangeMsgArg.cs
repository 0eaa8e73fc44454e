/*
 * Prop change payload: a counted list of 8-byte changeProp entries; an empty list arrives as null.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 返回变化的道具
/// </summary>
public class changeProp
{    
    public Int32 propId;
    public Int32 propNum;
}

public class PropsChangeData
{
    public List<changeProp> props; // props
}
