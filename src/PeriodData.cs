/*
 * Holds two PeriodInfoData lists, opened and current; either is null until assigned.
 */
using System.Collections.Generic;

public class PeriodData
{
    public List<PeriodInfoData> opened;
    public List<PeriodInfoData> current;
}
