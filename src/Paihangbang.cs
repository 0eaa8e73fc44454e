/*
 * Shows a score leaderboard panel with two tabs, each loaded from a server endpoint. The rows go
 * to a virtual list rendered one by one from rankListData, and the caller's own entry goes to a
 * separate row. The today tab also starts a once-a-second countdown to the next board release. A
 * separate flow fetches the state of a free-coins button and shows either a ready title or a
 * ticking countdown; clicking it plays a reward ad and posts a claim. Both countdowns run on named
 * TimerManager timers, which OnDestroy removes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

public class Paihangbang : GUIBase
{
    private GButton closebtn;
    private GButton helpbtn;
    private GTextField date;
    private GComponent playerself;
    private GList paihangList;
    private GButton last;
    private GButton zuori;
    private GGroup tips;
    private GButton tipsclose;
    private GButton closetips;
    /// <summary>
    /// Filled from name1 to name3 and player1 to player3 by the three-pass loop in OnCreate.
    /// </summary>
    private GTextField[] names = new GTextField[3];
    private GComponent[] player = new GComponent[3];
    private Controller c1;
    /// <summary>
    /// Rows for the tab on screen. Each successful response replaces this list, and ItemRender
    /// indexes it, so numItems is set only after it has been assigned.
    /// </summary>
    private List<RankMeData> rankListData = new List<RankMeData>();
    /// <summary>
    /// The caller's own entry from the latest response; onRefreshMe reads it.
    /// </summary>
    private RankMeData rankMe;
    /// <summary>
    /// Seconds left until release, decremented by the paihangbanginfo timer.
    /// </summary>
    private int time;
    private GButton freeCoinsBtn;
    /// <summary>
    /// Null until the first button-state reply succeeds, and WatchAdAndGetCoins returns early while
    /// it is null. State 1 means claimable, while 0 and -1 show a countdown.
    /// </summary>
    private FreeCoinsData freeCoinsData;

    protected override void OnCreate()
    {
        // Puts the panel near the top of the draw order, above ordinary views.
        sortingOrder = int.MaxValue - 5;
        closebtn = this.FindChildren<GButton>("close");
        helpbtn = this.FindChildren<GButton>("help");
        date = this.FindChildren<GTextField>("fabang");
        tips = this.FindChildren<GGroup>("tips");
        tipsclose = this.FindChildren<GButton>("tipsclose");
        closetips = this.FindChildren<GButton>("closetips");
        playerself = this.FindChildren<GComponent>("self");
        last = this.FindChildren<GButton>("last");
        zuori = this.FindChildren<GButton>("zuori");
        for (var i = 0; i < 3; i++)
        {
            names[i] = this.FindChildren<GTextField>("name" + (i + 1));
            player[i] = this.FindChildren<GComponent>("player" + (i + 1));
        }


        SetEventListener(closebtn, EventListenerType.onClick, onClick);
        SetEventListener(closetips, EventListenerType.onClick, onClick);
        SetEventListener(tipsclose, EventListenerType.onClick, onClick);
        SetEventListener(helpbtn, EventListenerType.onClick, onClick);
        SetEventListener(last, EventListenerType.onClick, onClick);
        SetEventListener(zuori, EventListenerType.onClick, onClick);

        paihangList = this.FindChildren<GList>("list");
        // In a virtual list FairyGUI creates only the visible rows and reuses them, calling
        // ItemRender for each index as it comes into view.
        paihangList.itemRenderer = ItemRender;
        paihangList.SetVirtual();

        // c1 must be looked up before showPaiHang runs, because showPaiHang writes its
        // selectedIndex.
        c1 = contentPane.GetController("c1");
        showPaiHang(0);

        freeCoinsBtn = this.FindChildren<GButton>("freeCoinsBtn");
        freeCoinsBtn.OnClick.Add(onClick);
        // Runs independently of the ranking request; the button keeps its default look until the
        // reply arrives.
        InitFreeCoinsBtn();
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000270");
    }

    /// <summary>
    /// Fills the self row from rankMe, so rankMe must be set first; both tab callbacks assign it
    /// just before calling here.
    /// </summary>
    void onRefreshMe()
    {
        playerself.GetChild("bg").visible = false;
        playerself.GetChild("num").asTextField.text = rankMe.index.ToString();
        if (!String.IsNullOrEmpty(rankMe.img))
        {
            playerself.GetChild("player").asCom.GetChild("photo").asLoader.url = rankMe.img;
        }
        else
        {
            playerself.GetChild("player").asCom.GetChild("photo").asLoader.url = "ui://Common/app-local-icon_user";
        }

        playerself.GetChild("name").asTextField.text = rankMe.nk;
        // An index of zero or below shows dashes instead of score and award. The list rows decide
        // this with the holder flag instead.
        if (rankMe.index <= 0)
        {
            playerself.GetChild("award").visible = false;
            playerself.GetChild("awardnum").asTextField.text = "-";
            playerself.GetChild("quannum").asTextField.text = "-";
        }
        else
        {
            playerself.GetChild("award").visible = true;
            // awardType 16 loads the gold icon; any other type loads the quan icon.
            playerself.GetChild("award").asLoader.url = rankMe.awardType == 16
                ? "ui://Common/gold"
                : "ui://Common/quan";

            // Scores are shortened: 150000000 becomes 1.5 with 亿; 123456 becomes 12.3456, which
            // rounds to 12.35 and gets 万; 9999 is shown in full.
            if (rankMe.score >= 100000000)
            {
                double decimals = Math.Round((float) rankMe.score / 100000000, 2);
                playerself.GetChild("awardnum").asTextField.text = decimals.ToString("0.##") + "亿";
            }
            else if (rankMe.score >= 10000)
            {
                double decimals = Math.Round((float) rankMe.score / 10000, 2);
                playerself.GetChild("awardnum").asTextField.text = decimals.ToString("0.##") + "万";
            }
            else
            {
                playerself.GetChild("awardnum").asTextField.text = rankMe.score.ToString();
            }

            // As in the list rows: gold (awardType 16) shows raw, otherwise hundredths as 元, so
            // 1250 shows as 12.5元.
            double quan = rankMe.awardNum / 100.0;
            playerself.GetChild("quannum").asTextField.text = rankMe.awardType == 16 ? rankMe.awardNum.ToString() : quan.ToString("0.##") + "元";
        }
    }

    void onRefreshTime(int _time)
    {
        // The response gives milliseconds, and both the label and the counter use whole seconds,
        // so 3725500 becomes 3725.
        date.text = TimerTool.GetHHMMSSTime(_time / 1000) + "后发榜";
        time = _time / 1000;
        // Ticks once a second, counting down and clamping at zero so the label never goes
        // negative.
        MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("paihangbanginfo", 1.0f, args =>
        {
            time--;
            if (time < 0)
            {
                time = 0;
            }

            date.text = TimerTool.GetHHMMSSTime(time) + "后发榜";
        });
    }

    /// <summary>
    /// Selects page index on c1 and reloads that tab. Index 0 requests the today endpoint and
    /// restarts the release countdown; any other value requests the yesterday endpoint.
    /// </summary>
    void showPaiHang(int index)
    {
        c1.selectedIndex = index;
        // Clears the old rows and the list at once; the new count is set when the response arrives.
        rankListData.Clear();
        paihangList.numItems = 0;
        if (index == 0)
        {
            MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<RankData>>("https://platform-api.example/luckyday/api/score/today/rank"
                , Method.GET
                , new object()
                , model =>
                {
                    // On failure the server message is shown, and the list stays empty because it
                    // was cleared above.
                    if (model.IsSuccess)
                    {
                        if (GUIManager.GetView("Paihangbang") == null)
                        {
                            //页面已关闭，实测大厅加载数据较慢，有可能回调过来已经关了
                            return;
                        }

                        var data = model.Content;
                        rankMe = data.rankMe;
                        rankListData = data.scoreRanks;
                        onRefreshTime(data.time);
                        onRefreshMe();
                        // Setting numItems makes the virtual list call ItemRender, which reads
                        // rankListData, so the list has to be assigned first.
                        paihangList.numItems = rankListData.Count;
                    }
                    else
                    {
                        AlertUtils.Instance.OpenFloatAlert(model.message);
                    }
                }
            );
        }
        else
        {
            // The yesterday response starts no countdown.
            MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<RankData>>(
                "https://platform-api.example/luckyday/api/score/yester/rank"
                , Method.GET
                , new object()
                , model =>
                {
                    if (model.IsSuccess)
                    {
                        if (GUIManager.GetView("Paihangbang") == null)
                        {
                            return;
                        }

                        var data = model.Content;
                        rankMe = data.rankMe;
                        rankListData = data.scoreRanks;
                        onRefreshMe();
                        paihangList.numItems = rankListData.Count;
                    }
                    else
                    {
                        AlertUtils.Instance.OpenFloatAlert(model.message);
                    }
                }
            );
        }
    }

    /// <summary>
    /// Renders one row from rankListData[index]. Here index is the position in the list, while
    /// item_data.index is the rank that is shown.
    /// </summary>
    void ItemRender(int index, GObject item)
    {
        GComponent commonItem = item.asCom;
        RankMeData item_data = rankListData[index];
        // The background is visible only on even positions, which gives alternating stripes.
        commonItem.GetChild("bg").visible = index % 2 == 0;
        // Ranks 1 to 3 get a badge image named after the rank itself; for example, rank 2 loads
        // the Paihangbang item named 2.
        commonItem.GetChild("pai").visible = item_data.index <= 3;
        if (item_data.index <= 3)
        {
            commonItem.GetChild("pai").asLoader.url = $"ui://Paihangbang/{item_data.index}";
        }

        commonItem.GetChild("num").asTextField.text = item_data.index.ToString();
        if (!String.IsNullOrEmpty(item_data.img))
        {
            commonItem.GetChild("player").asCom.GetChild("photo").asLoader.url = item_data.img;
        }
        else
        {
            commonItem.GetChild("player").asCom.GetChild("photo").asLoader.url = "ui://Common/app-local-icon_user";
        }

        commonItem.GetChild("name").asTextField.text = item_data.nk;
        // A holder value of 1 hides the award icon and puts dashes in both award columns.
        if (item_data.holder == 1)
        {
            commonItem.GetChild("award").visible = false;
            commonItem.GetChild("awardnum").asTextField.text = "-";
            commonItem.GetChild("quannum").asTextField.text = "-";
        }
        else
        {
            commonItem.GetChild("award").visible = true;
            commonItem.GetChild("award").asLoader.url =
                item_data.awardType == 16 ? "ui://Common/gold" : "ui://Common/quan";
            // Uses the same 亿 and 万 shortening as the self row, but divides by float literals.
            if (item_data.score >= 100000000)
            {
                double score = Math.Round(item_data.score / 100000000f, 2);
                commonItem.GetChild("awardnum").asTextField.text = score.ToString("0.##") + "亿";
            }
            else if (item_data.score >= 10000)
            {
                double score = Math.Round(item_data.score / 10000f, 2);
                commonItem.GetChild("awardnum").asTextField.text = score.ToString("0.##") + "万";
            }
            else
            {
                commonItem.GetChild("awardnum").asTextField.text = item_data.score.ToString();
            }

            if (item_data.awardType == 16)
            {
                commonItem.GetChild("quannum").asTextField.text = item_data.awardNum.ToString();
            }
            else
            {
                double quan = item_data.awardNum / 100.0;
                commonItem.GetChild("quannum").asTextField.text = quan.ToString("0.##") + "元";
            }
        }
    }


    /// <summary>
    /// Shared click handler for the panel's buttons. It compares the sender with each button field,
    /// runs the first match and returns, so later comparisons are skipped.
    /// </summary>
    public void onClick(EventContext context)
    {
        GButton target = context.sender as GButton;
        if (target == closebtn)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000271");
            // Destroying the panel runs OnDestroy, which stops both timers.
            GUIManager.Destroy(this);
            return;
        }

        if (target == helpbtn)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000272");
            tips.visible = true;
            return;
        }

        if (target == closetips || target == tipsclose)
        {
            tips.visible = false;
            return;
        }

        // last loads tab 1 and zuori loads tab 0, and each records its own tracking point first.
        if (target == last)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000273");
            showPaiHang(1);
            return;
        }

        if (target == zuori)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000274");
            showPaiHang(0);
            return;
        }

        if (target == freeCoinsBtn)
        {
            WatchAdAndGetCoins();
            return;
        }
    }

    /// <summary>
    /// Fetches the free-coins state. It runs again after a successful claim to pick up the new
    /// state, and a failed request hides the button.
    /// </summary>
    private void InitFreeCoinsBtn()
    {
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<FreeCoinsData>>(
            "https://platform-api.example/luckyday/api/free-award/gold",
            Method.GET,
            new object(),
            model =>
            {
                if (model.IsSuccess)
                {
                    // The reply can arrive after the panel is closed; its widgets are then left alone.
                    if (GUIManager.GetView("Paihangbang") == null)
                    {
                        return;
                    }
                    freeCoinsData = model.Content;
                    RefreshFreeBtn();
                }
                else
                {
                    freeCoinsBtn.visible = false;
                }
            }
        );
    }

    /// <summary>
    /// State 1 shows the ready title without a background. Every other state shows a countdown in
    /// seconds taken from freeCoinsData.countdown.
    /// </summary>
    private void RefreshFreeBtn()
    {
        if (freeCoinsData.state == 1)
        {
            freeCoinsBtn.title = "免费金币";
            freeCoinsBtn.GetChild("titleBg").visible = false;
            return;
        }

        // For state -1 the countdown is computed locally as the seconds left until local midnight:
        // at 23:00 it is 86400 minus 82800, which is 3600.
        if (freeCoinsData.state == -1)
        {
            // 次数用完后，持续看广告，但不发送倒计时，计算本地倒计时时间
            freeCoinsData.countdown =
                Convert.ToInt32((TimerTool.GetUnixTime(DateTime.Today) + 86400 -
                                 TimerTool.GetUnixTime(DateTime.Now)));
        }

        freeCoinsBtn.GetChild("titleBg").visible = true;
        freeCoinsBtn.title = TimerTool.GetHHMMSSTime(freeCoinsData.countdown);

        // Removing the named timer first leaves a single ticking timer when this runs again after
        // a refetch.
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("rankFreeCoins");
        // Each tick lowers countdown by one. At zero the state is set to 1 locally and the button
        // is redrawn as ready, without asking the server.
        MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("rankFreeCoins", 1.0f, args =>
        {
            // 倒计时结束后，自动刷新
            if (freeCoinsData.countdown <= 0)
            {
                MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("rankFreeCoins");
                freeCoinsData.state = 1;
                RefreshFreeBtn();
                return;
            }

            freeCoinsData.countdown--;
            freeCoinsBtn.title = TimerTool.GetHHMMSSTime(freeCoinsData.countdown);
        });
    }

    /// <summary>
    /// Checks the cached state before playing an ad: nothing happens before the first reply
    /// arrives, and states -1 and 0 only show an alert.
    /// </summary>
    private void WatchAdAndGetCoins()
    {
        if (freeCoinsData == null)
        {
            return;
        }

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

        // The ad callback passes a result code and an ad id, and only code 1 leads to a claim
        // request.
        MonoBehaviourSingleton<GameManager>.Instance.ShowRewardAd(15, (code, adid) =>
        {
            if (code == 1)
            {
                // The claim query carries the ad id and the current Unix time multiplied by 1000.
                // EncyrptUtils.encodeQuery encodes it, and it is sent together with the account
                // kv.
                var data = new
                {
                    adId = adid,
                    timestamp = TimerTool.GetUnixTime(DateTime.Now) * 1000
                };
                MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<Awards>>(
                    "https://platform-api.example/luckyday/api/free-award/receive/gold",
                    Method.POST,
                    new
                    {
                        userInfo = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData.kv,
                        query = EncyrptUtils.encodeQuery(data)
                    },
                    model =>
                    {
                        if (model.IsSuccess)
                        {
                            // If the opened popup cannot be cast to SimpleAwardTipsPop, showInfo
                            // is skipped.
                            var tipPanel =
                                GUIManager.Open("AwardTipsPop", "SimpleAwardTipsPop", null) as
                                    SimpleAwardTipsPop;
                            if (tipPanel != null)
                            {
                                tipPanel.showInfo(model.Content.awardType, model.Content.awardNum);
                            }

                            // Refetches the button state so the button reflects the claim.
                            InitFreeCoinsBtn();
                        }
                    }
                );
            }
        });
    }

    /// <summary>
    /// Both repeat timers capture this panel's widgets, so they are removed before the base
    /// teardown.
    /// </summary>
    protected override void OnDestroy()
    {
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("paihangbanginfo");
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("rankFreeCoins");
        base.OnDestroy();
    }
}
