/*
 * Checks asset loading against the bundles and the fake server that GameRun provides: scene
 * changes and their exit and enter events, Spine objects and animations, audio clips and focus
 * handling, icons resolved by IconManager, and files fetched by HttpManager. Most tests start a
 * load through a manager callback and then step the engine with RunUntil or Run until that
 * callback has fired, so the asserts only follow a finished load. Failures show as a missing
 * result while EngineLoop.Exceptions stays empty, not as an exception in the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Scenes, Spine, audio and icons loaded from the bundles under StreamingAssets (or the update
    /// folder), and the web image cache.
    /// </summary>
    public class AssetsTests
    {
        [Fact]
        public void SceneChangesRaiseExitAndEnterWithNamesAndHomeSceneOpensHomeLayer()
        {
            using (var run = new GameRun())
            {
                var events = new List<string>();
                // -1 marks "not yet read", so the bar is read once, at the first enter event.
                double barAtEnter = -1;
                GameEventManager.RegisterEvent(GameEventTypes.ExitScene, (t, a) => events.Add("exit " + a[0]));
                GameEventManager.RegisterEvent(GameEventTypes.EnterScene, (t, a) =>
                {
                    events.Add("enter " + a[0]);
                    if (barAtEnter < 0)
                    {
                        // Reads the progress bar at the moment a scene is entered, to show loading
                        // has filled it by then.
                        barAtEnter = ((GProgressBar)GameRun.Find("TransferLayer/processbar")).value;
                    }
                });
                run.ToHome();
                // The first exit names the scene before (none in a fresh process).
                Assert.Equal(2, events.Count);
                Assert.Equal("enter HomeScene", events[1]);
                // The transfer bar is full, at 100, before the HomeScene enter event is raised.
                Assert.Equal(100, barAtEnter);

                // As FightWorldState does: leaving home names HomeScene.
                events.Clear();
                // Called directly, with the handlers still registered, so the events of leaving
                // home are recorded on their own.
                SceneManager.ChangeScene("GameScene");
                GameRun.RunUntil(() => events.Count == 2, "GameScene entered");
                Assert.Equal(new[] { "exit HomeScene", "enter GameScene" }, events);
                // The event names must agree with the scene Unity actually made active.
                Assert.Equal("GameScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void SpinePreLoadObjGivesDanAndPlayedAnimationCompletes()
        {
            using (new GameRun())
            {
                GameObject dan = null;
                // The callback gets the loaded object; nothing is asserted until it has arrived.
                SpineManager.Instance.PreLoadObj("dan", o => dan = o);
                GameRun.RunUntil(() => dan != null, "dan");
                Assert.NotNull(dan.GetComponent<Spine.Unity.SkeletonAnimation>());

                // As EggReplay plays its egg.
                Spine.Unity.SkeletonAnimation played = null;
                bool completed = false;
                // The callback gets the SkeletonAnimation that was started, and Complete is hooked
                // on its state so the test can tell when the open animation has ended.
                SpineManager.Instance.Play(new GGraph(), "dan", "open", 70, false, sa =>
                {
                    played = sa;
                    sa.state.Complete += e => completed = true;
                });
                GameRun.RunUntil(() => completed, "Complete");
                Assert.Equal("open", played.AnimationName);

                // A spine that no bundle holds loads nothing and throws nothing.
                SpineManager.Instance.PreLoadObj("none", o => { });
                // Half a second gives a failed load time to surface as an engine exception.
                GameRun.Run(0.5f);
                Assert.Empty(EngineLoop.Exceptions);
            }
        }

        [Fact]
        public void CoinSoundPlaysFromBundleFocusPausesMusicAndMusicSwitchSilencesIt()
        {
            using (var run = new GameRun())
            {
                run.ToHome();
                AudioClip loaded = null;
                // The clip is asserted right after the call with no waiting, so the callback must
                // run before LoadAudioClip returns.
                AudioManager.Instance.LoadAudioClip("audio-coin", c => loaded = c);
                Assert.Equal("audio-coin", loaded.name);
                AudioManager.Instance.Play("audio-coin");
                AudioSource coin = PlayingCoin();
                // With music and sound on, the coin plays at full volume.
                Assert.Equal(1f, coin.volume);

                AudioManager.Instance.Play("audio-coin", true, true);
                EngineLoop.SetFocus(false);
                // The BgmAudio checks follow this second play, with focus lost and then regained:
                // losing focus pauses it and regaining focus resumes it.
                Assert.False(AudioManager.Instance.BgmAudio.isPlaying);
                EngineLoop.SetFocus(true);
                Assert.True(AudioManager.Instance.BgmAudio.isPlaying);

                GUIManager.Open("GameSetting", "GameSetting");
                GameRun.Find("GameSetting/btnMusic").Click();
                // After music is switched off and 1.5 seconds have run, a new coin play is
                // expected to come through silent, at volume 0.
                GameRun.Run(1.5f);
                AudioManager.Instance.Play("audio-coin");
                Assert.Equal(0f, PlayingCoin().volume);
            }
        }

        /// <summary>
        /// Returns the first AudioSource under AudioManager that is playing audio-coin. If there is
        /// none, Assert.Fail throws, so the null return is reached only if that throw does not
        /// happen.
        /// </summary>
        static AudioSource PlayingCoin()
        {
            foreach (AudioSource source in AudioManager.Instance.GetComponentsInChildren<AudioSource>())
            {
                if (source.isPlaying && source.clip != null && source.clip.name == "audio-coin")
                {
                    return source;
                }
            }
            Assert.Fail("audio-coin is not playing");
            return null;
        }

        [Fact]
        public void LoaderIconLoadsFromUpdatedBundleAndFailsForMissingAsset()
        {
            using (var run = new GameRun())
            {
                // The bundle is written under the run's data folder, in the platform's ui
                // directory, where an updated bundle is looked for. Its content is a JSON list of
                // the assets it holds.
                string bundle = Path.Combine(run.DataPath, Utility.PlatformName, "ui", "shop.bundle");
                Directory.CreateDirectory(Path.GetDirectoryName(bundle));
                File.WriteAllText(bundle, "{\"assets\":[{\"name\":\"gold\",\"type\":\"Texture2D\"}]}");
                // IconManager is created after the bundle file exists, so its lookup can find the
                // file.
                IconManager.CreateInstance();
                GUIManager.AddPackage("Common");
                GComponent dialog = UIPackage.CreateObject("Common", "OneBtnMessageDialog").asCom;
                GRoot.inst.AddChild(dialog);
                GLoader icon = dialog.GetChild("icon").asLoader;
                GLoader award = dialog.GetChild("award").asLoader;
                // The dialog's icon loader must be the game's IconGLoader, so that setting url
                // goes through IconManager.
                Assert.IsType<IconGLoader>(icon);

                // In this setup shop_gold.png is served from shop.bundle's asset gold.
                // shop_silver.png matches no asset, so that load fails and leaves no texture.
                icon.url = "shop_gold.png";
                award.url = "shop_silver.png";
                GameRun.RunUntil(() => icon.texture != null && award.loadFailed, "icons");
                Assert.Equal("gold", icon.texture.nativeTexture.name);
                Assert.Null(award.texture);

                // An icon whose url changes or clears while it loads is released, never shown.
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(bundle), "tex_coin.bundle"), "{\"assets\":[{\"name\":\"coin\",\"type\":\"Texture2D\"}]}");
                // The url changes while coin.png is still loading; the loader must end up showing
                // gold, and the coin texture must not be kept in IconManager.
                award.url = "coin.png";
                award.url = "shop_gold.png";
                GameRun.Run(0.5f);
                Assert.Equal("gold", award.texture.nativeTexture.name);
                Assert.Null(IconManager.GetNTexture("coin.png"));
                icon.url = "coin.png";
                // Clearing the url while coin.png loads must likewise leave no cached coin
                // texture.
                icon.url = null;
                GameRun.Run(0.5f);
                Assert.Null(IconManager.GetNTexture("coin.png"));
            }
        }

        [Fact]
        public void WebImageIsCachedUnderCallersFolderAndNeverOutsideIt()
        {
            using (var run = new GameRun())
            {
                // Downloads are stored under Cache, in the folder each caller names, here head.
                string cache = Path.Combine(run.DataPath, "Cache");
                int done = 0;
                HttpManager.Instance.GetNTextureFromUrl("https://img.example/avatar/10086.png", new GLoader(), "head", w => done++);
                // This url climbs out of its path with ../ segments. Its callback still runs,
                // since done must reach 2.
                HttpManager.Instance.GetNTextureFromUrl("https://img.example/../../../escaped.png", new GLoader(), "head", w => done++);
                GameRun.RunUntil(() => done == 2, "downloads");

                // The first image is stored as Cache/head, then the host, then the url's path.
                Assert.True(File.Exists(Path.Combine(cache, "head", "img.example", "avatar", "10086.png")));
                string[] written = Directory.GetFiles(run.DataPath, "*.png", SearchOption.AllDirectories);
                // Only one png exists anywhere under the data folder, so the escaping url wrote
                // nothing.
                Assert.Single(written);
            }
        }

        [Fact]
        public void DownloadedSoundReachesItsSourceAndAFailedImageNeitherFillsNorCallsBack()
        {
            JObject data = GameRun.DefaultData();
            data["files"] = JObject.Parse("{\"/avatar/gone.png\": \"gone.png\", \"/sound/win.ogg\": \"\"}");
            using (var run = new GameRun(data.ToString()))
            {
                int done = 0;
                string error = null;
                GLoader loader = new GLoader();
                GImage image = new GImage();
                AudioSource source = new GameObject("sound").AddComponent<AudioSource>();
                // Three downloads count into done and one reports its error. Only the sound is
                // expected to succeed, so done should stop at 1.
                HttpManager.Instance.GetNTextureFromUrl("https://img.example/avatar/gone.png", loader, "", w => done++);
                HttpManager.Instance.GetNTextureFormUrl("https://img.example/avatar/gone.png", image, "", w => done++);
                HttpManager.Instance.GetAudioFormUrl("https://img.example/sound/win.ogg", source, "", w => done++);
                HttpManager.Instance.GetNTextureFormUrl("https://img.example/avatar/gone.png", "", w => error = w.error);
                GameRun.RunUntil(() => done == 1 && error != null, "the downloads");
                // Half a second of real time more lets any late callback or texture show up before
                // the counts are checked.
                DateTime end = DateTime.UtcNow.AddSeconds(0.5);
                GameRun.RunUntil(() => DateTime.UtcNow > end, "a moment more");

                // Done stays at 1 and the sound has its clip, while neither failed image has a
                // texture; the two failed image loads never called back.
                Assert.Equal(1, done);
                Assert.NotNull(source.clip);
                Assert.Null(loader.texture);
                Assert.Null(image.texture);
            }
        }
    }
}
