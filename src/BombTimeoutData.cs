/// <summary>
/// Two-byte payload: type and then place, one byte each.
/// </summary>
public class BombTimeoutData
{    
    public byte type;
    public byte place;
}
