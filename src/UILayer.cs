/// <summary>
/// UI的层级
/// </summary>
public enum UILayer
{
    fish,
    Net = 5,
    net = 50,
    /// <summary>
    /// fish is 0, Net 5 and net 50, so max evaluates to 51.
    /// </summary>
    max = net + fish + 1,
}
