/*
 * Runs the cash-out screen. On create it fetches the player's card count and then the list of
 * exchange options, laid out as two fixed rows of three option buttons, each followed by a
 * task-info row. Picking an option calls showDesc, which stores it in curData and shows its
 * card-task progress. The exchange button runs a chain of checks against curData before opening
 * CashOutTip. A separate request fills the withdrawal record list, whose rows can open a
 * self-hiding tip. Jewel-change and WeChat-bind events refresh the balance and the card count
 * while the window exists.
 */
using FairyGUI;
using System.Collections.Generic;
using FairyGUI.Utils;
using UnityEngine;
using DG.Tweening;

public class CashOut : GUIBase {

    private GButton back;
    private GButton record;
    private GButton cashRecord;
    private GButton btnduihuan;
    private GButton quan;
    private GList jinelist;
    private GComponent topOptions;
    private GComponent topInfo;
    private GComponent bottomOptions;
    private GComponent bottomInfo;
    /// <summary>
    /// The option last picked in showDesc. It stays null until the option list has loaded, which
    /// the exchange click tests before any check reads it.
    /// </summary>
    private convertListData curData;

    // 提现记录相关
    private GObject recordGroup;
    /// <summary>
    /// Rows of the withdrawal record list. showRecord replaces the whole list, and recordRender
    /// reads it by index.
    /// </summary>
    private List<recordListData> recordListData = new List<recordListData>();
    private GList recordList;
    private GButton closerecord;

    //提示
    private GGroup tips;
    private GTextField tipstext;
    private GObject tipsclose;

    /// <summary>
    /// Exchange options from the server. Indexes 0-2 map to topOptions and 3-5 to bottomOptions;
    /// entries past index 5 are never shown.
    /// </summary>
    List<convertListData> convertList = new List<convertListData>();

    /// <summary>
    /// Cards the player holds, as reported by the server. It is compared with each option's
    /// needCardCount and reset to 0 when the request fails.
    /// </summary>
    private int cardCnt = 0;

