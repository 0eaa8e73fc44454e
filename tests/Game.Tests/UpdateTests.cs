/*
 * Runs the resource updater of a published build against a temporary persistent folder and canned
 * server data. Each test first calls Data, which also resets the updater's static state, then
 * writes a saved gameConf through run.Write. It then calls run.Start(true) and waits for the login
 * view or an alert. The checks look at the rewritten gameConf, the files left in the persistent
 * folder and the requests that reached run.Server. Saved and served res_version values are
 * compared as numbers.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The resource update of a published build (GameUpdaterManager): its run gives the saved
    /// gameConf in the persistent folder and clientConf, Patches.xml and the zip in the server data.
    /// </summary>
    public class UpdateTests
    {
        [Fact]
        public void PublishedBuildDownloadsAndUnzipsPatchAfterAlertThenLogsIn()
        {
            // A zip with one entry, whose text becomes the bundle file's whole content once
            // unpacked.
            byte[] zip = Zip("spine/dan.bundle", "{\"assets\":[]}");
            // The patch list names the zip with its real byte length and an empty crc, and its
            // maxVersion of 1 is the pack_version saved afterwards.
            string patches = "<patches appVersion=\"1.0.0\" maxVersion=\"1\"><patch name=\"0-1.zip\" size=\"" + zip.Length + "\" crc=\"\"/></patches>";
            using (var run = new GameRun(Data("2", patches)))
            {
                // Written into the server's data folder, where the files entry from Data points
                // the zip's URL.
                File.WriteAllBytes(Path.Combine(run.DataPath, "0-1.zip"), zip);
                // A saved res_version of 1 against the server's 2 makes the update needed.
                string conf = run.Write("gameConf.json", Conf("1", "1"));
                run.Start(true);

                GameRun.RunUntil(() => GUIManager.GetView("BtnMessageDialog") != null, "download alert");
                // The download waits for the player, so the state stays VERSION while the alert is
                // up.
                Assert.Equal(StateEnum.VERSION, GameStateManager.CurrentStateType);
                Assert.False(GameRun.Find("BtnMessageDialog/toggle").effectiveVisible);
                GameRun.Find("BtnMessageDialog/RBtn").Click();

                GameRun.RunUntil(() => GUIManager.GetView("Qidong") != null, "login after the update");
                JObject saved = JObject.Parse(File.ReadAllText(conf));
                Assert.Equal("2", (string)saved["res_version"]);
                // pack_version follows the patch list's maxVersion.
                Assert.Equal("1", (string)saved["pack_version"]);
                string bundle = Path.Combine(run.DataPath, "Android", "spine", "dan.bundle");
                // Bundle lookups now resolve to the unpacked copy under the persistent Android
                // folder.
                Assert.Equal(bundle, AssetLoadManager.GetBundlePath("spine/dan.bundle"));
                Assert.Equal("{\"assets\":[]}", File.ReadAllText(bundle));
                // No folder for the app version is left under Android after unpacking.
                Assert.False(Directory.Exists(Path.Combine(run.DataPath, "Android", "1.0.0")));
            }
        }

        [Theory]
        [InlineData("1", "10", 1)]   // numbers, not text: 10 is newer than 9
        [InlineData("0", "1", 0)]    // no update check at all
        public void UpToDateOrDisabledUpdateGoesStraightOnWithoutDownloads(string useUpdate, string resVersion, int clientConfRequests)
        {
            using (var run = new GameRun(Data("9", null)))
            {
                // In the first case, a saved 10 against the server's 9 compares as numbers, so one
                // clientConf request finds nothing to fetch. In the second case, use_update 0
                // skips the check, so no clientConf request is made.
                run.Write("gameConf.json", Conf(useUpdate, resVersion));
                run.Start(true);

                GameRun.RunUntil(() => GUIManager.GetView("Qidong") != null, "login");
                Assert.Null(GUIManager.GetView("BtnMessageDialog"));
                Assert.Equal(clientConfRequests, run.Server.Requests.Count(r => r.Contains("/clientConf.json")));
                Assert.DoesNotContain(run.Server.Requests, r => r.Contains("Patches.xml"));
            }
        }

        [Fact]
        public void UnreachableClientConfShowsRetryAlertThatAsksAgain()
        {
            JObject data = JObject.Parse(Data("1", null));
            // Without this entry the server has no reply for clientConf, so the request fails.
            data.Remove("GET /clientConf.json");
            using (var run = new GameRun(data.ToString()))
            {
                run.Start(true);

                GameRun.RunUntil(() => GUIManager.GetView("OneBtnMessageDialog") != null, "retry alert");
                Assert.Equal("网络连接失败，请检查网络后重试", GameRun.Find("OneBtnMessageDialog/messageLabel").text);
                GameRun.Find("OneBtnMessageDialog/button").Click();

                // Tapping the alert's button requests clientConf again. It fails again, so the
                // same alert returns and the state stays VERSION.
                GameRun.RunUntil(() => run.Server.Requests.Count(r => r.Contains("/clientConf.json")) == 2, "second clientConf request");
                GameRun.RunUntil(() => GUIManager.GetView("OneBtnMessageDialog") != null, "retry alert again");
                Assert.Equal(StateEnum.VERSION, GameStateManager.CurrentStateType);
            }
        }

        [Fact]
        public void NewVersionCodeClearsSavedDataAndAdoptsBundledConf()
        {
            using (var run = new GameRun(Data("1", null)))
            {
                // The saved conf starts with versionCode 0 and res_version 5. After start it
                // carries versionCode 1 and res_version 1, and the stale bundle written below is
                // gone.
                string conf = run.Write("gameConf.json", Conf("1", "5", 0));
                string stale = Path.Combine(run.DataPath, "Android", "spine", "dan.bundle");
                Directory.CreateDirectory(Path.GetDirectoryName(stale));
                File.WriteAllText(stale, "old");
                run.Start(true);

                GameRun.RunUntil(() => GUIManager.GetView("Qidong") != null, "login");
                Assert.False(File.Exists(stale));
                JObject saved = JObject.Parse(File.ReadAllText(conf));
                Assert.Equal(1, (int)saved["versionCode"]);
                Assert.Equal("1", (string)saved["res_version"]);
            }
        }

        /// <summary>
        /// The default server data with clientConf's res_version and, when given, Patches.xml and
        /// the patch file. Also starts the updater afresh: its results are statics of the process.
        /// </summary>
        static string Data(string resVersion, string patches)
        {
            // isDone is set on the static property through reflection. Together with clearing
            // gameConfData, this makes the next run check versions from scratch.
            typeof(GameUpdaterManager).GetProperty("isDone").SetValue(null, false);
            GameUpdaterManager.gameConfData = null;
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            data["GET /clientConf.json"]["res_version"] = resVersion;
            if (patches != null)
            {
                data["GET /res/1.0.0/Patches.xml"] = patches;
                // files maps the zip's URL to 0-1.zip, which the test writes into run.DataPath.
                data["files"] = new JObject { ["/res/1.0.0/0-1.zip"] = "0-1.zip" };
            }
            return data.ToString();
        }

        /// <summary>
        /// versionCode defaults to 1, and only the new-version test saves a different value.
        /// </summary>
        static string Conf(string useUpdate, string resVersion, int versionCode = 1)
        {
            return new JObject
            {
                ["use_update"] = useUpdate,
                ["app_version"] = "1.0.0",
                ["domains"] = "sdk-api.example",
                ["res_version"] = resVersion,
                ["pack_version"] = "0",
                ["versionCode"] = versionCode
            }.ToString();
        }

        /// <summary>
        /// The writer is disposed first so the entry's text is flushed into the archive. The
        /// archive is disposed before ToArray so its directory is written.
        /// </summary>
        static byte[] Zip(string name, string text)
        {
            using (var memory = new MemoryStream())
            {
                using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                {
                    writer.Write(text);
                }
                return memory.ToArray();
            }
        }
    }
}
