/*
 * Shows a reward popup and animates the reward flying to the balance on AccountInfo or HomeLayer.
 * After OnCreate finds the children and plays a sound and vibration, a caller fills the popup
 * through getAward, showInfo, setMultiAward or showGuaKaFail. It then closes it through showTiXian
 * or the jiabei and putong buttons, with results reported through a callback. Award type 16 is
 * formatted with getRealGold, type 17 as cents shown in yuan, and other types as a count with a
 * server countdown. number.data keeps the raw amount while number.text holds the formatted one,
 * and fly animations draw pooled FlipCoin objects kept per prefab name.
 */
using FairyGUI;
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class AwardTipsPop : GUIBase
{
    public enum AwardType
    {
        GET_AWARD = 0
    }

    private GComponent di;
    private GLoader photo;
    private GTextField number;
    private GGroup jiabeiaward;
    private GButton jiabei, putong;
    private GGroup timer;
    private GGroup jine;
    private GTextField timetext;
    private int count, pos;
    private int getawardType;

    private Dictionary<string, ObjectPool<FlipCoin>> coinPools = new Dictionary<string, ObjectPool<FlipCoin>>();

    private ObjectPool<FlipCoin> coinsPool;

    private bool cancashout;

    private GObject donghua;
    private GLoader donghuaicon;
    private GTextField donghuatext;
    private GTextField donghuamove;

    private Action<int> cbk;

    protected override void OnCreate()
    {
        // Only the local z changes, to -120; x and y stay as they were.
        displayObject.gameObject.transform.localPosition = new Vector3(displayObject.gameObject.transform.localPosition.x,
            displayObject.gameObject.transform.localPosition.y, -120);
        // One above AccountInfo's order, so this popup draws over the top bar.
        sortingOrder = int.MaxValue - 5;
        di = FindChildren<GComponent>("di");
        photo = FindChildren<GLoader>("di/photo");
        number = FindChildren<GTextField>("di/title");
        jiabeiaward = FindChildren<GGroup>("jiabeiaward");
        jiabei = FindChildren<GButton>("jiabei");
        putong = FindChildren<GButton>("putong");
        timer = FindChildren<GGroup>("di/timer");
        timetext = FindChildren<GTextField>("di/time");
        jine = FindChildren<GGroup>("di/jine");
        donghua = FindChildren("n24");
        donghuaicon = FindChildren<GLoader>("n22");
        donghuatext = FindChildren<GTextField>("n23");
        donghuamove = FindChildren<GTextField>("n25");

        SetEventListener(jiabei, EventListenerType.onClick, onClick);
        SetEventListener(putong, EventListenerType.onClick, onClick);
        
        MonoBehaviourSingleton<AudioManager>.Instance.Play("audio-coin");
        MonoBehaviourSingleton<AudioManager>.Instance.Vibrate();
    }

    /// <summary>
    /// showTiXian's last branch checks nohave's visibility to skip the ticket fly after a failed
    /// scratch.
    /// </summary>
    public void showGuaKaFail(int type)
    {
        getawardType = type;
        FindChildren("have").visible = false;
        FindChildren("nohave").visible = true;
    }

    // 生产一个金币飞行物
    public FlipCoin ProduceCoin(string type = null)
    {
        // Null or empty falls back to the default coin prefab name.
        if (string.IsNullOrEmpty(type))
            type = "AwardDropCoin";

        ObjectPool<FlipCoin> pool;
        if (coinPools.ContainsKey(type))
        {
            pool = coinPools[type];
        }
        else
        {
            // A pool is created the first time a prefab name is seen and kept in coinPools under
            // that name.
            pool = new ObjectPool<FlipCoin>(50);
            coinPools.Add(type, pool);
        }

        FlipCoin coin;
        if (pool.PoolCount() > 0)
        {
            coin = pool.Fetch();
            coin.visible = true;
        }
        else
        {
            // New coins are added to contentPane, so they stay children of this popup and go away
            // with it.
            coin = (FlipCoin)UIPackage.CreateObject("AwardTipsPop", type, typeof(FlipCoin));
            contentPane.AddChild(coin);
        }

        return coin;
    }

    /// <summary>
    /// Launches ten coins, one every 0.1 seconds through the "flyRangeCoins" count timer, from di's
    /// position to AccountInfo's gold point for type 0 or cash point otherwise. Nothing happens if
    /// AccountInfo is not open.
    /// </summary>
    void FlyGold(int type)
    {
        var accountInfo = GUIManager.GetView<AccountInfo>("AccountInfo");
        if (accountInfo != null)
        {
            // The prefab name is built from the type, so type 0 gives "AwardDrop0".
            string flyType = "AwardDrop" + type;
            var end = accountInfo.GetGoldPos(contentPane, type);
            var start = di.xy;
            MonoBehaviourSingleton<TimerManager>.Instance.AddCountTimer("flyRangeCoins", 0.1f, _ =>
           {
               var coin = ProduceCoin(flyType);
               coin.AnimateEmitFly(
                   0,
                   start,
                   end,
                   0.6f,
                   () =>
                   {
                       // Each coin goes back to the pool under the same name it was produced with,
                       // so ReclaimCoin finds its pool.
                       ReclaimCoin(coin, flyType);
                   });
           }, 10);
        }
    }

    /// <summary>
    /// Like FlyGold but aimed at HomeLayer; each coin shows the reward's own picture from
    /// photo.url.
    /// </summary>
    void FlayJiangQuan()
    {
        var homeLayer = GUIManager.GetView<HomeLayer>("HomeLayer");
        if (homeLayer != null)
        {
            string flyType = "AwardDropQuan";
            var end = homeLayer.GetGoldPos(contentPane);
            var start = di.xy;
            MonoBehaviourSingleton<TimerManager>.Instance.AddCountTimer("flyRangeCoins", 0.1f, _ =>
            {
                var coin = ProduceCoin(flyType);
                coin.pic.url = photo.url;
                coin.AnimateEmitFly(
                    50,
                    start,
                    end,
                    0.2f,
                    () =>
                    {
                        ReclaimCoin(coin, flyType);
                    });
            }, 10);
        }
    }

    // 回收一个金币飞行物
    public void ReclaimCoin(FlipCoin item, string type)
    {
        // The Dictionary indexer throws for an unknown key, so type must be a name already passed
        // to ProduceCoin.
        coinPools[type].Put(item);
    }

    /// <summary>
    /// Shows the reward icon at the fly destination and a "+amount" label that moves down 30 over 2
    /// seconds, then hides the group. Types 0 and 1 also show the current gold or cash balance,
    /// while other types hide that text and load an icon named after the type.
    /// </summary>
    private void PlayDongHua(int type)
    {
        double amount;
        if (type == 0 || type == 1)
        {
            var accountInfo = GUIManager.GetView<AccountInfo>("AccountInfo");
            if (accountInfo != null)
            {
                var end = accountInfo.GetGoldPos(contentPane, type);
                donghua.visible = true;
                donghuaicon.xy = end;
            }

            // goldCoin is turned into text, while coinRmb is used as it is.
            donghuatext.text = type == 0
                ? MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin.ToString()
                : MonoBehaviourSingleton<GameManager>.Instance.accountManager.coinRmb;
            donghuaicon.url = type == 0 ? "ui://Common/gold" : "ui://Common/quan";
        }
        else
        {
            var homeLayer = GUIManager.GetView<HomeLayer>("HomeLayer");
            if (homeLayer != null)
            {
                var end = homeLayer.GetGoldPos(contentPane);
                donghua.visible = true;
                donghuaicon.xy = end;
            }
            donghuatext.visible = false;
            donghuaicon.url = "ui://AwardTipsPop/" + type;
        }

        // Only type 1 divides by 100, so a cash amount of 250 shows "+2.5" while other types show
        // the raw number.
        amount = type == 1 ? (GameConvert.IntConvert(number.data) / 100d): GameConvert.IntConvert(number.data);
        donghuamove.text = "+" + amount;
        donghuamove.TweenMoveY(donghuamove.y + 30, 2).OnComplete(() =>
        {
            donghua.visible = false;
        });
    }

    /// <summary>
    /// Plays the end-of-award animation for the stored type and then closes. The callback
    /// parameter, which hides the cbk field, gets the IsHaveGuaKa value from local storage.
    /// </summary>
    public void showTiXian(Action<int> cbk)
    {
        var isNewPlayer = GameConvert.IntConvert(MonoBehaviourSingleton<GameManager>.Instance.getLocalStorage("IsHaveGuaKa"));
        if (getawardType == 16)
        {
            // A zero gold amount skips the animation but still closes after 3 seconds.
            if (GameConvert.IntConvert(number.data) != 0)
            {
                FlyGold(0);
                PlayDongHua(0);
            }

            MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("showTiXian", 3, _ =>
            {

                // The popup is destroyed before cbk runs.
                GUIManager.Destroy(this);
                cbk(isNewPlayer);

                // The "newgold" flag makes HomeLayer.TestNewJinBi run only the first time, as long
                // as local storage keeps the flag.
                if (MonoBehaviourSingleton<GameManager>.Instance.getLocalStorage("newgold") != "1")
                { 
                    MonoBehaviourSingleton<GameManager>.Instance.setLocalStorage("newgold", "1");
                   var view = GUIManager.GetView<HomeLayer>("HomeLayer");
                   view?.TestNewJinBi();
                }
            });
        }
        else if (getawardType == 17)
        {
            FindChildren("getaward").visible = false;
            FlyGold(1);
            PlayDongHua(1);

            // cancashout is set only by getAward's convert-list response, so it stays false if
            // that answer has not arrived.
            if (cancashout)
            {
                FindChildren("tixian").visible = true;
                // Both choices close the popup and call cbk; the first also opens CashOut, and
                // each logs an extra point when isNewPlayer is 1.
                FindChildren("nowtixian").OnClick.Add(delegate ()
                {
                    MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000266");
                    GUIManager.Open("CashOut", "CashOut");
                    GUIManager.Destroy(this);
                    cbk(isNewPlayer);
                    if (isNewPlayer == 1)
                    {
                        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000231");
                    }
                });
                FindChildren("butixian").OnClick.Add(delegate ()
                {
                    MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000267");
                    GUIManager.Destroy(this);
                    cbk(isNewPlayer);
                    if (isNewPlayer == 1)
                    {
                        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000232");
                    }
                });
            }
            else
            {
                FlyGold(1);
                PlayDongHua(1);
                MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("showTiXian", 3, _ =>
                {
                    GUIManager.Destroy(this);
                    cbk(isNewPlayer);
                });
            }
        }
        else
        {
            // Ticket-type awards: the fly is skipped when showGuaKaFail has shown the nohave
            // state.
            if (!FindChildren("nohave").visible)
            {
                FlayJiangQuan();
            }
            if (GameConvert.IntConvert(number.data) != 0)
            {
                PlayDongHua(getawardType);
            }
            MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("showTiXian", 3, _ =>
            {
                GUIManager.Destroy(this);
                cbk(isNewPlayer);

                // Like "newgold" above, the "newquan" flag limits TestJiangQuan to the first time.
                if (MonoBehaviourSingleton<GameManager>.Instance.getLocalStorage("newquan") != "1")
                {
                    MonoBehaviourSingleton<GameManager>.Instance.setLocalStorage("newquan", "1");
                    var view = GUIManager.GetView<HomeLayer>("HomeLayer");
                    view?.TestJiangQuan();
                }
            });
        }
    }

    /// <summary>
    /// Type 17 is cents, so 250 gives "2.5元", and other non-gold types append 张, so 3 gives "3张".
    /// </summary>
    private string GetRealCount(int type, int count)
    {
        if (type == 16)
        {
            return NumberUtils.getRealGold(count);
        }
        if (type == 17)
        {
            return (count / 100d) + "元";
        }
        return count + "张";
    }

    /// <summary>
    /// Fills the popup for one award, logs analytics points, starts the countdown or cash-out check
    /// the type needs and sets up the double or claim choice. Without candouble, cbk is called with
    /// 0 at once.
    /// </summary>
    public void getAward(string url, double num, bool candouble, int awardType, Action<int> _cbk = null)
    {
        var isNewPlayer = GameConvert.IntConvert(MonoBehaviourSingleton<GameManager>.Instance.getLocalStorage("IsHaveGuaKa"));
        if (isNewPlayer == 1)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000231");
        }
        else if (isNewPlayer == 2)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000234");
        }
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000265");


        cbk = _cbk;
        photo.url = url;
        // The text uses num truncated to int, while number.data keeps the original double.
        number.text = GetRealCount(awardType, (int)num);
        number.data = num;
        getawardType = awardType;

        // The countdown only shows for types other than 16 and 17.
        timer.visible = awardType != 16 && awardType != 17;
        // 需要倒计时的
        if (timer.visible)
        {
            MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>("https://platform-api.example/luckyday/api/lottery/countdown/" + awardType, Method.GET,
            new object(),
            (model =>
            {
                if (model.IsSuccess)
                {
                    // A popup destroyed before the answer gets no countdown timer.
                    if (isDisposed)
                    {
                        return;
                    }
                    count = GameConvert.IntConvert(model.data);
                    // The server value is taken as milliseconds, so 65000 becomes 65 seconds.
                    count /= 1000;
                    timetext.text = TimerTool.GetHHMMSSTime(count);
                    MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("awardtips", 1, _ =>
                    {
                        count--;
                        // After the tick that takes count below zero, the timer removes itself,
                        // count is held at 0 and 00 time is drawn.
                        if (count < 0)
                        {
                            timer.visible = false;
                            MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("awardtips");
                            count = 0;
                        }
                        timetext.text = TimerTool.GetHHMMSSTime(count);
                    });
                }
                else
                {
                    AlertUtils.Instance.OpenFloatAlert(model.message);
                }
            }), null);
        }

        jine.visible = awardType == 17;
        FindChildren("di/jiang").visible = awardType == 16;
        // Cash awards check whether the new total reaches the first convert-list entry's
        // rmbAmount. For example, num 50 with coinRmb 0.3 gives 0.8, so with rmbAmount 1 the text
        // shows 0.2 still missing.
        if (awardType == 17)
        {
            MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<List<convertListData>>>("https://sdk-api.example/platform/api/trans/fragment/convertAllList", Method.POST,
                new object(),
                (model =>
                {
                    if (model.IsSuccess)
                    {
                        var convertList = model.Content;
                        if (GameConvert.FloatConvert(num) / 100 + GameConvert.FloatConvert(MonoBehaviourSingleton<GameManager>.Instance.accountManager.coinRmb) >= convertList[0].rmbAmount)
                        {
                            // When the amount is enough, the card count decides the text: if
                            // needCardCount exceeds it the remaining cards are shown, otherwise
                            // the "count" variable in the existing text template is filled.
                            MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>("https://platform-api.example/luckyday/api/card/count ", Method.GET,
                                new object(),
                                (model1 =>
                                {
                                    if (model1.IsSuccess)
                                    {
                                        var count = GameConvert.IntConvert(model1.data);
                                        if (convertList[0].extParam.needCardCount > count)
                                        {
                                            FindChildren<GTextField>("di/money").text = "再刮[color=#FF9900]" + (convertList[0].extParam.needCardCount - count) + "[/color]张卡提现[color=#FF9900]" + convertList[0].rmbAmount + "[/color]元";
                                        }
                                        else
                                        {
                                            FindChildren<GTextField>("di/money").SetVar("count", convertList[0].rmbAmount.ToString()).FlushVars();
                                        }
                                    }
                                    else
                                    {
                                        AlertUtils.Instance.OpenFloatAlert(model1.message);
                                    }
                                }), null);
                            // cancashout is set here, before the card-count answer comes back.
                            cancashout = true;
                        }
                        else
                        {
                            var money = convertList[0].rmbAmount - (GameConvert.FloatConvert(MonoBehaviourSingleton<GameManager>.Instance.accountManager.coinRmb) + GameConvert.FloatConvert(num) / 100);
                            FindChildren<GTextField>("di/money").text = "还差[color=#FF9900]" + money + "[/color]元可提现";
                            cancashout = false;
                        }
                    }
                    else
                    {
                        AlertUtils.Instance.OpenFloatAlert(model.message);
                    }
                }), null);
        }


        FPSDisplay.SetText("tip1");
        if (candouble)
        {
            // The double-or-claim group is shown at once, and the plain claim button only appears
            // 3 seconds later.
            FindChildren("getaward").visible = true;
            FindChildren("shuangbei/tips").visible = false;
            FindChildren("shuangbei").OnClick.Add(delegate ()
            {
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000268");
                MonoBehaviourSingleton<GameManager>.Instance.ShowRewardAd(9, (code, adid) =>
               {
                   // Only a watched ad doubles the amount shown.
                   if (code == 1)
                   {
                       var amount = GameConvert.IntConvert(number.data);
                       // The doubled value is also written to number.data, so 100 becomes 200 and
                       // any later read uses 200.
                       number.text = GetRealCount(awardType, amount * 2);
                       number.data = amount * 2;
                       // cbk gets the ad id, while the plain claim below passes 0.
                       cbk?.Invoke(adid);
                       FindChildren("getaward").visible = false;
                   }
               });
            });
            MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("lingqu", 3, _ =>
            {
                FindChildren("lingqu").visible = true;
                FindChildren("lingqu").OnClick.Add(delegate ()
                {
                    FindChildren("getaward").visible = false;
                    MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000269");
                    cbk?.Invoke(0);
                });
            });
        }
        else
        {
            FPSDisplay.SetText("tip1callback");
            cbk?.Invoke(0);
        }
    }

    /// <summary>
    /// countdown is in seconds here, as the ticket cell's timer keeps it.
    /// </summary>
    public AwardTipsPop setMultiAward(int countdown, int pos)
    {
        // pos is later passed to ShowRewardAd as the ad slot when jiabei is clicked; returning
        // this lets callers chain the call after opening.
        count = countdown;
        this.pos = pos;
        showJiaBei();
        return this;
    }

    /// <summary>
    /// Sets icon, text, raw amount and type without any request or timer; the icon name is looked
    /// up in this popup's package.
    /// </summary>
    public void showInfo(string icon, int awardType, int num, Action<int> _cbk = null)
    {
        cbk = _cbk;
        photo.url = "ui://AwardTipsPop/" + icon;
        number.text = GetRealCount(awardType, num);
        number.data = num;
        getawardType = awardType;
    }

    public void updateInfo(int num)
    {
        // The double group hides and the new amount shows, but number.data is left as it was; the
        // popup closes by name 1.5 seconds later.
        jiabeiaward.visible = false;
        number.text = GetRealCount(getawardType, num);
        MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("awardupdateinfo", 1.5f, _ =>
        {
            GUIManager.Destroy("AwardTipsPop");
        });
    }

    public void onClick(EventContext context)
    {
        var button = context.sender as GButton;
        if (button == jiabei)
        {
            // A watched ad sends the ad id to cbk, and any other result closes the popup; putong
            // instead sends 0 and leaves the popup open.
            MonoBehaviourSingleton<GameManager>.Instance.ShowRewardAd(pos, (code, adid) =>
            {
                if (code == 1)
                {
                    cbk?.Invoke(adid);
                }
                else
                {
                    GUIManager.Destroy("AwardTipsPop");
                }

            });
           
        }
        else if (button == putong)
        {
            cbk?.Invoke(0);
        }
    }

    /// <summary>
    /// Shows the double group and counts count down once per second on the "awardtips" timer, the
    /// same name getAward's countdown uses.
    /// </summary>
    private void showJiaBei()
    {
        jiabeiaward.visible = true;
        timer.visible = true;
        timetext.text = TimerTool.GetHHMMSSTime(count);
        MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("awardtips", 1, _ =>
        {
            count--;
            if (count < 0)
            {
                timer.visible = false;
                MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("awardtips");
                count = 0;
            }
            timetext.text = TimerTool.GetHHMMSSTime(count);
        });
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removing "awardtips" stops the countdown that writes to timer and timetext after the
        // popup is gone.
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("awardtips");
    }
}
