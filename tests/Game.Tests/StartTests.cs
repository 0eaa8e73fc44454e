/*
 * Checks the boot path and the state and event machinery the game relies on, with each test in its
 * own GameRun. Frames run through EngineLoop.Tick or GameRun.RunUntil, and states change through
 * GameStateManager.ChangeState. GameEventManager.RaiseEvent dispatches events to handlers
 * registered per event type.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start job and the state and event rules that the jobs rest on.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void LoopStartsLauncherWhichEntersVersionThenCfgLoadAndOpensQidong()
        {
            using (var run = new GameRun())
            {
                // Start creates only the launcher. No frame has run yet, so the managers don't
                // exist.
                run.Start();
                Assert.True(EngineLauncher.HasInstance);
                Assert.False(GameStateManager.HasInstance);

                // EngineLauncher.Start (first frame) creates the managers and enters VERSION; its
                // Update in the same frame moves an unpublished build on to CFGLOAD.
                EngineLoop.Tick();
                Assert.True(GUIManager.HasInstance && GameEventManager.HasInstance && HttpRequestManager.HasInstance);
                Assert.Equal(StateEnum.CFGLOAD, GameStateManager.CurrentStateType);

                // By the time Qidong opens, the state has moved on to LOGIN.
                GameRun.RunUntil(() => GUIManager.GetView("Qidong") != null, "Qidong");
                Assert.Equal(StateEnum.LOGIN, GameStateManager.CurrentStateType);
            }
        }

        [Fact]
        public void LeavingFightForWorldDropsFightHandlersAndReenteringWorldKeepsItsOwn()
        {
            using (var run = new GameRun())
            {
                run.ToHome();
                // HomeLayer is destroyed and the room data cleared, so both effects checked below
                // come from the state changes and not from the earlier home screen.
                GUIManager.Destroy("HomeLayer");
                SceneManager.roomData.enterRoomData = null;

                GameStateManager.ChangeState(StateEnum.FIGHT);
                GameStateManager.ChangeState(StateEnum.WORLD);
                // Exit runs before Enter: WORLD's Exit must not drop the handlers its Enter adds.
                GameStateManager.ChangeState(StateEnum.WORLD, "again");
                Assert.Equal(StateEnum.WORLD, GameStateManager.CurrentStateType);

                GameRun.RunUntil(() => GUIManager.GetView("HomeLayer") != null, "HomeLayer reopened on EnterScene HomeScene");
                // Raising EnterRoomMsg after leaving FIGHT leaves enterRoomData null, so no
                // handler stored the room data.
                GameEventManager.RaiseEvent(GameEventTypes.EnterRoomMsg, new EnterRoomData());
                Assert.Null(SceneManager.roomData.enterRoomData);
            }
        }

        [Fact]
        public void HandlerMayUnregisterItselfOrAnotherDuringRaise()
        {
            using (new GameRun())
            {
                var calls = new List<string>();
                GameEventCallback third = (t, a) => calls.Add("third");
                GameEventCallback first = null;
                first = (t, a) =>
                {
                    calls.Add("first");
                    GameEventManager.UnregisterEvent(GameEventTypes.ReConnect, first);
                };
                GameEventCallback second = (t, a) =>
                {
                    calls.Add("second " + a[0]);
                    GameEventManager.UnregisterEvent(GameEventTypes.ReConnect, third);
                };
                GameEventManager.RegisterEvent(GameEventTypes.ReConnect, first);
                GameEventManager.RegisterEvent(GameEventTypes.ReConnect, second);
                GameEventManager.RegisterEvent(GameEventTypes.ReConnect, third);

                // On the first raise, first runs and unregisters itself, and second removes third
                // before third's turn, so third never runs. The second raise reaches only second,
                // which gets 2.
                GameEventManager.RaiseEvent(GameEventTypes.ReConnect, 1);
                GameEventManager.RaiseEvent(GameEventTypes.ReConnect, 2);

                Assert.Equal(new[] { "first", "second 1", "second 2" }, calls);
            }
        }
    }
}
