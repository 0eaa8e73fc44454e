using System;
using System.IO;
using System.Linq;
using System.Threading;
using FairyGUI;
using Newtonsoft.Json.Linq;
using Server;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// One run of the game as the player joins it: a fresh engine and persistent folder, the servers'
    /// stand-in on its own data and the first scene with GameLauncher. Disposing stops the server.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        public ServerHost Server { get; private set; }
        public string DataPath { get; private set; }

        public GameRun(string data = null, string bridgeReplies = null)
        {
            EngineLoop.Reset();
            GUIManager.DestroyAll();
            CacheManager.Instance.Clear();
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
            Environment.SetEnvironmentVariable("BRIDGE_REPLIES", bridgeReplies == null ? null : Write("replies.json", bridgeReplies));
            Server = ServerHost.Start(data == null ? null : Write("data.json", data));
            Environment.SetEnvironmentVariable("SERVER_URL", Server.Url);
            EngineLoop.Reset();
        }

        /// <summary>Writes a file into this run's folder and returns its path.</summary>
        public string Write(string name, string text)
        {
            string path = Path.Combine(DataPath, name);
            File.WriteAllText(path, text);
            return path;
        }

        public GameLauncher Start(bool published = false)
        {
            return Player.Program.LoadFirstScene(published);
        }

        /// <summary>Starts the game and logs in as a first-time player: the privacy guide's consent, then the WORLD state.</summary>
        public void LogIn()
        {
            Start();
            RunUntil(() => GUIManager.GetView("PrivacyGuide") != null, "the privacy guide");
            Find("PrivacyGuide/sureBtn").Click();
            RunUntil(() => GameStateManager.CurrentStateType == StateEnum.WORLD, "the WORLD state");
        }

        /// <summary>Logs in and waits for the home screen with its ticket strip filled.</summary>
        public void ToHome()
        {
            LogIn();
            RunUntil(() => GUIManager.GetView("HomeLayer") != null
                && Find("HomeLayer/jiangchilist").asList.numItems > 0, "HomeLayer with its tickets");
        }

        /// <summary>How many requests the server logged that start with this text ("POST /path").</summary>
        public int Count(string request)
        {
            return Server.Requests.Count(r => r.StartsWith(request, StringComparison.Ordinal));
        }

        /// <summary>The server's default data, for a test to change before it starts a run.</summary>
        public static JObject DefaultData()
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        }

        /// <summary>Runs frames for that much game time.</summary>
        public static void Run(float seconds)
        {
            for (int i = 0; i < (int)(seconds * 60); i++)
            {
                EngineLoop.Tick();
            }
        }

        /// <summary>Runs frames until the condition holds, letting web replies arrive; fails after the timeout.</summary>
        public static void RunUntil(Func<bool> condition, string what, float seconds = 20)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what);
                EngineLoop.Tick();
                Thread.Sleep(1);
            }
        }

        public static GObject Find(string path)
        {
            return Player.ScreenCommands.Resolve(path);
        }

        public void Dispose()
        {
            GUIManager.DestroyAll();
            EngineLoop.Reset();
            Server.Dispose();
            Environment.SetEnvironmentVariable("SERVER_URL", null);
            Environment.SetEnvironmentVariable("BRIDGE_REPLIES", null);
        }
    }
}
