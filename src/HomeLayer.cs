/*
 * Drives a FairyGUI home screen for scratch cards. It loads card, egg, rank and ticket data over
 * HTTP, shows a looping horizontal list of three card types, and gives each type a looping
 * vertical list of theme cards. It also handles touches on those cards for unlocking, scratching
 * and claiming rewards. The fetched cardData feeds every renderer, so showGuiKa must finish before
 * playlist gets items. selectIndex tracks the centred card type, zhutiName holds the chosen theme
 * per type, and lastTime runs an idle clock that brings up the hint component shou. A scratch
 * finish event leads to onFinishGuaKa, then AwardTipsPop, then ReceiveAward, which rewrites
 * cardData, re-renders and may reveal an egg card through showDan.
 */
using System;
using System.Collections.Generic;
using Com.Candy.NorreTec.Scripts.Data.Model;
using cn.sharesdk.unity3d;
using DG.Tweening;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Spine.Unity;
using Spine;

public class HomeLayer : GUIBase
{
    /// <summary>
    /// Opened periods followed by current ones, rebuilt by showMyJiangQuan and read by index in
    /// ItemRender, so its order is the ticket list's order.
    /// </summary>
    private List<PeriodInfoData> periodInfoData = new List<PeriodInfoData>();
    GButton candanbtn;
    GButton jiangchibtn;
    GButton meiribangbtn;
    GButton wanfabtn;
    GButton zhutibtn;
    GButton allbtn;
    GButton caidanhelp;
    GTextField caidanmoney;
    GTextField caidanleft;
    GTextField caidantime;
    /// <summary>
    /// Seconds left on the egg countdown; the "caidanhome" repeat timer counts it down once per
    /// second.
    /// </summary>
    private int caidanCountdown;
    GLoader jiangchiloarder;
    GTextField quancount;
    GTextField quantime;
    GList jiangquanList;
    /// <summary>
    /// Kept in a field so OnClick.Set gets the same delegate on every render of a recycled ticket
    /// item.
    /// </summary>
    EventCallback0 onTicketClick;

    GTextField bangcount;
    GTextField bangtime;
    /// <summary>
    /// Seconds left on the rank countdown, decremented once per second by the "paihangbanghome"
    /// timer and never below zero.
    /// </summary>
    private int bangCountdown;

    /// <summary>
    /// Horizontal looping list with one page per card type; playRender names each page after its
    /// card type number, and other code parses that name back with GameConvert.IntConvert.
    /// </summary>
    GList playlist;
    /// <summary>
    /// Inner theme lists per card type, reassigned on every playRender because virtual outer pages
    /// are recycled and may hold a different type after a refresh.
    /// </summary>
    GList wanfa1;
    GList wanfa2;
    GList wanfa3;

    /// <summary>
    /// Slot cardType-1 holds the theme code currently chosen for that type; filled from
    /// defaultThemeCode, changed by ScrollEnd and Jump, and compared against item names to find the
    /// active card.
    /// </summary>
    private string[] zhutiName = new string[3];

    /// <summary>
    /// onCardTouch, onHelpClick and the scroll callbacks are cached so Set always receives one
    /// instance and never stacks duplicates on recycled items.
    /// </summary>
    EventCallback1 onCardTouch;
    EventCallback1 onHelpClick;
    CardData cardData;

    EventCallback1 onScrollStart;
    EventCallback1 onScrollEnd;
    /// <summary>
    /// Kept so OnDestroy can remove exactly the stage handler that OnCreate added.
    /// </summary>
    EventCallback1 onStageMove;

    /// <summary>
    /// Card type number, 1 to 3, of the page currently centred in playlist.
    /// </summary>
    private int selectIndex;

    GComponent shou;

    TypingEffect typing;

    GLoader xuanzhuan;

    GameObject danSpine;

    /// <summary>
    /// Time.time of the last interaction; -1 switches the idle hint off. OnUpdate shows the hint
    /// once more than 5 seconds have passed since this value.
    /// </summary>
    float lastTime;

    /// <summary>
    /// Snapshot texture, allocated on the first capture and reused by later ones.
    /// </summary>
    private Texture2D mTexture;

    private ObjectPool<FlipCoin> coinsPool;

    /// <summary>
    /// Holds the Spine Complete handler so the handler can unsubscribe itself after running once.
    /// </summary>
    private Spine.AnimationState.TrackEntryDelegate ac;

    /// <summary>
    /// One pool per coin prefab name, each created with a capacity of 50.
    /// </summary>
    private Dictionary<string, ObjectPool<FlipCoin>> coinPools = new Dictionary<string, ObjectPool<FlipCoin>>();

    /// <summary>
    /// Wires lists, buttons and events. Card data arrives only later, through the Spine preload
    /// callback.
    /// </summary>
    protected override void OnCreate()
    {
        // showGuiKa is first called inside this callback, so cards render only after danSpine
        // exists; showDan activates danSpine and would fail if it were still null.
        MonoBehaviourSingleton<SpineManager>.Instance.PreLoadObj("dan", (o) =>
        {
            // The egg animation object stays inactive until showDan attaches it to a card.
            danSpine = o;
            danSpine.SetActive(false);
            showGuiKa();
        });
        shou = FindChildren<GComponent>("hand");
        // Keeps x and y and sets local z to -120; the overlay "mengbanmeiri" receives the same z
        // in the tutorial methods.
        shou.displayObject.gameObject.transform.localPosition = new Vector3(
                shou.displayObject.gameObject.transform.localPosition.x, shou.displayObject.gameObject.transform.localPosition.y,-120f);
        xuanzhuan = FindChildren<GLoader>("xuanzhuan");
        xuanzhuan.displayObject.gameObject.transform.localPosition = new Vector3(
                xuanzhuan.displayObject.gameObject.transform.localPosition.x, xuanzhuan.displayObject.gameObject.transform.localPosition.y, -120f);

        caidanmoney = FindChildren<GTextField>("caidan/caidancount");
        caidanleft = FindChildren<GTextField>("caidan/leftcount");
        caidantime = FindChildren<GTextField>("caidan/caidantime");
        candanbtn = FindChildren<GButton>("caidan/caidan");
        jiangchibtn = FindChildren<GButton>("jiangchi");
        meiribangbtn = FindChildren<GButton>("meiribang/meiribang");
        wanfabtn = FindChildren<GButton>("wanfa");
        zhutibtn = FindChildren<GButton>("zhuti");
        allbtn = FindChildren<GButton>("quanbu");


        // Ticket list; showMyJiangQuan scrolls it every 4 seconds on the "homeinfofour" timer.
        jiangquanList = FindChildren<GList>("jiangchilist");
        jiangquanList.itemRenderer = ItemRender;
        // Virtual and looping, so scrolling up forever wraps around instead of stopping at the
        // end.
        jiangquanList.SetVirtualAndLoop();
        // While a finger is on the ticket list the auto-scroll timer is paused, and it resumes on
        // release, so the list does not jump under the user.
        jiangquanList.onTouchBegin.Add(() =>
        {
            MonoBehaviourSingleton<TimerManager>.Instance.PauseTimer("homeinfofour", true);
        });
        jiangquanList.onTouchEnd.Add(() =>
        {
            MonoBehaviourSingleton<TimerManager>.Instance.PauseTimer("homeinfofour", false);
        });


        bangcount = FindChildren<GTextField>("meiribang/paiming");
        bangtime = FindChildren<GTextField>("meiribang/meiritime");

        playlist = FindChildren<GList>("playlist");
        playlist.itemRenderer = playRender;
        // Turns a long drag into a one-page step. If the finger has moved more than 200 pixels
        // from where the touch began (begin x 500, last x 720 gives 220), the drag is cancelled
        // and the pane pages left; the reverse pages right.
        playlist.onTouchMove.Add((context) =>
        {
            if (playlist.scrollPane._lastTouchPos.x - playlist.scrollPane._beginTouchPos.x > 200)
            {
                playlist.scrollPane.CancelDragging();
                playlist.scrollPane.ScrollLeft(1.0f);
                // The flag stays set until this list's scroll-end handler clears it.
                ScrollPane.isHengZidong = true;
            }
            else if (playlist.scrollPane._beginTouchPos.x - playlist.scrollPane._lastTouchPos.x > 200)
            {
                playlist.scrollPane.CancelDragging();
                playlist.scrollPane.ScrollRight(1.0f);
                ScrollPane.isHengZidong = true;
            }
        });
        // After paging settles, the child at display index 1 is treated as the centred page; every
        // other page's cards refresh their scratch masks via UpdateHelp.
        playlist.scrollPane.onScrollEnd.Add((context) =>
        {
            ScrollPane.isHengZidong = false;
            for (int i = 0; i < playlist.numChildren; i++)
            {
                if (playlist.GetChildIndex(playlist.GetChildAt(i)) != 1)
                {
                    // Each inner card's zhezhaobtn.data holds the GameObject returned by
                    // Scratch._instance.show, whose "Camera" child carries the ScractchMask.
                    GList list = playlist.GetChildAt(i).asCom.GetChild("wanfalist").asList;
                    for (int j = 0; j < list.GetChildren().Length; j++)
                    {
                        ((list.GetChildAt(j).asCom.GetChild("zhezhaobtn").asButton.data as GameObject).transform.Find("Camera")).GetComponent<ScractchMask>().UpdateHelp();
                    }
                }
                else
                {
                    // The centred page's name is its card type, and that becomes selectIndex.
                    int index = GameConvert.IntConvert(playlist.GetChildAt(i).name);
                    // Reaching any page ends the new-player hint that ReceiveAward turns on, and
                    // logs that once.
                    if (shou.GetChild("newplay").visible)
                    {
                        shou.GetTransitionAt(0).Stop();
                        shou.GetTransitionAt(1).Stop();
                        shou.GetTransitionAt(2).Stop();
                        shou.visible = false;
                        shou.GetChild("newplay").visible = false;
                        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000240", null);
                    }
                    selectIndex = index;
                    GList list = playlist.GetChildAt(i).asCom.GetChild("wanfalist").asList;
                    // The first child of the inner list is taken as the visible card of the
                    // centred type.
                    GButton btn = list.GetChildAt(0).asCom.GetChild("zhezhaobtn").asButton;

                    // A card waiting for an ad (Play) or locked (Lock) stops the idle hint
                    // entirely. Otherwise the idle clock restarts from now.
                    if (btn.GetChild("Play").visible || btn.GetChild("Lock").visible)
                    {
                        showHand(false);
                        lastTime = -1;
                    }
                    else
                    {
                        lastTime = Time.time;
                    }
                }
            }
        });
        // Made virtual only after the handlers are attached; items appear when onShowCard sets
        // numItems.
        playlist.SetVirtualAndLoop();


        // Clicking a page card only logs and handles the hint; scrolling to the page comes from
        // scrollItemToViewOnClick.
        playlist.onClickItem.Add((context) =>
        {
            GComponent gcom = context.data as GComponent;
            //是新手提示
            if (shou.GetChild("newplay").visible)
            {
                // listen is true only for the page just before the selected one in the cycle 3, 1,
                // 2: with selectIndex 1 the expected page is 3, with 2 it is 1, otherwise it is 2.
                // Any other click dismisses the hint.
                bool listen = false;
                int listindex = GameConvert.IntConvert(gcom.name);
                if (selectIndex == 1)
                {
                    listen = listindex == 3;
                }
                else if (selectIndex == 2)
                {
                    listen = listindex == 1;
                }
                else
                {
                    listen = listindex == 2;
                }
                if (!listen)
                {
                    shou.GetTransitionAt(0).Stop();
                    shou.GetTransitionAt(1).Stop();
                    shou.GetTransitionAt(2).Stop();
                    shou.visible = false;
                    shou.GetChild("newplay").visible = false;
                    MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000240", null);
                }
            }

            // Any click restarts the idle clock, but only while the clock is enabled.
            if (lastTime != -1)
            {
                lastTime = Time.time;
            }

            // The same neighbour test picks which of two tracking codes to send, together with the
            // theme chosen for the clicked type.
            bool type = false;
            int index = GameConvert.IntConvert(gcom.name);
            if (selectIndex == 1)
            {
                type = index == 3;
            }
            else if (selectIndex == 2)
            {
                type = index == 1;
            }
            else
            {
                type = index == 2;
            }
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint(type ? "A_HYXYX0006000260" : "A_HYXYX0006000261", new { wanFaName = zhutiName[index - 1] });
        });

        // All six buttons share onClick, which tells them apart by sender.
        SetEventListener(candanbtn, EventListenerType.onClick, onClick);
        SetEventListener(jiangchibtn, EventListenerType.onClick, onClick);
        SetEventListener(meiribangbtn, EventListenerType.onClick, onClick);
        SetEventListener(wanfabtn, EventListenerType.onClick, onClick);
        SetEventListener(zhutibtn, EventListenerType.onClick, onClick);
        SetEventListener(allbtn, EventListenerType.onClick, onClick);

        // These delegates must be set before any renderer runs, because the renderers hand them to
        // Set.
        onTicketClick = itemloopCallback;
        onCardTouch = onBtnTouch;
        onHelpClick = helpGua;
        onScrollStart = ScrollStart;
        onScrollEnd = ScrollEnd;
        // The four GameEventManager registrations here are undone in OnDestroy.
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_GUAKA_FINISH, onFinishGuaKa);
        GameEventManager.RegisterEvent(GameEventTypes.EVENT_BIND_WECHAT, onWeChatBind);
        // Starts the idle clock, so the hint can appear 5 seconds after creation.
        lastTime = Time.time;
        // Any finger movement anywhere on the stage hides the hint and restarts the idle clock.
        Stage.inst.onTouchMove.Add(onStageMove = (context) =>
        {
            showHand(false);
        });

