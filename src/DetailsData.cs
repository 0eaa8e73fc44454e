/// <summary>
/// Public fields for one award detail, plus a separate theme award count and type.
/// </summary>
public class DetailsData
{
    public int awardNum;
    public int awardSource;
    public int awardType;
    public string showIcons;
    public int themeAwardNum;
    public int themeAwardType;
}
