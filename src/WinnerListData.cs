/// <summary>
/// One winner entry: award, date, headImg and nk strings plus an integer type.
/// </summary>
public class WinnerListData
{
    public string award;
    public string date;
    public string headImg;
    public string nk;
    public int type;
}
