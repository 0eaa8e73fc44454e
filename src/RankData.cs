/*
 * Holds rank results: one RankMeData for rankMe plus a scoreRanks list of the same type.
 */
using System.Collections.Generic;

public class RankData
{
    public int time;
    public string rankDate;
    public RankMeData rankMe;
    public List<RankMeData> scoreRanks;
}
