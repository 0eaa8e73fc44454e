/*
 * Runs the top bar that shows the gold and cash balances and the three tab buttons that switch
 * between the scratch-card screen and the TaskPop and My popups. OnCreate looks up the children,
 * draws the balances, sends all five buttons to one onClick dispatcher and subscribes to game
 * events; OnDestroy undoes those subscriptions and stops the "accountTask" and "home_free_coins"
 * timers. Two server requests drive state: the task-progress request sets the task button's
 * countdown title and progress badge, and the free-award request fills freeCoinsData, which
 * RefreshFreeBtn and WatchAdAndGetCoins read. Award popups call GetGoldPos for fly targets.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;

public class AccountInfo : GUIBase
{
    GButton rmbBtn;
    GButton goldBtn;
    GTextField userRmbAmount;
    GTextField userGoldAmount;
    public GButton guaguaka;
    public GButton task;
    public GButton my;

    private GButton freeCoinsBtn;
    private FreeCoinsData freeCoinsData;
    private Transition kouqian;
    private GTextField qian, jindu;
    private GObject jindudi;
    private GObject mask;

    private int index, count;

    protected override void OnCreate()
    {
        // AwardTipsPop uses int.MaxValue - 5, one above this, so award popups draw over this bar.
        sortingOrder = int.MaxValue - 6;

        userGoldAmount = FindChildren<GTextField>("userGoldAmount");
        userRmbAmount = FindChildren<GTextField>("userDiamondAmount");
        goldBtn = FindChildren<GButton>("Goldbutton");
        rmbBtn = FindChildren<GButton>("Diamondbutton");
        jindu = FindChildren<GTextField>("task/jindu");
        jindudi = FindChildren<GObject>("task/jindudi");
        guaguaka = FindChildren<GButton>("guaguaka");
        task = FindChildren<GButton>("task");
        my = FindChildren<GButton>("my");
        kouqian = contentPane.GetTransition("kouqian");
        qian = FindChildren<GTextField>("n45");
        mask = FindChildren("mask");
        // Balance events fire only on changes, so the labels are filled once here; setUserInfo
        // ignores its arguments, so None and null are enough.
        setUserInfo(GameEventTypes.None, null);
        SetEventListener(goldBtn, EventListenerType.onClick, onClick);
        SetEventListener(rmbBtn, EventListenerType.onClick, onClick);
        SetEventListener(guaguaka, EventListenerType.onClick, onClick);
        SetEventListener(task, EventListenerType.onClick, onClick);
        SetEventListener(my, EventListenerType.onClick, onClick);

        GameEventManager.RegisterEvent(GameEventTypes.EVENT_COINS_CHANGE, setUserInfo);
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_JEWELS_CHANGE, setUserInfo);
        GameEventManager.RegisterEvent(GameEventTypes.UIOpen, uiOpen);
        GameEventManager.RegisterEvent(GameEventTypes.UIClose, uiClose);
        // This finds the same child as rmbBtn, so the free-coin state shows on the button whose
        // click runs WatchAdAndGetCoins.
        freeCoinsBtn = FindChildren<GButton>("Diamondbutton");
        InitFreeCoinsBtn();
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_RECEIVE_CARD, UpdateNewPlayer);
        // Called once directly so the task badge appears without waiting for the first
        // EVENT_RECEIVE_CARD.
        UpdateNewPlayer(GameEventTypes.None, null);
    }

    public void enableMask(bool enable)
    {
        mask.visible = enable;
    }

    /// <summary>
    /// Fetches scratch-task progress, starts a per-second countdown on the task button title when
    /// newUserTask is set, then shows the badge for the first step with status 1 or 2. If no step
    /// matches, or the request fails, the title reverts and the badge hides.
    /// </summary>
    private void UpdateNewPlayer(GameEventTypes eventType, object[] args)
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<newUserTaskData>>("https://platform-api.example/luckyday/api/task/scratch-task-progress", Method.GET,
            new object(),
            (model =>
            {
                if (model.IsSuccess)
                {
                    var taskProgress = model.Content;
                    if (taskProgress.newUserTask)
                    {
                        jindu.visible = jindudi.visible = true;
                        // The server timer is divided by 1000 with integer division, so 90500
                        // becomes 90 and the leftover 500 is dropped.
                        count = taskProgress.timer / 1000;
                        task.title = TimerTool.GetHHMMSSTime72(count);

                        // Removing first keeps a single "accountTask" timer, since this request
                        // runs again on each EVENT_RECEIVE_CARD.
                        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("accountTask");
                        MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("accountTask", 1f, _ =>
                        {
                            count--;
                            // After the tick that takes count below zero, the timer removes itself
                            // and count is held at 0.
                            if (count < 0)
                            {
                                task.title = "任务";
                                jindu.visible = jindudi.visible = false;
                                MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("accountTask");
                                count = 0;
                            }
                            else
                            {
                                task.title = TimerTool.GetHHMMSSTime72(count);
                            }
                        });
                    }

                    jindu.visible = jindudi.visible = false;

                    // Steps are scanned in list order and the first with status 1 or 2 wins and
                    // returns; an empty list falls through to the reset below.
                    for (int i = 0; i < taskProgress.taskStep.Count; i++)
                    {
                        var step = taskProgress.taskStep[i];
                        if (step.status == 1)
                        {
                            jindu.text = "领奖";
                            jindu.color = Color.red;
                            jindu.visible = jindudi.visible = true;
                            return;
                        }

                        if (step.status == 2)
                        {
                            jindu.color = Color.black;
                            // For example, progress 3 with finish 5 shows "3/5".
                            jindu.text = $"{taskProgress.progress}/{step.finish}";
                            jindu.visible = jindudi.visible = true;
                            return;
                        }
                    }

                    task.title = "任务";
                    jindu.visible = jindudi.visible = false;
                }
                else
                {
                    task.title = "任务";
                    jindu.visible = jindudi.visible = false;
                }
            }), null);
    }

    void uiClose(GameEventTypes eventType, object[] args)
    {
        var e = args[0];
    }

    void uiOpen(GameEventTypes eventType, object[] args)
    {
        var e = args[0];
    }

    /// <summary>
    /// Dispatches on which button sent the click; rmbBtn runs the free-coin ad flow and goldBtn
    /// opens CashOut.
    /// </summary>
    void onClick(EventContext context)
    {
        var button = context.sender as GButton;
        if (button == rmbBtn)
        {
            WatchAdAndGetCoins();
        }
        else if (button == goldBtn)
        {
            onRmbOpenPop();
        }
        else if (button == guaguaka)
        {
            // Closing both popups leaves the scratch-card screen underneath visible.
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000250");
            GUIManager.Destroy("TaskPop");
            GUIManager.Destroy("My");
        }
        else if (button == task)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000251");
            // TaskPop opens only after the group-info request succeeds; on failure the server
            // message is shown and the open popups stay as they are.
            MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<List<groupInfoData>>>("https://platform-api.example/luckyday/api/task/group-info", Method.GET,
                new object(),
                (model =>
                {
                    if (model.IsSuccess)
                    {
                        GUIManager.Destroy("My");
                        var taskPop = GUIManager.Open<TaskPop>("TaskPop", "TaskPop");
                        taskPop.onRefreshTask(model.Content);
                    }
                    else
                    {
                        AlertUtils.Instance.OpenFloatAlert(model.message);
                    }
                }), null);
        }
        else if (button == my)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000252");
            GUIManager.Open("My", "My");
            GUIManager.Destroy("TaskPop");
        }
    }

    /// <summary>
    /// Lets other views return to the scratch-card screen: when AccountInfo exists it fires a
    /// guaguaka click through onClick. The five named views are destroyed either way.
    /// </summary>
    public static void BackToGuaGua()
    {
        var account = GUIManager.GetView<AccountInfo>("AccountInfo");
        if (account != null)
        {
            account.guaguaka.FireClick(true);
        }

        GUIManager.Destroy("CashOut");
        GUIManager.Destroy("JiangQuan");
        GUIManager.Destroy("TaskPop");
        GUIManager.Destroy("My");
        GUIManager.Destroy("JiangQuanInfo");
    }

    /// <summary>
    /// Shortens large gold amounts, rounding to two decimals with "0.##" dropping trailing zeros:
    /// 123456 becomes 12.3456, rounds to 12.35 and shows with the 万 suffix, while 50000 shows as 5
    /// with that suffix.
    /// </summary>
    void setUserInfo(GameEventTypes eventType, object[] args)
    {
        var count = MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin;
        if (count >= 100000000)
        {
            var amount = System.Math.Round(count / 100000000f, 2);
            userGoldAmount.text = amount.ToString("0.##") + "亿";
        }
        else if (count >= 10000)
        {
            var amount = System.Math.Round(count / 10000f, 2);
            userGoldAmount.text = amount.ToString("0.##") + "万";
        }
        else
        {
            userGoldAmount.text = count.ToString();
        }

        userRmbAmount.text = MonoBehaviourSingleton<GameManager>.Instance.accountManager.coinRmb + "元";
    }

    void onRmbOpenPop()
    {
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000253");
        GUIManager.Open("CashOut", "CashOut");
    }

    /// <summary>
    /// On failure the free-coin button is hidden. This is called again after a reward so the button
    /// picks up the new server state.
    /// </summary>
    private void InitFreeCoinsBtn()
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<FreeCoinsData>>("https://platform-api.example/luckyday/api/free-award/gold", Method.GET,
            new object(),
            (model =>
            {
                if (model.IsSuccess)
                {
                    freeCoinsData = model.Content;
                    RefreshFreeBtn();
                }
                else
                {
                    freeCoinsBtn.visible = false;
                }
            }), null);
    }

    /// <summary>
    /// State 1 enables the button, state 0 grays it and counts down each second, and any other
    /// value, such as the -1 that WatchAdAndGetCoins handles, grays it and leaves the title
    /// unchanged.
    /// </summary>
    private void RefreshFreeBtn()
    {
        freeCoinsBtn.grayed = freeCoinsData.state != 1;
        if (freeCoinsData.state == 1)
        {
            freeCoinsBtn.title = "增加";
        }
        else if (freeCoinsData.state == 0)
        {
            freeCoinsBtn.title = freeCoinsData.countdown.ToString();
            MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("home_free_coins");
            MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("home_free_coins", 1, _ =>
            {
                // The check runs before the decrement, so a countdown of 3 shows 2, 1, 0 on later
                // ticks and switches to ready on the tick after that.
                if (freeCoinsData.countdown <= 0)
                {
                    MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("home_free_coins");
                    // Setting state 1 locally and calling RefreshFreeBtn again enables the button
                    // without a new request.
                    freeCoinsData.state = 1;
                    RefreshFreeBtn();
                    return;
                }
                freeCoinsData.countdown--;
                freeCoinsBtn.title = freeCoinsData.countdown.ToString();
            });
        }
    }

    private void WatchAdAndGetCoins()
    {
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000254");
        // freeCoinsData is set only by InitFreeCoinsBtn's callback, so a tap before that response
        // arrives does nothing.
        if (freeCoinsData == null)
        {
            return;
        }
        // State -1 and state 0 each show a local alert and return, so the ad is only offered in
        // state 1.
        if (freeCoinsData.state == -1)
        {
            AlertUtils.Instance.OpenFloatAlert("今日免费金币已达上限");
            return;
        }
        if (freeCoinsData.state == 0)
        {
            AlertUtils.Instance.OpenFloatAlert("正在冷却中");
            return;
        }
        // Only result code 1 continues; the ad id returned with it goes into the encrypted body
        // posted with the account's kv.
        MonoBehaviourSingleton<GameManager>.Instance.ShowRewardAd(11, (code, adid) =>
        {
            if (code == 1)
            {
                var requestBody = new
                {
                    adsid = adid,
                    timestamp = TimerTool.GetUnixTime(DateTime.Now) * 1000
                };
                MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<Awards>>("https://platform-api.example/luckyday/api/free-award/receive/gold", Method.POST,
                    new { kv = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData.kv, body = EncyrptUtils.encodeQuery(requestBody) },
                    (model =>
                    {
                        if (model.IsSuccess)
                        {
                            // The opened view is cast with as, so if it is not a
                            // SimpleAwardTipsPop nothing is shown but the button is still
                            // refreshed.
                            var awardPop = GUIManager.Open("AwardTipsPop", "SimpleAwardTipsPop") as SimpleAwardTipsPop;
                            if (awardPop != null)
                            {
                                awardPop.showInfo(model.Content.awardType, model.Content.awardNum);
                            }

                            // Re-fetching replaces freeCoinsData, so the button shows whatever
                            // state the server gives after the claim.
                            InitFreeCoinsBtn();
                        }
                    }), null);
            }
        });
    }
    /// <summary>
    /// Type 0 uses child n21 and any other value uses n18; the point is converted from
    /// contentPane's space into b's space, giving the fly target in the caller's coordinates.
    /// </summary>
    public Vector2 GetGoldPos(GObject b, int type)
    {
        Vector2 pos;
        if (type == 0)
        {
            pos = FindChildren("n21").xy;
            return contentPane.TransformPoint(pos, b);
        }
        else
        {
            pos = FindChildren("n18").xy;
            return contentPane.TransformPoint(pos, b);
        }
    }

    public void showMengBan(bool show)
    {
        FindChildren("mengban").visible = show;
    }

    /// <summary>
    /// Alpha is set back to 1 before each play, then the text gets a leading minus sign.
    /// </summary>
    public void UpdateKouQian(string text)
    {
        qian.alpha = 1;
        qian.text = "-" + text;
        kouqian.Play();
    }

    /// <summary>
    /// Each handler registered in OnCreate is unregistered here, and both named timers are removed
    /// because their callbacks write to this view's fields.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_RECEIVE_CARD, UpdateNewPlayer);
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_COINS_CHANGE, setUserInfo);
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_JEWELS_CHANGE, setUserInfo);
        GameEventManager.UnregisterEvent(GameEventTypes.UIOpen, uiOpen);
        GameEventManager.UnregisterEvent(GameEventTypes.UIClose, uiClose);
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("home_free_coins");
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("accountTask");
    }
}
