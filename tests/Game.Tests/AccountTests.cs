/*
 * Drives the logged-in game through its My page and the panels reached from it, with each test
 * building a fresh GameRun, logging in or starting it, clicking FairyGUI objects found by path,
 * and waiting with RunUntil for the screen or the fake server to change. Results are checked in
 * three places: view text and state through GameRun.Find and GUIManager.GetView, the request lines
 * the fake server records, and the calls AndroidBridge keeps. Server replies come from
 * GameRun.DefaultData, edited per test before the run is built. Alert reads whatever message
 * dialog is open at that moment.
 */
using System;
using System.IO;
using System.Linq;
using FairyGUI;
using Newtonsoft.Json.Linq;
using Player;
using Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The My page and what opens from it: cash-out, WeChat binding, feedback, share, settings, the
    /// update prompt, the notice banner and the native side's kick-out.
    /// </summary>
    public class AccountTests
    {

        /// <summary>
        /// Returns null when no MessageDialog view exists, so a test can compare it with an
        /// expected text without first checking that a dialog is up. Otherwise it returns the label
        /// of the dialog open now, which a later message replaces.
        /// </summary>
        static string Alert()
        {
            return GUIManager.GetView("MessageDialog") == null ? null : GameRun.Find("MessageDialog/messageLabel").text;
        }

        /// <summary>
        /// Exact match against one recorded request line: method, path and the JSON body as sent.
        /// The expected string's key order and spacing must therefore match the body byte for byte.
        /// </summary>
        static bool Requested(GameRun run, string line)
        {
            return run.Server.Requests.Contains(line);
        }

        [Fact]
        public void MyShowsTheUserAndFollowsBalancesAndNativeGuiOpenReachesIt()
        {
            using (var run = new GameRun())
            {
                run.LogIn();
                // Opens My the way the native side does, through a GUIOpen message, rather than
                // through GUIManager.Open, so the bridge's routing is what reaches the view.
                AndroidBridge.Send("GUIOpen", "My/My");
                GameRun.RunUntil(() => GUIManager.GetView("My") != null, "My");
                Assert.Equal("幸运玩家", GameRun.Find("My/name").text);
                Assert.Equal("ID:10086", GameRun.Find("My/id").text);
                Assert.Equal("1.2万", GameRun.Find("My/coinValue").text);
                Assert.True(GameRun.Find("My/bindBtn").visible);

                // The balance is set directly with no panel call, and the label must follow it:
                // 123456789 is above 100000000, so it shows as 1.23 in units of 亿.
                GameManager.Instance.accountManager.goldCoin = 123456789;
                Assert.Equal("1.23亿", GameRun.Find("My/coinValue").text);

                // Each entry pairs a button under btnList with the view it must open; the colon
                // split gives the button name and the view name.
                foreach (string entry in new[] { "feedback:Feedback", "share:Share", "setting:GameSetting", "protocol:UserPrivacy", "cashout:CashOut" })
                {
                    string[] p = entry.Split(':');
                    GameRun.Find("My/btnList/" + p[0]).Click();
                    Assert.NotNull(GUIManager.GetView(p[1]));
                }
            }
        }

        [Fact]
        public void CashOutChecksRefuseInOrderWithTheirMessagesBeforeTheTipOpens()
        {
            JObject data = GameRun.DefaultData();
            // Balance 1.5, 5 cards; each option fails the next check in the code's order.
            data["POST /platform/api/trans/fragment/convertAllList"]["data"] = JArray.Parse(@"[
                {rmbAmount: 5, awardsName: 'a', extParam: {needCardCount: 10}, repoNum: 0, todayUserExchangeMax: 0},
                {rmbAmount: 1, awardsName: 'b', extParam: {needCardCount: 10}, repoNum: 0, todayUserExchangeMax: 0},
                {rmbAmount: 1, awardsName: 'c', extParam: {needCardCount: 10}, repoNum: 0, todayUserExchangeMax: 1},
                {rmbAmount: 1, awardsName: 'd', extParam: {needCardCount: 5}, repoNum: 0, todayUserExchangeMax: 1},
                {rmbAmount: 1, awardsName: 'e', extParam: {needCardCount: 5}, repoNum: 1, todayUserExchangeMax: 1, awardsId: 5, fragmentId: 905}]");
            using (var run = new GameRun(data.ToString()))
            {
                run.LogIn();
                GUIManager.Open("CashOut", "CashOut");
                // Waits until the option labelled e is filled in, so all five options are on the
                // panel before any click.
                GameRun.RunUntil(() => GameRun.Find("CashOut/jinelist/2/amount2").text == "e", "the options");

                // Not bound: the bind prompt, whose button binds through the bridge.
                GameRun.Find("CashOut/duihuan").Click();
                // With WeChat unbound, the exchange button opens CashOutBind instead of checking
                // any option.
                Assert.NotNull(GUIManager.GetView("CashOutBind"));
                GameRun.Find("CashOutBind/bindBtn").Click();
                GameRun.RunUntil(() => GameManager.Instance.accountManager.hasBindWechat, "the WeChat binding");

                // Bound, but the options have not arrived yet: nothing opens.
                GUIManager.Destroy("CashOut");
                // The panel is destroyed and opened anew so its options are gone again; the click
                // before they reload must open no tip.
                GUIManager.Open("CashOut", "CashOut");
                GameRun.Find("CashOut/duihuan").Click();
                Assert.Null(GUIManager.GetView("CashOutTip"));
                GameRun.RunUntil(() => GameRun.Find("CashOut/jinelist/2/amount2").text == "e", "the options again");

                // refused[i] is the message for the option at buttons[i], each one passing the
                // checks before its own: a costs 5 against a balance of 1.5; b costs 1 but has
                // todayUserExchangeMax 0; c has an exchange left but needs 10 cards against 5; d
                // needs 5 cards but has repoNum 0. Option e passes them all.
                string[] refused = { "余额不足", "今日提现次数已达上限", "请先完成提现任务", "库存不足，明日再来" };
                string[] buttons = { "0/amount1", "0/amount2", "0/amount3", "2/amount1" };
                for (int i = 0; i < refused.Length; i++)
                {
                    GameRun.Find("CashOut/jinelist/" + buttons[i]).Click();
                    GameRun.Find("CashOut/duihuan").Click();
                    Assert.Equal(refused[i], Alert());
                    // No refusal opens the tip. The loop keeps one panel open, so each click
                    // changes the selection and then asks again.
                    Assert.Null(GUIManager.GetView("CashOutTip"));
                }

                GameRun.Find("CashOut/jinelist/2/amount2").Click();
                // Picking e clears the earlier pick, so only one option is selected when the
                // exchange button is clicked.
                Assert.False(GameRun.Find("CashOut/jinelist/2/amount1").asButton.selected);
                GameRun.Find("CashOut/duihuan").Click();
                Assert.Equal("-1", GameRun.Find("CashOutTip/rmbAmount").text);
                GameRun.Find("CashOutTip/cashOutBtn").Click();
                GameRun.RunUntil(() => GUIManager.GetView("CashOutTip") == null, "the cash-out request");
                // Only e carries awardsId 5 and fragmentId 905, and the request names exactly
                // those two.
                Assert.True(Requested(run, "POST /platform/api/trans/fragment/combineAndDrawAwards {\"awardsId\":5,\"fragmentId\":905}"));
                Assert.Equal("提现发起成功，进度点击提现记录查看", Alert());
            }
        }

        [Fact]
        public void WechatCode104OpensTheChooserAndReplacingTheAccountLogsInWithTheNewToken()
        {
            // The bridge's reply to BindWechat fails with code 104. Its params field is a JSON
            // string inside JSON, hence the doubled escaping, and its message wx-42 is the code
            // that the client then sends to getAccountByWechat.
            string replies = "{\"BindWechat\": {\"success\": 0, \"params\": \"{\\\"code\\\":\\\"104\\\",\\\"message\\\":\\\"wx-42\\\"}\"}}";
            using (var run = new GameRun(null, replies))
            {
                run.LogIn();
                GUIManager.Open("My", "My");
                GameRun.Find("My/bindBtn").Click();
                // Waits for both the chooser and the other account's name, which arrives only
                // after the account lookup answers.
                GameRun.RunUntil(() => GUIManager.GetView("ChooseAccount") != null && GameRun.Find("ChooseAccount/otherBtn/name").text == "微信老账号", "the other account");
                Assert.True(Requested(run, "POST /member/api/app/wechat/getAccountByWechat {\"wxCode\":\"wx-42\"}"));

                // Keeping the current account only tells so.
                GameRun.Find("ChooseAccount/sureBtn").Click();
                // Confirming with the current account still selected opens CurAccountTip; its
                // button only closes that tip, leaving the chooser open for the next step.
                GameRun.Find("CurAccountTip/sureBtn").Click();
                Assert.Null(GUIManager.GetView("CurAccountTip"));

                GameRun.Find("ChooseAccount/otherBtn").Click();
                // Selecting the other account deselects the current one, so the next confirm takes
                // the replace path.
                Assert.False(GameRun.Find("ChooseAccount/curBtn").asButton.selected);
                GameRun.Find("ChooseAccount/sureBtn").Click();
                GObject sure = GameRun.Find("OtherAccountTip/sureBtn");
                // The replace button starts disabled and counts down from 5s. Running 6.5 seconds
                // leaves a margin past the five.
                Assert.False(sure.enabled);
                Assert.Equal("5s", sure.text);
                GameRun.Run(6.5f);
                Assert.True(sure.enabled);

                JObject other = GameRun.DefaultData();
                other["POST /member/api/login/accessToken"]["data"]["accessToken"] = "token-20001";
                other["GET /luckyday/api/user/info"]["data"]["uid"] = 20001;
                // A second server with its own token and uid serves the new login. SERVER_URL is
                // pointed at it before the click, so a login request on second shows the relogin
                // went to the URL set at that moment.
                using (ServerHost second = ServerHost.Start(run.Write("other.json", other.ToString())))
                {
                    Environment.SetEnvironmentVariable("SERVER_URL", second.Url);
                    sure.Click();
                    // The uid turning to 20001 shows that user info was fetched again under the
                    // new token.
                    GameRun.RunUntil(() => GameManager.Instance.accountManager.userInfoData.uid == 20001, "the new login");
                    Assert.Equal("token-20001", LocalDataManager.Instance.AccessToken);
                    Assert.Contains("POST /member/api/login/accessToken {\"strategy\":1,\"requestToken\":\"req-20001\"}", second.Requests);
                    // The chooser closes only after the new login, and My shows the new uid.
                    GameRun.RunUntil(() => GUIManager.GetView("ChooseAccount") == null, "the chooser closing");
                    Assert.Equal("ID:20001", GameRun.Find("My/id").text);
                }
            }
        }

        [Fact]
        public void FeedbackRefusesAnEmptyTextAndUploadsAWrittenOne()
        {
            using (var run = new GameRun())
            {
                run.LogIn();
                GUIManager.Open("Feedback", "Feedback");
                // The service numbers come from the server, so waiting for them means the panel
                // has finished loading before the first submit.
                GameRun.RunUntil(() => GameRun.Find("Feedback/qqNumber").text == "800012345", "the service numbers");
                // An empty text is refused with a message, and no upload request is sent.
                GameRun.Find("Feedback/btnSubmit").Click();
                Assert.Equal("请输入您的建议", Alert());
                Assert.DoesNotContain(run.Server.Requests, r => r.Contains("feedback/upload"));

                ScreenCommands.Type("Feedback/feedbackInput", "很好玩");
                // The counter counts characters rather than bytes: three Chinese characters read 3
                // of 140.
                Assert.Equal("3/140", GameRun.Find("Feedback/wordsLimit").text);
                GameRun.Find("Feedback/btnSubmit").Click();
                GameRun.RunUntil(() => Alert() == "提交成功", "the upload");
                Assert.True(Requested(run, "POST /luckyday/api/feedback/upload {\"feedback\":\"很好玩\",\"onLine\":0}"));
                // A successful upload clears the input.
                Assert.Equal("", GameRun.Find("Feedback/feedbackInput").text);
            }
        }

        [Fact]
        public void ShareWritesTheScreenshotAndHandsItToTheBridge()
        {
            using (var run = new GameRun())
            {
                run.LogIn();
                GUIManager.Open("Share", "Share");
                // The QR code url arrives from the server; the share waits for it so the panel is
                // filled before the screenshot is taken.
                GameRun.RunUntil(() => GameRun.Find("Share/qrCodeLoader").asLoader.url == "https://img.example/share/qrcode.png", "the QR code");
                GameRun.Find("Share/btnShareMoments").Click();
                // The last Share call on the bridge carries one JSON string. The moments button
                // sends sharePlat 2, and contentUrl must name a screenshot file that already
                // exists on disk.
                JObject share = JObject.Parse((string)AndroidBridge.Calls.Last(c => c.Key == "Share").Value[0]);
                Assert.Equal(2, (int)share["sharePlat"]);
                Assert.True(File.Exists((string)share["contentUrl"]));
                // The success message appears only after the bridge answers, so it is awaited
                // rather than asserted at once.
                GameRun.RunUntil(() => Alert() == "分享成功", "the share answer");
            }
        }

        [Fact]
        public void MusicAndVibrateSwitchesAreSavedAndReadBackAtTheNextStart()
        {
            string prefs;
            using (var run = new GameRun())
            {
                run.LogIn();
                GUIManager.Open("GameSetting", "GameSetting");
                Assert.Equal("1.0.0", GameRun.Find("GameSetting/version").text);
                GameRun.Find("GameSetting/update").Click();
                // The update check asks the server, and with the default version reply the game
                // says it is current.
                GameRun.RunUntil(() => Alert() == "当前已经是最新版本", "the update check");
                Assert.True(GameRun.Find("GameSetting/btnMusic").asButton.selected);
                GameRun.Find("GameSetting/btnMusic").Click();
                GameRun.Find("GameSetting/btnVibrate").Click();
                // Turning music off drops the music volume to 0 at once, without leaving the
                // panel.
                Assert.Equal(0f, AudioManager.Instance.musicvolume);
                GameRun.Find("GameSetting/btnBack").Click();
                // The switches are saved by the time Back closes the panel, so the prefs file is
                // read inside the first run, before its data folder goes away.
                prefs = File.ReadAllText(Path.Combine(run.DataPath, "PlayerPrefs.json"));
            }
            using (var run = new GameRun())
            {
                // The prefs from the first run are written into the second run's data folder
                // before Start, so the switch states can come only from that file.
                run.Write("PlayerPrefs.json", prefs);
                run.Start();
                GameRun.RunUntil(() => GUIManager.GetView("Qidong") != null, "Qidong");
                GUIManager.Open("GameSetting", "GameSetting");
                Assert.False(GameRun.Find("GameSetting/btnMusic").asButton.selected);
                Assert.False(GameRun.Find("GameSetting/btnVibrate").asButton.selected);
            }
        }

        [Fact]
        public void ForcedUpdateHasNoCloseAndItsDownloadFeedsTheProgressBar()
        {
            JObject data = GameRun.DefaultData();
            // force 1 marks the version reply as a forced update.
            data["POST /platform/api/app/version"]["data"]["force"] = 1;
            using (var run = new GameRun(data.ToString()))
            {
                run.Start();
                GameRun.RunUntil(() => GUIManager.GetView("UpdateTips") != null, "UpdateTips");
                // A forced update offers no close button, so the player cannot dismiss it.
                Assert.False(GameRun.Find("UpdateTips/btnClose").visible);
                GameRun.Find("UpdateTips/btnUpdate").Click();
                // The update button hands the apk url to the bridge as the first argument of its
                // last call.
                Assert.Equal("https://img.example/update/luckyday-1.0.0.apk", AndroidBridge.Calls.Last().Value[0]);
                // The download's progress reaches the bar until it reads 100, and by then the
                // update button is hidden.
                GameRun.RunUntil(() => GameRun.Find("UpdateTips/udpateProgress").asProgress.value == 100, "the download's progress");
                Assert.False(GameRun.Find("UpdateTips/btnUpdate").visible);
            }
        }

        [Fact]
        public void KickOutAfterLoginLogsOut()
        {
            using (var run = new GameRun())
            {
                run.LogIn();
                GameRun.RunUntil(() => GUIManager.GetView("AccountInfo") != null, "AccountInfo");
                // Code 996 on the native CallBack channel is the kick-out; it arrives after login
                // with success 1 and empty params.
                AndroidBridge.Send("CallBack", "{\"code\":996,\"success\":1,\"params\":\"\"}");
                GameRun.RunUntil(() => GameStateManager.CurrentStateType == StateEnum.LOGIN, "the LOGIN state");
                // Logging out empties the stored token, drops the account manager, closes
                // AccountInfo and returns to LOGIN with an explanatory alert.
                Assert.Equal("", LocalDataManager.Instance.AccessToken);
                Assert.Null(GameManager.Instance.accountManager);
                Assert.Null(GUIManager.GetView("AccountInfo"));
                Assert.Equal("游戏提示：\n用户信息失效，请重新登录！", Alert());
            }
        }

        [Fact]
        public void NoticesQueueAndScrollOneAfterAnotherThenTheBannerCloses()
        {
            using (var run = new GameRun())
            {
                run.Start();
                GameRun.RunUntil(() => GUIManager.GetView("Qidong") != null, "Qidong");
                // Two notices are queued back to back: the first shows at once and the second
                // waits for it.
                Gamenotification.PlayNotify("first");
                Gamenotification.PlayNotify("second");
                GObject tips = GameRun.Find("Gamenotification/tips");
                Assert.Equal("first", tips.text);
                // The starting x of the text is kept so that its scrolling can be measured.
                float start = tips.displayObject.cachedTransform.localPosition.x;
                // After 15 seconds the text has moved left. After 31 seconds in all the second
                // notice has replaced it, and after 61 seconds the banner has closed because the
                // queue is empty.
                GameRun.Run(15);
                Assert.True(tips.displayObject.cachedTransform.localPosition.x < start);
                GameRun.Run(16);
                Assert.Equal("second", tips.text);
                GameRun.Run(30);
                Assert.False(GUIManager.GetView<Gamenotification>("Gamenotification").isShowing);
            }
        }
    }
}
