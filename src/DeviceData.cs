/// <summary>
/// Pairs an integer type with a request token string, with no logic or validation.
/// </summary>
public class DeviceData
{
    public int type;
    public string requestToken;
}
