/*
 * Game-end tests build a two-slot Match directly, placing pieces with Place and handing the turn
 * with TurnOf. They then send a move through its Remote and look for the finished lines in its
 * Events. The other two tests go through the Play helpers: one leaves a local game back to the
 * title, and one builds a UserLogic on an empty scene.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Faults once seen in play: the game end, the tip after a reload and the stored user id.</summary>
    public class FaultTests
    {
        const int Ma = 2;

        [Fact]
        public void ThePlayerInSlotZeroLosingTheLastPieceGetsTheLoseResult()
        {
            var m = new Match(2);
            m.TurnOf(1);
            m.Place(0, 0, Ma, 1);
            m.Place(0, 1, 0, 0);
            // Slot 0 keeps a count of one piece, the one the coming move reaches, so this move
            // should end the game for slot 0.
            m.Count[0] = 1;
            m.Remote.MoveCharacter(1, 0, 0, 0, 1);
            // The loser's result must be recorded straight away, while the winner's is expected
            // only after 1.1 seconds of play.
            Assert.Contains($"finished {m.Order[0]} False", m.Events);
            m.Run(1.1f);
            Assert.Contains($"finished {m.Order[1]} True", m.Events);
        }

        [Fact]
        public void TheLastTwoPiecesDestroyingEachOtherEndTheGame()
        {
            var m = new Match(2);
            m.TurnOf(0);
            m.Place(0, 0, Ma, 0);
            m.Place(0, 1, Ma, 1);
            // Both slots are down to one piece of the same rank, so the move removes both, and
            // both results must be losses.
            m.Count[0] = m.Count[1] = 1;
            m.Remote.MoveCharacter(0, 0, 0, 0, 1);
            // Run goes on another task with a 20-second limit, so a frozen turn loop fails the
            // test instead of hanging the run.
            Assert.True(Task.Run(() => m.Run(2)).Wait(TimeSpan.FromSeconds(20)), "the turn loop froze");
            Assert.Contains($"finished {m.Order[0]} False", m.Events);
            Assert.Contains($"finished {m.Order[1]} False", m.Events);
        }

        [Fact]
        public void TipsWorkOnTheTitleAfterAGame()
        {
            LocalGameTests.StartGame();
            // The test leaves the game through the menu and its confirm dialog, then waits for the
            // title scene to return.
            Play.Do("call GameMenuScript.OnGoBack", "call FullScreenDialogScript.ClickButton true", "wait 2");
            Assert.True(Play.Active("/StartupPage/Title"));
            Play.Do("key escape");
            Assert.Equal("3秒内再按一次退出应用", Play.Text("/StartupPage/GlobalTip/Text"));
        }

        [Fact]
        public void UserLogicReadsTheStoredUserId()
        {
            Play.EmptyScene();
            var id = GameGlobal.LocalPlayer.SessionID;
            Assert.Equal(id, new GameObject("User").AddComponent<UserLogic>().UserID);
        }
    }
}
