/*
 * Drives the game through GameRun's frame loop to check three things: the rank screen's countdown
 * ticks, restarts and stops; the home ticket list pauses its auto-scroll while touched; and
 * TimerTool and GameConvert give the expected formats and fallbacks, called directly. Run advances
 * game time at 60 frames a second, while RunUntil keeps ticking until the screen reaches the
 * wanted state.
 */
using FairyGUI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Timers, time formats and conversions, through the screens that use them where they can.
    /// </summary>
    public class FrameworkTests
    {
        [Fact]
        public void RankCountdownCountsDownOnceAfterRefreshAndStopsWhenClosed()
        {
            using (var run = new GameRun())
            {
                run.ToHome();
                Assert.True(GameRun.Find("HomeLayer/meiribang/meiribang").Click());
                // Assigned inside the wait condition so that the same text field can still be read
                // after the view has closed.
                GTextField date = null;
                GameRun.RunUntil(() => GUIManager.GetView("Paihangbang") != null
                    && (date = GameRun.Find("Paihangbang/fabang").asTextField).text == "10:00:00后发榜", "rank countdown");
                // Run(2.5f) is 150 frames, which holds only two whole seconds, so 10:00:00 becomes
                // 09:59:58.
                GameRun.Run(2.5f);
                Assert.Equal("09:59:58后发榜", date.text);

                // Today's rank again: a new reply restarts the countdown under the same timer key.
                Assert.True(GameRun.Find("Paihangbang/zuori").Click());
                GameRun.RunUntil(() => date.text == "10:00:00后发榜", "refreshed countdown");
                // 3.5 s after the restart holds three whole seconds, giving 09:59:57.
                GameRun.Run(3.5f);
                Assert.Equal("09:59:57后发榜", date.text);

                Assert.True(GameRun.Find("Paihangbang/close").Click());
                Assert.Null(GUIManager.GetView("Paihangbang"));
                // The field keeps its last text after the view closes, which shows the timer no
                // longer writes to it.
                GameRun.Run(2.5f);
                Assert.Equal("09:59:57后发榜", date.text);
            }
        }

        [Fact]
        public void TicketAutoScrollPausesWhileTheListIsTouched()
        {
            using (var run = new GameRun())
            {
                run.ToHome();
                GList list = GameRun.Find("HomeLayer/jiangchilist").asList;
                int page = list.scrollPane.currentPageY;

                // A held touch must keep the page fixed for 9 s. After release, 4.5 s is enough
                // for the auto-scroll to move it.
                list.TouchBegin(new Vector2(10, 10));
                GameRun.Run(9f);
                Assert.Equal(page, list.scrollPane.currentPageY);

                list.TouchEnd(new Vector2(10, 10));
                GameRun.Run(4.5f);
                Assert.NotEqual(page, list.scrollPane.currentPageY);
            }
        }

        [Fact]
        public void TimeFormatsAndConversions()
        {
            // 90 s is 0 h, 1 min and 30 s. The 72 variant keeps counting hours past a day, so
            // 259200 s reads 72:00:00.
            Assert.Equal("00:01:30", TimerTool.GetHHMMSSTime(90));
            Assert.Equal("72:00:00", TimerTool.GetHHMMSSTime72(72 * 3600));
            System.DateTime at = new System.DateTime(2026, 12, 13, 0, 0, 1, System.DateTimeKind.Utc);
            Assert.Equal(1797120001L, TimerTool.GetUnixTime(at));
            // GetTimeSpan gives the same instant as GetUnixTime but in milliseconds and as a
            // string: the seconds with 000 appended.
            Assert.Equal("1797120001000", TimerTool.GetTimeSpan(at));

            // Null and unparseable input fall back to 0, false or an empty string, and numeric
            // JTokens convert as well.
            Assert.Equal(0, GameConvert.IntConvert(null));
            Assert.Equal(0, GameConvert.IntConvert("abc"));
            Assert.Equal(42, GameConvert.IntConvert("42"));
            Assert.Equal(1800000L, GameConvert.LongConvert(JToken.Parse("1800000")));
            Assert.Equal(1.5f, GameConvert.FloatConvert("1.5"));
            Assert.False(GameConvert.BoolConvert(null));
            Assert.False(GameConvert.BoolConvert("no"));
            Assert.True(GameConvert.BoolConvert("True"));
            Assert.Equal("", GameConvert.StringConvert(null));
            Assert.Equal("12", GameConvert.StringConvert(JToken.Parse("12")));
        }
    }
}
