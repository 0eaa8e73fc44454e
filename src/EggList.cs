/*
 * Shows egg time slots fetched from the server, each row holding five eggs, and counts down for
 * the first unfinished slot. OnCreate wires the back and rule buttons, makes the list virtual and
 * requests the data. A successful response replaces listData, restarts a one-second repeat timer
 * and sets numItems, which renders the rows. When the countdown drops below zero the timer is
 * removed and the data is fetched again. OnDestroy removes the same named timer.
 */
using FairyGUI;
using GUIRes.RankResList;
using Newtonsoft.Json;
using System.Collections.Generic;


public class EggList : GUIBase
{
    GButton backBtn;
    GButton ruleBtn;

    GList eggList;

    /// <summary>
    /// Rows in display order; ItemRender reads details[0] to details[4] of each entry.
    /// </summary>
    List<EggListData> listData;

    /// <summary>
    /// Whole seconds left for the first unfinished slot; UpdateCountdown decrements it.
    /// </summary>
    int countdown;
    GTextField countdownText;
    protected override void OnCreate()
    {
        sortingOrder = int.MaxValue - 5;
        backBtn = FindChildren("backBtn").asButton;
        ruleBtn = FindChildren("ruleBtn").asButton;
        backBtn.OnClick.Add(() => {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000298");
            GUIManager.Destroy(this);
        });
        ruleBtn.OnClick.Add(() => {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000299");
            GUIManager.Open("EggList", "EggRule");
        });

        eggList = FindChildren("eggList").asList;
        // Only visible rows are rendered, and items are reused, so ItemRender runs again as rows
        // scroll into view.
        eggList.SetVirtual();
        eggList.itemRenderer = ItemRender;
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000297");
        GetEggListData();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("egglist_countdown");
    }

    void GetEggListData()
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<List<EggListData>>>("https://platform-api.example/luckyday/api/card/egg/list", Method.GET, new { }, (RomateData<List<EggListData>> model) => {
            if (model.IsSuccess)
            {
                // Drops the response if the view was closed while the request was pending.
                if (GUIManager.GetView("EggList") == null) return;
                listData = model.Content;
                // Removing before adding keeps a single timer under this name when data is
                // refetched.
                MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("egglist_countdown");
                // Server value in milliseconds; integer division drops the remainder, so 90500
                // becomes 90.
                countdown = GetCountdown(listData) / 1000;
                MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("egglist_countdown", 1, UpdateCountdown);
                eggList.numItems = listData.Count;
            }
            else
            {
                AlertUtils.Instance.OpenFloatAlert(model.message);
            }
        });
    }

    /// <summary>
    /// Returns 0 when every entry is finished or the list is empty, which makes the next ticks
    /// refetch.
    /// </summary>
    int GetCountdown(List<EggListData> data)
    {
        for(int i = 0; i < data.Count; i++)
        {
            if (data[i].finish == false) return data[i].countdown;
        }
        return 0;
    }

    void ItemRender(int index, GObject obj)
    {
        EggListData data = listData[index];
        GComponent com = obj.asCom;
        Controller control = com.GetController("isEnd");
        if (data.finish)
        {
            control.selectedPage = "end";
        }
        else
        {
            control.selectedPage = "not_end";
            // Keeps the text field of the first unfinished row for the timer; it shows countdown + 1
            // because the timer has already decremented once.
            if (index == listData.FindIndex(d => !d.finish))
                countdownText = com.GetChild("endtime").asTextField;
            com.GetChild("endtime").asTextField.text = TimerTool.GetHHMMSSTime(countdown + 1);
        }
        com.GetChild("hour").asTextField.text = data.startHour + "点-" + data.endHour + "点";
        for(int i = 0; i < 5; i++)
        {
            FillEggData(data.details[i], com.GetChild("egg" + (i+1)).asCom, data.finish);
        }
    }

    void UpdateCountdown(object[] args)
    {
        // At countdown 0 the text is updated once more and the value becomes -1; the following
        // tick stops the timer and refetches.
        if(countdown < 0)
        {
            MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("egglist_countdown");
            GetEggListData();
            return;
        }
        // Stays null until a row for an unfinished slot has been rendered.
        if (countdownText == null) return;
        countdownText.text = TimerTool.GetHHMMSSTime(countdown);
        countdown--;
    }

    void FillEggData(EggDetail data, GComponent egg, bool finish)
    {
        Controller control = egg.GetController("opened");
        if (data.opened)
        {
            control.selectedPage = "opened";
            // awardNum is divided by 100, so 150 shows as ￥1.5.
            egg.GetChild("money_open").asTextField.text = "￥" + (data.awardNum / 100f);
            egg.GetChild("head").asCom.GetChild("photo").asLoader.url = string.IsNullOrEmpty(data.headImg) ? "ui://Common/app-local-icon_user" : data.headImg;
            egg.GetChild("name").asTextField.text = data.nickname;
            // Set replaces any earlier handler, because reused list items get new data.
            egg.GetChild("playBtn").asButton.OnClick.Set(() => {
                EggReplay panel = GUIManager.Open<EggReplay>("EggList", "EggReplay");
                if(panel != null) panel.Init(data);
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000300");
            });
        }
        else
        {
            control.selectedPage = "not_opened";
            egg.GetChild("money").asTextField.text = "￥" + (data.awardNum / 100f);
            // Unopened eggs in a finished slot switch to the pass page.
            egg.GetController("hour_pass").selectedPage = finish ? "pass" : "not_pass";
        }
    }
}