        GUIManager.Open("HorseLamp", "HorseLamp");


        // UIOpen and UIClose carry a view name as their first argument; only "HomeLayer" toggles
        // the idle clock.
        GameEventManager.RegisterEvent(GameEventTypes.UIOpen, uiOpen);
        GameEventManager.RegisterEvent(GameEventTypes.UIClose, uiClose);
    }

    /// <summary>
    /// Calls showHand(true) every frame once the clock passes 5 seconds. showHand then sets
    /// lastTime to -1, so the hint starts only once. If AwardTipsPop is open it resets the clock
    /// instead, so the next try comes 5 seconds later.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (lastTime != -1)
        {
            if (Time.time - lastTime > 5)
            {
                showHand(true);
            }
        }
    }

    /// <summary>
    /// type picks transition 0, 1 or 2 of shou. While transition 1 is playing, both showing and
    /// hiding are ignored, so the hint started by ReceiveAward cannot be replaced until that
    /// transition stops.
    /// </summary>
    private void showHand(bool show, int type = 0)
    {
        if (shou.GetTransitionAt(1).playing) {
            return;
        }
        if (show)
        {
            var view = GUIManager.GetView("AwardTipsPop");
            if (view != null)
            {
                lastTime = Time.time;
                return;
            }
            // Showing turns the idle clock off; hiding or an interaction turns it back on.
            lastTime = -1;
            // The default hint becomes transition 2 whenever an egg award is pending.
            if (type == 0 && cardData != null && cardData.haveEggAward)
            {
                type = 2;

            }
            shou.GetChild("hand").alpha = 1;
            shou.visible = true;
            // A repeat count of -1 loops the transition until it is stopped.
            shou.GetTransitionAt(type).Play(-1, 0, null);
        }
        else
        {
            shou.GetTransitionAt(0).Stop();
            shou.GetTransitionAt(1).Stop();
            shou.GetTransitionAt(2).Stop();
            shou.visible = false;
            // Hiding restarts the idle clock only if it was running, so a disabled clock stays
            // disabled.
            if(lastTime!=-1) {
                lastTime = Time.time;
            }
        }
    }

    private void uiClose(GameEventTypes eventType, object[] args)
    {
        // A first argument that is not a string becomes null and matches nothing.
        string name = args[0] as string;
        if (name == "HomeLayer")
        {
            lastTime = -1;
        }
    }

    private void uiOpen(GameEventTypes eventType, object[] args)
    {
        string name = args[0] as string;
        if (name == "HomeLayer")
        {
            lastTime = Time.time;
        }
    }

    /// <summary>
    /// The local storage value "IsHaveGuaKa" counts finished scratches; onFinishGuaKa adds 1 each
    /// time. A value of 0, which is also what an absent value converts to here, starts the
    /// first-scratch tutorial.
    /// </summary>
    void TestNewPlayer()
    {
        if (GameConvert.IntConvert(MonoBehaviourSingleton<GameManager>.Instance.getLocalStorage("IsHaveGuaKa")) == 0)
        {
            // The chained assignment turns off page dragging, click-to-scroll and the three
            // navigation buttons in one statement; onFinishGuaKa turns all five back on after the
            // first scratch.
            playlist.scrollPane.touchEffect = playlist.scrollItemToViewOnClick = zhutibtn.touchable = wanfabtn.touchable = allbtn.touchable = false;
            for (int i = 0; i < playlist.numChildren; i++)
            {
                // Inner theme lists stop responding to drags as well, so the user stays on the
                // default card.
                playlist.GetChildAt(i).asCom.GetChild("wanfalist").asList.scrollPane.touchEffect = false;
            }

            // The hint is shown after 0.1 seconds rather than at once.
            MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("testnew", 0.1f, (args) =>
            {
                showHand(true);
            });
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000229", null);
            FindChildren("guakamengban").visible = true;
            AccountInfo accountInfo = GUIManager.GetView<AccountInfo>("AccountInfo");
            if (accountInfo != null)
            {
                accountInfo.showMengBan(true);
            }
        }
    }
    /// <summary>
    /// Shows the daily-rank tutorial overlay. Swapping playlist with "switch" changes their draw
    /// order, and since a swap is its own inverse, every exit path swaps them once more.
    /// </summary>
    public void TestNewJinBi()
    {
        contentPane.SwapChildren(playlist, FindChildren("switch"));
        FindChildren("mengbanmeiri").visible = true;
        FindChildren("mengbanmeiri").displayObject.gameObject.transform.localPosition = new Vector3(
                FindChildren("mengbanmeiri").displayObject.gameObject.transform.localPosition.x, FindChildren("mengbanmeiri").displayObject.gameObject.transform.localPosition.y,-120f);
        AccountInfo accountInfo = GUIManager.GetView<AccountInfo>("AccountInfo");
        // Each of the three exits logs, removes the account mask, restores the order, hides the
        // overlay and shows the hint. Only "look" also opens the ranking view.
        FindChildren("mengbanmeiri/nolook").asButton.OnClick.Add(() =>
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000235", null);
            accountInfo.showMengBan(false);
            contentPane.SwapChildren(playlist, FindChildren("switch"));
            FindChildren("mengbanmeiri").visible = false;
            showHand(true);
        });
        FindChildren("mengbanmeiri/look").asButton.OnClick.Add(() =>
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000236", null);
            accountInfo.showMengBan(false);
            contentPane.SwapChildren(playlist, FindChildren("switch"));
            FindChildren("mengbanmeiri").visible = false;
            showHand(true);
            GUIManager.Open("Paihangbang", "Paihangbang");
        });
        FindChildren("mengbanmeiri/mengbanmeiri").OnClick.Add(() =>
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000235", null);
            accountInfo.showMengBan(false);
            contentPane.SwapChildren(playlist, FindChildren("switch"));
            FindChildren("mengbanmeiri").visible = false;
            showHand(true);
        });


        accountInfo.showMengBan(true);
        FindChildren("mengbanmeiri/caidanka").visible = false;
        FindChildren("mengbanmeiri/meiribang").visible = true;
        typing = new TypingEffect(FindChildren("mengbanmeiri/n60").asTextField);
        typing.Start();
        // Types the message at one step per 0.1 seconds; when Print returns false the timer
        // removes itself and the three exit buttons appear.
        MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("printText", 0.1f, (args) =>
        {
            bool play = typing.Print();
            if (!play)
            {
                MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("printText");
                FindChildren("mengbanmeiri/nolook").visible = FindChildren("mengbanmeiri/look").visible = FindChildren("mengbanmeiri/mengbanmeiri").visible = true;
            }
        });
        // Turning the idle clock off keeps the hint from appearing over the overlay.
        lastTime = -1;
        shou.visible = false;
    }

    /// <summary>
    /// Egg-card tutorial. It makes two draw-order swaps, and the "know" button undoes both before
    /// calling cbk(1); showDan passes the continuation that finishes the egg sequence.
    /// </summary>
    void TestCaiDan(Action<int> cbk)
    {
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000238", null);
        contentPane.SwapChildren(playlist, FindChildren("switch"));
        contentPane.SwapChildren(FindChildren("meiribang"), FindChildren("caidan"));
        FindChildren("mengbanmeiri").visible = true;
        FindChildren("mengbanmeiri").displayObject.gameObject.transform.localPosition
        = new Vector3(FindChildren("mengbanmeiri").displayObject.gameObject.transform.localPosition.x, FindChildren("mengbanmeiri").displayObject.gameObject.transform.localPosition.y, -120f);
        AccountInfo accountInfo = GUIManager.GetView<AccountInfo>("AccountInfo");
        accountInfo.showMengBan(true);
        FindChildren("mengbanmeiri/know").asButton.OnClick.Add(() =>
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000239", null);
            accountInfo.showMengBan(false);
            contentPane.SwapChildren(playlist, FindChildren("switch"));
            contentPane.SwapChildren(FindChildren("meiribang"), FindChildren("caidan"));
            FindChildren("mengbanmeiri").visible = false;
            showHand(true);
            cbk(1);
        });
        // The same overlay serves both tutorials; these two children choose which picture it
        // shows.
        FindChildren("mengbanmeiri/caidanka").visible = true;
        FindChildren("mengbanmeiri/meiribang").visible = false;
        typing = new TypingEffect(FindChildren("mengbanmeiri/n67").asTextField);
        typing.Start();
        MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("printText", 0.1f, (args) =>
        {
            bool play = typing.Print();
            if (!play)
            {
                MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("printText");
                FindChildren("mengbanmeiri/know").visible = true;
            }
        });
        lastTime = -1;
        shou.visible = false;
    }
    /// <summary>
    /// The hint panel is hidden by the n78 button or by a 3-second once timer, whichever comes
    /// first; the ticket click handlers also hide it.
    /// </summary>
    public void TestJiangQuan()
    {
        FindChildren("testjiangchi").visible = true;
        FindChildren("n78").visible = true;
        FindChildren("n78").asButton.OnClick.Add(() =>
        {
            FindChildren("testjiangchi").visible = false;
        });
        MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("TestJiangQuan", 3f, (args) =>
        {
            FindChildren("testjiangchi").visible = false;
        });
    }

    /// <summary>
    /// Two-step claim. The first GET returns RankMeData, and if it succeeds a one-button alert
    /// shows it. Confirming sends a second GET with the same empty body, then refreshes the account
    /// and closes the dialog. A failed first request shows nothing.
    /// </summary>
    void GetRankAward()
    {
        var getdata = new object();
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<RankMeData>>("https://platform-api.example/luckyday/api/score/yester/rank-me",
           Method.GET, getdata, (RomateData<RankMeData> model) =>
           {
               if (model.IsSuccess)
               {
                   RankMeData rankMeData = model.Content;
                   AlertUtils.Instance.OpenOneButtonAlert("每日榜奖励", "确认", false, () =>
                                {
                                    MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<RankMeData>>("https://platform-api.example/luckyday/api/score/yester/receive", Method.GET, getdata, (RomateData<RankMeData> model1) =>
                                    {
                                        if (model1.IsSuccess)
                                        {
                                            MonoBehaviourSingleton<GameManager>.Instance.accountManager.RefreshAccount();
                                            GUIManager.Destroy("OneBtnMessageDialog");

                                        }
                                        else
                                        {
                                            AlertUtils.Instance.OpenFloatAlert(model1.message, null, null,true);
                                        }
                                    });
                                }, null, rankMeData);
               }
           });
    }

    /// <summary>
    /// Each showing reloads tickets, opens AccountInfo and fetches rank and egg data. The
    /// "homeUpdate" timer then refreshes rank and egg every 60 seconds until OnHide removes it.
    /// </summary>
    protected override void OnShown()
    {
        base.OnShown();

        showMyJiangQuan();
        // 用户信息
        GUIManager.Open("AccountInfo", "AccountInfo");
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000249", null);

        // 排行信息
        showPaiHang();
        // 彩蛋信息
        showCaiDan();
        MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("homeUpdate", 60, (args) =>
        {
            showPaiHang();
            showCaiDan();
        });
    }



    /// <summary>
    /// Runs after cardData arrives. At most three type entries fit in zhutiName, and playlist
    /// always gets exactly three pages.
    /// </summary>
    void onShowCard()
    {
        for (int i = 0; i < cardData.cardTypeList.Count; i++)
        {
            zhutiName[i] = cardData.cardTypeList[i].defaultThemeCode;
        }
        // defaultCardType is 1-based; it sets both selectIndex and the page to scroll to.
        selectIndex = cardData.defaultCardType;
        playlist.numItems = 3;
        var item = playlist.GetChildAt(0);
        // Centres the snapped page: a list 750 wide with items 550 wide gives an offset of 100 on
        // each side.
        var offsetX = (playlist.width - item.width) / 2;
        playlist.scrollPane.snapItemOffsetX = offsetX;
        // Takes child defaultCardType-1, so it relies on the newly built children being in type
        // order.
        var defaultPage = playlist.GetChildAt(cardData.defaultCardType - 1);
        playlist.scrollPane.ScrollToView(defaultPage);
        // Re-renders every page so each inner list scrolls to the theme just stored in zhutiName.
        playlist.RefreshVirtualList();
        // Runs last because it walks playlist's children, which exist only after numItems is set.
        TestNewPlayer();
    }

    /// <summary>
    /// Binding an account reloads the card data and re-renders the whole card area.
    /// </summary>
    void onWeChatBind(GameEventTypes type, object[] args)
    {
        showGuiKa();
    }
    /// <summary>
    /// On success stores cardData and renders it, closes "TransferLayer", and a second later starts
    /// the rank reward check. On failure only a float alert appears.
    /// </summary>
    void showGuiKa()
    {
        var getdata = new object();
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<CardData>>("https://platform-api.example/luckyday/api/card/info",
        Method.GET, getdata, (RomateData<CardData> model) =>
        {
            if (model.IsSuccess)
            {
                cardData = model.Content;
                onShowCard();
                GUIManager.Destroy("TransferLayer");
                MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("qidong", 1, (args) =>
                {
                    GetRankAward();
                });
            }
            else
            {
                AlertUtils.Instance.OpenFloatAlert(model.message, null, null,true);
            }
        }, null);
    }
    /// <summary>
    /// Amounts come in hundredths: totalAwardNum 12345 shows "¥123.45". The countdown comes in
    /// milliseconds: 3661000 becomes 3661 seconds before formatting.
    /// </summary>
    void showCaiDan()
    {
        var get = new object();

        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<EggInfoData>>("https://platform-api.example/luckyday/api/card/egg/info", Method.GET, get,
         (RomateData<EggInfoData> model) =>
         {
             if (model.IsSuccess)
             {
                 var data = model.Content;
                 caidanmoney.text = "¥" + data.totalAwardNum / 100d;
                 caidanleft.SetVar("count", data.remainingSize.ToString()).SetVar("number", (data.remainingAwardNum / 100d).ToString()).FlushVars();
                 int time = data.countdown;
                 caidantime.text = TimerTool.GetHHMMSSTime(time / 1000);
                 caidanCountdown = time / 1000;
                 // The old timer is removed before a new one starts, so the 60-second refresh and
                 // the expiry reload never leave two timers counting down together.
                 MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("caidanhome");
                 MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("caidanhome", 1, (args) =>
                 {
                     this.caidanCountdown--;
                     // At expiry the count is clamped to 0 so the text shows zero while showCaiDan
                     // fetches a new countdown.
                     if (this.caidanCountdown < 0)
                     {
                         this.caidanCountdown = 0;
                         this.showCaiDan();
                     }
                     caidantime.text = TimerTool.GetHHMMSSTime(this.caidanCountdown);
                 });
             }
             else
             {
                 AlertUtils.Instance.OpenFloatAlert(model.message, null, null,true);
             }
         });
    }

    void showPaiHang()
    {
        var get = new object();
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<RankMeData>>("https://platform-api.example/luckyday/api/score/rank/icon",
           Method.GET, get, (RomateData<RankMeData> model) =>
           {
               if (model.IsSuccess)
               {
                   var data = model.Content;
                   // A rank of zero or less shows a fixed label; otherwise "NO." plus the rank,
                   // for example "NO.7".
                   if (data.index <= 0)
                   {
                       bangcount.text = "未上榜";
                   }
                   else
                   {
                       bangcount.text = "NO." + data.index;
                   }
                   var time = data.time;
                   bangtime.text = TimerTool.GetHHMMSSTime(time / 1000);
                   this.bangCountdown = time / 1000;
                   MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("paihangbanghome");
                   // Unlike the egg timer, this one stops at zero and does not reload; the next
                   // 60-second refresh brings new data.
                   MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("paihangbanghome", 1, (args) =>
                    {
                        this.bangCountdown--;
                        if (this.bangCountdown < 0)
                        {
                            this.bangCountdown = 0;
                        }
                        this.bangtime.text = TimerTool.GetHHMMSSTime(this.bangCountdown);
                    });
               }
               else
               {
                   AlertUtils.Instance.OpenFloatAlert(model.message, null, null,true);
               }
           });
    }



    /// <summary>
    /// Clearing by prefix removes every per-period countdown and also "homeinfofour", which begins
    /// with the same prefix. Both come back when the response arrives.
    /// </summary>
    public void showMyJiangQuan()
    {
        MonoBehaviourSingleton<TimerManager>.Instance.ClearTimerWithPrefix("homeinfo");
        periodInfoData.Clear();
        var getData = new object();
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<PeriodData>>("https://platform-api.example/luckyday/api/lottery/period-list", Method.POST, getData,
         (RomateData<PeriodData> model) =>
         {
             if (model.IsSuccess)
             {
                 var data = model.Content;
                 // Opened periods come before current ones, matching the order ItemRender reads.
                 periodInfoData.AddRange(data.opened);
                 periodInfoData.AddRange(data.current);
                 jiangquanList.numItems = periodInfoData.Count;
                 MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("homeinfofour");
                 // ScrollUp(1, true) moves one item with animation; on the looping list this wraps
                 // forever.
                 MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("homeinfofour", 4f, (args) =>
                  {
                      this.jiangquanList.scrollPane.ScrollUp(1f, true);
                  });
             }
             else
             {
                 AlertUtils.Instance.OpenFloatAlert(model.message, null, null,true);
             }
         }, null);
    }

    void itemloopCallback()
    {
        GUIManager.Open("JiangQuan", "JiangQuan");
        FindChildren("testjiangchi").visible = false;
        MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000257", null);
    }

    /// <summary>
    /// Image URLs are built from info.kind, with the second background at kind+1. Status 1 and 2
    /// get fixed texts; any other status counts as pending.
    /// </summary>
    void ItemRender(int index, GObject item)
    {
        GComponent gcom = item.asCom;
        PeriodInfoData info = periodInfoData[index];
        gcom.GetChild("icon").asLoader.url = "ui://Common/" + info.kind;
        gcom.GetChild("di").asLoader.url = "ui://HomeLayer/" + info.kind;
        gcom.GetChild("di1").asLoader.url = "ui://HomeLayer/" + (info.kind + 1);
        gcom.GetChild("count").asTextField.text = info.totalNum.ToString();
        if (info.status == 1)
        {
            gcom.GetChild("count").asTextField.text = "已开奖";
            gcom.GetChild("time").asTextField.text = "点击查看";
        }
        else if (info.status == 2)
        {
            gcom.GetChild("count").asTextField.text = "开奖中";
            gcom.GetChild("time").asTextField.text = "点击查看";
        }
        else
        {
            // For a pending period a free ticket wins first. Next, a countdown of one day or more
            // shows a day text: 90000000 ms is 90000 s, and 90000/86400 gives 1. Anything shorter
            // gets a live countdown.
            if (info.haveFree == 1)
            {
                gcom.GetChild("count").asTextField.text = "免费奖券";
                gcom.GetChild("time").asTextField.text = "点击领取";
            }
            else if (info.countDown / 1000 / 86400 > 0)
            {
                gcom.GetChild("count").asTextField.text = "券数" + "[color=#FEED36]" + info.num + "[/color]";
                gcom.GetChild("time").asTextField.text = "day天后开";
            }
            else
            {
                gcom.GetChild("count").asTextField.text = "券数" + "[color=#FEED36]" + info.num + "[/color]";
                string time = TimerTool.GetHHMMSSTime(info.countDown / 1000);
                gcom.GetChild("time").asTextField.text = time;
                // The remaining seconds live on the text field's data, and the field itself is the
                // timer argument, so each tick reads, decrements and writes back its own cell.
                gcom.GetChild("time").data = info.countDown / 1000;
                // One timer per period, replaced on each render, so re-rendering the same row
                // never doubles the speed of the countdown.
                MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("homeinfo" + info.period);
                MonoBehaviourSingleton<TimerManager>.Instance.AddRepeatTimer("homeinfo" + info.period, 1f, (args) =>
                 {
                     GTextField textField = args[0] as GTextField;
                     int data = GameConvert.IntConvert(textField.data);
                     data--;
                     // Reaching zero stops this timer and reloads the whole ticket list;
                     // showMyJiangQuan clears the other countdowns first.
                     if (data <= 0)
                     {
                         MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("homeinfo" + info.period);
                         showMyJiangQuan();
                         data = 0;
                     }
                     textField.data = data;
                     textField.text = "待开奖:" + TimerTool.GetHHMMSSTime(data);
                 }, gcom.GetChild("time"));
            }
        }
        GButton btn = gcom.GetChild("jiangchi").asButton;
        // Listeners are cleared before Set so a recycled item keeps exactly one click handler.
        btn.RemoveEventListeners();
        btn.OnClick.Set(onTicketClick);


    }

    /// <summary>
    /// Renders one card-type page. Its name becomes the type number, which the scroll-end handler
    /// and Jump rely on.
    /// </summary>
    void playRender(int index, GObject item)
    {
        GComponent gcom = item.asCom;
        CardTypes cardType = cardData.cardTypeList[index];
        item.name = cardType.cardType.ToString();

        GList list = gcom.GetChild("wanfalist").asList;
        // An empty inner list is set up for the first time: renderer, scroll callbacks, looping
        // and item count. On later renders only the renderer and count are reset, because a
        // recycled page may now hold a different type.
        if (list.numItems == 0)//针对玩法生成 初始化的时候
        {
            if (cardType.cardType == 1)
            {
                wanfa1 = list;
                list.itemRenderer = chujiRender;
                list.scrollPane.onScroll.Set(onScrollStart);
                list.scrollPane.onScrollEnd.Set(onScrollEnd);
            }
            else if (cardType.cardType == 2)
            {
                wanfa2 = list;
                list.itemRenderer = zhongjiRender;
                list.scrollPane.onScroll.Set(onScrollStart);
                list.scrollPane.onScrollEnd.Set(onScrollEnd);
            }
            else
            {
                wanfa3 = list;
                list.itemRenderer = gaojiRender;
                list.scrollPane.onScroll.Set(onScrollStart);
                list.scrollPane.onScrollEnd.Set(onScrollEnd);
            }
            list.SetVirtualAndLoop();
            list.numItems = cardType.themeCodes.Count;
        }
        else//获取状态的时候
        {
            if (cardType.cardType == 1)
            {
                wanfa1 = list;
                list.itemRenderer = chujiRender;
            }
            else if (cardType.cardType == 2)
            {
                wanfa2 = list;
                list.itemRenderer = zhongjiRender;
            }
            else
            {
                wanfa3 = list;
                list.itemRenderer = gaojiRender;
            }
            list.numItems = cardType.themeCodes.Count;
        }

        // Brings the inner list back to the theme stored for this type in zhutiName.
        ScrollToZhuti(list, cardType.cardType);
    }

    /// <summary>
    /// Searches only the children that currently exist in the virtual inner list; if the theme is
    /// not among them, nothing scrolls.
    /// </summary>
    void ScrollToZhuti(GList list, int cardType)
    {
        string zhutiName = this.zhutiName[cardType - 1];
        for (int i = 0; i < list.numChildren; i++)
        {
            if (list.GetChildAt(i).name == zhutiName)
            {
                list.scrollPane.ScrollToView(list.GetChildAt(i));
                return;
            }
        }
    }

    /// <summary>
    /// Attached to onScroll, so it fires throughout a drag and keeps the hint hidden.
    /// </summary>
    void ScrollStart(EventContext context)
    {
        showHand(false);
    }

    /// <summary>
    /// In an inner list the child at index 0 is taken as the visible card; its name becomes the
    /// selected theme for the centred type, and every other card refreshes its mask.
    /// </summary>
    void ScrollEnd(EventContext context)
    {
        GList gl = (context.sender as ScrollPane).owner as GList;
        if (gl != null)
        {
            for (int i = 0; i < gl.numChildren; i++)
            {
                GObject child = gl.GetChildAt(i);
                if (gl.GetChildIndex(child) != 0)
                {
                    (child.asCom.GetChild("zhezhaobtn").asButton.data as GameObject).transform.Find("Camera").GetComponent<ScractchMask>().UpdateHelp();
                }
                else
                {
                    // Writes into selectIndex's slot rather than the list's own type, assuming
                    // only the centred page is being scrolled.
                    zhutiName[selectIndex - 1] = child.name;
                }
            }
        }
    }

    /// <summary>
    /// Renders a type-1 card from cardTypeList[0], using only details[0].
    /// </summary>
    void chujiRender(int index, GObject item)
    {
        GComponent gcom = item.asCom;
        // Naming the item after its theme lets ScrollToZhuti, ScrollEnd and Jump find it.
        string zhuti = cardData.cardTypeList[0].themeCodes[index];
        item.name = zhuti;
        DetailsData details = cardData.cardTypeList[0].cardInfo.details[0];

        int cost = cardData.cardTypeList[0].consume;
        // A consume of 0 shows the free badge instead of the price.
        gcom.GetChild("noFree").visible = cost != 0;
        gcom.GetChild("free").visible = cost == 0;
        gcom.GetChild("cost").asTextField.text = NumberUtils.getRealGold(cost);


        List<Awards> maxAwards = cardData.cardTypeList[0].maxAwards;
        gcom.GetChild("awardtype").asLoader.url = GetRealImage(maxAwards[0].awardType);
        gcom.GetChild("prize").asTextField.text = GetRealCount(maxAwards[0].awardType, maxAwards[0].awardNum);
        GButton btn = gcom.GetChild("zhezhaobtn").asButton;
        (gcom.GetController("zhuti")).SetSelectedPage(zhuti);
        GGraph graph = gcom.GetChild("mouse").asGraph;
        GameObject go = btn.data as GameObject;

        // showIcons must have two parts split by ';'. The second part's field after '#' is the
        // highlighted award id, and the first part is a comma list of "name#id" cells.
        string[] icons = details.showIcons.Split(';')[1].Split('#');
        gcom.GetChild("award").asLoader.url = "ui://HomeLayer/" + zhuti + icons[1];

        // All twelve highlight frames are cleared first, because recycled items keep the previous
        // card's highlights.
        for (int i = 1; i <= 12; i++)
        {
            gcom.GetChild("zhui" + i).visible = false;
        }

        string[] iconList = details.showIcons.Split(';')[0].Split(',');
        for (int i = 0; i < iconList.Length; i++)
        {
            string[] icon = iconList[i].Split('#');
            var id = GameConvert.IntConvert(icon[1]);
            gcom.GetChild((i + 1).ToString()).asLoader.url = id > 10000 ? "ui://Common/" + id : "ui://HomeLayer/" + zhuti + id;
            // Cells 0 to 3 map to frames zhui1 to zhui4, and later cells skip zhui5: cell 4 goes
            // to zhui6.
            int zhui = i <= 3 ? i + 1 : i + 2;
            // Compares the raw id strings, so a cell is highlighted only when its text matches the
            // award id exactly.
            if (icon[1] == icons[1])
            {
                gcom.GetChild("zhui" + zhui).asCom.GetController("zhuti").SetSelectedPage(zhuti);
                gcom.GetChild("zhui" + zhui).visible = true;
            }
        }
        gcom.GetChild("loader9").asLoader.url = GetRealImage(details.themeAwardType);
        gcom.GetChild("name9").asTextField.text = GetRealCount(details.themeAwardType, details.themeAwardNum);


        graph.visible = true;
        // A positive openDiff locks the card. It shows the count and hides the touch area, so
        // scratching cannot start.
        if (cardData.openDiff > 0)
        {
            btn.GetChild("Lock").visible = true;
            btn.GetChild("n6").visible = true;
            btn.GetChild("help").visible = true;
            btn.GetController("zhuti").SetSelectedPage(zhuti);
            btn.GetChild("count").asTextField.text = cardData.openDiff.ToString();
            graph.visible = false;
        }
        else
        {
            btn.GetChild("Lock").visible = false;
            btn.GetChild("n6").visible = false;
        }


        // The Play child's data carries the CardInfoData that the touch and help handlers read
        // back.
        btn.GetChild("Play").data = cardData.cardTypeList[0].cardInfo;

        // lockState 1 shows Play, which makes the touch handler unlock through a rewarded ad.
        if (cardData.cardTypeList[0].cardInfo.lockState == 1)
        {
            btn.GetController("zhuti").SetSelectedPage(zhuti);
            btn.GetChild("Play").visible = true;
            btn.GetChild("help").visible = true;
            graph.visible = false;
        }
        else
        {
            btn.GetChild("Play").visible = false;
        }

        // Decided last, so help is visible exactly when the touch area is hidden, whatever the
        // branches above set.
        btn.GetChild("help").visible = !graph.visible;

        btn.RemoveEventListeners();
        btn.onTouchBegin.Set(onCardTouch);
        // The scratch object is created once per item and kept in btn.data. Later renders pass it
        // to CreateSprite for the new theme instead of creating another.
        if (go == null)
        {
            btn.data = Scratch._instance.show(zhuti, graph, cardData.cardTypeList[0].cardInfo, gcom);
        }
        else
        {
            Scratch._instance.CreateSprite(go, graph, zhuti, cardData.cardTypeList[0].cardInfo, gcom);
        }





        GButton help = gcom.GetChild("banggua").asButton;
        // The help button shares the scratch object, so helpGua can reach the same ScractchMask.
        help.data = btn.data;
        help.OnClick.Set(onHelpClick);
        // Only the card of the selected theme, on the selected type 1, gets the egg; any other
        // type-1 card has the egg hidden.
        if (cardData.haveEggAward && selectIndex == 1 && zhutiName[selectIndex - 1] == zhuti)
        {
            showDan(gcom, cardData.eggAward);
        }
        else
        {
            gcom.GetChild("caidanka").visible = false;
        }

    }
    /// <summary>
    /// Renders a type-2 card from cardTypeList[1]. Lock, Play and help are always off and the touch
    /// area always on.
    /// </summary>
    void zhongjiRender(int index, GObject item)
    {
        GComponent gcom = item.asCom;
        string zhuti = cardData.cardTypeList[1].themeCodes[index];
        item.name = zhuti;

        var cost = cardData.cardTypeList[1].consume;
        gcom.GetChild("noFree").visible = cost != 0;
        gcom.GetChild("free").visible = cost == 0;
        gcom.GetChild("cost").asTextField.text = NumberUtils.getRealGold(cost);

        List<Awards> maxAwards = cardData.cardTypeList[1].maxAwards;
        gcom.GetChild("awardtype").asLoader.url = GetRealImage(maxAwards[0].awardType);
        gcom.GetChild("prize").asTextField.text = GetRealCount(maxAwards[0].awardType, maxAwards[0].awardNum);
        GButton btn = gcom.GetChild("zhezhaobtn").asButton;
        btn.RemoveEventListeners();
        btn.onTouchBegin.Set(onCardTouch);
        (gcom.GetController("zhuti")).SetSelectedPage(zhuti);
        GGraph graph = gcom.GetChild("mouse").asGraph;
        GameObject go = btn.data as GameObject;

        btn.GetChild("Play").visible = false;
        btn.GetChild("Play").data = cardData.cardTypeList[1].cardInfo;
        btn.GetChild("Lock").visible = false;
        btn.GetChild("n6").visible = false;


        graph.visible = true;
        btn.GetChild("help").visible = false;

        for (int i = 1; i <= 12; i++)
        {
            gcom.GetChild("zhui" + i).visible = false;
        }

        // Each detail row is a comma list of "name#id" cells; up to three rows fill the grid.
        List<DetailsData> details = cardData.cardTypeList[1].cardInfo.details;


        for (int i = 0; i < details.Count; i++)
        {
            DetailsData awardInfo = details[i];
            string[] iconList = awardInfo.showIcons.Split(',');
            // zhuiType stays true only if every id in the row equals the first one, which
            // highlights the whole row.
            bool zhuiType = true;
            int firstId = -1;
            for (int j = 0; j < iconList.Length; j++)
            {
                string[] icon = iconList[j].Split('#');
                var id = GameConvert.IntConvert(icon[1]);
                if (firstId == -1)
                {
                    firstId = id;
                }
                else if (zhuiType)
                {
                    zhuiType = id == firstId;
                }

                // An id of 0 highlights that single cell: frame i*3+j+1, so row 1, cell 2 is
                // zhui6.
                if (id == 0)
                {
                    gcom.GetChild("zhui" + (i * 3 + (j + 1))).asCom.GetController("zhuti").SetSelectedPage(zhuti);
                    gcom.GetChild("zhui" + (i * 3 + (j + 1))).visible = true;
                }


                // Row 0 fills loaders 1 to 3. Row 1 fills 4, loader9 and 5 in that order. Row 2
                // fills 6 onward.
                if (i == 0)
                    gcom.GetChild((j + 1).ToString()).asLoader.url = id > 10000 ? "ui://Common/" + id : "ui://HomeLayer/" + zhuti + id;
                else if (i == 1)
                {
                    if (j == 0)
                        gcom.GetChild("4").asLoader.url = id > 10000 ? "ui://Common/" + id : "ui://HomeLayer/" + zhuti + id;
                    else if (j == 1)
                        gcom.GetChild("loader9").asLoader.url = id > 10000 ? "ui://Common/" + id : "ui://HomeLayer/" + zhuti + id;
                    else
                        gcom.GetChild("5").asLoader.url = id > 10000 ? "ui://Common/" + id : "ui://HomeLayer/" + zhuti + id;
                }
                else
                {
                    gcom.GetChild((6 + j).ToString()).asLoader.url = id > 10000 ? "ui://Common/" + id : "ui://HomeLayer/" + zhuti + id;
                }
            }
            if (zhuiType)
            {
                gcom.GetChild("zhui" + (i * 3 + 1)).asCom.GetController("zhuti").SetSelectedPage(zhuti);
                gcom.GetChild("zhui" + (i * 3 + 2)).asCom.GetController("zhuti").SetSelectedPage(zhuti);
                gcom.GetChild("zhui" + (i * 3 + 3)).asCom.GetController("zhuti").SetSelectedPage(zhuti);
                gcom.GetChild("zhui" + (i * 3 + 1)).visible = true;
                gcom.GetChild("zhui" + (i * 3 + 2)).visible = true;
                gcom.GetChild("zhui" + (i * 3 + 3)).visible = true;
            }

            // Row i's theme award goes to loader and name 10+i.
            gcom.GetChild("loader" + (10 + i)).asLoader.url = GetRealImage(awardInfo.themeAwardType);
            gcom.GetChild("name" + (10 + i)).asTextField.text = GetRealCount(awardInfo.themeAwardType, awardInfo.themeAwardNum);
            // The row's award frame lights when the first id is 0 or the whole row matched.
            if (firstId == 0 | zhuiType)
            {
                gcom.GetChild("zhui" + (10 + i)).asCom.GetController("zhuti").SetSelectedPage(zhuti);
                gcom.GetChild("zhui" + (10 + i)).visible = true;
            }
        }
        if (go == null)
        {
            btn.data = Scratch._instance.show(zhuti, graph, cardData.cardTypeList[1].cardInfo, gcom);
        }
        else
        {
            Scratch._instance.CreateSprite(go, graph, zhuti, cardData.cardTypeList[1].cardInfo, gcom);
        }





        GButton help = gcom.GetChild("banggua").asButton;
        help.data = btn.data;
        help.OnClick.Set(onHelpClick);


        // As with type 1, the egg appears only on the selected theme while this type is centred.
        if (cardData.haveEggAward && selectIndex == 2)
        {
            if (zhutiName[selectIndex - 1] == zhuti) {
                showDan(gcom, cardData.eggAward);
            }
        }
    }
    /// <summary>
    /// Renders a type-3 card from cardTypeList[2]. Play is always hidden, and openDiff decides the
    /// lock.
    /// </summary>
    void gaojiRender(int index, GObject item)
    {
        GComponent gcom = item.asCom;
        string zhuti = cardData.cardTypeList[2].themeCodes[index];
        item.name = zhuti;

        var cost = cardData.cardTypeList[2].consume;
        gcom.GetChild("noFree").visible = cost != 0;
        gcom.GetChild("free").visible = cost == 0;
        gcom.GetChild("cost").asTextField.text = NumberUtils.getRealGold(cost);

        List<Awards> maxAwards = cardData.cardTypeList[2].maxAwards;
        gcom.GetChild("awardtype").asLoader.url = GetRealImage(maxAwards[0].awardType);
        gcom.GetChild("prize").asTextField.text = GetRealCount(maxAwards[0].awardType, maxAwards[0].awardNum);
        GButton btn = gcom.GetChild("zhezhaobtn").asButton;
        btn.RemoveEventListeners();
        btn.onTouchBegin.Set(onCardTouch);
        (gcom.GetController("zhuti")).SetSelectedPage(zhuti);
        GGraph graph = gcom.GetChild("mouse").asGraph;
        GameObject go = btn.data as GameObject;

        for (int i = 1; i <= 12; i++)
        {
            gcom.GetChild("zhui" + i).visible = false;
        }

        List<DetailsData> details = cardData.cardTypeList[2].cardInfo.details;

        for (int i = 0; i < details.Count; i++)
        {
            // The first part of showIcons is a comma list of plain numbers written to text fields
            // t(i*2+j+1): row 1, entry 0 goes to t3, which assumes two numbers per row.
            string[] zhutis = details[i].showIcons.Split(';')[0].Split(',');
            // Rows whose awardSource is 31 or 32 light their first two frames.
            bool zhui = details[i].awardSource == 31 || details[i].awardSource == 32;
            for (int j = 0; j < zhutis.Length; j++)
            {
                int id = GameConvert.IntConvert(zhutis[j]);
                gcom.GetChild("t" + (i * 2 + j + 1)).asTextField.text = id.ToString();
            }
            // The award id comes from after '#' in the second part; ids above 10000 load a shared
            // image. An id of 0 on a highlighted row also lights frame 10+i.
            var jiang = GameConvert.IntConvert(details[i].showIcons.Split(';')[1].Split('#')[1]);
            gcom.GetChild("loader" + (10 + i)).asLoader.url = jiang > 10000 ? "ui://Common/" + jiang : "ui://HomeLayer/" + zhuti + jiang;
            if (zhui)
            {
                gcom.GetChild("zhui" + (i * 3 + 1)).visible = true;
                gcom.GetChild("zhui" + (i * 3 + 1)).asCom.GetController("zhuti").SetSelectedPage(zhuti);
                gcom.GetChild("zhui" + (i * 3 + 2)).visible = true;
                gcom.GetChild("zhui" + (i * 3 + 2)).asCom.GetController("zhuti").SetSelectedPage(zhuti);
                if (jiang == 0)
                {
                    gcom.GetChild("zhui" + (10 + i)).visible = true;
                    gcom.GetChild("zhui" + (10 + i)).asCom.GetController("zhuti").SetSelectedPage(zhuti);
                }
            }

            gcom.GetChild("loadermid" + (1 + i)).asLoader.url = GetRealImage(details[i].themeAwardType);
            gcom.GetChild("namemid" + (1 + i)).asTextField.text = GetRealCount(details[i].themeAwardType, details[i].themeAwardNum);
        }

        btn.GetChild("Play").data = cardData.cardTypeList[2].cardInfo;

        graph.visible = true;
        if (cardData.openDiff > 0)
        {
            btn.GetChild("Lock").visible = true;
            btn.GetChild("n6").visible = true;
            btn.GetChild("help").visible = true;
            btn.GetController("zhuti").SetSelectedPage(zhuti);
            btn.GetChild("count").asTextField.text = cardData.openDiff.ToString();
            graph.visible = false;
        }
        else
        {
            btn.GetChild("Lock").visible = false;
            btn.GetChild("n6").visible = false;
        }
        btn.GetChild("Play").visible = false;
        btn.GetChild("help").visible = !graph.visible;
        if (go == null)
        {
            btn.data = Scratch._instance.show(zhuti, graph, cardData.cardTypeList[2].cardInfo, gcom);
        }
        else
        {
            Scratch._instance.CreateSprite(go, graph, zhuti, cardData.cardTypeList[2].cardInfo, gcom);
        }





        GButton help = gcom.GetChild("banggua").asButton;
        help.data = btn.data;
        help.OnClick.Set(onHelpClick);

        if (cardData.haveEggAward && selectIndex == 3)
        {
            if (zhutiName[selectIndex - 1] == zhuti) {
                showDan(gcom, cardData.eggAward);
            }
        }
    }

    /// <summary>
    /// Award type 16 uses the gold image and 17 the "quan" image; any other type loads an image
    /// named by its number.
    /// </summary>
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
    /// Type 16 is formatted as gold. Type 17 is in hundredths, so 250 gives "2.5元". Other types
    /// show the plain count with "张".
    /// </summary>
    private string GetRealCount(int type, int count)
    {
        if (type == 16)
        {
            return NumberUtils.getRealGold(count);
        }
        else if (type == 17)
        {
            return (count / 100d) + "元";
        }
        return count + "张";
    }



    /// <summary>
    /// Touch-down on a card. Propagation stops so the touch does not also reach the list. Nothing
    /// happens while the egg card is showing or the card is locked.
    /// </summary>
    void onBtnTouch(EventContext context)
    {
        GButton btn = context.sender as GButton;
        context.StopPropagation();
        if (btn.parent.asCom.GetChild("caidanka").visible)
        {
            return;
        }
        if (btn.GetChild("Lock").visible)
        {
            return;
        }
        CardInfoData infoData = btn.GetChild("Play").data as CardInfoData;
        UserInfoData userInfo = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData;
        // A visible Play means the card unlocks through a rewarded ad (type 8). Only result code 1
        // sends the unlock, with the ad id.
        if (btn.GetChild("Play").visible)
        {
            MonoBehaviourSingleton<GameManager>.Instance.ShowRewardAd(8, new Callback<int, int>((code, adid) =>
            {
                if (code == 1)
                {
                    var getData = new
                    {
                        logId = infoData.logId,
                        cardType = infoData.cardType,
                        adId = adid,
                        timestamp = TimerTool.GetUnixTime(System.DateTime.Now)*1000
                    };
                    //解锁
                    MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>("https://platform-api.example/luckyday/api/card/unlock",
               Method.POST,
               new
               {
                   Kv = userInfo.kv,
                   encryptData = EncyrptUtils.encodeQuery(getData)
               }, (RomateData<object> model) =>
               {
                   if (model.IsSuccess)
                   {
                       // Success marks type 1 unlocked and re-renders, which hides Play.
                       cardData.cardTypeList[0].cardInfo.lockState = 0;
                       playlist.RefreshVirtualList();
                   }
                   else
                   {
                       AlertUtils.Instance.OpenFloatAlert(model.message, null, null,true);
                   }
               });
                }
            }));

        }
        else
        {
            //解锁
            if (infoData != null && infoData.lockState == 1)
            {
                // 首先判断金币。
                if (MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin < cardData.cardTypeList[infoData.cardType - 1].consume)
                {
                    AlertUtils.Instance.OpenFloatAlert("金币不足", null, null,true);
                    if (infoData.cardType == 3)
                    {
                        if (MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin >= cardData.cardTypeList[1].consume)
                        {
                            playlist.scrollPane.ScrollLeft(1);
                        }
                        else
                        {
                            playlist.scrollPane.ScrollLeft(2);
                        }
                    }
                    else if (infoData.cardType == 2)
                    {
                        playlist.scrollPane.ScrollLeft(1);
                    }
                    return;
                }
                AccountInfo accountInfo = GUIManager.GetView<AccountInfo>("AccountInfo");
                // The cost is shown as deducted before the request is sent; the account refresh
                // after success brings the real balance.
                accountInfo.UpdateKouQian(NumberUtils.getRealGold(cardData.cardTypeList[infoData.cardType - 1].consume));
                // The timestamp is GetUnixTime multiplied by 1000, and the payload is sent encoded
                // together with the user's kv.
                var getData = new
                {
                    logId = infoData.logId,
                    cardType = infoData.cardType,
                    timestamp = TimerTool.GetUnixTime(System.DateTime.Now)*1000
                };
                // The response does not gate scratching: Begin is called right after the request
                // is sent.
                MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>("https://platform-api.example/luckyday/api/card/unlock",
               Method.POST,
               new
               {
                   Kv = userInfo.kv,
                   encryptData = EncyrptUtils.encodeQuery(getData)
               }, (RomateData<object> model) =>
               {
                   if (model.IsSuccess)
                   {
                       cardData.cardTypeList[infoData.cardType - 1].cardInfo.lockState = 0;
                       MonoBehaviourSingleton<GameManager>.Instance.accountManager.RefreshAccount();
                   }
                   else
                   {
                       AlertUtils.Instance.OpenFloatAlert(model.message, null, null,true);
                   }
               });
            }
            ((btn.data as GameObject).transform.Find("Camera")).GetComponent<ScractchMask>().Begin();

            showHand(false);
        }
    }
    /// <summary>
    /// Help-scratch button. It acts only on a card of the centred type, and gates on the egg card,
    /// Lock and Play the same way onBtnTouch does.
    /// </summary>
    void helpGua(EventContext context)
    {
        GButton btn = context.sender as GButton;
        GButton play = btn.parent.GetChild("zhezhaobtn").asButton;
        CardInfoData infoData = play.GetChild("Play").data as CardInfoData;
        if (infoData.cardType != selectIndex)
        {
            return;
        }

        if (play.parent.asCom.GetChild("caidanka").visible)
        {
            return;
        }

        if (play.GetChild("Lock").visible)
        {
            return;
        }
        UserInfoData userInfo = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData;
        if (play.GetChild("Play").visible)
        {
            MonoBehaviourSingleton<GameManager>.Instance.ShowRewardAd(8, new Callback<int, int>((code, adid) =>
            {
                if (code == 1)
                {
                    var getData = new
                    {
                        logId = infoData.logId,
                        cardType = infoData.cardType,
                        adId = adid,
                        timestamp = TimerTool.GetUnixTime(System.DateTime.Now)*1000
                    };
                    //解锁
                    MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>("https://platform-api.example/luckyday/api/card/unlock",
               Method.POST,
               new
               {
                   Kv = userInfo.kv,
                   encryptData = EncyrptUtils.encodeQuery(getData)
               }, (RomateData<object> model) =>
               {
                   if (model.IsSuccess)
                   {
                       cardData.cardTypeList[0].cardInfo.lockState = 0;
                       // Re-renders only the type-1 inner list.
                       wanfa1.RefreshVirtualList();
                   }
                   else
                   {
                       AlertUtils.Instance.OpenFloatAlert(model.message, null, null,true);
                   }
               });
                }
            }));

        }
        else
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000259", null);
            //解锁
            if (infoData != null && infoData.lockState == 1)
            {
                // 首先判断金币。
                if (MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin < cardData.cardTypeList[infoData.cardType - 1].consume)
                {
                    AlertUtils.Instance.OpenFloatAlert("金币不足", null, null,true);
                    if (infoData.cardType == 3)
                    {
                        if (MonoBehaviourSingleton<GameManager>.Instance.accountManager.goldCoin >= cardData.cardTypeList[1].consume)
                        {
                            playlist.scrollPane.ScrollLeft(1);
                        }
                        else
                        {
                            playlist.scrollPane.ScrollLeft(2);
                        }
                    }
                    else if (infoData.cardType == 2)
                    {
                        playlist.scrollPane.ScrollLeft(1);
                    }
                    return;
                }
                // Masks the account panel and hides the hint before the automatic scratch starts.
                EnableBtn(true);
                showHand(false);
                AccountInfo accountInfo = GUIManager.GetView<AccountInfo>("AccountInfo");
                accountInfo.UpdateKouQian(NumberUtils.getRealGold(cardData.cardTypeList[infoData.cardType - 1].consume));
                var getData = new
                {
                    logId = infoData.logId,
                    cardType = infoData.cardType,
                    timestamp = TimerTool.GetUnixTime(System.DateTime.Now)*1000
                };
                MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>("https://platform-api.example/luckyday/api/card/unlock",
               Method.POST,
               new
               {
                   Kv = userInfo.kv,
                   encryptData = EncyrptUtils.encodeQuery(getData)
               }, (RomateData<object> model) =>
               {
                   if (model.IsSuccess)
                   {
                       cardData.cardTypeList[infoData.cardType - 1].cardInfo.lockState = 0;
                       MonoBehaviourSingleton<GameManager>.Instance.accountManager.RefreshAccount();
                   }
                   else
                   {
                       AlertUtils.Instance.OpenFloatAlert(model.message, null, null,true);
                   }
               });
            }
            ((btn.data as GameObject).transform.Find("Camera")).GetComponent<ScractchMask>().Auto(btn.parent.GetChild("zhezhaobtn"));
        }
    }
    /// <summary>
    /// Dispatches the six header buttons by comparing the sender against the stored references.
    /// </summary>
    void onClick(EventContext context)
    {
        GButton button = context.sender as GButton;
        if (button == candanbtn)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000256", null);
            GUIManager.Open("EggList", "EggList");
        }
        else if (button == jiangchibtn)
        {
            FindChildren("testjiangchi").visible = false;
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000257", null);
            GUIManager.Open("JiangQuan", "JiangQuan");
        }
        else if (button == meiribangbtn)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000258", null);
            GUIManager.Open("Paihangbang", "Paihangbang");
        }
        else if (button == wanfabtn)
        {
            showHand(false);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000262", null);
            // Pages playlist one step right.
            playlist.scrollPane.ScrollRight(1);
        }
        else if (button == zhutibtn)
        {
            showHand(false);
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000263", null);
            // Finds the centred page (display index 1) and moves its theme list down one card.
            for (int i = 0; i < playlist.numChildren; i++)
            {
                if (playlist.GetChildIndex(playlist.GetChildAt(i)) == 1)
                {
                    playlist.GetChildAt(i).asCom.GetChild("wanfalist").asList.scrollPane.ScrollDown(1);
                    return;
                }
            }
        }
        else if (button == allbtn)
        {
            MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000264", null);
            // Passes cardData to the all-cards view; Jump is public, so other views can move this
            // screen to a type and theme.
            GUIManager.Open("HomeLayer", "AllCard", cardData);
        }
    }

    /// <summary>
    /// Hiding stops the hand, the ticket countdowns, the auto-scroll, the rank timer and the
    /// 60 second refresh (OnShown starts it again), and clears the scratch objects.
    /// </summary>
    protected override void OnHide()
    {
        base.OnHide();
        shou.visible = false;
        lastTime = -1;
        // The egg timer "caidanhome" keeps running while hidden; only OnDestroy removes it.
        GUIManager.Close("AccountInfo", false);
        MonoBehaviourSingleton<TimerManager>.Instance.ClearTimerWithPrefix("homeinfo");
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("homeinfofour");
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("paihangbanghome");
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("homeUpdate");
        Scratch._instance.Clear();
    }
    /// <summary>
    /// Captures the on-screen area of gc's "jiequ" child into mTexture and shows it in xuanzhuan.
    /// Callers clear that texture when their sequence ends.
    /// </summary>
    void CreateXuanZhuan( GComponent gc)
    {
        var part = gc.GetChild("jiequ");
        var scaler = Stage.inst.gameObject.GetComponent<UIContentScaler>();
        Vector2 bottomLeftPosition = part.LocalToGlobal(Vector2.zero);
        // FairyGUI measures y downward from the top, but ReadPixels measures from the bottom. With
        // a 1920-pixel screen, a top at 400, a height of 300 and a scale factor of 2, the
        // bottom-left y is 1920-400-600 = 920.
        bottomLeftPosition.y = Screen.height - bottomLeftPosition.y - UIContentScaler.scaleFactor * part.height;

        Rect rect = new Rect(bottomLeftPosition.x, bottomLeftPosition.y,
            part.width * UIContentScaler.scaleFactor, part.height * UIContentScaler.scaleFactor);

        if (null == mTexture)
        {
            // Sized on the first capture only; later captures read into the same texture.
            mTexture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        }

        // Renders the stage camera into a temporary full-screen target, reads the rectangle, then
        // restores the camera target and active texture before releasing the temporary one.
        RenderTexture rt1 = RenderTexture.GetTemporary(Screen.width, Screen.height);
        StageCamera.main.targetTexture = rt1;
        StageCamera.main.Render();

        RenderTexture.active = rt1;
        mTexture.ReadPixels(rect, 0, 0);
        mTexture.Apply();
        StageCamera.main.targetTexture = null;
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt1);
        xuanzhuan.asLoader.texture = new NTexture(mTexture);
    }


    /// <summary>
    /// The parameter is passed straight to enableMask; callers pass true while a scratch or claim
    /// is running and false when it ends.
    /// </summary>
    void EnableBtn(bool disable)
    {
        AccountInfo accountInfo = GUIManager.GetView<AccountInfo>("AccountInfo");
        if (accountInfo != null)
        {
            accountInfo.enableMask(disable);
        }
    }

    /// <summary>
    /// Scratch finished. The ScractchMask arrives as the first argument, the card's glow is shown
    /// and input is masked. After 1.5 seconds the same arguments go to the timer, which judges the
    /// result.
    /// </summary>
    void onFinishGuaKa(GameEventTypes eventType, params object[] args1)
    {
        (args1[0] as ScractchMask).gcom.GetChild("zhuiguang").visible = true;
        EnableBtn(true);
        MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("guakafinish", 1.5f, (args) =>
        {
            ScractchMask sm = args[0] as ScractchMask;
            CardInfoData infoData = sm.ninfo;
            string zhuti = sm.szhuti;

            // The card is captured before the award popup opens, so the snapshot shows the
            // scratched card.
            CreateXuanZhuan(sm.gcom);

            DetailsData detail = null;
            bool isWin = false;
            double realRewardNum = 0;
            // Type 1 looks only at its first row. Other types add up every row with a nonzero
            // awardSource, and detail ends up as the last winning row. Rows paying 100 and 50 show
            // 150, with the second row's image.
            if (infoData.cardType == 1)
            {
                if (infoData.details[0].awardSource != 0)
                {
                    detail = infoData.details[0];
                    realRewardNum += detail.awardNum;
                    isWin = true;
                }
            }
            else if (infoData.cardType == 2)
            {
                for (int i = 0; i < infoData.details.Count; i++)
                {
                    if (infoData.details[i].awardSource != 0)
                    {
                        isWin = true;
                        detail = infoData.details[i];
                        realRewardNum += detail.awardNum;
                    }
                }
            }
            else
            {
                for (int i = 0; i < infoData.details.Count; i++)
                {
                    if (infoData.details[i].awardSource != 0)
                    {
                        isWin = true;
                        detail = infoData.details[i];
                        realRewardNum += detail.awardNum;
                    }
                }
            }
            // 0 means this is the first scratch, so the tutorial locks from TestNewPlayer are
            // released; 1 only logs. The counter is then stored plus one.
            int isHaveGua = GameConvert.IntConvert(MonoBehaviourSingleton<GameManager>.Instance.getLocalStorage("IsHaveGuaKa"));
            //首刮成功
            if (isHaveGua == 0)
            {
                playlist.scrollPane.touchEffect = playlist.scrollItemToViewOnClick = zhutibtn.touchable = wanfabtn.touchable = allbtn.touchable = true;
                for (int i = 0; i < playlist.numChildren; i++)
                {
                    playlist.GetChildAt(i).asCom.GetChild("wanfalist").asList.scrollPane.touchEffect = true;
                }

                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000230", null);
                FindChildren("guakamengban").visible = false;
                AccountInfo accountInfo = GUIManager.GetView<AccountInfo>("AccountInfo");
                if (accountInfo != null)
                {
                    accountInfo.showMengBan(false);
                }
            }
            else if (isHaveGua == 1)
            {
                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000233", null);
            }
            MonoBehaviourSingleton<GameManager>.Instance.setLocalStorage("IsHaveGuaKa", (isHaveGua + 1).ToString());
            var awardTipsPop = GUIManager.Open<AwardTipsPop>("AwardTipsPop", "AwardTipsPop");
            if (awardTipsPop != null)
            {
                // A losing card shows the fail popup and claims at once with adid -1, which
                // ReceiveAward sends as 0.
                if (!isWin)
                {
                    awardTipsPop.showGuaKaFail(16);
                    ReceiveAward(infoData, zhuti, sm, -1);

                }
                else
                {
                    string picUrl;
                    if (detail.awardType == 16)
                    {
                        picUrl = "ui://Common/jinda";
                    }
                    else if (detail.awardType == 17)
                    {
                        picUrl = "ui://Common/qianda";
                    }
                    else
                    {
                        picUrl = "ui://AwardTipsPop/" + detail.awardType;
                    }
                    // A winning card claims from the popup's callback, which supplies an ad id
                    // when doubling is offered through canDouble.
                    awardTipsPop.getAward(picUrl, realRewardNum, infoData.canDouble != 0, detail.awardType, (adid) =>
                    {
                        ReceiveAward(infoData, zhuti, sm, adid);
                    });
                }

            }
        }, args1);
    }


    /// <summary>
    /// Reuses a pooled coin and makes it visible again, or creates one from the HomeLayer package.
    /// New coins are added to contentPane and stay there while pooled.
    /// </summary>
    public FlipCoin ProduceCoin(string type = null)
    {
        if (string.IsNullOrEmpty(type))
        {
            type = "AwardDropCoin";
        }
        ObjectPool<FlipCoin> pool;
        if (coinPools.ContainsKey(type))
        {
            pool = coinPools[type];
        }
        else
        {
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
            coin = UIPackage.CreateObject("HomeLayer", type, typeof(FlipCoin)) as FlipCoin;
            contentPane.AddChild(coin);
        }
        return coin;
    }

    /// <summary>
    /// The type must already have a pool from ProduceCoin, or the dictionary lookup throws.
    /// </summary>
    public void ReclaimCoin(FlipCoin item, string type)
    {
        coinPools[type].Put(item);
    }

    /// <summary>
    /// The list's data holds the EggAwardData. Amounts are in hundredths, so 500 shows "Y5".
    /// </summary>
    void caidanRender(int index, GObject item)
    {
        GComponent gcom = item as GComponent;
        EggAwardData data = gcom.parent.asList.data as EggAwardData;
        gcom.GetChild("title").asTextField.text = "Y" + (data.remainingAwards[index] / 100d);
    }

    /// <summary>
    /// Renderers call this on every refresh, so it returns when there is no egg or the egg card is
    /// already visible.
    /// </summary>
    void showDan(GComponent gcom, EggAwardData eggAward)
    {
        if(eggAward==null){
            return;
        }
        if (gcom.GetChild("caidanka").visible)
        {
            return;
        }
        gcom.GetChild("caidanka").visible = true;
        // A free egg also shows the guide overlay and hint 2. The hint is hidden first so the new
        // transition starts from the beginning.
        if (eggAward.free)
        {
            FindChildren("guakamengban").visible = true;
            FindChildren("n80").visible = false;
            FindChildren("n55").asTextField.text = "卡垛里藏着彩蛋卡，必得钱币哦!\n戳彩蛋三下试试看~";
            showHand(false);
            showHand(true, 2);
        }

        // Integer division: 250 gives 2. This number picks the Spine animation names for the
        // reveal.
        int realnum = eggAward.awardNum / 100;
        // Navigation is locked until the reveal sequence's closing transition turns it back on.
        playlist.scrollPane.touchEffect = playlist.scrollItemToViewOnClick = false;
        zhutibtn.touchable = wanfabtn.touchable = allbtn.touchable = false;
        for (int i = 0; i < playlist.numChildren; i++)
        {
            playlist.GetChildAt(i).asCom.GetChild("wanfalist").asList.scrollPane.touchEffect = false;
        }

        // One danSpine is shared by all cards. The wrapper is created once per n120 graph and
        // otherwise retargeted.
        danSpine.SetActive(true);
        SkeletonAnimation sa = danSpine.GetComponent<SkeletonAnimation>();
        sa.state.SetAnimation(0, "caidan_idle", true);
        if (!(gcom.GetChild("n120").asGraph.displayObject is GoWrapper))
        {
            GoWrapper gow = new GoWrapper(danSpine);
            gcom.GetChild("n120").asGraph.SetNativeObject(gow);
        }
        else
        {
            (gcom.GetChild("n120").asGraph.displayObject as GoWrapper).wrapTarget = danSpine;
        }


        if (eggAward.remainingAwards.Length != 0)
        {
            gcom.GetChild("caidanlist").asList.data = eggAward;
            gcom.GetChild("caidanlist").asList.itemRenderer = caidanRender;
            gcom.GetChild("caidanlist").asList.numItems = eggAward.remainingAwards.Length;
        }

        // Taps are counted on clickDan.data. The first two only shake the egg, and the third sends
        // the claim. Later taps return early, so one egg sends only one claim.
        gcom.GetChild("clickDan").RemoveEventListeners();
        gcom.GetChild("clickDan").data = 0;
        gcom.GetChild("clickDan").OnClick.Add(() =>
        {
            FindChildren("guakamengban").visible = false;
            showHand(false);
            int clicks = GameConvert.IntConvert(gcom.GetChild("clickDan").data);

            if (clicks > 2)
            {
                return;
            }
            else if (clicks == 2)
            {
                showHand(false);
                lastTime = -1;
                gcom.GetChild("clickDan").data = clicks + 1;

                var getdata = new
                {
                    logId = eggAward.logId,
                    free = eggAward.free,
                    timestamp = TimerTool.GetUnixTime(System.DateTime.Now)*1000
                };
                UserInfoData userInfo = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData;
                MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<object>>("https://platform-api.example/luckyday/api/card/egg/receive",
               Method.POST,
               new
               {
                   Kv = userInfo.kv,
                   encryptData = EncyrptUtils.encodeQuery(getdata)
               }, (RomateData<object> model) =>
               {
                   if (model.IsSuccess)
                   {
                       // On success the egg is cleared from cardData, so the next render does not
                       // show it again.
                       cardData.haveEggAward = false;
                       cardData.eggAward = null;
                       MonoBehaviourSingleton<GameManager>.Instance.accountManager.RefreshAccount();
                       gcom.GetChild("clickDan").data = 0;
                       gcom.GetChild("clickDan").RemoveEventListeners();
                       sa.state.SetAnimation(0, "caidan_huode_chuxian_"+realnum, false);
                       // Runs once when the reveal animation completes, then unsubscribes itself
                       // through the stored field.
                       ac = (a)=>{
                         sa.state.Complete -= ac;
                        ac = null;
                        if (eggAward.remainingAwards.Length!= 0) {
                            gcom.GetController("c1").selectedIndex = 1;                   
                        } 
                        GameEventManager.RaiseEvent(GameEventTypes.EVENT_RECEIVE_CARD);
                        showCaiDan();

                       AccountInfo accountInfo = GUIManager.GetView<AccountInfo>("AccountInfo");
                       if (accountInfo != null)
                       {
                           string flyType = "AwardDrop" + 1;
                           Vector2 end = accountInfo.GetGoldPos(contentPane, 1);
                            Vector2 start = FindChildren("switch").xy;
                           // Ten coins are launched, one every 0.1 seconds, from "switch" to the
                           // gold position in AccountInfo; each coin returns to its pool when it
                           // lands.
                           MonoBehaviourSingleton<TimerManager>.Instance.AddCountTimer("flyRangeCoins", 0.1f, (args1) =>
                           {
                               FlipCoin coin = ProduceCoin(flyType);
                               coin.AnimateEmitFly(50, start, end, 0.6f, () =>
                               {
                                   ReclaimCoin(coin, flyType);
                               });
                           }, 10);
                        sa.state.SetAnimation(0, "caidan_huode_idle_"+realnum, false);
                        // Three seconds later the card is captured. A free egg runs the TestCaiDan
                        // tutorial before the closing transition, while a paid egg goes straight
                        // to it.
                        MonoBehaviourSingleton<TimerManager>.Instance.AddOnceTimer("showJiangli", 3, (args) =>
                        {
                            CreateXuanZhuan(gcom);
                            if (eggAward.free)
                            {
                                xuanzhuan.visible = false;
                                TestCaiDan(
                                (num)=>{
                                    xuanzhuan.visible = true;
                                    gcom.GetChild("caidanka").visible = false;
                                    contentPane.GetTransition("t0").Play(1, 0, (g) =>
                            {
                                showHand(false);
                                lastTime = Time.time;
                                gcom.GetController("c1").selectedIndex = 0;
                                xuanzhuan.texture = null;
                                // The closing transition unlocks navigation again and restarts the
                                // idle clock.
                                playlist.scrollPane.touchEffect = playlist.scrollItemToViewOnClick = zhutibtn.touchable = wanfabtn.touchable = allbtn.touchable = true;
                                for (int i = 0; i < playlist.numChildren; i++)
                                {
                                    playlist.GetChildAt(i).asCom.GetChild("wanfalist").asList.scrollPane.touchEffect = true;
                                }
                                     });
                                }
                                             );
                            }
                            else
                            {
                                gcom.GetChild("caidanka").visible = false;
                                contentPane.GetTransition("t0").Play(1, 0, (g) =>
                                {
                                showHand(false);
                                lastTime = Time.time;
                                gcom.GetController("c1").selectedIndex = 0;
                                xuanzhuan.texture = null;
                                playlist.scrollPane.touchEffect = playlist.scrollItemToViewOnClick = zhutibtn.touchable = wanfabtn.touchable = allbtn.touchable = true;
                                for (int i = 0; i < playlist.numChildren; i++)
                                {
                                    playlist.GetChildAt(i).asCom.GetChild("wanfalist").asList.scrollPane.touchEffect = true;
                                }
                            });
                            }
                        });
                    }
                        };
                        sa.state.Complete += ac;
                    }
                    else
                    {
                        AlertUtils.Instance.OpenFloatAlert(model.message, null, null,true);
                   }
               });
                return;
            }
            else
            {
                // Only the first tap on a free egg is logged.
                if(eggAward.free&&clicks==0){

                MonoBehaviourSingleton<BuryingPoint>.Instance.NewBuryingPoint("A_HYXYX0006000237", null);
            }
            gcom.GetChild("clickDan").data = clicks + 1;
            sa.state.SetAnimation(0, "caidan_yaohuang", false);

            // The shake plays once and the idle loop is queued to follow it.
            sa.state.AddAnimation(0, "caidan_idle", true, 0);

        }
        });
    }


    /// <summary>
    /// adid -1 means no ad was watched and is sent as 0.
    /// </summary>
    private void ReceiveAward(CardInfoData infoData, string zhuti, ScractchMask sm, int adid)
    {
        UserInfoData userInfo = MonoBehaviourSingleton<GameManager>.Instance.accountManager.userInfoData;
        var getData = new
        {
            adId = adid == -1 ? 0 : adid,
            themeCode = zhuti,
            logId = infoData.logId,
            cardType = infoData.cardType,
            timestamp = TimerTool.GetUnixTime(System.DateTime.Now)*1000
        };
        FPSDisplay.SetText("receive");
        MonoBehaviourSingleton<HttpManager>.Instance.GetDataFromRomate<RomateData<ReceiveCardData>>("https://platform-api.example/luckyday/api/card/receive",
            Method.POST,
            new
            {
                Kv = userInfo.kv,
                encryptData = EncyrptUtils.encodeQuery(getData)
            }, (RomateData<ReceiveCardData> model) =>
            {
                if (model.IsSuccess)
                {
                    GameEventManager.RaiseEvent(GameEventTypes.EVENT_RECEIVE_CARD);
                    MonoBehaviourSingleton<GameManager>.Instance.accountManager.RefreshAccount();
                    ReceiveCardData received = model.Content;
                    // The response replaces openDiff, the card info for the scratched type and the
                    // egg fields, then every page is re-rendered from them.
                    this.cardData.openDiff = received.openDiff;
                    this.cardData.cardTypeList[received.cardInfo.cardType - 1].cardInfo = received.cardInfo;
                    this.cardData.haveEggAward = received.hitEggCard;
                    this.cardData.eggAward = received.eggAward;

                     playlist.RefreshVirtualList();
                    if (received.hitEggCard)
                    {
                        // A hit egg is shown on the card that was just scratched.
                        showDan(sm.gcom, received.eggAward);
                    }
                    var awardTipsPop = GUIManager.Open<AwardTipsPop>("AwardTipsPop", "AwardTipsPop");
                    if (awardTipsPop != null)
                    {
                        awardTipsPop.showTiXian((num) =>
                        {
                            // A popup result of 10 plays hint transition 1 and shows "newplay";
                            // the list click and scroll-end handlers then watch for that flag.
                            if (num == 10)
                            {
                                showHand(false);
                                showHand(true, 1);
                                shou.GetChild("newplay").visible = true;
                            }
                            sm.UpdateHelp();
                            // The closing transition restores n80, removes the glow, clears the
                            // snapshot and lifts the mask.
                            contentPane.GetTransition("t0").Play(1, 0, (g) =>
                    {
                        FindChildren("n80").visible = true;
                        sm.gcom.GetChild("zhuiguang").visible = false;
                        xuanzhuan.texture = null;
                        EnableBtn(false);
                    });
                        });
                    }
                }
                else
                {
                    // On failure the cards are re-rendered, the snapshot and mask are cleared, and
                    // the popup is closed.
                    AlertUtils.Instance.OpenFloatAlert(model.message, null, null,true);
                    playlist.RefreshVirtualList();
                    sm.UpdateHelp();
                    xuanzhuan.texture = null;
                    EnableBtn(false);
                    GUIManager.Destroy("AwardTipsPop");
                }
            });
    }

    /// <summary>
    /// Stores the theme first, so any re-render also scrolls that type's list to it. Then it
    /// scrolls playlist to the page named index and searches the centred page's list for the theme.
    /// </summary>
    public void Jump(int index, string zhuti)
    {
        zhutiName[index - 1] = zhuti;
        for (int i = 0; i < playlist.numChildren; i++)
        {
            GObject GOItem = playlist.GetChildAt(i);
            if (GOItem.name == index.ToString())
            {
                playlist.scrollPane.ScrollToView(GOItem);
                break;
            }
        }
        for (int i = 0; i < playlist.numChildren; i++)
        {
            if (playlist.GetChildIndex(playlist.GetChildAt(i)) == 1)
            {
                GList list = playlist.GetChildAt(i).asCom.GetChild("wanfalist").asList;
                for (int j = 0; j < list.numChildren; j++)
                {
                    GObject GOItem = list.GetChildAt(j);
                    if (GOItem.name == zhuti)
                    {
                        list.scrollPane.ScrollToView(GOItem);
                        break;
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Position of the ticket list, converted into the space of target.
    /// </summary>
    public Vector2 GetGoldPos(GObject target)
    {
        return contentPane.TransformPoint(jiangquanList.xy, target);
    }


    /// <summary>
    /// Removes the two countdown timers and every event handler OnCreate registered; the stage
    /// handler needs the same delegate that was stored at registration.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("caidanhome");
        MonoBehaviourSingleton<TimerManager>.Instance.RemoveTimer("paihangbanghome");
        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_GUAKA_FINISH, onFinishGuaKa);

        GameEventManager.UnregisterEvent(GameEventTypes.EVENT_BIND_WECHAT, onWeChatBind);
        GameEventManager.UnregisterEvent(GameEventTypes.UIOpen,uiOpen);
        GameEventManager.UnregisterEvent(GameEventTypes.UIClose,uiClose);
        Stage.inst.onTouchMove.Remove(onStageMove);
    }
}
