/*
 * Plays the home screen as a logged-in player against the test server, checking which requests
 * each card action sends and what the screens show. Home logs in and waits for the three tier
 * pages. Centred reads the carousel's middle page. Touch presses and releases a control. Wait
 * ticks frames through real time so that replies can arrive. Several tests first edit
 * DefaultData's replies, such as gold, the egg award or a reply code, and pass them to a fresh
 * GameRun. Counting requests with run.Count, before and after a click, shows whether a click sends
 * a request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FairyGUI;
using Newtonsoft.Json.Linq;
using Server;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>
    /// The home screen's cards: scratching and claiming, the paid card's gold rule, the egg card and
    /// yesterday's rank reward, as the player meets them after logging in.
    /// </summary>
    public class HomeTests
    {
        /// <summary>Logs in (as a player who has scratched before, when returning) and waits for the server's cards.</summary>
        private static void Home(GameRun run, bool returning)
        {
            // The flag is written to PlayerPrefs before LogIn, so the game reads it from the start
            // of this run.
            if (returning)
            {
                PlayerPrefs.SetString("10086_IsHaveGuaKa", "1");
                PlayerPrefs.Save();
            }
            run.LogIn();
            // The carousel counts as ready only when all three tier pages are listed.
            RunUntil(() => GUIManager.GetView("HomeLayer") != null && Find("HomeLayer/playlist").asList.numItems == 3, "the cards");
        }

        /// <summary>The tier page in the middle of the carousel (pages are named by tier).</summary>
        private static string Centred()
        {
            // The carousel holds its pages in order with the centred one at index 1, so this
            // child's name is the centred tier.
            return Find("HomeLayer/playlist").asCom.GetChildAt(1).name;
        }

        private static void Touch(string path)
        {
            GObject obj = Find(path);
            obj.TouchBegin(new Vector2(300, 600));
            obj.TouchEnd(new Vector2(300, 600));
            // Run(0.1f) gives six frames, so the touch can take effect before the caller checks
            // the screen.
            Run(0.1f);
        }

        /// <summary>Runs frames for that much real time, so that web replies arrive.</summary>
        private static void Wait(float seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            // Unlike Run, this waits on the wall clock, so HTTP replies have time to come back
            // while frames tick.
            RunUntil(() => DateTime.UtcNow > end, "the time to pass");
        }

        [Fact]
        public void BangguaScratchesTheCentredCardAndClaimingItsPrizeSendsReceiveAndShowsTheTiersNextCard()
        {
            using (var run = new GameRun())
            {
                Home(run, false);
                // Each tier renders its showIcons format.
                Assert.Equal("ui://HomeLayer/shu3", Find("HomeLayer/playlist/1/wanfalist/shu/award").asLoader.url);
                Assert.Equal("2元", Find("HomeLayer/playlist/2/wanfalist/huangguan/name11").text);
                Assert.Equal("27", Find("HomeLayer/playlist/3/wanfalist/shizi/t3").text);

                Assert.True(Find("HomeLayer/playlist/1/wanfalist/shu/banggua").Click());
                RunUntil(() => GUIManager.GetView("AwardTipsPop") != null, "the award popup");
                Assert.Equal("500", Find("AwardTipsPop/di/title").text);
                Assert.Equal("ui://Common/jinda", Find("AwardTipsPop/di/photo").asLoader.url);

                // A doublable card offers the plain claim after 3 s.
                Run(3.1f);
                // After 3.1 s, which is 186 frames, the popup offers the plain claim. No receive
                // request has been sent yet, because claiming waits for lingqu.
                Assert.Equal(0, run.Count("POST /luckyday/api/card/receive"));
                Assert.True(Find("AwardTipsPop/lingqu").Click());
                // The claim's reply replaces the tier's card: the award icon becomes shu6 and the
                // next card's name9 reads 300.
                RunUntil(() => Find("HomeLayer/playlist/1/wanfalist/shu/award").asLoader.url == "ui://HomeLayer/shu6", "the tier's next card");
                Assert.Equal(1, run.Count("POST /luckyday/api/card/receive"));
                Assert.Equal("300", Find("HomeLayer/playlist/1/wanfalist/shu/name9").text);

                // A swipe of 500 px flips one tier in its direction.
                Player.ScreenCommands.Drag("HomeLayer/playlist", 600, 500, 100, 500);
                Assert.Equal("2", Centred());
                Player.ScreenCommands.Drag("HomeLayer/playlist", 100, 500, 600, 500);
                Assert.Equal("1", Centred());
            }
        }

        [Fact]
        public void PaidCardWithTooLittleGoldIsRefusedAndTurnsToACheaperTierWhereItUnlocks()
        {
            JObject data = DefaultData();
            // Both replies that carry goldCoin are set to 3000. This is below tier 3's 5000 and
            // above tier 2's 1000.
            data["GET /luckyday/api/user/info"]["data"]["goldCoin"] = 3000;
            data["GET /luckyday/api/user/account"]["data"]["goldCoin"] = 3000;
            using (var run = new GameRun(data.ToString()))
            {
                Home(run, true);
                // Starting from tier 1, two taps step the carousel to tier 3.
                Find("HomeLayer/wanfa").Click();
                Find("HomeLayer/wanfa").Click();
                RunUntil(() => Centred() == "3", "tier 3 centred");

                // Tier 3 costs 5000: refused with its message, and tier 2 (1000) is turned to.
                Touch("HomeLayer/playlist/3/wanfalist/0/zhezhaobtn");
                // The refusal happens on the client: the message appears at once, the carousel
                // falls back to tier 2, and no unlock request is sent.
                Assert.Equal("金币不足", Find("MessageDialog/messageLabel").text);
                RunUntil(() => Centred() == "2", "tier 2 centred");
                Assert.Equal(0, run.Count("POST /luckyday/api/card/unlock"));

                Touch("HomeLayer/playlist/2/wanfalist/0/zhezhaobtn");
                // The -1000 cost shows in AccountInfo right after the tap, before the unlock
                // request is counted.
                Assert.Equal("-1000", Find("AccountInfo/n45").text);
                RunUntil(() => run.Count("POST /luckyday/api/card/unlock") == 1, "the unlock");
            }
        }

        [Fact]
        public void EggCardOpensOnTheThirdTapThenShowsTheRemainingAwardsAndFreesTheCarousel()
        {
            JObject data = DefaultData();
            // The card info now reports an egg award of 500, with 800 and 300 as the remaining
            // awards.
            data["GET /luckyday/api/card/info"]["data"]["haveEggAward"] = true;
            data["GET /luckyday/api/card/info"]["data"]["eggAward"] = JObject.Parse(
                "{\"awardNum\":500,\"free\":false,\"logId\":7002,\"remainingAwards\":[800,300],\"timeline\":0}");
            using (var run = new GameRun(data.ToString()))
            {
                Home(run, true);
                GComponent card = Find("HomeLayer/playlist/1/wanfalist/shu").asCom;
                // While the egg card shows, it covers the tier's card and wanfa cannot be touched,
                // so the carousel is held in place.
                Assert.True(card.GetChild("caidanka").visible);
                Assert.Equal("Y8", Find("HomeLayer/playlist/1/wanfalist/shu/caidanlist/0/title").text);
                Assert.False(Find("HomeLayer/wanfa").touchable);

                Find("HomeLayer/playlist/1/wanfalist/shu/clickDan").Click();
                Find("HomeLayer/playlist/1/wanfalist/shu/clickDan").Click();
                // Two taps and half a second of real time still send no egg receive request.
                Wait(0.5f);
                Assert.Equal(0, run.Count("POST /luckyday/api/card/egg/receive"));
                // The third tap opens the egg. The fourth tap must not add a second receive
                // request, as the count of 1 below shows.
                Find("HomeLayer/playlist/1/wanfalist/shu/clickDan").Click();
                Find("HomeLayer/playlist/1/wanfalist/shu/clickDan").Click();
                // Controller c1 at index 1 is the state that lists the remaining awards after the
                // reveal.
                RunUntil(() => card.GetController("c1").selectedIndex == 1, "the remaining awards after the reveal");
                Assert.Equal(1, run.Count("POST /luckyday/api/card/egg/receive"));
                RunUntil(() => !card.GetChild("caidanka").visible && Find("HomeLayer/wanfa").touchable, "the egg card gone and the carousel free");
            }
        }

        [Fact]
        public void YesterdaysRankRewardIsOfferedOnlyOnCode200AndConfirmingClaimsIt()
        {
            JObject data = DefaultData();
            // A reply code of 404 from the rank check must show no reward dialog, even after a
            // further second of real time.
            data["GET /luckyday/api/score/yester/rank-me"]["code"] = 404;
            using (var run = new GameRun(data.ToString()))
            {
                Home(run, true);
                RunUntil(() => run.Count("GET /luckyday/api/score/yester/rank-me") == 1, "the reward check");
                Wait(1);
                Assert.Null(GUIManager.GetView("OneBtnMessageDialog"));
            }
            // A second run with the default reply offers the reward. The claim request is counted
            // only after the dialog's button is pressed, and then the dialog closes.
            using (var run = new GameRun())
            {
                Home(run, true);
                RunUntil(() => GUIManager.GetView("OneBtnMessageDialog") != null, "the reward dialog");
                Assert.Equal("3", Find("OneBtnMessageDialog/messageLabel1").text);
                Assert.Equal(0, run.Count("GET /luckyday/api/score/yester/receive"));
                Find("OneBtnMessageDialog/button").Click();
                RunUntil(() => run.Count("GET /luckyday/api/score/yester/receive") == 1, "the claim");
                RunUntil(() => GUIManager.GetView("OneBtnMessageDialog") == null, "the dialog closed");
            }
        }

        [Fact]
        public void AllCardJumpsToTheChosenTierAndTheme()
        {
            using (var run = new GameRun())
            {
                Home(run, true);
                Assert.True(Find("HomeLayer/quanbu").Click());
                RunUntil(() => GUIManager.GetView("AllCard") != null, "the card overview");
                // Choosing item 1 on tier 2's page closes the overview within a second. It centres
                // tier 2 and puts the haidao theme first in that tier's list.
                Assert.True(Find("AllCard/playlist/2/list/1").Click());
                Run(1);
                Assert.Null(GUIManager.GetView("AllCard"));
                Assert.Equal("2", Centred());
                Assert.Equal("haidao", Find("HomeLayer/playlist/2/wanfalist").asCom.GetChildAt(0).name);
            }
        }

        [Fact]
        public void WinnerButtonListsTheWinners()
        {
            using (var run = new GameRun())
            {
                Home(run, true);
                // Click is retried each frame until it returns true, because the ticker's button
                // may not exist yet after the home screen appears.
                RunUntil(() => Find("HorseLamp/winnerBtn").Click(), "the winner button");
                RunUntil(() => GUIManager.GetView("WinnerList") != null && Find("WinnerList/list").asList.numItems == 20, "the winners");
                Assert.Equal("好运来", Find("WinnerList/list/0/userName").text);
                Assert.Equal("ui://Common/quan", Find("WinnerList/list/0/moneyIcon").asLoader.url);
            }
        }

        [Fact]
        public void ARefusedDoubleRewardAdLeavesThePrizeAsItWas()
        {
            // The bridge is scripted to refuse ShowRewardAd, and its params text becomes the
            // refusal message.
            using (var run = new GameRun(null, "{\"ShowRewardAd\": {\"success\": 0, \"params\": \"no ad\"}}"))
            {
                Home(run, true);
                Assert.True(Find("HomeLayer/playlist/1/wanfalist/shu/banggua").Click());
                RunUntil(() => GUIManager.GetView("AwardTipsPop") != null, "the award popup");
                // Asking to double the prize leaves the popup at 500 and sends no receive request.
                Assert.True(Find("AwardTipsPop/shuangbei").Click());
                RunUntil(() => GUIManager.GetView("MessageDialog") != null, "the refusal");
                Assert.Equal("no ad", Find("MessageDialog/messageLabel").text);
                Assert.Equal("500", Find("AwardTipsPop/di/title").text);
                Assert.Equal(0, run.Count("POST /luckyday/api/card/receive"));
            }
        }

        [Fact]
        public void TheTickerFollowsFewerWinnersAndStopsTurningOnceDestroyed()
        {
            using (var run = new GameRun())
            {
                Home(run, true);
                GList list = Find("HorseLamp/horseList").asList;
                RunUntil(() => list.numItems == 20, "the ticker");
                // A second server answers log-top with only its first 5 winners. SERVER_URL is
                // pointed at it, so the ticker's next refresh goes there.
                JObject data = DefaultData();
                data["GET /luckyday/api/coin/log-top"]["data"] = new JArray(data["GET /luckyday/api/coin/log-top"]["data"].Take(5));
                using (ServerHost fewer = ServerHost.Start(run.Write("fewer.json", data.ToString())))
                {
                    Environment.SetEnvironmentVariable("SERVER_URL", fewer.Url);
                    // 60 s of game time lets the ticker's refresh come due. The real-time wait
                    // that follows lets the shorter reply arrive.
                    Run(60);
                    RunUntil(() => list.numItems == 5, "the refreshed winners");
                    int page = list.scrollPane.currentPageY;
                    // After HorseLamp is destroyed, 9 s of game time must leave its list's page
                    // unchanged.
                    GUIManager.Destroy("HorseLamp");
                    Run(9);
                    Assert.Equal(page, list.scrollPane.currentPageY);
                }
            }
        }

        [Fact]
        public void DestroyedHomeAsksForNoMoreRankOrEggUpdates()
        {
            using (var run = new GameRun())
            {
                Home(run, true);
                RunUntil(() => run.Count("GET /luckyday/api/score/rank/icon") == 1, "the rank");
                // The rank icon request was made once. After destroying HomeLayer, 61 s of game
                // time plus a real second must not add another.
                GUIManager.Destroy("HomeLayer");
                Run(61);
                Wait(1);
                Assert.Equal(1, run.Count("GET /luckyday/api/score/rank/icon"));
            }
        }

        [Fact]
        public void AwardPopupsShowCashInYuanAndTheFreeTicketsCountdownAsItStands()
        {
            JObject data = DefaultData();
            // The free gold reply is changed to awardType 17 with 250, which the popup shows as
            // 2.5元, that is 250 divided by 100.
            data["POST /luckyday/api/free-award/receive/gold"]["data"]["awardType"] = 17;
            data["POST /luckyday/api/free-award/receive/gold"]["data"]["awardNum"] = 250;
            using (var run = new GameRun(data.ToString()))
            {
                Home(run, true);
                Find("AccountInfo/Diamondbutton").Click();
                RunUntil(() => GUIManager.GetView("SimpleAwardTipsPop") != null, "the free cash");
                Assert.Equal("2.5元", Find("SimpleAwardTipsPop/di/title").text);
                Find("SimpleAwardTipsPop/sure").Click();

                PlayTests.OpenTickets();
                // The award popup opened from the fourth ticket row shows the same time as the
                // row's state text after its 待开奖: prefix.
                Find("JiangQuan/list/3/button").Click();
                Assert.Equal(Find("JiangQuan/list/3/state").text, "待开奖:" + Find("AwardTipsPop/di/time").text);
            }
        }

        [Fact]
        public void DialogsShownAgainKeepNothingOfTheirEarlierShowing()
        {
            using (var run = new GameRun())
            {
                run.Start();
                RunUntil(() => GUIManager.GetView("PrivacyGuide") != null, "the privacy guide");
                // Opening a plain alert right after a rank alert shows whether the reused dialog
                // resets its title and hides the rank part.
                AlertUtils.Instance.OpenOneButtonAlert("每日榜奖励", "确认", false, null, null, new RankMeData { index = 3, awardName = "500" });
                AlertUtils.Instance.OpenOneButtonAlert("与服务器断开链接，请重新登录", "确定");
                Assert.Equal("提示", Find("OneBtnMessageDialog/title").text);
                Assert.False(Find("OneBtnMessageDialog/paihang").visible);

                var flips = new List<string>();
                // The two-button dialog is opened twice. The toggle click then reaches only the
                // second opening's callback, with true.
                AlertUtils.Instance.OpenTwoButtonAlert("发现新版本", "取消", "更新", onToggle: on => flips.Add("first"));
                AlertUtils.Instance.OpenTwoButtonAlert("发现新版本", "取消", "更新", onToggle: on => flips.Add("second " + on));
                Find("BtnMessageDialog/toggle").Click();
                Assert.Equal(new[] { "second True" }, flips);
            }
        }
    }
}
