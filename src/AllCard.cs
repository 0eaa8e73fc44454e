/*
 * Shows a popup listing every card tier from the CardData passed in as the view's data. OnCreate
 * fills an outer list of three rows in reverse order of cardTypeList, and each row sets up its
 * inner list of themes once, with a renderer chosen by card type. Clicking a theme asks the
 * HomeLayer view to jump to that tier and theme, logs a tracking event and destroys the popup. The
 * close button logs its own event and also destroys the popup.
 */
using FairyGUI;
using GameSystem;
using System.Collections.Generic;
using UnityEngine;


/**
 * Description: 所有卡详情(留存弹窗)
*/
public class AllCard : GUIBase
{
    private GButton close;
    private GList playlist;

    /// <summary>
    /// Set from data in OnCreate; the renderers index cardTypeList at 0, 1 and 2, so the list needs
    /// at least three entries.
    /// </summary>
    private CardData cardData ; 

    protected override void OnCreate()
    {
        // Sorts above views with lower orders; LoadingLayer and the message dialogs use
        // int.MaxValue and stay above it.
        sortingOrder = int.MaxValue - 5;
        cardData = data as CardData;
        close = this.FindChildren<GButton>("close");
        SetEventListener(close, EventListenerType.onClick, onClick);
        playlist = this.FindChildren<GList>("playlist");
        playlist.itemRenderer = playRender;
        playlist.numItems = 3;
    }
    private void onClick(EventContext context)
    {
        GButton item = context.sender as GButton;
        if (item == close)
        {
            GUIManager.Destroy(this);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000275");
        }
    }
    private void playRender(int index, GObject item)
    {
        GComponent wrapper = item.asCom;
        // Rows are reversed: row 0 shows cardTypeList[2] and row 2 shows cardTypeList[0].
        CardTypes ct =  this.cardData.cardTypeList[2-index];
        // onItemClick reads this name back through the inner list's parent to learn which card
        // type was clicked.
        item.name = ct.cardType.ToString();
        wrapper.GetChild("nofree").visible = ct.consume != 0;
        wrapper.GetChild("free").visible =  ct.consume==0;
        wrapper.GetChild("cost").asTextField.text = NumberUtils.getRealGold(ct.consume);
        // Only the first max award is shown: type 16 gets the gold icon and getRealGold text, and
        // any other type gets the quan icon with the amount divided by 100, so 250 shows 2.5元.
        wrapper.GetChild("get").asLoader.url = ct.maxAwards[0].awardType == 16 ? "ui://Common/gold" : "ui://Common/quan";
        wrapper.GetChild("money").asTextField.text = ct.maxAwards[0].awardType == 16 ? NumberUtils.getRealGold(ct.maxAwards[0].awardNum) : (ct.maxAwards[0].awardNum / 100d) + "元";

        GList list = wrapper.GetChild("list").asList;
        // The inner list is set up only while it has no items, so later renders of the row reuse
        // its renderer and click handler.
        if (list.numItems == 0)
        {
            // cardType 1 and 2 have their own renderers, and any other value falls to gaojiRender.
            if (ct.cardType == 1)
                list.itemRenderer = chujiRender;
            else if (ct.cardType == 2)
                list.itemRenderer = zhongjiRender;
            else
                list.itemRenderer = gaojiRender;
            list.onClickItem.Add(onItemClick);
            list.numItems = ct.themeCodes.Count;
        }
        
    }
    /// <summary>
    /// Renders one theme of cardTypeList[0]; the item name is set to the theme code so onItemClick
    /// can pass it to HomeLayer.
    /// </summary>
    private void chujiRender(int index, GObject item)
    {
        GComponent wrapper = item.asCom;
        string zhuti = cardData.cardTypeList[0].themeCodes[index];
        item.name = zhuti;
        int consume = cardData.cardTypeList[0].consume;
        wrapper.GetChild("noFree").visible = consume != 0;
        wrapper.GetChild("free").visible =  consume==0;
        wrapper.GetChild("cost").asTextField.text = NumberUtils.getRealGold(consume);
        List<Awards> awards = cardData.cardTypeList[0].maxAwards;
        wrapper.GetChild("awardtype").asLoader.url = GetRealImage(awards[0].awardType);
        wrapper.GetChild("prize").asTextField.text = GetRealCount(awards[0].awardType, awards[0].awardNum);
        string[] icons = cardData.cardTypeList[0].cardInfo.details[0].showIcons.Split(';')[1].Split('#');
        wrapper.GetChild("award").asLoader.url = "ui://HomeLayer/" + zhuti + icons[1];
        // This controller and the one inside the zhezhaobtn button both switch to a page named
        // after the theme code.
        wrapper.GetController("zhuti").SetSelectedPage(zhuti);
        GButton zhedie = wrapper.GetChild("zhezhaobtn").asButton;
        GObject help = zhedie.GetChild("help");
        help.visible = true;
        zhedie.GetController("zhuti").SetSelectedPage(zhuti);
    }
    private void zhongjiRender(int index, GObject item)
    {
        GComponent wrapper = item.asCom;
        string zhuti = cardData.cardTypeList[1].themeCodes[index];
        item.name = zhuti;
        int consume = cardData.cardTypeList[1].consume;
        wrapper.GetChild("noFree").visible = consume != 0;
        wrapper.GetChild("free").visible =  consume==0;
        wrapper.GetChild("cost").asTextField.text = NumberUtils.getRealGold(consume);
        List<Awards> awards = cardData.cardTypeList[1].maxAwards;
        wrapper.GetChild("awardtype").asLoader.url = GetRealImage(awards[0].awardType);
        wrapper.GetChild("prize").asTextField.text = GetRealCount(awards[0].awardType, awards[0].awardNum);
        wrapper.GetController("zhuti").SetSelectedPage(zhuti);
        GButton zhedie = wrapper.GetChild("zhezhaobtn").asButton;
        GObject help = zhedie.GetChild("help");
        help.visible = true;
        zhedie.GetController("zhuti").SetSelectedPage(zhuti);
    }
    private void gaojiRender(int index, GObject item)
    {
        GComponent wrapper = item.asCom;
        string zhuti = cardData.cardTypeList[2].themeCodes[index];
        item.name = zhuti;
        int consume = cardData.cardTypeList[2].consume;
        
        wrapper.GetChild("noFree").visible = consume!=0;
        wrapper.GetChild("free").visible =  consume==0;
        wrapper.GetChild("cost").asTextField.text = NumberUtils.getRealGold(consume);
        List<Awards> awards = cardData.cardTypeList[2].maxAwards;
        wrapper.GetChild("awardtype").asLoader.url = GetRealImage(awards[0].awardType);
        wrapper.GetChild("prize").asTextField.text = GetRealCount(awards[0].awardType,awards[0].awardNum);
        wrapper.GetController("zhuti").SetSelectedPage(zhuti);
        GButton zhedie = wrapper.GetChild("zhezhaobtn").asButton;
        GObject help = zhedie.GetChild("help");
        help.visible = true;
        zhedie.GetController("zhuti").SetSelectedPage(zhuti);
    }
    private void onItemClick(EventContext context)
    {
        // data is the clicked theme item and sender is the inner list, whose parent is the outer
        // row named after the card type.
        GComponent themeItem = context.data as GComponent;
        GComponent list = context.sender as GComponent;
        
        HomeLayer homeLayer = GUIManager.GetView<HomeLayer>("HomeLayer");
        if (homeLayer != null)
        {
            int cardType = GameConvert.IntConvert(list.parent.name) ;
            string theme = themeItem.name;
            homeLayer.Jump(cardType, theme);
            if (cardType == 1)
            {
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000276", new
                {
                    zhuti = theme
                });
            }
            else if (cardType == 2)
            {
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000277", new
                {
                    zhuti = theme
                });
            }
            else
            {
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000278", new
                {
                    zhuti = theme
                });
            }
        }
        // Runs whether or not HomeLayer was found, so any theme click closes the popup.
        GUIManager.Destroy(this);
    }

    private string GetRealImage(int type)
    {
        if (type == 16)
        {
            return "ui://Common/gold";
        }
        else if (type == 17)
        {
            return "ui://Common/quan";
        }
        return "ui://Common/" + type;
    }
    /// <summary>
    /// Matches GetRealImage: type 16 goes through getRealGold, 17 gives count/100 with 元 (150 gives
    /// 1.5元), and other types give the raw count with 张.
    /// </summary>
    private string GetRealCount(int type,int count)
    {
        if (type == 16)
        {
            return NumberUtils.getRealGold(count);
        }
        else if(type==17)
        {
            return (count/100d)+"元";
        }
        return count+"张";
    }
    
}
