/*
 * These tests play local games against computer players from end to end through the Play helpers.
 * They boot the title, call script methods by name, press, tap and drag board cells, and advance
 * time with waits, then check scene objects, UI text and game data. StartGame brings a run to the
 * first turn, and Rigged also destroys every computer player and wraps the local remote adapter in
 * a Match. With that, a test can place chosen pieces and hand the turn to the local slot. Cell and
 * Piece read the same board two ways, through the GridContainer objects and through GameLogic's
 * grid list. Many checks depend on how much time each wait advances, so changing the game's
 * timings can break them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LocalGameTests
    {
        /// <summary>From the start to the first turn of a local game, the beginner hints closed.</summary>
        internal static void StartGame(bool small = true, bool simple = true, bool computers = true)
        {
            Play.Boot();
            Play.Do("call StartupScript.HideAnnouncement", "call StartupScript.PlayWithComputer",
                "call LocalGameScript.ChooseSmall " + small, "call LocalGameScript.ChooseSimple " + simple, "call LocalGameScript.StartLocalGame", "wait 2");
            // Destroying the AIController objects here happens before the hints close, so no
            // computer turn starts first.
            if (!computers) NoComputers();
            // Eleven seconds covers the order draw and the board fill. The match test sees all 32
            // cells after 2.5 + 3 + 5 = 10.5 seconds.
            Play.Do("press /Canvas/GreenHand/Panel/Close", "wait 11");
        }

        /// <summary>A started game with the computer players taken away, so that the test plays every turn.</summary>
        static Match Rigged()
        {
            StartGame(computers: false);
            return new Match(Object.FindObjectOfType<RemoteAdapterLocal>());
        }

        static void NoComputers()
        {
            // Every live object carrying an AIController has its whole GameObject destroyed.
            // Destroy only queues them, so they go away once the host works through its destroy
            // queue.
            foreach (var ai in EngineHost.LiveObjects().Select(go => go.GetComponent<AIController>()).Where(c => c != null).ToList())
                Object.Destroy(ai.gameObject);
        }

        /// <summary>
        /// Row and column index the GridContainer's children: the row objects come first, and each
        /// cell sits under its row.
        /// </summary>
        static GridLogic Cell(int row, int col) { return GameObject.Find("GridContainer").transform.GetChild(row).GetChild(col).GetComponent<GridLogic>(); }

        /// <summary>
        /// GameLogic keeps the grid as one flat list in row order, so cell (row, col) sits at row *
        /// ColCount + col. The tests expect null there once a piece has left.
        /// </summary>
        static Soldier Piece(int row, int col) { return Object.FindObjectOfType<GameLogic>().GameData.GetAllGrids()[row * GameGlobal.ColCount + col].soldier; }

        /// <summary>
        /// The local slot gets the turn first, then the same cell is tapped twice, which reveals
        /// its piece.
        /// </summary>
        static void Reveal(Match m, int row, int col)
        {
            m.TurnOf(m.LocalSlot);
            Play.Do($"tap {row} {col}", $"tap {row} {col}");
        }

        [Fact]
        public void SetupSwapsRadiosAndLoadsTheGameWithComputerPlayers()
        {
            Play.Boot();
            Play.Do("call StartupScript.HideAnnouncement", "call StartupScript.PlayWithComputer", "call LocalGameScript.ChooseSimple false", "call LocalGameScript.ChooseSmall false");
            // After ChooseSimple false and then ChooseSmall false, the simple radio must show
            // unchecked and the large radio checked.
            Assert.Equal("RatioUncheck", GameObject.Find("/StartupPage/ComputerOption/SimpleRatio").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.Equal("RatioChecked", GameObject.Find("/StartupPage/ComputerOption/LargeRatio").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Play.Do("call LocalGameScript.StartLocalGame");
            Assert.StartsWith("加载中", Play.Text("/StartupPage/GlobalTip/Text"));
            Play.Do("wait 1");
            // One second after starting, the Startup scene must already be unloaded, so
            // GetSceneByName gives null.
            Assert.Null(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Startup"));
            var room = Object.FindObjectOfType<RemoteAdapterLocal>().GetCurrentRoom();
            // The first player in the room is skipped. The other three, in the room's order, must
            // carry the computer names.
            Assert.Equal(new[] { "普通AI_0", "普通AI_1", "普通AI_2" }, room.Players.Values.Skip(1).Select(p => p.PlayerName));
        }
    
        [Fact]
        public void MatchRunsFromTheHintsThroughTheOrderDrawToTurns()
        {
            string prefs = System.IO.Path.GetTempFileName();
            // Only the temp file's name is kept; the file itself is deleted, so the boot starts
            // from empty prefs.
            System.IO.File.Delete(prefs);
            Play.Boot(prefs);
            Play.Do("call StartupScript.HideAnnouncement", "call StartupScript.PlayWithComputer", "call LocalGameScript.StartLocalGame", "wait 2");
            // With fresh prefs, the beginner hints must be showing once the game has loaded.
            Assert.True(Play.Active("/Canvas/GreenHand"));
            var m = new Match(Object.FindObjectOfType<RemoteAdapterLocal>());
            Play.Do("press /Canvas/GreenHand/Panel/Close", "wait 2.5");
            // Closing the hints stores SkipGreenHand as 1. The second boot at the end of this test
            // relies on that value.
            Assert.Equal(1, PlayerPrefs.GetInt("SkipGreenHand"));
            var names = new[] { Play.Text("/Canvas/PlayerOrder/Order0/Name"), Play.Text("/Canvas/PlayerOrder/Order1/Name") };
            // The two names in the order panel must follow GameLogic's PlayerOrder, a list of
            // session ids looked up in the room.
            Assert.Equal(Play.Field<string[]>(Object.FindObjectOfType<GameLogic>(), "PlayerOrder").Select(sid => m.Remote.GetCurrentRoom().Players[sid].PlayerName), names);
            Play.Do("wait 3");
            Assert.Equal(2, GameObject.Find("/Canvas/AvatarBar/Avatars").transform.childCount);
            var rows = GameObject.Find("GridContainer").transform;
            int grown = Enumerable.Range(0, rows.childCount).Sum(r => rows.GetChild(r).childCount);
            // Three seconds later the board must still be filling, with between 1 and 31 of the 32
            // cell objects present under the rows.
            Assert.InRange(grown, 1, 31);
            Play.Do("wait 5");
            Assert.Equal(32, Enumerable.Range(0, rows.childCount).Sum(r => rows.GetChild(r).childCount));
            Assert.Equal("2", Play.Text("/Canvas/Inventory/Slots/1/Count"));
            Assert.True(Play.Active("/Canvas/GameMenu"));
            var seen = new System.Collections.Generic.HashSet<string>();
            var timer = GameObject.Find("/Canvas/ActionTimer/Text").GetComponent<UnityEngine.UI.Text>();
            bool alert = false, highlighted = true;
            // The loop runs 160 waits of half a second each, so 80 seconds of play. On each step
            // it records the tip texts seen, whether the action timer turned red at 5 or less, and
            // whether the highlight was right.
            for (int i = 0; i < 160; i++)
            {
                Play.Do("wait 0.5");
                if (Play.Active("/Canvas/GameTip")) seen.Add(Play.Text("/Canvas/GameTip/Text"));
                alert |= int.Parse(timer.text) <= 5 && timer.color.Equals(new Color(0.9f, 0.2f, 0.2f));
                var bar = GameObject.Find("/Canvas/AvatarBar/Avatars").transform;
                // The avatar at index m.Act must show its Highlight and the one at 1 - m.Act must
                // not. Because of &=, a single wrong sample fails the test.
                highlighted &= bar.GetChild(m.Act).Find("Highlight").gameObject.activeSelf && !bar.GetChild(1 - m.Act).Find("Highlight").gameObject.activeSelf;
            }
            Assert.Contains("到您的回合了", seen);
            Assert.Contains("简单AI_0 的回合", seen);
            Assert.True(alert);
            Assert.True(highlighted);
            Assert.True(m.Events.Count(e => e == "round") >= 2);

            // Rebooting on the same prefs file must skip the hints, because SkipGreenHand was
            // stored there. The file is deleted afterwards.
            Play.Boot(prefs);
            Play.Do("call StartupScript.PlayWithComputer", "call LocalGameScript.StartLocalGame", "wait 2");
            Assert.False(Play.Active("/Canvas/GreenHand"));
            System.IO.File.Delete(prefs);
        }

        [Fact]
        public void BoardTapsSelectRevealAndDragsMoveByTheRankRules()
        {
            var m = Rigged();
            int me = m.LocalSlot, ai = 1 - me;
            // Five pieces are placed: the local rank 3 at (0,0) sits beside an opponent rank 2 at
            // (0,1) and above an opponent rank 6 at (1,0). A local rank 2 and an opponent rank 2
            // sit side by side on row 1.
            m.Place(0, 0, 3, me, false);
            m.Place(0, 1, 2, ai, false);
            m.Place(1, 0, 6, ai, false);
            m.Place(1, 1, 2, me, false);
            m.Place(1, 2, 2, ai, false);
            Reveal(m, 0, 0);
            Assert.Equal((3, me), (Piece(0, 0).SoldierType, Piece(0, 0).Belong));
            // Once revealed, the piece's outline must take its owner's colour from GameLogic's
            // PlayerOrderColor.
            Assert.Equal(Object.FindObjectOfType<GameLogic>().PlayerOrderColor[me], Cell(0, 0).GetCharacter().GetComponent<SpriteRenderer>().material.GetColor("_OutlineColor"));
            foreach (var (r, col) in new[] { (0, 1), (1, 0), (1, 1), (1, 2) }) Reveal(m, r, col);
            // Tapping the revealed opponent piece must open the SoldierInfo panel.
            Play.Do("tap 1 0");
            Assert.True(Play.Active("/Canvas/SoldierInfo"));
            m.TurnOf(me);
            Play.Do("drag 0 0 1 0");
            // After dragging rank 3 onto rank 6, the rank 6 piece must still hold (1,0).
            Assert.Equal(6, Piece(1, 0).SoldierType);
            // Against the rank 2 at (0,1), the rank 3 piece moves in and (0,0) becomes empty.
            Play.Do("drag 0 0 0 1");
            Assert.Equal((3, me), (Piece(0, 1).SoldierType, Piece(0, 1).Belong));
            Assert.Null(Piece(0, 0));
            // This drag comes after a 1.5-second wait without TurnOf, so (0,0) must stay empty.
            Play.Do("wait 1.5", "drag 0 1 0 0");
            Assert.Null(Piece(0, 0));
            m.TurnOf(me);
            // Rank 2 against rank 2 must remove both pieces.
            Play.Do("drag 1 1 1 2");
            Assert.Null(Piece(1, 1));
            Assert.Null(Piece(1, 2));
            m.TurnOf(me);
            // With the turn handed back, the same drag now moves the rank 3 piece back to (0,0).
            Play.Do("drag 0 1 0 0");
            Assert.Equal(3, Piece(0, 0).SoldierType);
        }

        [Fact]
        public void ToolsShowTheirInfoAndWorkOnASelectedCell()
        {
            var m = Rigged();
            m.Place(0, 0, 3, m.LocalSlot, false);
            m.TurnOf(m.LocalSlot);
            // The #1 suffix picks inventory item 1. A second click on the same item must hide the
            // ToolInfo panel again.
            Play.Do("call InventoryItemScript#1.OnClick");
            Assert.Equal("保护罩", Play.Text("/Canvas/Inventory/ToolInfo/Name"));
            Assert.True(GameObject.Find("/Canvas/Inventory/ToolInfo/Use").GetComponent<UnityEngine.UI.Button>().interactable);
            Play.Do("call InventoryItemScript#1.OnClick");
            Assert.False(Play.Active("/Canvas/Inventory/ToolInfo"));
            Play.Do("call InventoryItemScript#1.OnClick", "call ToolInfoScript.OnUseToolButton");
            // Using a tool with no cell selected must only show the prompt to select a cell.
            Assert.Equal("请选择格子后再使用", Play.Text("/Canvas/GameTip/Text"));
            Reveal(m, 0, 0);
            Reveal(m, 0, 0);
            // Tool 1 is used on cell (0,0), left from the reveals above; then cell (2,5) is tapped
            // and tool 2 is used there.
            Play.Do("call InventoryItemScript#1.OnClick", "call ToolInfoScript.OnUseToolButton", "tap 2 5", "call InventoryItemScript#2.OnClick", "call ToolInfoScript.OnUseToolButton");
            Assert.Equal(new[] { 0, 1 }, GameGlobal.LocalPlayer.ToolCount);
            // Slot 1's count, 2 at the start of the match test, must now read 1, and slot 0's must
            // read 0.
            Assert.Equal(new[] { "0", "1" }, new[] { Play.Text("/Canvas/Inventory/Slots/0/Count"), Play.Text("/Canvas/Inventory/Slots/1/Count") });
            Assert.True(Cell(0, 0).transform.Find("ProtectMask").gameObject.activeSelf);
            // The show command's output must list a detector at cell 2_5.
            Assert.Contains("detector 2_5", Play.Do("show"));
            Play.Do("call InventoryItemScript#1.OnClick");
            // With tool 1 used up, its Use button must no longer be interactable.
            Assert.False(GameObject.Find("/Canvas/Inventory/ToolInfo/Use").GetComponent<UnityEngine.UI.Button>().interactable);
        }

        [Fact]
        public void ComputerPlayersActOnTheirTurnsInBothModes()
        {
            // Both board sizes run in turn, small with simple computers and large with the harder
            // ones, each from a fresh StartGame.
            foreach (var (small, simple) in new[] { (true, true), (false, false) })
            {
                StartGame(small, simple);
                var m = new Match(Object.FindObjectOfType<RemoteAdapterLocal>());
                Play.Do("wait 100");
                // After 100 seconds, the computers must have revealed or moved at least once on
                // the small board and at least three times on the large one.
                Assert.True(m.Events.Count(e => e.StartsWith("reveal") || e.StartsWith("move")) >= (small ? 1 : 3));
            }
        }

        [Fact]
        public void AComputerPlayerWithNoLegalActionPassesAndScoresEveryNeighbourOfAReveal()
        {
            StartGame();
            var m = new Match(Object.FindObjectOfType<RemoteAdapterLocal>());
            var ai = Object.FindObjectOfType<AIController>();
            var grids = Play.Field<GameRoundData>(ai, "GameData").GetAllGrids();
            // Emptying the computer's own grid list leaves it with nothing to reveal or move.
            foreach (var g in grids) g.soldier = null;
            Play.Do("wait 65");
            // The computer has no legal action, so 65 seconds must pass with no reveal or move.
            Assert.DoesNotContain(m.Events, e => e.StartsWith("reveal") || e.StartsWith("move"));
            foreach (var g in grids) g.soldier = new Soldier { Exposed = true, Belong = ai.PlayerOrder, SoldierType = 0 };
            grids[9].soldier.Exposed = grids[13].soldier.Exposed = false;
            // Every cell now holds an exposed rank 0 piece except the hidden ones at indices 9 and
            // 13. Eight cells go to the other slot, so the two hidden cells differ in how many
            // enemy pieces surround them.
            foreach (int i in new[] { 0, 1, 8, 14, 20, 21, 22, 6 }) grids[i].soldier.Belong = 1 - ai.PlayerOrder;
            Play.Do("wait 65");
            // The computer's first action must be the reveal at row 1, column 1.
            Assert.StartsWith("reveal 1 1 ", m.Events.First(e => e.StartsWith("reveal") || e.StartsWith("move")));
        }

        /// <summary>
        /// One piece per side is placed, and the side meant to lose is left with a count of one.
        /// Both pieces are revealed, the local piece is dragged onto the other, and a 3-second wait
        /// lets the end panel appear.
        /// </summary>
        static void Finish(Match m, int myRank, int theirRank, bool iLose)
        {
            int me = m.LocalSlot, ai = 1 - me;
            m.Place(0, 0, myRank, me, false);
            m.Place(0, 1, theirRank, ai, false);
            m.Count[iLose ? me : ai] = 1;
            Reveal(m, 0, 0);
            Reveal(m, 0, 1);
            m.TurnOf(me);
            Play.Do("drag 0 0 0 1", "wait 3");
        }

        [Fact]
        public void GameEndsWithTheWinOrLosePanelAndOkLeavesToTheTitle()
        {
            var m = Rigged();
            // The local rank 2 against the opponent's rank 0, with the opponent on its last piece,
            // must give the win panel.
            Finish(m, 2, 0, false);
            Assert.True(Play.Active("/Canvas/WinOrLose"));
            // The win result shows the text image at y 0, and the loss further down expects 150.
            Assert.Equal(0, ((RectTransform)GameObject.Find("/Canvas/WinOrLose/TextImage").transform).anchoredPosition.y);
            Play.Do("call WinOrLoseScript.OnGobackClick", "wait 1");
            Assert.True(Play.Active("/StartupPage/Title"));
            Assert.Null(UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainGame"));
            // Leaving must also remove the RemoteAdapter object.
            Assert.Null(GameObject.Find("RemoteAdapter"));
            Play.Do("call StartupScript.PlayWithComputer", "call LocalGameScript.StartLocalGame", "wait 2");
            // The second game starts straight from the title, and its computers are removed before
            // the 12-second wait, in place of StartGame.
            NoComputers();
            Play.Do("wait 12");
            m = new Match(Object.FindObjectOfType<RemoteAdapterLocal>());
            // Equal ranks of 2 with the local side on its last piece must give the lose result.
            Finish(m, 2, 2, true);
            Assert.Equal(150, ((RectTransform)GameObject.Find("/Canvas/WinOrLose/TextImage").transform).anchoredPosition.y);
        }

        [Fact]
        public void MenuLeavesMutesAndShowsTheHints()
        {
            StartGame();
            Play.Do("call GameMenuScript.OnGoBack");
            Assert.Equal("您确定要离开当前棋局吗？", Play.Text("/Canvas/GameMenu/LeaveDialog/Text"));
            // Answering no must close the leave dialog, and Escape must open it again.
            Play.Do("call FullScreenDialogScript.ClickButton false");
            Assert.False(Play.Active("/Canvas/GameMenu/LeaveDialog"));
            Play.Do("key escape");
            Assert.True(Play.Active("/Canvas/GameMenu/LeaveDialog"));
            Play.Do("call GameMenuScript.OnMute");
            Assert.Equal("SoundOff", GameObject.Find("/Canvas/GameMenu/Mute").GetComponent<UnityEngine.UI.Image>().sprite.name);
            // Muting must switch both the button sprite and the menu's AudioSource.
            Assert.True(GameObject.Find("/Canvas/GameMenu").GetComponent<AudioSource>().mute);
            Play.Do("call GameMenuScript.OnGreenHand");
            Assert.True(Play.Active("/Canvas/GreenHand"));
            // Confirming the leave dialog, which is still open from the Escape above, must return
            // to the title.
            Play.Do("call FullScreenDialogScript.ClickButton true", "wait 1");
            Assert.True(Play.Active("/StartupPage/Title"));
        }
    }
}
