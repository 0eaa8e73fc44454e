/*
 * Drives windows and alerts the way a player would. Each test starts the game or goes home with
 * GameRun, opens views through GUIManager or AlertUtils, and taps them through ScreenCommands.Tap
 * or GameRun.Find. ScreenCommands.Screen returns a text dump of what is shown, which is checked by
 * its prefix and by the lines it contains.
 */
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using Newtonsoft.Json.Linq;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Windows through GUIManager, the alerts, lists, UI events and the player's screen commands.
    /// </summary>
    public class UiTests
    {
        [Fact]
        public void UpdatePromptShowsItsDataAndClosingItGoesOnToPrivacy()
        {
            // With force 0 the prompt offers btnClose, and the description set here is looked for
            // in the screen dump.
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data.json")));
            data["POST /platform/api/app/version"]["data"]["force"] = 0;
            data["POST /platform/api/app/version"]["data"]["description"] = "新版本 1.1.0";
            using (var run = new GameRun(data.ToString()))
            {
                run.Start();
                GameRun.RunUntil(() => GUIManager.GetView("UpdateTips") != null, "UpdateTips");
                // The dump starts with the top view's name and its window line, and its children
                // follow on indented lines.
                string screen = ScreenCommands.Screen();
                Assert.StartsWith("UpdateTips [window UpdateTips", screen);
                Assert.Contains("  btnClose button", screen);
                Assert.Contains("title text \"新版本 1.1.0\"", screen);

                ScreenCommands.Tap("UpdateTips/btnClose");
                Assert.Null(GUIManager.GetView("UpdateTips"));
                // The close callback given to Open goes on with the start: privacy consent.
                GameRun.RunUntil(() => GUIManager.GetView("PrivacyGuide") != null, "PrivacyGuide");
            }
        }

        [Fact]
        public void HomeOpenAndCloseReachTheTickerWhoseLoopingListRendersWinners()
        {
            using (var run = new GameRun())
            {
                run.ToHome();
                // HomeLayer found its rank text by the path meiribang/paiming.
                GameRun.RunUntil(() => GameRun.Find("HomeLayer/meiribang/paiming").text == "NO.8", "rank on home");

                GUIBase lamp = GUIManager.GetView("HorseLamp");
                GameRun.RunUntil(() => lamp.isShowing && lamp.visible, "HorseLamp shown");
                GList list = GameRun.Find("HorseLamp/horseList").asList;
                // A looping virtual list recycles its children, so child 0 need not be item 0.
                // ChildIndexToItemIndex finds which winner that child shows.
                Assert.True(list.isVirtual && list.isLooping);
                var winners = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data.json")))["GET /luckyday/api/coin/log-top"]["data"];
                Assert.Equal(winners.Count, list.numItems);
                JToken first = winners[list.ChildIndexToItemIndex(0)];
                // Entries of type 16 get the coin suffix after the award, and all others show the
                // award alone.
                string award = (string)first["award"] + ((int)first["type"] == 16 ? "金币" : "");
                Assert.Equal("恭喜" + first["nk"] + "获得" + award, list.GetChildAt(0).asCom.GetChild("text").asRichTextField.parsedText);

                // Close only hides HomeLayer, and the ticker hides with it. Opening HomeLayer
                // again shows both.
                GUIManager.Close("HomeLayer");
                Assert.NotNull(GUIManager.GetView("HomeLayer"));
                Assert.False(lamp.isShowing);
                GUIManager.Open("HomeLayer", "HomeLayer");
                Assert.True(lamp.isShowing);
            }
        }

        [Fact]
        public void FloatAlertShowsItsTextAndClosesByItself()
        {
            using (var run = new GameRun())
            {
                run.Start();
                GameRun.RunUntil(() => GUIManager.GetView("PrivacyGuide") != null, "PrivacyGuide");
                int closed = 0;
                AlertUtils.Instance.OpenFloatAlert("提交成功", () => closed++);
                Assert.StartsWith("MessageDialog", ScreenCommands.Screen());
                Assert.Equal("提交成功", GameRun.Find("MessageDialog/messageLabel").text);

                // Waiting half a second past FloatAlertSeconds lets the alert close itself and
                // call its callback exactly once.
                GameRun.Run(AlertUtils.FloatAlertSeconds + 0.5f);
                Assert.False(GUIManager.GetView("MessageDialog").isShowing);
                Assert.Equal(1, closed);
            }
        }

        [Fact]
        public void TwoButtonAlertRunsTheActionOfEachButton()
        {
            using (var run = new GameRun())
            {
                run.Start();
                GameRun.RunUntil(() => GUIManager.GetView("PrivacyGuide") != null, "PrivacyGuide");
                var calls = new List<string>();
                // Each pass opens a fresh alert and taps one button: Lbtn runs the cancel action,
                // RBtn the confirm action and closeBtn the quit action. Each tap destroys the
                // alert.
                foreach (string button in new[] { "Lbtn", "RBtn", "closeBtn" })
                {
                    AlertUtils.Instance.OpenTwoButtonAlert("发现新版本", "取消", "更新", () => calls.Add("confirm"),
                        () => calls.Add("cancel"), () => calls.Add("quit"), true);
                    Assert.Equal("更新", GameRun.Find("BtnMessageDialog/RBtn").asButton.title);
                    ScreenCommands.Tap("BtnMessageDialog/" + button);
                    Assert.Null(GUIManager.GetView("BtnMessageDialog"));
                }
                Assert.Equal(new[] { "cancel", "confirm", "quit" }, calls);
            }
        }
    }
}
