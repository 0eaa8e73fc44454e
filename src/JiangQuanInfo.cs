/*
 * Drives a lottery-period detail panel. OnCreate binds the children and routes every button click
 * through onClick, then starts two requests. showInfo fetches the period result into periodData
 * and renders either a ticket-buying view or a result view. InitFreeCoinsBtn fetches the free-coin
 * state that drives the ad button and its countdown. count holds the tickets chosen for purchase,
 * and onRefreshKaQuan keeps it within the gold balance; the two named repeat timers and two event
 * handlers set up here are removed in OnDestroy.
 */
using System;
using DG.Tweening;
using fg;
using FairyGUI;
using ICSharpCode.SharpZipLib.Tar;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

internal class JiangQuanInfo : GUIBase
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
    private GObject winbg;
    private GButton winbtn;
    private GTextField windesc;
    private GTextField win;
    private GTextField playername;
    private GTextField pos;
    private GComponent photo;

    private GButton plus;
    private GButton minus;
    private GButton kaquan;

    /// <summary>
    /// Tickets chosen for the next exchange; it is set to 1 when the buy view opens and again after
    /// each purchase.
    /// </summary>
    private int count;

    /// <summary>
    /// Seconds left until the draw, reduced once per second by the jiangquaninfo timer.
    /// </summary>
    private int time;

    /// <summary>
    /// Server result for the period; it stays null until the request in showInfo succeeds.
    /// </summary>
    private PeriodResultData periodData;

    /// <summary>
    /// Period passed in through this.data when the view was opened.
    /// </summary>
    private PeriodInfoData info;

    /// <summary>
    /// Free-coin state as the handlers below treat it: state 1 claimable, state 0 cooling down for
    /// countdown seconds, state -1 refused with an alert.
    /// </summary>
    private FreeCoinsData freeCoinsData;
    
    protected override void OnCreate()
    {
        this.sortingOrder = (int.MaxValue - 5);
        closebtn = this.FindChildren<GButton>("close");
        helpbtn = this.FindChildren<GButton>("help");
        tips = this.FindChildren<GGroup>("tips");
        tipsclose = this.FindChildren<GButton>("tipsclose");
        closetips = this.FindChildren<GButton>("closetips");
        userGoldAmount = this.FindChildren<GTextField>("userGoldAmount");
        userRmbAmount = this.FindChildren<GTextField>("userDiamondAmount");
        goldBtn = this.FindChildren<GButton>("Goldbutton");
        rmbBtn = this.FindChildren<GButton>("Diamondbutton");
        win = this.FindChildren<GTextField>("win");
        winbg = this.FindChildren<GObject>("awardbg");
        winbtn = this.FindChildren<GButton>("getaward");
        windesc = this.FindChildren<GTextField>("awarddesc");
        
        playername = this.FindChildren<GTextField>("name");
        pos = this.FindChildren<GTextField>("pos");
        photo = this.FindChildren<GComponent>("photo");
        
        plus=this.FindChildren<GButton>("plus");
        minus=this.FindChildren<GButton>("min");
        kaquan=this.FindChildren<GButton>("buy");
        
        
        SetEventListener(winbtn, EventListenerType.onClick, onClick);
        SetEventListener(goldBtn, EventListenerType.onClick, onClick);
        SetEventListener(rmbBtn, EventListenerType.onClick, onClick);
        SetEventListener(closebtn, EventListenerType.onClick, onClick);
        SetEventListener(closetips, EventListenerType.onClick, onClick);
        SetEventListener(tipsclose, EventListenerType.onClick, onClick);
        SetEventListener(helpbtn, EventListenerType.onClick, onClick);
        SetEventListener(kaquan, EventListenerType.onClick, onClick);
        SetEventListener(plus, EventListenerType.onClick, onClick);
        SetEventListener(minus, EventListenerType.onClick, onClick);

        // Fills the balance labels once before the change events are registered, so they show
        // values even if no change event ever fires.
        setUserInfo(GameEventTypes.None, null);
        showInfo();
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_COINS_CHANGE, setUserInfo);
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_JEWELS_CHANGE, setUserInfo);
        
        InitFreeCoinsBtn();
    }


    private void InitFreeCoinsBtn()
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<FreeCoinsData>>(
            "https://platform-api.gamehub.example/luckyday/api/free-award/gold", Method.GET, new object() , (RomateData<FreeCoinsData> model) =>
            {
                if (model.IsSuccess)
                {
                    // The response can arrive after the panel has closed; if no view is found
                    // under this name, nothing is updated.
                    if (GUIManager.GetView("JiangQuanInfo") == null) return;
                    
                    freeCoinsData = model.Content;
                    RefreshFreeBtn();
                }
                else
                {
                    // A failed request hides the ad button rather than leaving it in an unknown
                    // state.
                    rmbBtn.visible = false;
                }
            });
    }

    private void RefreshFreeBtn()
    {
        // Only state 1 looks clickable, and every other state is grayed; states other than 0 and 1
        // leave the title unchanged.
        rmbBtn.grayed = freeCoinsData.state != 1;
                    
        if (freeCoinsData.state == 1)
        {
            rmbBtn.title = "增加";
        } else if (freeCoinsData.state == 0)
        {
            rmbBtn.title = freeCoinsData.countdown.ToString();
            // Any earlier timer under this key is removed before the new one is added, so a
            // refresh runs a single countdown.
            MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("jiangquaninfo_free_coins");
            MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("jiangquaninfo_free_coins", 1f, args =>
            {
                // Example: a countdown of 3 shows 2, 1 and 0 on the next ticks. The tick after
                // reaching 0 removes the timer and re-renders as state 1 locally, without asking
                // the server.
                if (freeCoinsData.countdown <= 0)
                {
                    MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("jiangquaninfo_free_coins");
                    freeCoinsData.state = 1;
                    RefreshFreeBtn();
                    return;
                }

                freeCoinsData.countdown--;
                rmbBtn.title = freeCoinsData.countdown.ToString();
            });
        }
    }
    

    /// <summary>
    /// The ticket count only changes when the player can afford newCount tickets, so count never
    /// exceeds what the gold balance covers. The cost label still shows the requested amount. For
    /// example, with useCoin 50 and 120 gold, asking for 3 keeps count at 2 but the label shows
    /// 150.
    /// </summary>
    private void onRefreshKaQuan(int newCount)
    {
        int goldCoin = MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin;

        if (goldCoin >= newCount * periodData.useCoin)
        {
            count = newCount;
            kaquan.title = count+"张卡券";
            kaquan.data = 0;
        }
    
        // Plus stays enabled only if one more ticket is affordable; with useCoin 100 and 250 gold,
        // newCount 2 needs 300 for a third ticket, so plus is disabled.
        plus.enabled = goldCoin >= (newCount + 1) * periodData.useCoin;

        this.FindChildren("cost").asTextField.text = "花费" + newCount * periodData.useCoin + "金币";
    
        // Minus is judged on the kept count, so it is disabled at a single ticket and the buttons
        // cannot take count below 1.
        minus.enabled = count > 1;

        // When even one ticket is unaffordable, the buy button switches to a get-more-coins label
        // with data 1. buyKaQuan reads that value and sends the player elsewhere instead of
        // exchanging.
        if (count == 1 && goldCoin < periodData.useCoin)
        {
            kaquan.title = "获得更多金币";
            kaquan.data = 1;
        }
        
    }
    
    
    private void onShowInfo()
    {
        // A status of 1 marks a drawn period, and every other value shows the pending view with
        // its countdown.
        FindChildren("opened").visible = periodData.status == 1;
        FindChildren("unopen").visible = periodData.status != 1;
        win.text = "赢  "+periodData.awName;
        if (periodData.status != 1)
        {
            // countDown is divided by 1000 with integer division, so the remainder is dropped; for
            // example, 3725500 gives 3725 seconds.
            FindChildren("time").asTextField.text = "待开奖:"+TimerTool.GetHHMMSSTime(periodData.countDown / 1000);
            
            time = periodData.countDown / 1000;
            
            // time is clamped at 0, so after the draw the label stays at zero until OnDestroy
            // removes this timer.
            MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("jiangquaninfo", 1f,  args =>
            {
                time--;

                if (time < 0)
                {
                    time = 0;
                } 
                
                FindChildren("time").asTextField.text = "待开奖:" + TimerTool.GetHHMMSSTime(time);
            });
            
        }
        

        // The buy view needs both haveFree and status on the passed-in info to differ from 1;
        // otherwise the result view shows the winner.
        if (info.haveFree != 1 && info.status!=1)
        {
            FindChildren("my").visible = true;
            FindChildren("mycount").asTextField.text = periodData.currNum.ToString();
            
            count = 1;
            onRefreshKaQuan(1);
        }
        else
        {
            FindChildren("chaxun").visible = true;
            // The viewer is the winner when the period's userId equals the local uid, and that
            // decides the award background, the button title and the message.
            var me = periodData.userId == MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData.uid;
            winbg.visible = me;
            winbtn.title = me ? "领取奖励" : "好运继续";
            windesc.text = me ? "恭喜你\n获得"+periodData.awName : "别灰心，下一个大奖就是你";

            playername.text = periodData.nk;
            pos.text = periodData.area;
            if (!string.IsNullOrEmpty(periodData.headImg))
            {
                photo.GetChild("photo").asLoader.url = periodData.headImg;
            }
        }

        
    }

    private void showInfo()
    {
        // this.data must be a PeriodInfoData, because the as-cast yields null for any other type.
        info = this.data as PeriodInfoData;

        int period = GameConvert.IntConvert(info.period);

        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<PeriodResultData>>(
            "https://platform-api.gamehub.example/luckyday/api/lottery/result/"+period, Method.POST, new object(), (RomateData<PeriodResultData> model) =>
        {
            if (model.IsSuccess)
            {
                if (GUIManager.GetView("JiangQuanInfo") == null) return;
          
                this.periodData = model.Content;
                onShowInfo();
            }
            else
            {
                AlertUtils.Instance.OpenFloatAlert(model.message);
            }
        });
    }

    public void onClick(EventContext context)
    {
        // Buttons are matched by reference against the bound fields, and a sender that matches
        // none of them is ignored.
        GButton button = context.sender as GButton;
        if (button == closebtn)
        {
            // chaxun is made visible only by the result branch of onShowInfo, so the two
            // BuryingPoint codes separate a close from the result view from a close from the buy
            // view.
            if (FindChildren("chaxun").visible)
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000287");
            else
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000292");
            GUIManager.Destroy(this);
        }
        else if (button == helpbtn)
        {
            tips.visible = true;
        }
        else if (button == closetips || button == tipsclose)
        {
            tips.visible = false;
        }
        else if (button == winbtn)
        {
            goWin();
        }
        else if (button == rmbBtn)  // 看广告领取金币
        {
            onGoldOpenPop();
        }
        else if (button == goldBtn)  // 进入到提现页面
        {
            onRmbOpenPop();
        }
        else if (button == plus)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000293");
            // Plus and minus pass the requested count, and onRefreshKaQuan decides whether count
            // actually changes.
            onRefreshKaQuan(count+1);
        }else if (button == minus)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000294");
            onRefreshKaQuan(count-1);
        }else if (button == kaquan)
        {
            buyKaQuan();
        }
    }

    private void buyKaQuan()
    {
        // kaquan.data is 0 while a ticket is affordable and 1 after the label switched to getting
        // more coins.
        int type = GameConvert.IntConvert(kaquan.data);

        if (type == 0)
        {
            // info is re-read from this.data here, giving the same period that showInfo used.
            info = this.data as PeriodInfoData;
            int period = GameConvert.IntConvert(info.period);

            var param = new
            {
                count = count,
                period = period
            };

            MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>(
                "https://platform-api.gamehub.example/luckyday/api/lottery/exchange", Method.POST, param,
                (RomateData<object> model) =>
                {
                    if (model.IsSuccess)
                    {
                        if (GUIManager.GetView("JiangQuanInfo") == null)
                            return;
                        // The response's data is read as the new ticket total and replaces the
                        // mycount label.
                        int totalCount = GameConvert.IntConvert(model.data);
                        FindChildren("mycount").asTextField.text = totalCount.ToString();
                        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000296");
                        // After the account refresh, count resets to 1 and the buttons are
                        // recomputed from the new gold balance.
                        MonoBehaviourSingleton<GameManager>.Instance.accountManager.RefreshAccount(
                            (int succ) =>
                            {
                                if (GUIManager.GetView("JiangQuanInfo") == null)
                                    return;
                                count = 1;
                                onRefreshKaQuan(count);
                            });
                    }
                    else
                    {
                        AlertUtils.Instance.OpenFloatAlert(model.message);
                    }
                });
        }
        else
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000295");
            AccountInfo.BackToGuaGua();
        }

    }

    private void WatchAdAndGetCoins()
    {
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000254");

        // These checks stop an ad from playing when the server-reported state would reject the
        // reward. A tap before the state has arrived does nothing.
        if (freeCoinsData == null) return;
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
            
        
        // Only result code 1 leads to a claim request; any other code ends without a message.
        MonoBehaviourSingleton<GameManager>.Instance.ShowRewardAd(11, (code, adid) =>
        {
            if (code == 1)
            {
                // adId and a time value scaled by 1000 as a long are passed through
                // EncyrptUtils.encodeQuery and sent with the account's kv.
                var param = new
                {
                    adId = adid,
                    time = TimerTool.GetUnixTime(DateTime.Now) * 1000L,
                };

                MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<Awards>>(
                    "https://platform-api.gamehub.example/luckyday/api/free-award/receive/gold",
                    Method.POST, new
                    {
                        kv = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData.kv,
                        param = EncyrptUtils.encodeQuery(param)
                    }, (RomateData<Awards> model) =>
                    {
                        if (model.IsSuccess)
                        {
                            SimpleAwardTipsPop awardPop =
                                GUIManager.Open("AwardTipsPop", "SimpleAwardTipsPop") as SimpleAwardTipsPop;
                            if (awardPop != null)
                            {
                                awardPop.showInfo(model.Content.awardType, model.Content.awardNum);
                            }

                            // Re-fetching the free-coin state lets the server's new state and
                            // countdown drive the button.
                            InitFreeCoinsBtn();
                        }
                    });
            }
        });
    }

    private void onGoldOpenPop()
    {
        WatchAdAndGetCoins();
    }

    private void onRmbOpenPop()
    {
        GUIManager.Open("CashOut", "CashOut");
    }

    private void goWin()
    {
        // Uses the same winner test as onShowInfo.
        var isMe = periodData.userId == MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData.uid;
        
        if (isMe)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000289");
            
            // The claim request sits in the delegate passed to Open, and showInfo(17, awNum) fills
            // the popup with the award amount.
            GUIManager.Open<SimpleAwardTipsPop>("AwardTipsPop", "SimpleAwardTipsPop", null, delegate (object o)
            {
                MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>(
                    "https://platform-api.gamehub.example/luckyday/api/lottery/receive/"+periodData.period , Method.POST, new object() , (RomateData<object> model) =>
                    {
                        if (model.IsSuccess)
                        {
                            // On success the panel is destroyed by name and the account is
                            // refreshed, so the balances include the award.
                            GUIManager.Destroy("JiangQuanInfo");
                            MonoBehaviourSingleton<GameManager>.Instance.accountManager.RefreshAccount();
                        }
                        else
                        {
                            AlertUtils.Instance.OpenFloatAlert(model.message);
                        }
                    });
            }).showInfo(17, periodData.awNum);
        }
        else
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000288");
            GUIManager.Destroy(this);
        }
        
        
    }
    private void setUserInfo(GameEventTypes eventType, params object[] args)
    {
        
        int goldCoin = MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin;

        // Large balances are scaled. 123456789 becomes 1.2345679, rounds to 1.23 and is shown with
        // 亿; 15000 gives 1.5 with 万, and 20000 gives 2 because 0.## drops trailing zeros. Below
        // 10000 the raw number is shown.
        if (goldCoin >= 100000000)
        {
            
            double resValue = System.Math.Round(goldCoin / 1.0e8f, 2);

            userGoldAmount.text = resValue.ToString("0.##") + "亿";

        }else if (goldCoin >= 10000)
        {
            double resValue = System.Math.Round(goldCoin / 1.0e4f, 2);
            
            userGoldAmount.text = resValue.ToString("0.##") + "万";
            
        }
        else
        {
            userGoldAmount.text = goldCoin.ToString();
        }
        
       
        userRmbAmount.text = MonoBehaviourSingleton<GameManager>.Instance.accountManager.coinRmb+"元";
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Every timer key and RegisterEvent from OnCreate needs its removal here, with the same
        // key and the same method reference.
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("jiangquaninfo");
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("jiangquaninfo_free_coins");
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_COINS_CHANGE, setUserInfo);
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_JEWELS_CHANGE, setUserInfo);
    }
}
