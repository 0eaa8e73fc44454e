/*
 * Plain containers: Awards pairs an award count with a type, and CardInfoData holds integer card
 * fields plus a DetailsData list.
 */
using System.Collections.Generic;

public class Awards
{
    public int awardNum;
    public int awardType;
}

public class CardInfoData
{
    public int canDouble;
    public int cardType;
    public List<DetailsData> details;
    public int lockState;
    public int logId;
}
