/// <summary>
/// Plain record of a prop's id, count, effect type, min, max, rate and value.
/// </summary>
public class PropInfos
{
    public int effectType;
    public int max;
    public int min;
    public int propId;
    public int propNum;
    public float rate;
    public float value;
}