    protected override void OnCreate()
    {
        // Sits five below int.MaxValue, so BtnMessageDialog still draws over this window.
        sortingOrder = int.MaxValue - 5;
        back = FindChildren<GButton>("back");
        record = FindChildren<GButton>("record");
        cashRecord = FindChildren<GButton>("cashrecord");
        btnduihuan = FindChildren<GButton>("duihuan");
        quan = FindChildren<GButton>("quan");

        recordList = FindChildren("recordList").asList;
        // Record rows are drawn from recordListData when showRecord sets numItems.
        recordList.itemRenderer = recordRender;

        closerecord = FindChildren<GButton>("closerecord");

        recordGroup = FindChildren<GObject>("recordGroup");
        tips = FindChildren<GGroup>("tips");
        tipstext = FindChildren<GTextField>("tiptext");
        tipsclose = FindChildren<GObject>("tipsclose");
        tipsclose.OnClick.Add(() => 
        {
            tips.visible = false;
        });

        jinelist = FindChildren("jinelist").asList;
        jinelist.itemRenderer = ItemRender;
        // Hidden children of jinelist take no space, so hiding the info rows or the bottom row
        // collapses the layout before ResizeToFit runs.
        jinelist.foldInvisibleItems = true;

        SetEventListener(back, EventListenerType.onClick, onClick);
        SetEventListener(record, EventListenerType.onClick, onClick);
        SetEventListener(cashRecord, EventListenerType.onClick, onClick);
        SetEventListener(btnduihuan, EventListenerType.onClick, onClick);
        SetEventListener(closerecord, EventListenerType.onClick, onClick);


        
        
        // Fixed rows: topOptions holds options 0-2, topInfo their task info, bottomOptions options
        // 3-5, bottomInfo their task info.
        topOptions = jinelist.GetChildAt(0).asCom;
        topInfo = jinelist.GetChildAt(1).asCom;
        bottomOptions = jinelist.GetChildAt(2).asCom;
        bottomInfo = jinelist.GetChildAt(3).asCom;



        // Both listeners are removed in OnDestroy. The bind event refetches the card count, which
        // in turn reloads the option list.
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_JEWELS_CHANGE, UpdateCoinRmb);
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_BIND_WECHAT, getCardCnt);
        // Starts the load chain directly: the card count comes first and then showJine, so the
        // options are drawn with cardCnt already known.
        getCardCnt(GameEventTypes.None, null);
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000331");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_JEWELS_CHANGE, UpdateCoinRmb);
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_BIND_WECHAT, getCardCnt);
    }

    protected override void OnStart()
    {
        // coinRmb is a string and goes straight into the button title; UpdateCoinRmb repeats this
        // on each jewel change.
        quan.title = GameManager.Instance.accountManager.coinRmb;
    }

    private void UpdateCoinRmb(GameEventTypes type, object[] args)
    {
        quan.title = GameManager.Instance.accountManager.coinRmb;
    }

    private void ItemRender(int index, GObject item)
    {
        var obj = item.asCom;
    }


    private void recordRender(int index, GObject item)
    {
        var comp = item.asCom;
        var c1 = comp.GetController("c1");
        var data = recordListData[index];
        // createTime is split on a space: the first part goes to day and the second to time.
        var parts = data.createTime.Split(' ');
        // Stripes every other row, starting with row 0.
        comp.GetChild("bg").visible = index % 2 == 0;
        comp.GetChild("day").asTextField.text = parts[0];
        comp.GetChild("time").asTextField.text = parts[1];
        // awardsType 113 and 3 each get their own label, and any other value falls through to the
        // last label.
        comp.GetChild("type").asTextField.text = data.awardsType == 113 ? "现金提取" : (data.awardsType == 3 ? "话费代充" : "京东E卡");
        comp.GetChild("money").asTextField.text = data.awardsName;
        // receiveStatus is offset by 2 to pick the controller page, so status 2 selects page 0 and
        // status 4 selects page 2. The help button shows only on page 2.
        c1.selectedIndex = data.receiveStatus - 2;
        comp.GetChild("help").visible = (c1.selectedIndex == 2);
        // The remark rides on the button's data so the click handler can read it back from the
        // sender. Listeners are removed first because a row can be rendered again and would
        // otherwise gather handlers.
        comp.GetChild("help").asButton.data = data.receiveRemark;
        comp.GetChild("help").asButton.RemoveEventListeners();
        comp.GetChild("help").asButton.OnClick.Add(context =>
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000344");
            var target = context.sender as GButton;
            showErrorTips(target.data as string);
        });
    }

    /// <summary>
    /// Shows the text in the tips group and starts a one-shot timer named Cashout, with a delay of
    /// 3, that hides the group again. tipsclose can hide it sooner.
    /// </summary>
    private void showErrorTips(string error)
    {
        tips.visible = true;
        tipstext.text = error;
        MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("Cashout", 3, (args) =>
        {
            tips.visible = false;
        });
    }

    /// <summary>
    /// Makes option index the current choice. It hides both info rows, then shows only the row
    /// under the option's own row (index 3 and up use bottomInfo), and only when cards are needed
    /// and cardCnt is short. Example: needCardCount 5 with cardCnt 2 shows the row with (2/5);
    /// cardCnt 5 leaves it hidden.
    /// </summary>
    private void showDesc(int index)
    {
        var data = convertList[index];
        curData = data;
        topInfo.visible = bottomInfo.visible = false;
        var infoRow = index >= 3 ? bottomInfo : topInfo;
        infoRow.visible = data.extParam.needCardCount != 0 && cardCnt < data.extParam.needCardCount;
        //隐藏所有勾选
        if (index >= 3)
        {
            // Picking in the bottom row deselects the three top buttons, and the else branch does
            // the reverse, so no selection remains in the row that was not clicked.
            topOptions.GetChildAt(0).asButton.selected = false;
            topOptions.GetChildAt(1).asButton.selected = false;
            topOptions.GetChildAt(2).asButton.selected = false;
        }
        else
        {
            bottomOptions.GetChildAt(0).asButton.selected = false;
            bottomOptions.GetChildAt(1).asButton.selected = false;
            bottomOptions.GetChildAt(2).asButton.selected = false;
        }
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000334",
            new { data.awardsId, data.rmbAmount });
        // The text fields are filled whenever cards are needed, even when the row is hidden. count
        // and n48 hide only once cardCnt equals the requirement exactly.
        if (data.extParam.needCardCount != 0)
        {
            infoRow.GetChild("desc").asTextField.text = data.awardsName;
            infoRow.GetChild("count").asTextField.text = "(" + cardCnt + "/" + data.extParam.needCardCount + ")";
            infoRow.GetChild("count").visible = cardCnt != data.extParam.needCardCount;
            infoRow.GetChild("n48").visible = cardCnt != data.extParam.needCardCount;
            // Old handlers are removed so repeated picks do not stack. The go button closes this
            // screen and then calls AccountInfo.BackToGuaGua.
            infoRow.GetChild("go").asButton.RemoveEventListeners();
            infoRow.GetChild("go").asButton.OnClick.Add((context) =>
            {
                GUIManager.Destroy(this);
                AccountInfo.BackToGuaGua();
            });
        }
        // Refits the list height to its first 10 items after the visibility changes above.
        jinelist.ResizeToFit(10);
    }

    /// <summary>
    /// Draws both option rows from convertList and selects option 0, and does nothing for an empty
    /// list. Each visible button stores its list index in data, so one shared handler can pass that
    /// index to showDesc. Example: 4 options show the whole top row and only the first bottom
    /// button.
    /// </summary>
    private void onReshJine()
    {
        if (convertList.Count <= 0)
            return;
        jinelist.visible = true;
        topInfo.visible = convertList[0].extParam.needCardCount != 0;
        showDesc(0);
        bottomOptions.visible = convertList.Count > 3;
        bottomInfo.visible = false;
        for (var i = 0; i < 3; i++)
        {
            topOptions.GetChildAt(i).visible = convertList.Count > i;
            if (topOptions.GetChildAt(i).visible)
            {
                var option = convertList[i];
                var optionBtn = topOptions.GetChildAt(i).asButton;
                optionBtn.data = i;
                optionBtn.GetChild("icon").visible = !string.IsNullOrEmpty(option.cornerDesc);
                optionBtn.title = option.awardsName;
                optionBtn.RemoveEventListeners();
                optionBtn.OnClick.Add(context =>
                    {
                        var target = context.sender as GButton;
                        showDesc((int)target.data);
                    });
                // Only option 0 is pre-selected, matching the showDesc(0) call above.
                if (i == 0)
                {
                    optionBtn.selected = true;
                }
            }
        }
        for (var i = 3; i < 6; i++)
        {
            bottomOptions.GetChildAt(i - 3).visible = convertList.Count > i;
            if (bottomOptions.GetChildAt(i - 3).visible)
            {
                var option = convertList[i];
                var optionBtn = bottomOptions.GetChildAt(i - 3).asButton;
                optionBtn.data = i;
                optionBtn.GetChild("icon").visible = !string.IsNullOrEmpty(option.cornerDesc);
                optionBtn.title = option.awardsName;
                optionBtn.RemoveEventListeners();
                optionBtn.OnClick.Add(context =>
                {
                    var target = context.sender as GButton;
                    showDesc((int)target.data);
                });
            }
        }
        jinelist.ResizeToFit(10);
    }

    /// <summary>
    /// Requests the card count. On success it stores the count and chains into showJine, so the
    /// option list reloads each time a count arrives. On failure it shows the server message, sets
    /// cardCnt to 0 and leaves the list as it is.
    /// </summary>
    private void getCardCnt(GameEventTypes type, object[] args)
    {
        var httpData = new object();

        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>("https://platform-api.example/luckyday/api/card/count ", Method.GET, httpData, (model) =>
        {
            if (model.IsSuccess)
            {
                cardCnt = GameConvert.IntConvert(model.data);
                showJine();
            }
            else
            {
                AlertUtils.Instance.OpenFloatAlert(model.message);
                cardCnt = 0;
            }
        });
    }

    private void showJine()
    {
        var httpData = new object();
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<List<convertListData>>>("https://sdk-api.example/platform/api/trans/fragment/convertAllList", Method.POST, httpData, (model) =>
        {
            if (model.IsSuccess)
            {
                // The whole option list is replaced, so the selection is redrawn from index 0.
                convertList = model.Content;
              
                onReshJine();
            }
            else
            {
                AlertUtils.Instance.OpenFloatAlert(model.message);
            }
        });
    }

    private void showRecord()
    {
        // Requests only the first page, with up to 100 records.
        var httpData = new { pageNum = 1, pageSize = 100 };

        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<List<recordListData>>>("https://sdk-api.example/platform/api/welfareBag/awardsListByAppNew", Method.POST, httpData, (model) =>
        {
            if (model.IsSuccess)
            {
                recordListData = model.Content;
                recordGroup.visible = true;
                // Setting numItems makes the list call recordRender for each row.
                recordList.numItems = recordListData.Count;
            }
            else
            {
                AlertUtils.Instance.OpenFloatAlert(model.message);
            }
        });
    }

    /// <summary>
    /// One handler for the five header buttons, told apart by reference against the cached fields.
    /// </summary>
    private void onClick(EventContext context)
    {
        GButton target = context.sender as GButton;
        if (target == back)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000332");
            GUIManager.Destroy(this);
        }
        else if (target == record)
        {
            GUIManager.Open("Feedback", "Feedback");
        }
        else if (target == cashRecord)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000333");
            showRecord();
        }
        else if (target == closerecord)
        {
            recordGroup.visible = false;
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000343");
        }
        else if (target == btnduihuan)
        {
            // The checks run left to right and stop at the first failure, each showing its own
            // notice. curData is tested before CheckMoney because the later checks dereference it.
            // The tracking point after this block is recorded whether or not the checks pass.
            if (CheckBindWechat() && curData != null && CheckMoney() && CheckCashOutTimes() && CheckTask() && CheckRemain())
            {
                CashOutTip tip = GUIManager.Open<CashOutTip>("CashOut", "CashOutTip");
                if (tip != null)
                {
                    tip.Init(curData);
                }
            }
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000335");
        }
    }

    /// <summary>
    /// When no WeChat account is bound, opens the bind prompt and stops the chain.
    /// </summary>
    private bool CheckBindWechat()
    {
        if (!GameManager.Instance.accountManager.hasBindWechat)
        {
            
                GUIManager.Open("CashOut", "CashOutBind");
            return false;
        }
        else return true;
    }

    private bool CheckMoney()
    {
        // coinRmb is parsed from its string form and compared with the option's amount; an equal
        // balance passes.
        if (GameConvert.FloatConvert(GameManager.Instance.accountManager.coinRmb) < curData.rmbAmount)
        {
            AlertUtils.Instance.OpenFloatAlert("余额不足");
            return false;
        } else return true;
    }

    private bool CheckCashOutTimes()
    {
        // A value of 0 or below blocks the exchange.
        if (curData.todayUserExchangeMax <= 0)
        {
            AlertUtils.Instance.OpenFloatAlert("今日提现次数已达上限");
                    return false;
        } else return true;
    }

    private bool CheckTask()
    {
        // Passes when cardCnt meets or exceeds needCardCount, so a need of 3 with 3 cards passes.
        if (curData.extParam.needCardCount > cardCnt)
        {
            AlertUtils.Instance.OpenFloatAlert("请先完成提现任务");
            return false;
        } else return true;
    }

    private bool CheckRemain()
    {
        // A repoNum of 0 or below blocks the exchange.
        if (curData.repoNum <= 0)
        {
            AlertUtils.Instance.OpenFloatAlert("库存不足，明日再来");
            return false;
        }
        else return true;
    }


}
