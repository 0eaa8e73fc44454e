/*
 * Exercises parts offered to callers: a WebSocketManager round trip against the fake server's
 * echo, the FIGHT state's scene change and room data, ResourceManager's prefab caching, an
 * EffectObject with its trigger, and the static helpers NumberUtils, UBB_Parser, DebugLogger and
 * CacheManager, along with FoldPanel and the iTween samples. Tests that need the engine wrap their
 * work in a GameRun and step it with RunUntil, Run or EngineLoop.Tick; the pure helpers run
 * without one. Static state a test changes is put back at its end: event handlers, the prefab
 * cache entry and the log level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Parts offered to callers that nothing in the running game calls yet (J35, J37, J38, J40).</summary>
    public class CallsTests
    {
        [Fact]
        public void WebSocketSendsDataAndRaisesTheEchoDecodedAsTheClassItsIdNames()
        {
            using (GameRun run = new GameRun())
            {
                bool opened = false;
                bool brokeOff = false;
                EnterRoomData got = null;
                // The handlers are held in variables so the same delegates can be unregistered at
                // the end.
                GameEventCallback onRoom = (type, args) => got = (EnterRoomData)args[0];
                GameEventCallback onBreakoff = (type, args) => brokeOff = true;
                GameEventManager.RegisterEvent(GameEventTypes.EnterRoomMsg, onRoom);
                GameEventManager.RegisterEvent(GameEventTypes.breakoff, onBreakoff);
                WebSocketManager socket = WebSocketManager.Instance;
                // The callback sets opened when the connection is up; the socket's log then ends
                // with OnOpen.
                socket.Init("wss://game-ws.example/room", () => opened = true);
                GameRun.RunUntil(() => opened, "the socket to open");
                Assert.True(socket.IsOpen);
                Assert.EndsWith("OnOpen\n", FPSDisplay.outText);

                EnterRoomData sent = new EnterRoomData
                {
                    playerid = 7,
                    roomid = 12,
                    _roomPlayers = new List<roomPlayers>
                    {
                        new roomPlayers { id = 5, place = 1, name = "bob", photo = "" },
                        new roomPlayers { id = 7, place = 3, name = "安", photo = "p.png", vipLevel = 2 },
                    },
                    _fishes = new List<fishes>(),
                    _playerExtras = new List<playerExtras> { new playerExtras(), new playerExtras { isNoble = 1, skinid = 4 } },
                    _playerFights = new List<playerFights>(),
                    _drills = new List<drills>(),
                    godPlayers = new List<godPlayers>(),
                    pearlCoolTime = -3,
                };
                // The fake server echoes the binary frame, and the socket decodes it and raises
                // EnterRoomMsg with a new object.
                socket.Send(GameEventTypes.EnterRoomMsg, sent);
                GameRun.RunUntil(() => got != null, "the echoed room data");
                Assert.NotSame(sent, got);
                Assert.Equal(12, got.roomid);
                Assert.Equal(-3, got.pearlCoolTime);
                Assert.Equal("安", got._roomPlayers[1].name);
                Assert.Equal((byte)2, got._roomPlayers[1].vipLevel);
                // parseReceive ran: the player's place and the extras paired by index.
                Assert.Equal((byte)3, got.playerPlace);
                // playerid 7 matches the second room player, whose place is 3, so playerPlace is
                // 3; extras[1] has skinid 4, and that goes to roomPlayers[1].
                Assert.Equal((short)4, got._roomPlayers[1].skinId);
                // An empty list arrives as null.
                Assert.Null(got._fishes);
                // The server saw the frame as binary on the /room path.
                Assert.Contains(run.Server.Requests, r => r.StartsWith("WS /room binary"));
                // Null strings, lists and objects go too: a string as empty, the rest as null.
                got = null;
                socket.Send(GameEventTypes.EnterRoomMsg, new EnterRoomData { roomid = 13, _roomPlayers = new List<roomPlayers> { new roomPlayers { id = 8 } } });
                GameRun.RunUntil(() => got != null, "the echoed data with nulls");
                Assert.Equal(13, got.roomid);
                Assert.Equal("", got._roomPlayers[0].name);
                Assert.Null(got.godPlayers);

                socket.Close();
                // Closing the socket raises breakoff and leaves IsOpen false.
                GameRun.RunUntil(() => brokeOff, "breakoff after the close");
                Assert.False(socket.IsOpen);
                // A connection that fails with an error also breaks off.
                brokeOff = false;
                // With the server gone, the next Init cannot connect, and that failure also raises
                // breakoff.
                run.Server.Dispose();
                socket.Init("wss://game-ws.example/room", () => opened = true);
                GameRun.RunUntil(() => brokeOff, "breakoff after a failed connection");
                GameEventManager.UnregisterEvent(GameEventTypes.EnterRoomMsg, onRoom);
                GameEventManager.UnregisterEvent(GameEventTypes.breakoff, onBreakoff);
            }
        }

        [Fact]
        public void FightStateChangesToTheGameSceneWithProgressAndKeepsTheRoomData()
        {
            using (GameRun run = new GameRun())
            {
                run.LogIn();
                // Waits until home is showing and the transfer layer has gone, so the one opened
                // next belongs to this test.
                GameRun.RunUntil(() => GUIManager.GetView("HomeLayer") != null && GUIManager.GetView("TransferLayer") == null, "the home screen");
                // A TransferLayer with tips is open before FIGHT, so the state change has a bar to
                // fill.
                GUIManager.Open<TransferLayer>("TransferLayer", "TransferLayer").SetTips("prepare");
                GameStateManager.ChangeState(StateEnum.FIGHT);
                GProgressBar bar = (GProgressBar)GameRun.Find("TransferLayer/processbar");
                // The bar reaching 100 marks the end of the scene load, after which both the
                // game's and Unity's scene name read GameScene.
                GameRun.RunUntil(() => bar.value == 100, "the progress bar to fill");
                Assert.Equal("GameScene", SceneManager.LastSceneName);
                Assert.Equal("GameScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

                EnterRoomData room = new EnterRoomData { roomid = 3 };
                GameEventManager.RaiseEvent(GameEventTypes.EnterRoomMsg, room);
                // The raised object is stored as it is, not copied.
                Assert.Same(room, SceneManager.roomData.enterRoomData);
                // Leaving FIGHT stops listening.
                GameStateManager.ChangeState(StateEnum.WORLD);
                GameEventManager.RaiseEvent(GameEventTypes.EnterRoomMsg, new EnterRoomData());
                Assert.Same(room, SceneManager.roomData.enterRoomData);
                // Raising the event after FIGHT has ended changes nothing and throws nothing.
                Assert.Empty(EngineLoop.Exceptions);
            }
        }

        [Fact]
        public void ResourceManagerLoadsAPrefabFromItsBundleOnceAndClonesItAfterwards()
        {
            using (new GameRun())
            {
                GameObject first = null;
                GameObject second = null;
                bool missing = false;
                ResourceManager.Instance.LoadResource("fish/fish_jinli.bundle", "fish_jinli", o => first = o);
                // A bundle that does not exist is expected never to call back; missing stays false
                // after waiting.
                ResourceManager.Instance.LoadResource("fish/none.bundle", "none", o => missing = true);
                GameRun.RunUntil(() => first != null, "the prefab");
                Assert.False(first.activeSelf);
                // The loaded prefab arrives inactive and parked at 1000 on each axis.
                Assert.Equal(Vector3.one * 1000, first.transform.localPosition);
                // The first caller's object is its own: showing it leaves later clones as loaded.
                first.SetActive(true);

                // The second request for the same prefab calls back before returning, with a new
                // inactive clone, even though the first object has been shown.
                ResourceManager.Instance.LoadResource("fish/fish_jinli.bundle", "fish_jinli", o => second = o);
                Assert.NotNull(second);
                Assert.NotSame(first, second);
                Assert.False(second.activeSelf);
                GameRun.Run(0.5f);
                Assert.False(missing);
                // Unity's != null reads false for a destroyed object, so the check shows that
                // OnDispose leaves an object already handed out in place.
                ResourceManager.Instance.OnDispose();
                GameRun.Run(0.1f);
                Assert.True(first != null);
            }
        }

        [Fact]
        public void EffectObjectShowsItsModelAndExpiresThroughItsTrigger()
        {
            using (new GameRun())
            {
                GameObject bullet = new GameObject("bullet");
                bullet.AddComponent<Animator>();
                // The prefab is put into the static cache under its bundle key; the EffectObject
                // for Cannon_1 then counts as loaded without reading a bundle.
                EffectManager.resourceprefeb["bullet/cannon_1.bundle"] = bullet;
                try
                {
                    GameObject cannon = new GameObject("Cannon_1");
                    EffectObject effect = new EffectObject(cannon);
                    Assert.True(effect.IsLoaded);
                    EffectObject loaded = null;
                    effect.startposition = new Vector3(1, 2, 0);
                    effect.rotation = 30;
                    // Start places the model at startposition and turns it by the negated
                    // rotation: 30 becomes -30 about z.
                    effect.Start(cannon, e => loaded = e, EffectRuntimeQuality.High);
                    Assert.Equal(new Vector3(1, 2, 0), effect.modelTrans.localPosition);
                    Assert.Equal(-30f, effect.modelTrans.localEulerAngles.z);
                    effect.PlayAction("fire");
                    // PlayAction sets the named state on the model's Animator.
                    Assert.Equal("fire", effect.Model.GetComponentInChildren<Animator>().currentState);

                    EffectTrigger trigger = effect.Model.AddComponent<EffectTrigger>();
                    trigger.SetInfo(effect, cannon, 0);
                    trigger.netObject = new GameObject("net");
                    effect.trigger = trigger;
                    // The load callback fires only after a run and an Update, not during Start.
                    GameRun.Run(0.1f);
                    effect.Update();
                    Assert.Same(effect, loaded);
                    trigger.isDead = true;
                    // Once the trigger is marked dead, the effect must expire within 70 ticks.
                    for (int i = 0; i < 70 && !effect.Expired; i++)
                    {
                        EngineLoop.Tick();
                        effect.Update();
                    }
                    Assert.True(effect.Expired);
                    // Expiry resets isDead and hides both the model and the net object.
                    Assert.False(trigger.isDead);
                    Assert.False(effect.Model.activeSelf);
                    Assert.False(trigger.netObject.activeSelf);
                }
                finally
                {
                    // The cache entry is removed even if an assert fails, because the dictionary
                    // is static.
                    EffectManager.resourceprefeb.Remove("bullet/cannon_1.bundle");
                }
            }
        }

        [Fact]
        public void NumberUtilsFormatGoldAndChineseNumerals()
        {
            // Gold shows in 亿 from 100000000 and in 万 from 10000: 123456789 gives 1.23亿, 25000
            // gives 2.5万, and 9999 stays as it is.
            Assert.Equal("1.23亿", NumberUtils.getRealGold(123456789));
            Assert.Equal("2.5万", NumberUtils.getRealGold(25000));
            Assert.Equal("9999", NumberUtils.getRealGold(9999));
            Assert.Equal("十五", NumberUtils.NumToChinese(15));
            Assert.Equal("一百零五", NumberUtils.NumToChinese(105));
            // ConvertToChinese drops the fraction, so 15.8 reads as 15. 105 gets a zero marker
            // between the hundred and the five.
            Assert.Equal("十五", NumberUtils.ConvertToChinese(15.8));
            Assert.Equal("一百零五", NumberUtils.ConvertToChinese(105));
            Assert.Equal("一千", NumberUtils.ConvertToChinese(1000));
            Assert.Equal("一亿", NumberUtils.ConvertToChinese(100000000));
            // The random string has the length asked for and uses only ASCII letters and digits.
            string random = NumberUtils.getRandomString(40);
            Assert.Equal(40, random.Length);
            Assert.True(random.All(char.IsAsciiLetterOrDigit));
        }

        [Fact]
        public void UbbParserTurnsBrIntoLineBreaksAndKeepsStockTags()
        {
            // [br] becomes a newline and [b] becomes <b>, while an unknown tag such as [x] is left
            // as written.
            Assert.Equal("a\nb<b>c</b>[x]", GUIExtension.UBB_Parser("a[br]b[b]c[/b][x]"));
        }

        [Fact]
        public void DebugLoggerWritesOnlyTheLevelsThatAreOn()
        {
            // The static level is saved here and restored in finally, so other tests keep their
            // logging.
            DebugLevel level = DebugLogger.debugLevel;
            List<string> lines = new List<string>();
            // Only this test's own lines (a game run's ExceptHandler may still echo errors as "[ExceptHandler] ...").
            Application.LogCallback onLog = (text, stack, type) => { if (text.Contains("calls-") && !text.StartsWith("[")) lines.Add(type + " " + text); };
            Application.logMessageReceived += onLog;
            try
            {
                // With Error and Exception set, the info, debug and warning lines are dropped.
                // Setting None then silences errors too, so exactly two lines remain.
                DebugLogger.debugLevel = DebugLevel.Error | DebugLevel.Exception;
                DebugLogger.Log("calls-info");
                DebugLogger.LogDebugFormat("calls-debug {0}", 1);
                DebugLogger.LogWarning("calls-warning");
                DebugLogger.LogErrorFormat("calls-error {0}", 2);
                DebugLogger.LogException(new InvalidOperationException("calls-boom"));
                DebugLogger.debugLevel = DebugLevel.None;
                DebugLogger.LogError("calls-silent");
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                DebugLogger.debugLevel = level;
            }
            Assert.Equal(2, lines.Count);
            Assert.Equal("Error calls-error 2", lines[0]);
            Assert.StartsWith("Exception", lines[1]);
        }

        [Fact]
        public void CacheManagerKeepsTheFirstValueUntilRemoved()
        {
            CacheManager cache = CacheManager.Instance;
            cache.Clear();
            cache.Add("clip", "a");
            // Adding an existing key keeps the first value rather than replacing it, and the count
            // stays at 1.
            cache.Add("clip", "b");
            Assert.Equal("a", cache.Get<string>("clip"));
            Assert.True(cache.ContainsValue("a"));
            Assert.Equal(1, cache.Count);
            cache.Remove("clip");
            Assert.False(cache.ContainsKey("clip"));
            // Getting a removed key throws NullReferenceException rather than returning null.
            Assert.Throws<NullReferenceException>(() => cache.Get<string>("clip"));
        }

        [Fact]
        public void FoldPanelSlidesItsContentInAndOut()
        {
            using (new GameRun())
            {
                // The item extensions are set up first, so the package creates the FoldPanel type
                // for that component.
                GUIExtension.InitItemExtensions();
                GUIManager.AddPackage("Common");
                FoldPanel panel = (FoldPanel)UIPackage.CreateObject("Common", "FoldPanel");
                panel.FoldContent.width = 120;
                // With the content 120 wide, it rests at x 200 and opens to 80, that is 200 minus
                // 120. After the two toggles it ends open, and the third closes it.
                panel.UpdateFoldStyle();
                Assert.Equal(200f, panel.FoldContent.x);
                panel.ShowOrHide();
                panel.ShowOrHide();
                GameRun.Run(0.5f);
                Assert.Equal(80f, panel.FoldContent.x);
                panel.ShowOrHide();
                GameRun.Run(0.5f);
                Assert.Equal(200f, panel.FoldContent.x);

                // Switching to RIGHT moves the content to x 0, and showing it slides it to 120,
                // the content's width.
                panel.foldStyle = FoldPanel.FoldStyleEnum.RIGHT;
                Assert.Equal(0f, panel.FoldContent.x);
                panel.ShowFoldContent();
                GameRun.Run(0.5f);
                Assert.Equal(120f, panel.FoldContent.x);
            }
        }

        [Fact]
        public void ITweenSamplesMoveAndRotateBackAndForth()
        {
            using (new GameRun())
            {
                GameObject sample = new GameObject("Sample");
                sample.AddComponent<MoveSample>();
                sample.AddComponent<RotateSample>();
                sample.AddComponent<SampleInfo>();
                float maxX = 0;
                float backX = 1;
                float maxTurn = 0;
                // 140 ticks follow the samples through a move and a turn.
                for (int i = 0; i < 140; i++)
                {
                    EngineLoop.Tick();
                    Vector3 p = sample.transform.localPosition;
                    maxX = Math.Max(maxX, p.x);
                    // backX tracks the lowest x only after x has reached about 2, so it measures
                    // the return trip.
                    backX = maxX > 1.99f ? Math.Min(backX, p.x) : backX;
                    maxTurn = Math.Max(maxTurn, sample.transform.localEulerAngles.x);
                }
                // Two units out and back; a quarter turn, overshooting a little.
                Assert.InRange(maxX, 1.99f, 2.01f);
                Assert.InRange(backX, -0.01f, 0.01f);
                Assert.InRange(maxTurn, 90f, 100f);
                Assert.Empty(EngineLoop.Exceptions);
            }
        }
    }
}
