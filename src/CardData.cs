/*
 * Holds card settings in public fields; nothing ties haveEggAward to whether eggAward is set.
 */
using System.Collections.Generic;

public class CardData
{
    public List<CardTypes> cardTypeList;
    public int openDiff;
    public int defaultCardType;
    public bool haveEggAward;
    public EggAwardData eggAward;
}
