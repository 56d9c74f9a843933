/*
 * Xunit facts that drive a fresh Match through its Remote adapter and check the event strings it
 * records along with its board arrays (Soldiers, Belong, Revealed, Shields, Count). Each test
 * places pieces, calls Remote actions in order and asserts which calls were refused, shown by no
 * new event, and which changed the board. The asserts read cell (x, y) at index x*8+y, so (2, 1)
 * is index 17. The last two facts test GameRoundData and the saved local player directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>RemoteAdapter's rules, run by RemoteAdapterLocal as the local game runs them.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Piece-type numbers as Place and the event strings use them; the capture tests show Jiang
        /// outranking Che and Che outranking Ma.
        /// </summary>
        const int Bing = 0, Pao = 1, Ma = 2, Che = 3, Jiang = 6;

        /// <summary>
        /// Every test starts on player 0's turn, so Remote calls passing player 0 are in turn.
        /// </summary>
        static Match Game(int players = 2)
        {
            var m = new Match(players);
            m.TurnOf(0);
            return m;
        }

        [Fact]
        public void RevealSendsTheHiddenPieceAndTakesTheTurn()
        {
            var m = Game();
            m.Place(1, 2, Che, 1, false);
            // The piece at (1, 2) is at index 10; the second reveal, on a cell with nothing placed
            // and after the turn's action, sends no event and leaves index 11 hidden.
            m.Remote.Reveal(0, 1, 2);
            m.Remote.Reveal(0, 1, 3);
            Assert.Equal(new[] { "reveal 1 2 3 1" }, m.Events);
            Assert.True(m.Revealed[10]);
            Assert.False(m.Revealed[11]);
        }

        [Fact]
        public void MoveOntoAnEmptyCellTakesThePieceThere()
        {
            var m = Game();
            m.Place(0, 0, Ma, 0);
            m.Place(0, 1, Bing, 1);
            // -1 marks an empty cell, so this clears the piece Place just put at index 1.
            m.Soldiers[1] = m.Belong[1] = -1;
            m.Remote.MoveCharacter(0, 0, 0, 0, 1);
            Assert.Equal(new[] { "move 0 0 0 1" }, m.Events);
            Assert.Equal((Ma, 0), (m.Soldiers[1], m.Belong[1]));
            Assert.Equal((-1, -1), (m.Soldiers[0], m.Belong[0]));
        }

        [Fact]
        public void HigherRankCapturesAndLowerRankIsRefused()
        {
            var m = Game();
            m.Place(0, 0, Che, 0);
            m.Place(0, 1, Ma, 1);
            m.Place(1, 0, Jiang, 1);
            // Che moving onto player 1's Jiang is refused, and the refusal does not use up the
            // turn, so the next move still goes through.
            m.Remote.MoveCharacter(0, 0, 0, 1, 0);
            Assert.Empty(m.Events);
            m.Remote.MoveCharacter(0, 0, 0, 0, 1);
            Assert.Equal(new[] { "move 0 0 0 1" }, m.Events);
            Assert.Equal((Che, 0), (m.Soldiers[1], m.Belong[1]));
            // Player 1's count ends at 15 after losing the captured Ma.
            Assert.Equal(15, m.Count[1]);
        }

        [Fact]
        public void EqualRanksDestroyEachOther()
        {
            var m = Game();
            m.Place(0, 0, Pao, 0);
            m.Place(0, 1, Pao, 1);
            m.Remote.MoveCharacter(0, 0, 0, 0, 1);
            Assert.Equal(new[] { "move 0 0 0 1" }, m.Events);
            // Both cells end empty and both players' counts end at 15.
            Assert.Equal(new[] { -1, -1 }, m.Soldiers.Take(2));
            Assert.Equal(new[] { 15, 15 }, m.Count);
        }

        [Fact]
        public void BingTakesJiangAndJiangIsRefusedAgainstBing()
        {
            var m = Game();
            m.Place(0, 0, Jiang, 0);
            m.Place(0, 1, Bing, 1);
            m.Place(2, 0, Bing, 0);
            m.Place(2, 1, Jiang, 1);
            // Jiang onto Bing is refused, yet Bing onto Jiang two lines later is accepted, an
            // exception to the rank order.
            m.Remote.MoveCharacter(0, 0, 0, 0, 1);
            Assert.Empty(m.Events);
            m.Remote.MoveCharacter(0, 2, 0, 2, 1);
            Assert.Equal(new[] { "move 2 0 2 1" }, m.Events);
            Assert.Equal((Bing, 0), (m.Soldiers[17], m.Belong[17]));
        }

        [Fact]
        public void MoveIsRefusedOutOfTurnAfterAnActionAndOntoAShield()
        {
            var m = Game();
            m.Place(0, 0, Che, 0);
            m.Place(0, 1, Ma, 1);
            m.Place(3, 0, Che, 1);
            m.Place(3, 1, Ma, 0);
            // Player 1 is not the current player, so this capture is refused even though Che onto
            // Ma would otherwise be allowed.
            m.Remote.MoveCharacter(1, 3, 0, 3, 1);
            // A shield value on the target index makes the move onto that cell fail.
            m.Shields[1] = 2;
            m.Remote.MoveCharacter(0, 0, 0, 0, 1);
            Assert.Empty(m.Events);
            m.Shields.Clear();
            // This reveal is the turn's action and the one event; the move after it is refused, so
            // Ma stays at index 1.
            m.Remote.Reveal(0, 2, 2);
            m.Remote.MoveCharacter(0, 0, 0, 0, 1);
            Assert.Single(m.Events);
            Assert.Equal(Ma, m.Soldiers[1]);
        }

        [Fact]
        public void ShieldAndDetectorWorkOnTheirCellsAndLowerTheCounts()
        {
            var m = Game();
            // The tools belong to the room player at Order[0], the one Remote treats as player 0.
            var player = m.Remote.GetCurrentRoom().Players[m.Order[0]];
            player.ToolType = new[] { 0, 1 };
            player.ToolCount = new[] { 1, 2 };
            m.Place(0, 0, Ma, 0);
            m.Place(0, 1, Ma, 1);
            m.Place(1, 1, Jiang, 1, false);
            // Both refused: a shield on player 1's cell, then the detector on a cell already
            // shown.
            m.Remote.UseTool(0, 0, 0, 1);
            m.Remote.UseTool(0, 1, 0, 0);
            Assert.Empty(m.Events);
            // A shield on the player's own cell and the detector on the hidden (1, 1) both go
            // through in the same turn, each spending one use.
            m.Remote.UseTool(0, 0, 0, 0);
            m.Remote.UseTool(0, 1, 1, 1);
            Assert.Equal(new[] { "shield 0 0 5 0 0", "scope 1 1 1 6 1" }, m.Events);
            Assert.Equal(new[] { 0, 1 }, player.ToolCount);
            Assert.Equal(5, m.Shields[0]);
            // With no shield uses left, the count stays at 0.
            m.Remote.UseTool(0, 0, 0, 0);
            Assert.Equal(new[] { 0, 1 }, player.ToolCount);
        }

        [Fact]
        public void ShieldCountsDownEachRoundAndGoes()
        {
            var m = Game();
            m.Shields[5] = 1;
            int rounds = m.Events.Count(e => e == "round");
            // Skipping turns and running 1.1 seconds each time advances play; the loop ends early
            // once the shield at index 5 is removed.
            for (int turn = 0; turn < 6 && m.Shields.ContainsKey(5); turn++)
            {
                m.Remote.SkipCurrentPlayer();
                m.Run(1.1f);
                if (m.Events.Count(e => e == "round") > rounds)
                {
                    rounds++;
                    // After the first new round the shield has dropped from 1 to 0, and after the
                    // second it is gone, read here as -1.
                    Assert.Equal(rounds == 1 ? 0 : -1, m.Shields.TryGetValue(5, out var left) ? left : -1);
                }
            }
            // Two rounds must pass before the shield disappears.
            Assert.Equal(2, rounds);
        }

        [Fact]
        public void RetrieveHistorySendsEachActionFromTheIndexOn()
        {
            var m = Game();
            m.Place(0, 0, Ma, 0, false);
            m.Place(0, 1, Che, 1, false);
            m.Remote.Reveal(0, 0, 0);
            // The second reveal is made on player 1's turn, so the history holds two actions from
            // different players.
            m.TurnOf(1);
            m.Remote.Reveal(1, 0, 1);
            // Index 5 is past the two stored actions, so nothing is sent.
            m.Remote.RetrieveHistory(5);
            Assert.DoesNotContain(m.Events, e => e.StartsWith("history"));
            m.Remote.RetrieveHistory(0);
            Assert.Equal(new[] { "history 1 0 0,0,2,0", "history 2 0 0,1,3,1" }, m.Events.Where(e => e.StartsWith("history")));
            // Starting from index 1 resends only the second action.
            m.Remote.RetrieveHistory(1);
            Assert.Equal("history 2 0 0,1,3,1", m.Events.Last());
        }

        [Fact]
        public void ATurnThatTimesOutPassesToTheNextPlayer()
        {
            var m = Game(4);
            // At 29 seconds the turn is still player 0's; by 31 it has timed out and passed to
            // player 1, whose Order entry is announced.
            m.Run(29);
            Assert.Equal(0, m.Act);
            m.Run(2);
            Assert.Equal(1, m.Act);
            Assert.Equal("active " + m.Order[1], m.Events.Last(e => e.StartsWith("active")));
        }

        [Fact]
        public void GameRoundDataReportsMoveResults()
        {
            var data = new GameRoundData();
            data.InitializeGrids(32);
            data.RevealCharacter(0, 0, Che, 0);
            data.RevealCharacter(0, 2, Che, 1);
            data.RevealCharacter(0, 3, Ma, 1);
            data.RevealCharacter(0, 1, Ma, 1);
            data.MoveCharacter(0, 1, 1, 1);
            // Return codes for three moves on a 32-cell grid: 0 onto an empty cell, 2 between two
            // of player 1's pieces, 1 for the last move, after which cell 3 holds no soldier.
            Assert.Equal(0, data.MoveCharacter(0, 0, 0, 1));
            Assert.Equal(2, data.MoveCharacter(0, 2, 0, 3));
            Assert.Equal(1, data.MoveCharacter(0, 1, 0, 3));
            Assert.Null(data.GetAllGrids()[3].soldier);
        }

        [Fact]
        public void LocalPlayerIsCreatedOnceAndReadBack()
        {
            string prefs = System.IO.Path.GetTempFileName();
            // Deleting the temp file makes the prefs start absent, so the first reset has to
            // create the local player.
            System.IO.File.Delete(prefs);
            Play.ResetGame(prefs);
            var first = GameGlobal.LocalPlayer;
            Assert.Same(first, GameGlobal.LocalPlayer);
            // The created user id is saved as a 32-character string.
            Assert.Equal(32, PlayerPrefs.GetString("USERID").Length);
            // A second reset reads the same prefs file, so the session id and name must come back
            // unchanged.
            Play.ResetGame(prefs);
            var again = GameGlobal.LocalPlayer;
            Assert.Equal((first.SessionID, first.PlayerName), (again.SessionID, again.PlayerName));
            System.IO.File.Delete(prefs);
        }
    }
}
