/// <summary>
/// Wraps a single integer timer field, which is zero until it is set.
/// </summary>
public class extraData
{
    public int timer;
}
