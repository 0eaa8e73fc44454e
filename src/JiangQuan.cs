/*
 * Drives a panel of lottery periods alongside the player's balances and a free-coin button with a
 * cooldown. OnCreate binds the widgets to one shared click handler, fills the balances, loads the
 * period list and fetches the free-coin status, while coin and jewel events keep the balances
 * current. Each period renders as a row whose remaining time lives in its state field's data and
 * is ticked by a timer named with the "info" prefix; reloading and OnDestroy clear those timers
 * together. Row buttons go through showStatus to an info view or a signed free-lottery request,
 * and each result reloads the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FairyGUI;
using System;

public class JiangQuan : GUIBase
{
	private GButton closebtn;
    private GButton helpbtn;
    private GButton rmbBtn;
    private GButton goldBtn;

    private GTextField userRmbAmount;
    private GTextField userGoldAmount;

    private GGroup tips;
    private GButton tipsclose;
    private GButton closetips;
    private GButton closejqtips;

    private GList jiangquanList;

    /// <summary>
    /// Opened periods come first, then current ones; a row index maps straight into this list.
    /// </summary>
    private List<PeriodInfoData> periodInfoData = new List<PeriodInfoData>();
    /// <summary>
    /// Stays null until the first status fetch succeeds; WatchAdAndGetCoins ignores taps while it
    /// is null.
    /// </summary>
    private FreeCoinsData freeCoinsData;

    protected override void OnCreate()
    {
        // Set close to the top of the int range so this panel sorts above most other views.
        sortingOrder = int.MaxValue - 5;

        closebtn = FindChildren<GButton>("close");
		helpbtn = FindChildren<GButton>("help");
        tips = FindChildren<GGroup>("tips");
        tipsclose = FindChildren<GButton>("tipsclose");
        closetips = FindChildren<GButton>("closetips");
        closejqtips = FindChildren<GButton>("closejqtips");
		userGoldAmount = FindChildren<GTextField>("userGoldAmount");
        userRmbAmount = FindChildren<GTextField>("userDiamondAmount");
        goldBtn = FindChildren<GButton>("Goldbutton");
        rmbBtn = FindChildren<GButton>("Diamondbutton");
        jiangquanList = FindChildren<GList>("list");
        jiangquanList.itemRenderer = ItemRender;
    
        SetEventListener(goldBtn, EventListenerType.onClick, onClick);
        SetEventListener(rmbBtn, EventListenerType.onClick, onClick);
        SetEventListener(closebtn, EventListenerType.onClick, onClick);
        SetEventListener(closetips, EventListenerType.onClick, onClick);
        SetEventListener(tipsclose, EventListenerType.onClick, onClick);
        SetEventListener(helpbtn, EventListenerType.onClick, onClick);
        SetEventListener(closejqtips, EventListenerType.onClick, onClick);

        // Fills the balances once now; later updates come from the coin and jewel events
        // registered below.
        setUserInfo(GameEventTypes.None, null);
        showMyJiangQuan();

        GameEventManager.RegisterEvent(GameEventTypes.EVENT_COINS_CHANGE, setUserInfo);
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_JEWELS_CHANGE, setUserInfo);
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000280");
        InitFreeCoinsBtn();
    }

    /// <summary>
    /// On success the button is redrawn from the fetched state; on failure it is hidden.
    /// </summary>
    private void InitFreeCoinsBtn()
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<FreeCoinsData>>("https://platform-api.game.example/luckyday/api/free-award/gold", Method.GET, new { }, 
            delegate (RomateData<FreeCoinsData> model)
        {
            if (model.IsSuccess)
            {
                // A response that arrives after the panel is gone is dropped, so no widget of a
                // closed panel is touched.
                if (GUIManager.GetView("JiangQuan") == null)
                {
                    return;
                }
                freeCoinsData = model.Content;
                RefreshFreeBtn();
            }
            else
            {
                rmbBtn.visible = false;
            }
        });
    }

    private void RefreshFreeBtn()
    {
        // State 1 means claimable: an active button with a fixed title. State 0 shows a seconds
        // countdown. Any other state, such as -1, only grays the button and keeps its title.
        rmbBtn.grayed = freeCoinsData.state != 1;
        if (freeCoinsData.state == 1)
        {
            rmbBtn.title = "增加";
        }
        else if (freeCoinsData.state == 0)
        {
            rmbBtn.title = freeCoinsData.countdown.ToString();
            // The running countdown under this key is removed first, so only the new one drives
            // the title.
            MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("jiangquan_free_coins");
            MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("jiangquan_free_coins", 1f, delegate (object[] args)
            {
                // Example with countdown 3: ticks show 2, 1 and 0, and the fourth tick finds 0,
                // stops the timer, sets state 1 and re-enters RefreshFreeBtn to enable the button.
                if (freeCoinsData.countdown <= 0)
                {
                    MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("jiangquan_free_coins");
                    freeCoinsData.state = 1;
                    RefreshFreeBtn();
                }
                else
                {
                    freeCoinsData.countdown--;
                    rmbBtn.title = freeCoinsData.countdown.ToString();
                }
            });
        }
    }

    public void showMyJiangQuan()
    {
        // Every row countdown timer is dropped before the reload, because ItemRender starts a
        // fresh one for each pending row.
        MonoBehaviourSingleton<TimerManager>.Instance.ClearTimerWithPrefix("info");
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<PeriodData>>("https://platform-api.game.example/luckyday/api/lottery/period-list", Method.POST, new { }, delegate (RomateData<PeriodData> model)
        {
            if (model.IsSuccess)
            {
                // Same guard as in InitFreeCoinsBtn.
                if (GUIManager.GetView("JiangQuan") == null)
                {
                    return;
                }
                periodInfoData.Clear();
                PeriodData data = model.Content;
                periodInfoData.AddRange(data.opened);
                periodInfoData.AddRange(data.current);

                // Setting numItems re-renders the rows through ItemRender.
                jiangquanList.numItems = periodInfoData.Count;
            }
            else
            {
                // A failed load shows the server message and leaves the current rows as they are.
                AlertUtils.Instance.OpenFloatAlert(model.message);
            }
        });
    }

    private void ItemRender(int index, GObject item)
    {
        GComponent gc = item.asCom;
        PeriodInfoData value = periodInfoData[index];

        // Statuses 3, 2 and 1 each show their own marker child; any status other than 1 or 2 shows
        // the countdown text.
        gc.GetChild("icon").asLoader.url = "ui://JiangQuan/" + value.kind;
        gc.GetChild("cur").visible = value.status == 3;
        gc.GetChild("opening").visible = value.status == 2;
        gc.GetChild("open").visible = value.status == 1;

        // countDown divided by 1000 is the remaining time shown through GetHHMMSSTime; it is also
        // kept in the state field's data, where the tick timer and showStatus read it.
        var lastTime = value.countDown / 1000;

        string desc = TimerTool.GetHHMMSSTime(lastTime);
        gc.GetChild("state").asTextField.text = value.status == 1 ? "已开奖" : value.status == 2 ? "开奖中" : "待开奖:" + desc;
        gc.GetChild("state").data = lastTime;

        gc.GetChild("count").asTextField.text = value.num.ToString();
        // Type 16 amounts are divided by 1,000,000 and others by 100; for example, awNum 2500000
        // with type 16 and awNum 250 otherwise both show 2.5.
        gc.GetChild("num").asTextField.text = value.awType == 16 ? (value.awNum / 1000000f).ToString() : ((float)value.awNum / 100d).ToString();
        // The random marker and the total group are exact opposites: a free, drawn or drawing row
        // shows the marker, and any other row shows the total.
        gc.GetChild("suiji").visible = value.haveFree == 1 || value.status == 1 || value.status == 2;

        gc.GetChild("totalgroup").visible = value.haveFree != 1 && value.status != 1 && value.status != 2;
        gc.GetChild("totalnum").asTextField.text = value.totalNum.ToString();
        // Controller page: a free row gets 1, drawn 0, drawing 3 and anything else 2, with
        // haveFree checked before status.
        gc.GetChild("button").asButton.GetController("c1").selectedIndex = value.haveFree == 1 ? 1 : value.status == 1 ? 0 : value.status == 2 ? 3 : 2;

        GButton button = gc.GetChild("button").asButton;
        // The row's data travels on the button, and old listeners are cleared because ItemRender
        // can run again for the same button.
        button.data = value;
        button.RemoveEventListeners();
        button.OnClick.Add((EventContext context) =>
        {
            GButton btn = context.sender as GButton;
            showStatus(btn);
        });

        // The pointer tip appears only once: the first free row rendered while the "jqtips"
        // storage key is empty positions it and sets the key.
        if (string.IsNullOrEmpty(MonoBehaviourSingleton<GameManager>.Instance.getLocalStorage("jqtips")) && value.haveFree == 1)
        {
            // The cell's "pos" child is converted into this panel's coordinates, where the tip
            // lives.
            Vector2 pos = gc.TransformPoint(gc.GetChild("pos").position, this);
            FindChildren("jqtip").visible = true;
            FindChildren("jqtip").position = pos;

            MonoBehaviourSingleton<GameManager>.Instance.setLocalStorage("jqtips", "1");

            // The list keeps that cell so the scroll handler can move the tip along with it.
            jiangquanList.data = gc;
            jiangquanList.scrollPane.onScroll.Add((EventContext context) =>
            {
                GComponent tipCell = jiangquanList.data as GComponent;
                Vector2 scrolledPos = tipCell.TransformPoint(tipCell.GetChild("pos").position, this);
                FindChildren("jqtip").position = scrolledPos;
            });
        }

        if (value.status != 1 && value.status != 2)
        {
            // Each pending row gets a one-second timer keyed by its period, with the state field
            // as the argument; each tick lowers the stored seconds, clamps them at 0 and rewrites
            // the text, so 2 becomes 1, then 0, and stays at 0.
            MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("info" + value.period, 1f, delegate (object[] args)
            {
                GTextField stateText = args[0] as GTextField;
                int remain = GameConvert.IntConvert(stateText.data);
                remain--;
                if (remain <= 0)
                {
                    remain = 0;
                }
                stateText.data = remain;
                stateText.text = "待开奖:" + TimerTool.GetHHMMSSTime(remain);
            }, gc.GetChild("state"));
        }
    }

    private void showStatus(object data)
    {
        GButton button = data as GButton;
        PeriodInfoData info = button.data as PeriodInfoData;
        // A drawn row opens the info view, which reloads the list when it calls back; a drawing
        // row does nothing.
        if (info.status == 1)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000284", new { info.period });
            GUIManager.Open<JiangQuanInfo>("JiangQuan", "JiangQuanInfo", info, delegate (object obj)
            {
                showMyJiangQuan();
            });
        }
        else if (info.status == 2)
        {
        }
        else
        {
            // In this branch only haveFree decides: a pending row without a free entry opens the
            // info view, and a free one starts the ad-backed free lottery.
            if (info.status != 1 && info.haveFree != 1)
            {
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000286", new { info.period });
                GUIManager.Open<JiangQuanInfo>("JiangQuan", "JiangQuanInfo", info, delegate (object obj)
                {
                    showMyJiangQuan();
                });
            }
            else
            {
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000285", new { info.period });
                GTextField stateText = button.parent.GetChild("state").asTextField;
                AwardTipsPop awardPop = GUIManager.Open("AwardTipsPop", "AwardTipsPop") as AwardTipsPop;
                if (awardPop != null)
                {
                    // The row's seconds left, read from the state field's data, go to
                    // setMultiAward together with 13.
                    int lastTime = GameConvert.IntConvert(stateText.data);
                    awardPop.setMultiAward(lastTime, 13).showInfo(info.kind.ToString(), info.kind, 1, delegate (int adid)
                    {
                        // An adid of 0 leaves adid out of the query; both forms carry kind and the
                        // current Unix time multiplied by 1000.
                        object query = adid == 0
                            ? (object)new
                            {
                                kind = info.kind,
                                mills = TimerTool.GetUnixTime(DateTime.Now)*1000
                            }
                            : new
                            {
                                adid = adid,
                                kind = info.kind,
                                mills = TimerTool.GetUnixTime(DateTime.Now)*1000
                            };
                        // The query is signed by encodeQuery and sent together with the account's
                        // kv value.
                        string sign = EncyrptUtils.encodeQuery(query);
                        var requestBody = new { kv = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData.kv, sign = sign };
                        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<FreeLotteryRspData>>("https://platform-api.game.example/luckyday/api/lottery/free-lottery", Method.POST, requestBody, delegate (RomateData<FreeLotteryRspData> model)
                        {
                            if (model.IsSuccess)
                            {
                                // Same guard as in InitFreeCoinsBtn.
                                if (GUIManager.GetView("JiangQuan") == null)
                                {
                                    return;
                                }
                                FreeLotteryRspData rsp = model.Content;
                                // An awNum of exactly 1 closes the popup, and any other value is
                                // shown in it; either way the list reloads.
                                if(rsp.awNum == 1)
                                {
                                    MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000291");
                                    GUIManager.Destroy("AwardTipsPop");
                                }
                                else
                                {
                                    MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000290");
                                    awardPop.updateInfo(rsp.awNum);
                                }
                                showMyJiangQuan();
                            }
                            else
                            {
                                AlertUtils.Instance.OpenFloatAlert(model.message);
                            }
                        });
                    });
                }
            }
        }
    }

    /// <summary>
    /// One handler serves every button by comparing the sender. rmbBtn runs the free-coin flow
    /// through onGoldOpenPop, and goldBtn opens CashOut through onRmbOpenPop.
    /// </summary>
    public void onClick(EventContext context)
    {
        GButton button = context.sender as GButton;
        if (button == closebtn)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000281");
            GUIManager.Destroy(this);
        }
        else if (button == helpbtn)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000282");
            tips.visible = true;
        }
        else if (button == closetips || button == tipsclose)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000283");
            tips.visible = false;
        }
        else if (button == rmbBtn)
        {
            onGoldOpenPop();
        }
        else if (button == goldBtn)
        {
            onRmbOpenPop();
        }
        else if (button == closejqtips)
        {
            MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("infotip");
            // Hides the first-time pointer tip placed by ItemRender.
            FindChildren("jqtip").visible = false;
        }
    }

    /// <summary>
    /// Shows goldCoin with at most two decimals and no trailing zeros: 123456789 shows 1.23 with
    /// the 亿 suffix, 25000 shows 2.5 with 万, 20000 shows 2 with 万, and anything below 10000 shows
    /// the raw number.
    /// </summary>
    private void setUserInfo(GameEventTypes eventType,
        params object[] args)
    {
        int amount = MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin;
        if (amount >= 100000000)
        {
            double valuesAmount = Math.Round(amount / 100000000f, 2);
            userGoldAmount.text = valuesAmount.ToString("0.##") + "亿";
        }
        else if (amount >= 10000)
        {
            double valuesAmount = Math.Round(amount / 10000f, 2);
            userGoldAmount.text = valuesAmount.ToString("0.##") + "万";
        }
        else
        {
            userGoldAmount.text = amount.ToString();
        }
        // The cash balance is shown as it is, with a 元 suffix.
        userRmbAmount.text = MonoBehaviourSingleton<GameManager>.Instance.accountManager.coinRmb + "元";
    }

    private void onGoldOpenPop()
    {
        WatchAdAndGetCoins();
    }

    private void WatchAdAndGetCoins()
    {
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000254");
        // A tap before the free-coin status arrives does nothing; a failed fetch hides the button.
        if (freeCoinsData == null)
        {
            return;
        }
        // States -1 and 0 only show a message; any other state plays reward ad 11.
        if (freeCoinsData.state == -1)
        {
            AlertUtils.Instance.OpenFloatAlert("今日免费金币已达上限");
        }
        else if (freeCoinsData.state == 0)
        {
            AlertUtils.Instance.OpenFloatAlert("正在冷却中");
        }
        else
        {
            MonoBehaviourSingleton<GameManager>.Instance.ShowRewardAd(11, delegate (int code, int adid)
            {
                // Only result code 1 leads to a claim. The claim signs adid and a millisecond
                // timestamp, and on success it shows the award and fetches the status again, which
                // redraws the button through RefreshFreeBtn.
                if (code == 1)
                {
                    object queryData = new
                    {
                        adid = adid,
                        mills = TimerTool.GetUnixTime(DateTime.Now) * 1000L
                    };
                    MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<Awards>>("https://platform-api.game.example/luckyday/api/free-award/receive/gold", Method.POST, new
                    {
                        kv = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData.kv,
                        sign = EncyrptUtils.encodeQuery(queryData)
                    }, delegate (RomateData<Awards> model)
                    {
                        if (model.IsSuccess)
                        {
                            SimpleAwardTipsPop view = GUIManager.Open("AwardTipsPop", "SimpleAwardTipsPop") as SimpleAwardTipsPop;
                            if (view != null)
                            {
                                view.showInfo(model.Content.awardType, model.Content.awardNum);
                            }
                            InitFreeCoinsBtn();
                        }
                    });
                }
            });
        }
    }

    private void onRmbOpenPop()
    {
        GUIManager.Open("CashOut", "CashOut");
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Clears the row timers and the free-coin countdown, then removes the two balance
        // listeners added in OnCreate.
        MonoBehaviourSingleton<TimerManager>.Instance.ClearTimerWithPrefix("info");
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("jiangquan_free_coins");
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_COINS_CHANGE, setUserInfo);
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_JEWELS_CHANGE, setUserInfo);
    }
}
