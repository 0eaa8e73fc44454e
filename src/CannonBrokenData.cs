/// <summary>
/// One-byte payload that carries only place.
/// </summary>
public class CannonBrokenData
{
    public byte place;
}
