/*
 * Starts the game against the test server and checks each step of the login in order: the update
 * check, the privacy guide, the permission check, device login, the token exchange, and loading
 * the user and account before the WORLD state. The tests read the server's request log and the
 * calls recorded by AndroidBridge. A second start on the same run folder checks what persistent
 * data carries over. Other tests check that a refused device login stops on the start screen, and
 * that a second token answer does not log in a second time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Start-up through login: update check, privacy guide, permission, device login, token
    /// exchange, account, WORLD.
    /// </summary>
    public class LoginTests
    {

        private static int BridgeCalls(string method)
        {
            // The count is read while holding a lock on AndroidBridge.Calls itself.
            lock (AndroidBridge.Calls)
            {
                return AndroidBridge.Calls.Count(c => c.Key == method);
            }
        }

        private static void AgreeToPrivacy(GameRun run)
        {
            run.Start();
            GameRun.RunUntil(() => GUIManager.GetView("PrivacyGuide") != null, "PrivacyGuide");
            GameRun.Find("PrivacyGuide/sureBtn").Click();
        }

        [Fact]
        public void FirstStartAsksForPrivacyThenLogsInToWorldAndSecondStartSkipsTheGuide()
        {
            using (var run = new GameRun())
            {
                run.Start();
                GameRun.RunUntil(() => GUIManager.GetView("PrivacyGuide") != null, "PrivacyGuide");
                // Before consent, only the version check has reached the server and no device
                // login has been sent.
                Assert.Equal(1, run.Count("POST /platform/api/app/version"));
                Assert.Equal(0, run.Count("POST /member/api/login/deviceLogin"));

                GameRun.Find("PrivacyGuide/sureBtn").Click();
                GameRun.RunUntil(() => GameStateManager.CurrentStateType == StateEnum.WORLD
                    && GUIManager.GetView("HomeLayer") != null, "WORLD and HomeLayer");

                string[] requests = run.Server.Requests;
                // IndexOf matches whole log entries, including request bodies. This pins the order
                // device login, then token exchange, then user info, and prints the whole log if
                // that fails.
                int login = Array.IndexOf(requests, "POST /member/api/login/deviceLogin {\"experimentData\":\"\"}");
                int token = Array.IndexOf(requests, "POST /member/api/login/accessToken {\"type\":1,\"requestToken\":\"req-10086\"}");
                int info = Array.IndexOf(requests, "GET /luckyday/api/user/info");
                Assert.True(login >= 0 && token > login && info > token, string.Join("\n", requests));
                Assert.Equal(1, run.Count("POST /member/api/user/info/userBindStatus"));
                Assert.Equal(1, run.Count("GET /luckyday/api/user/account"));
                Assert.Contains(requests, r => r.StartsWith("POST /am/log/v1/json") && r.Contains("A_FWDZY0006000228"));

                GameManager game = MonoBehaviourSingleton<GameManager>.Instance;
                Assert.Equal("token-10086", LocalDataManager.Instance.AccessToken);
                Assert.Equal("token-10086", GameLauncher.Instance.token);
                Assert.NotEqual(0, game.accountManager.userInfoData.uid);
                Assert.Equal(1, BridgeCalls("CheckPermission"));
                Assert.Equal(1, BridgeCalls("OnLogin"));
                // Without a heartbeat's time, or with a zero one, the server time is the local clock in Unix ms.
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // The server timestamp must be within a minute of the local clock in Unix ms, both
                // before and after a default heartbeat is raised.
                Assert.InRange(game.accountManager.serverTimestamp, now - 60000, now + 60000);
                GameEventManager.RaiseEvent(GameEventTypes.ON_BEAT_HTTP_RECEIVED, new HttpHeartBeatData());
                Assert.InRange(game.accountManager.serverTimestamp, now - 60000, now + 60000);

                // A second start on the same persistent data goes to login without the guide.
                GUIManager.DestroyAll();
                EngineLoop.Reset();
                run.Start();
                GameRun.RunUntil(() => GameStateManager.HasInstance
                    && GameStateManager.CurrentStateType == StateEnum.WORLD, "WORLD on the second start");
                Assert.Null(GUIManager.GetView("PrivacyGuide"));
                // No permission check is recorded for the second start, and device login has now
                // been sent twice in total.
                Assert.Equal(0, BridgeCalls("CheckPermission"));
                Assert.Equal(2, run.Count("POST /member/api/login/deviceLogin"));
            }
        }

        [Fact]
        public void RefusedDeviceLoginShowsItsMessageAndStaysOnTheStartScreen()
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            // The device login reply is replaced by code 500 with a message. The test expects that
            // text in the dialog, the LOGIN state with Qidong, no AccountManager and no token
            // request.
            data["POST /member/api/login/deviceLogin"] = JObject.Parse("{\"code\":500,\"message\":\"设备已被封禁\",\"data\":null}");
            using (var run = new GameRun(data.ToString()))
            {
                AgreeToPrivacy(run);
                GameRun.RunUntil(() => GUIManager.GetView("MessageDialog") != null, "float alert");
                Assert.Equal("设备已被封禁", GameRun.Find("MessageDialog/messageLabel").text);

                GameRun.Run(1);
                Assert.Equal(StateEnum.LOGIN, GameStateManager.CurrentStateType);
                Assert.NotNull(GUIManager.GetView("Qidong"));
                Assert.Null(MonoBehaviourSingleton<GameManager>.Instance.accountManager);
                Assert.Equal(0, run.Count("POST /member/api/login/accessToken"));
            }
        }

        [Fact]
        public void DuplicateTokenAnswerDoesNotLogInTwice()
        {
            using (var run = new GameRun())
            {
                AgreeToPrivacy(run);
                GameManager game = MonoBehaviourSingleton<GameManager>.Instance;
                GameRun.RunUntil(() => game.accountManager != null, "first token answer");
                AccountManager first = game.accountManager;

                // The same answer again while the first login is still fetching the user info.
                JObject data = JObject.Parse(File.ReadAllText(run.Server.DataFile));
                string answer = data["POST /member/api/login/accessToken"]["data"].ToString();
                game.OnGetToken(JsonConvert.DeserializeObject<Dictionary<string, object>>(answer));

                GameRun.RunUntil(() => GUIManager.GetView("HomeLayer") != null, "HomeLayer");
                GameRun.Run(1);
                // The first AccountManager is kept, and user info, bind status and OnLogin each
                // happen once.
                Assert.Same(first, game.accountManager);
                Assert.Equal(1, run.Count("GET /luckyday/api/user/info"));
                Assert.Equal(1, run.Count("POST /member/api/user/info/userBindStatus"));
                Assert.Equal(1, BridgeCalls("OnLogin"));
            }
        }
    }
}
