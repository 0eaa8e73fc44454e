/*
 * Plays the home screen's features against canned server replies. Each test starts a GameRun and
 * logs in, then clicks FairyGUI objects found by slash paths and checks their texts and
 * visibility. Server data comes from DefaultData, which some tests edit before passing it to
 * GameRun, so each case changes only the fields it needs. Replies arrive after the clicks, so
 * every wait goes through RunUntil with a condition and a description of what is awaited. Requests
 * are checked with run.Count, often read before an action and compared after it, so earlier loads
 * of the same endpoint don't count.
 */
using System;
using System.IO;
using System.Linq;
using FairyGUI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>
    /// Tickets, ranking, egg list, tasks, free coins by ad and rewarded ads, opened from the home
    /// screen as the player opens them.
    /// </summary>
    public class PlayTests
    {

        /// <summary>
        /// Both views must exist because the tests click buttons on HomeLayer and on the
        /// AccountInfo top bar as soon as this returns.
        /// </summary>
        private static void Home(GameRun run)
        {
            run.LogIn();
            RunUntil(() => GUIManager.GetView("HomeLayer") != null && GUIManager.GetView("AccountInfo") != null, "the home screen");
        }


        /// <summary>
        /// Buttons are read through title and every other object through text, so one helper serves
        /// both labels and buttons.
        /// </summary>
        private static string Text(string path)
        {
            GObject obj = Find(path);
            return obj is GButton ? obj.asButton.title : obj.text;
        }

        /// <summary>Opens the ticket list from home and, when index >= 0, that period.</summary>
        internal static void OpenTickets(int index = -1)
        {
            // The list counts as open only once it has rows, because callers address rows by index
            // straight away.
            Find("HomeLayer/jiangchi").Click();
            RunUntil(() => GUIManager.GetView("JiangQuan") != null && Find("JiangQuan/list").asList.numItems > 0, "the ticket periods");
            if (index >= 0)
            {
                Find("JiangQuan/list/" + index + "/button").Click();
                // An empty win text means the period's reply hasn't arrived yet, so the wait
                // covers that reply and not just the view.
                RunUntil(() => GUIManager.GetView("JiangQuanInfo") != null && !string.IsNullOrEmpty(Text("JiangQuanInfo/win")), "the period's result");
            }
        }

        [Fact]
        public void TicketListShowsEachStateAndTheFreeTicketIsClaimedAndTheListReloaded()
        {
            using (var run = new GameRun())
            {
                Home(run);
                OpenTickets();
                // The canned period list gives five rows, and the free-ticket row is the fourth,
                // index 3, which the rest of this test uses.
                GList list = Find("JiangQuan/list").asList;
                // Drawn, drawing, waiting, free ticket, waiting: the button's page follows the state.
                Assert.Equal(new[] { 0, 3, 2, 1, 2 }, Enumerable.Range(0, 5).Select(i => list.GetChildAt(i).asCom.GetChild("button").asCom.GetController("c1").selectedIndex));
                // Only the waiting rows show their ticket total.
                Assert.Equal(new[] { false, false, true, false, true }, Enumerable.Range(0, 5).Select(i => list.GetChildAt(i).asCom.GetChild("totalnum").effectiveVisible));
                // The waiting row shows the time left to its draw and, in num, the ticket count
                // from the canned data.
                Assert.Equal("待开奖:02:00:00", Text("JiangQuan/list/3/state"));
                Assert.Equal("50", Text("JiangQuan/list/3/num"));
                Assert.True(Find("JiangQuan/jqtip").visible);

                Find("JiangQuan/list/3/button").Click();
                RunUntil(() => GUIManager.GetView("AwardTipsPop") != null, "the free ticket popup");
                // Read before the claim, so the wait below proves a reload caused by the claim and
                // not the list's first load.
                int lists = run.Count("POST /luckyday/api/lottery/period-list");
                Find("AwardTipsPop/putong").Click();
                RunUntil(() => run.Count("POST /luckyday/api/lottery/period-list") == lists + 1, "the list reloaded");
                // The free lottery body carries the kv from the canned login data followed by a
                // sign field, and only that start of the body is matched.
                Assert.Equal(1, run.Count("POST /luckyday/api/lottery/free-lottery {\"kv\":\"kv-10086\",\"sign\":"));
            }
        }

        [Fact]
        public void BuyingTicketsIsLimitedByTheGoldAndSendsTheCount()
        {
            // Gold is set in both the user info and the account replies, so whichever one the
            // screen reads, the player has 250.
            JObject data = DefaultData();
            data["GET /luckyday/api/user/info"]["data"]["goldCoin"] = 250;
            data["GET /luckyday/api/user/account"]["data"]["goldCoin"] = 250;
            using (var run = new GameRun(data.ToString()))
            {
                Home(run);
                OpenTickets(2);
                // The purchase count starts at one ticket.
                Assert.Equal("1张卡券", Text("JiangQuanInfo/buy"));
                // On sale: the purchase panel without the result.
                Assert.False(Find("JiangQuanInfo/getaward").effectiveVisible);
                // min is refused at one ticket, so the count never drops to zero. plus is allowed
                // because two tickets, 200 gold, fit within 250.
                Assert.False(Find("JiangQuanInfo/min").Click());
                Assert.True(Find("JiangQuanInfo/plus").Click());
                Assert.Equal("2张卡券", Text("JiangQuanInfo/buy"));
                // Two tickets cost 200, so one ticket is 100 gold.
                Assert.Equal("花费200金币", Text("JiangQuanInfo/cost"));
                // 3 tickets would cost 300 of the 250 gold.
                Assert.False(Find("JiangQuanInfo/plus").Click());

                Find("JiangQuanInfo/buy").Click();
                RunUntil(() => Text("JiangQuanInfo/mycount") == "3", "my ticket total");
                // The exchange body carries the chosen count and the period id of row 2.
                Assert.Equal(1, run.Count("POST /luckyday/api/lottery/exchange {\"count\":2,\"period\":202612130}"));
                // The chosen count stays at two until the account refresh after the purchase sets
                // it back to one.
                RunUntil(() => Text("JiangQuanInfo/buy") == "1张卡券", "the count reset after the account refresh");
            }

            // The same data is reused with 50 gold, below one ticket's 100, so the buy button
            // changes its label and sends the player back instead of buying.
            data["GET /luckyday/api/user/info"]["data"]["goldCoin"] = 50;
            data["GET /luckyday/api/user/account"]["data"]["goldCoin"] = 50;
            using (var run = new GameRun(data.ToString()))
            {
                Home(run);
                OpenTickets(2);
                Assert.Equal("获得更多金币", Text("JiangQuanInfo/buy"));
                Find("JiangQuanInfo/buy").Click();
                // Back to the cards: the ticket windows close and nothing is bought.
                Assert.Null(GUIManager.GetView("JiangQuanInfo"));
                Assert.Null(GUIManager.GetView("JiangQuan"));
                Assert.Equal(0, run.Count("POST /luckyday/api/lottery/exchange"));
            }
        }

        [Fact]
        public void OnlyTheWinnerCanClaimAndTheClaimIsSentAfterThePopupCloses()
        {
            // A lost period is made by cloning the reply for 202612120 with another userId,
            // nickname and period. A copy of the first opened period is then appended under that
            // id.
            JObject data = DefaultData();
            JObject lost = (JObject)data["POST /luckyday/api/lottery/result/202612120"].DeepClone();
            lost["data"]["userId"] = 20001;
            lost["data"]["nk"] = "发财猫";
            lost["data"]["period"] = 202612122;
            data["POST /luckyday/api/lottery/result/202612122"] = lost;
            JObject period = (JObject)data["POST /luckyday/api/lottery/period-list"]["data"]["opened"][0].DeepClone();
            period["period"] = 202612122;
            ((JArray)data["POST /luckyday/api/lottery/period-list"]["data"]["opened"]).Add(period);
            using (var run = new GameRun(data.ToString()))
            {
                Home(run);
                OpenTickets(2);
                // Waits for the winner's name from the cloned reply, which arrives after the view
                // opens.
                RunUntil(() => Text("JiangQuanInfo/name") == "发财猫", "the other winner");
                Assert.Equal("好运继续", Text("JiangQuanInfo/getaward"));
                // Drawn: the result without the purchase panel; help shows the tip until it is closed.
                Assert.False(Find("JiangQuanInfo/buy").effectiveVisible);
                Assert.True(Find("JiangQuanInfo/help").Click());
                Assert.True(Find("JiangQuanInfo/closetips").Click());
                Assert.False(Find("JiangQuanInfo/tipsclose").effectiveVisible);
                Assert.False(Find("JiangQuanInfo/awardbg").visible);
                // Read before closing, so the wait below counts only the reload that the close
                // triggers.
                int lists = run.Count("POST /luckyday/api/lottery/period-list");
                // On a lost period the button closes the period at once, with no award popup.
                Find("JiangQuanInfo/getaward").Click();
                Assert.Null(GUIManager.GetView("JiangQuanInfo"));
                Assert.Null(GUIManager.GetView("SimpleAwardTipsPop"));

                RunUntil(() => run.Count("POST /luckyday/api/lottery/period-list") == lists + 1, "the list reloaded on close");
                Find("JiangQuan/list/0/button").Click();
                RunUntil(() => GUIManager.GetView("JiangQuanInfo") != null && Text("JiangQuanInfo/getaward") == "领取奖励", "my win");
                // The award background shows for the player's own win and was hidden for the lost
                // period.
                Assert.True(Find("JiangQuanInfo/awardbg").visible);
                Find("JiangQuanInfo/getaward").Click();
                Assert.Equal("100元", Text("SimpleAwardTipsPop/di/title"));
                Assert.Equal(0, run.Count("POST /luckyday/api/lottery/receive/"));
                // Tapping sure both sends the claim and closes the period view.
                Find("SimpleAwardTipsPop/sure").Click();
                RunUntil(() => GUIManager.GetView("JiangQuanInfo") == null, "the period closed after the claim");
                Assert.Equal(1, run.Count("POST /luckyday/api/lottery/receive/202612120"));
            }
        }

        [Fact]
        public void FreeCoinsAreRefusedWhileCoolingAndAtTheDailyCapThenClaimedWhenReady()
        {
            // State 0 with countdown 3 puts the free coins into a three-second cooldown from
            // login.
            JObject data = DefaultData();
            data["GET /luckyday/api/free-award/gold"]["data"]["state"] = 0;
            data["GET /luckyday/api/free-award/gold"]["data"]["countdown"] = 3;
            using (var run = new GameRun(data.ToString()))
            {
                Home(run);
                // Grayed marks the cooling state of the free-coin button, first on the top bar and
                // then on the ticket screen.
                RunUntil(() => Find("AccountInfo/Diamondbutton").grayed, "the cooling top bar");
                OpenTickets();
                RunUntil(() => Find("JiangQuan/Diamondbutton").grayed, "the cooling ticket screen");
                // A tap while cooling shows a message instead of starting an ad or a claim.
                Find("JiangQuan/Diamondbutton").Click();
                Assert.Equal("正在冷却中", Text("MessageDialog/messageLabel"));
                Find("JiangQuan/close").Click();

                // The top bar's own countdown goes on and turns the button ready without asking.
                Run(5);
                // Five seconds outlast the three-second countdown, so the top bar shows its ready
                // label again.
                Assert.Equal("增加", Text("AccountInfo/Diamondbutton"));
                Assert.Equal(0, run.Count("POST /luckyday/api/ad/apply"));
                // The ready button claims the coins directly, with no ad request, and the popup
                // shows the canned amount.
                Find("AccountInfo/Diamondbutton").Click();
                RunUntil(() => GUIManager.GetView("SimpleAwardTipsPop") != null, "the free coins");
                Assert.Equal("500", Text("SimpleAwardTipsPop/di/title"));
                Assert.Equal(1, run.Count("POST /luckyday/api/free-award/receive/gold {\"kv\":\"kv-10086\",\"body\":"));
            }

            // The same data with state -1 means the daily cap has been reached.
            data["GET /luckyday/api/free-award/gold"]["data"]["state"] = -1;
            using (var run = new GameRun(data.ToString()))
            {
                Home(run);
                Find("HomeLayer/meiribang/meiribang").Click();
                // The button's text differs from its ready label once the capped state has been
                // applied.
                RunUntil(() => GUIManager.GetView("Paihangbang") != null && Text("Paihangbang/freeCoinsBtn") != "增加", "the capped ranking button");
                // Capped: the button counts down to midnight.
                Assert.Matches(@"^\d\d:\d\d:\d\d$", Text("Paihangbang/freeCoinsBtn"));
                // The countdown background is shown together with the capped text.
                Assert.True(Find("Paihangbang/freeCoinsBtn/titleBg").visible);
                Find("Paihangbang/freeCoinsBtn").Click();
                Assert.Equal("今日免费金币已达上限", Text("MessageDialog/messageLabel"));
                // A tap at the cap sends no ad request either.
                Assert.Equal(0, run.Count("POST /luckyday/api/ad/apply"));
            }
        }

        [Fact]
        public void FreeCoinButtonsTappedBeforeTheirStateArrivesDoNothing()
        {
            using (var run = new GameRun())
            {
                Home(run);
                // Destroying and reopening AccountInfo gives a top bar whose free-coin state
                // hasn't been fetched yet.
                GUIManager.Destroy("AccountInfo");
                GUIManager.Open("AccountInfo", "AccountInfo");
                // Each tap below lands before the free-coin state arrives. Click still reports
                // true, but no dialog opens and no ad request is sent.
                Assert.True(Find("AccountInfo/Diamondbutton").Click());
                Find("HomeLayer/jiangchi").Click();
                Assert.True(Find("JiangQuan/Diamondbutton").Click());
                RunUntil(() => Find("JiangQuan/list").asList.numItems > 0, "the ticket periods");
                // The period is opened without waiting for its result, so its free-coin button is
                // stateless too.
                Find("JiangQuan/list/2/button").Click();
                Assert.True(Find("JiangQuanInfo/Diamondbutton").Click());
                Assert.Null(GUIManager.GetView("MessageDialog"));
                Assert.Equal(0, run.Count("POST /luckyday/api/ad/apply"));
            }
        }

        [Fact]
        public void RewardedAdGoesThroughTheBridgeAndARefusedAdShowsItsMessage()
        {
            // The second argument scripts the Android bridge: ShowRewardAd answers with success 0
            // and a message, and the game shows that message as the refusal.
            using (var run = new GameRun(null, "{\"ShowRewardAd\": {\"success\": 0, \"params\": \"广告加载失败\"}}"))
            {
                Home(run);
                Find("AccountInfo/task").Click();
                RunUntil(() => GUIManager.GetView("TaskPop") != null && Text("TaskPop/freeCoinsBtn") == "免费金币", "the task window");
                Find("TaskPop/freeCoinsBtn").Click();
                RunUntil(() => GUIManager.GetView("MessageDialog") != null, "the refusal");
                Assert.Equal("广告加载失败", Text("MessageDialog/messageLabel"));
                // The ad is applied for once on the server, with the login kv as the token.
                Assert.Equal(1, run.Count("POST /luckyday/api/ad/apply {\"token\":\"kv-10086\",\"sign\":"));
                object[] args;
                // AndroidBridge.Calls is read under a lock on itself. Exactly one ShowRewardAd
                // call must be recorded, or Single throws.
                lock (AndroidBridge.Calls)
                {
                    args = AndroidBridge.Calls.Single(c => c.Key == "ShowRewardAd").Value;
                }
                Assert.Equal(new object[] { 1001, 8, "sc-1001", 10086 }, args);
                // A refused ad claims no coins.
                Assert.Equal(0, run.Count("POST /luckyday/api/free-award/receive/gold"));
            }
        }

        [Fact]
        public void TaskClaimReloadsTheTasksAndGoReturnsToTheCards()
        {
            using (var run = new GameRun())
            {
                Home(run);
                Find("AccountInfo/task").Click();
                RunUntil(() => GUIManager.GetView("TaskPop") != null && Find("TaskPop/list").asList.numItems == 2, "the task groups");
                GComponent row = Find("TaskPop/list/0/tasklist/1").asCom;
                // Row 1 of the first group starts on page 1 of c1, the page this test treats as
                // claimable.
                Assert.Equal(1, row.GetController("c1").selectedIndex);
                // Overwriting the progress text means the later "(3/3)" can only come from a
                // redraw after the reload.
                row.GetChild("jindu").text = "stale";

                Find("TaskPop/list/0/tasklist/1/get").Click();
                RunUntil(() => Text("TaskPop/list/0/tasklist/1/jindu") == "(3/3)", "the tasks reloaded");
                Assert.Equal(1, run.Count("POST /luckyday/api/task/finish/502"));
                // There are two group-info requests: the window's first load and the reload after
                // the claim.
                Assert.Equal(2, run.Count("GET /luckyday/api/task/group-info"));

                Find("TaskPop/list/1/tasklist/1/go").Click();
                // go closes the task window at once.
                Assert.Null(GUIManager.GetView("TaskPop"));

                // Closed as soon as it opens: its free-coin reply leaves the closed popup alone.
                int states = run.Count("GET /luckyday/api/free-award/gold");
                Find("AccountInfo/task").Click();
                RunUntil(() => GUIManager.GetView("TaskPop") != null, "the task window again");
                // Another top-bar button is tapped while the task window's free-coin request is
                // still in flight.
                Find("AccountInfo/guaguaka").Click();
                RunUntil(() => run.Count("GET /luckyday/api/free-award/gold") == states + 1, "its free-coin state");
                // The sleep lets the pending reply arrive, and Run(0.5f) gives the engine frames
                // to deliver it. An empty EngineLoop.Exceptions then shows that no callback threw
                // on the closed window.
                System.Threading.Thread.Sleep(500);
                Run(0.5f);
                Assert.Empty(EngineLoop.Exceptions);
            }
        }

        [Fact]
        public void RankingShowsTheRowsOfItsDay()
        {
            using (var run = new GameRun())
            {
                Home(run);
                Find("HomeLayer/meiribang/meiribang").Click();
                RunUntil(() => GUIManager.GetView("Paihangbang") != null && Find("Paihangbang/list").asList.numItems == 10, "today's ranking");
                Assert.EndsWith("后发榜", Text("Paihangbang/fabang"));
                // The first row loads a rank medal from the Paihangbang package, while the fourth
                // row has its medal hidden.
                Assert.Equal("ui://Paihangbang/1", Find("Paihangbang/list/0/pai").asLoader.url);
                Assert.False(Find("Paihangbang/list/3/pai").visible);
                Assert.Equal("小锦鲤", Text("Paihangbang/list/2/name"));
                Assert.Equal("-", Text("Paihangbang/list/9/quannum"));
                // self holds the player's own rank and ticket count from the canned rank reply.
                Assert.Equal("8", Text("Paihangbang/self/num"));
                Assert.Equal("2000", Text("Paihangbang/self/quannum"));

                Find("Paihangbang/last").Click();
                // Today's rows go at once, not only when yesterday's arrive.
                Assert.Equal(0, Find("Paihangbang/list").asList.numItems);
                RunUntil(() => Find("Paihangbang/list").asList.numItems > 2 && Text("Paihangbang/list/2/name") == "幸运玩家", "yesterday's ranking");
                // Page 1 of the panel's c1 controller marks yesterday's tab.
                Assert.Equal(1, Find("Paihangbang").asCom.GetController("c1").selectedIndex);
                // Yesterday's self row shows a rank and a money amount in place of a ticket count.
                Assert.Equal("3", Text("Paihangbang/self/num"));
                Assert.Equal("3.8元", Text("Paihangbang/self/quannum"));

                Find("Paihangbang/zuori").Click();
                RunUntil(() => Find("Paihangbang/list").asList.numItems > 2 && Text("Paihangbang/list/2/name") == "小锦鲤", "today's ranking again");

                // Closed while yesterday's ranking, or a new panel's free-coin state, is on its way:
                // the replies leave the closed panel alone.
                Find("Paihangbang/last").Click();
                Find("Paihangbang/close").Click();
                Find("HomeLayer/meiribang/meiribang").Click();
                Find("Paihangbang/close").Click();
                // Yesterday's ranking has been requested twice in all: once by the earlier tab
                // switch and once just before close. Waiting for the second request ensures it was
                // sent before the settle below.
                RunUntil(() => run.Count("GET /luckyday/api/score/yester/rank") == 2, "yesterday's request");
                System.Threading.Thread.Sleep(500);
                Run(0.5f);
                Assert.Empty(EngineLoop.Exceptions);
            }
        }

        [Fact]
        public void EggListCountsDownTheOpenHourAndReplaysAnEgg()
        {
            using (var run = new GameRun())
            {
                Home(run);
                Find("HomeLayer/caidan/caidan").Click();
                RunUntil(() => GUIManager.GetView("EggList") != null && Find("EggList/eggList").asList.numItems == 3, "the egg hours");
                // Three seconds pass, so 30 minutes left becomes about 00:29:57, and only the
                // prefix 00:29:5 is checked.
                Run(3);
                // The first unfinished hour (30 minutes left) counts down; the later hour does not.
                Assert.StartsWith("00:29:5", Text("EggList/eggList/1/endtime"));
                Assert.NotEqual(Text("EggList/eggList/1/endtime"), Text("EggList/eggList/2/endtime"));

                Find("EggList/ruleBtn").Click();
                // The rule window's ok button closes it.
                Find("EggRule/okBtn").Click();
                Assert.Null(GUIManager.GetView("EggRule"));

                // Replays the second egg in the first hour's row.
                Find("EggList/eggList/0/egg2/playBtn").Click();
                Assert.Equal("发财猫", Text("EggReplay/name"));
                Assert.Equal("￥10", Text("EggReplay/value"));
                // The replay ends on the finish page of play_animation.
                RunUntil(() => Find("EggReplay").asCom.GetController("play_animation").selectedPage == "finish", "the replay");
                Find("EggReplay/goBtn").Click();
                // go closes both the replay and the egg list.
                Assert.Null(GUIManager.GetView("EggReplay"));
                Assert.Null(GUIManager.GetView("EggList"));
            }
        }
    }
}
