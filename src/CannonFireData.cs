/// <summary>
/// Nine-byte payload: a 1-byte place, then rotation as an 8-byte big-endian double.
/// </summary>
public class CannonFireData
{
    public byte place;
    public double rotation;
}
