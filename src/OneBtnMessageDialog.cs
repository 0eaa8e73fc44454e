/*
 * Single-button dialog driven by an AlertVO. A RankMeData payload shows the daily rank reward
 * layout and logs an event. Any other payload shows the content under a generic title. The button
 * runs ConfirmAction.
 */
using DG.Tweening;
using FairyGUI;
using UnityEngine;

/// <summary>
/// 弹窗提示的功能定义
/// </summary>
class OneBtnMessageDialog : GUIBase
{
    private GTextField messageLabel;
    private GTextField title;

    private GButton closeBtn;



    private GButton RButton;


    protected override void OnCreate()
    {
        // Keeps x and y and sets the display object's z to -120.
        displayObject.gameObject.transform.localPosition = new Vector3(displayObject.gameObject.transform.localPosition.x, displayObject.gameObject.transform.localPosition.y, -120);
        sortingOrder = int.MaxValue;
        messageLabel = this.FindChildren<GTextField>("messageLabel");

        RButton = this.FindChildren<GButton>("button");
        title = this.FindChildren<GTextField>("title");
    }

    protected override void OnShown()
    {
        var vo = (AlertVO)data;
        // Drops click handlers left from an earlier showing.
        RButton.OnClick.Clear();
        SetEventListener(RButton, EventListenerType.onClick, (EventContext c) =>
        {
            if (vo.data is RankMeData)
            {
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000247");
            }
            // Runs for every payload; RankMeData only adds a tracking event first.
            vo.ConfirmAction();
        });
        if (vo.data is RankMeData)
        {
            title.text = "每日榜领取";
            var rankme = vo.data as RankMeData;       //需要弹出的文案                                   
            this.FindChildren<GObject>("paihang").visible = true;                  //排行榜文案
            this.FindChildren<GTextField>("messageLabel1").text = rankme.index.ToString();     //获得名次
            this.FindChildren<GTextField>("awardcount").text = "+" + rankme.awardName;
            // Award type 16 uses the gold images; every other type uses the quan and qianda
            // images.
            this.FindChildren<GLoader>("icon").url = rankme.awardType == 16 ? "ui://Common/gold" : "ui://Common/quan";
            this.FindChildren<GLoader>("award").url = rankme.awardType == 16 ? "ui://Common/jinda" : "ui://Common/qianda";
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000246");
            
        }
        else
        {
            title.text = "提示";
            this.FindChildren<GObject>("paihang").visible = false;
            messageLabel.text = vo.content;
        }



        // Set on every showing, after both layouts.
        RButton.text = vo.confirmButtonContent;
    }

    protected override void OnClose()
    {
        data = null;
    }
}
