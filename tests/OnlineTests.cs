/*
 * Drives the online mode end to end through Play's command lines. Each test boots to the lobby and
 * then acts as this client with "call", "press", "tap" and "wait". It plays the remote players
 * with "peer" commands and the network with "net" commands. It then checks UI text, Photon room
 * state and the captured log. MasterGame and GuestGame build on Lobby to reach a running match
 * with this client as master or as guest. The waits carry the timing under test, for example 31
 * seconds to pass a limit of 30.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Online play from the lobby to the match, with the other players driven as peers.</summary>
    public class OnlineTests
    {
        /// <summary>
        /// Root path of the online-mode UI. The lobby panel, the pickers, the room dialogs and the
        /// waiting room are all resolved under it.
        /// </summary>
        const string Page = "/StartupPage/OnLineModeUI";

        static void Lobby(string prefs = null)
        {
            // Play.Boot resets engine and game state, so every test starts clean. A prefs file,
            // when given, lets two boots share saved data.
            Play.Boot(prefs);
            // Hiding the announcement and then starting online mode leaves the lobby's BasePanel
            // showing, which every test starts from.
            Play.Do("call StartupScript.HideAnnouncement", "call StartupScript.StartOnLineMode");
        }

        static void Keypad(string digits)
        {
            // Sends one OnEnterNumber call per character, as separate key presses. So "1234567"
            // makes seven calls, and a test can check that the seventh digit is dropped.
            foreach (var d in digits) Play.Do("call EnterRoomScript.OnEnterNumber " + d);
        }

        /// <summary>
        /// The global tip is where refused or failed room operations report their message.
        /// </summary>
        static string Tip { get { return Play.Text("/StartupPage/GlobalTip/Text"); } }

        /// <summary>
        /// Reads an Image's tint. Marked grid cells and ready seats use the colour (0.2, 0.8, 0.3),
        /// and unmarked ones are white.
        /// </summary>
        static Color Colour(string path) { return Example.Host.Resolve(path).GetComponent<Image>().color; }

        /// <summary>This client makes a room, Bob joins, both confirm and load: this client is the master.</summary>
        static Match MasterGame()
        {
            Lobby();
            // Creating the room makes this client the master. Bob joins as p2, both sides confirm
            // ready, and Bob then reports LoadProgress 100, so every seat has confirmed and
            // loaded.
            Play.Do("call OnLineModeScript.ClickCreateRoom", "wait 1", "peer join p2 Bob 3", "call InRoomScript.OnClickReady", "peer set p2 ReadyStatus true", "wait 3", "peer set p2 LoadProgress 100");
            // The Match is built over the same RemoteAdapterPUN instance that the loaded game
            // holds (the handover test checks that identity). The 15-second wait then lets the
            // match run before the test acts on it.
            var m = new Match(RemoteAdapterPUN.Instance());
            Play.Do("wait 15");
            return m;
        }

        /// <summary>Alice's room joined by number; Alice is the master and sends the match's events.</summary>
        static void GuestGame()
        {
            Lobby();
            // Peer p1 (Alice) creates room 654321, so she is its master. This client then opens
            // the join-by-number dialog.
            Play.Do("peer create 654321 2 p1 Alice", "call OnLineModeScript.ClickJoinRoom");
            Keypad("654321");
            // Both sides confirm ready, and Alice reports load progress 90 while this client
            // loads.
            Play.Do("call EnterRoomScript.OnJoin", "wait 1", "call InRoomScript.OnClickReady", "peer set p1 ReadyStatus true", "wait 3", "peer set p1 LoadProgress 90", "wait 5");
            // As master, Alice sends the seat order p1 then this client, then start, new round,
            // this client as the active player, and a timer count. The guest tests rely on these
            // events.
            Play.Do("peer rpc p1 OnSetOrderRPC p1,me", "peer rpc p1 OnStartGameRPC", "peer rpc p1 OnNewRoundRPC", "peer rpc p1 OnActivePlayerRPC me", "peer rpc p1 OnCountTimeRPC 30 1 0", "wait 3");
        }

        [Fact]
        public void IdentityIsMadeOnceAndShownInTheLobby()
        {
            // Taking a temp file name and deleting the file gives a prefs path with nothing saved,
            // so the first boot must create a new identity.
            string prefs = System.IO.Path.GetTempFileName();
            System.IO.File.Delete(prefs);
            Lobby(prefs);
            var name = Play.Text(Page + "/BasePanel/Name");
            // The generated name has 2 to 4 characters, the same limit the name picker enforces.
            Assert.InRange(name.Length, 2, 4);
            // The session id is stored under the USERID key, and later tests read PlayerData saved
            // under that id.
            Assert.Equal(GameGlobal.LocalPlayer.SessionID, PlayerPrefs.GetString("USERID"));
            Assert.Equal("Avatar0", GameObject.Find(Page + "/BasePanel/Avatar").GetComponent<Image>().sprite.name);
            // A second boot on the same prefs file must load the saved name instead of making a
            // new one.
            Lobby(prefs);
            Assert.Equal(name, Play.Text(Page + "/BasePanel/Name"));
            System.IO.File.Delete(prefs);
        }

        [Fact]
        public void NamePickerTypesUpToFourLettersAndSavesTheName()
        {
            Lobby();
            string old = Play.Text(Page + "/BasePanel/Name");
            Play.Do("call OnLineModeScript.ChangeName");
            var words = GameObject.Find(Page + "/ChangeNameUI/Words").transform;
            // There are 43 letter buttons, one per WordTable index; index 42 is checked against
            // the table below.
            Assert.Equal(43, words.childCount);
            Assert.Equal(old, Play.Text(Page + "/ChangeNameUI/DisplayName"));
            // Four deletes clear a name of at most four letters. Confirming an empty name must
            // keep the dialog open.
            for (int i = 0; i < 4; i++) Play.Do("call ChangeNameScript.OnDeleteWord");
            Play.Do("call ChangeNameScript.OnConfirm");
            Assert.True(Play.Active(Page + "/ChangeNameUI"));
            // Five presses type only four letters, so the display shows the table's first four
            // characters.
            for (int i = 0; i < 5; i++) Play.Do($"press {Page}/ChangeNameUI/Words/{i}");
            string table = GameObject.Find(Page + "/ChangeNameUI").GetComponent<ChangeNameScript>().WordTable;
            Assert.Equal(table.Substring(0, 4), Play.Text(Page + "/ChangeNameUI/DisplayName"));
            // A delete leaves three letters, and generating a new word keeps them. The table may
            // be refilled, so it is read again before checking that button 42 shows table[42].
            Play.Do("call ChangeNameScript.OnDeleteWord", "call ChangeNameScript.OnGenerateNewWord");
            Assert.Equal(table.Substring(0, 3), Play.Text(Page + "/ChangeNameUI/DisplayName"));
            table = GameObject.Find(Page + "/ChangeNameUI").GetComponent<ChangeNameScript>().WordTable;
            Assert.Equal(table[42].ToString(), Play.Text(Page + "/ChangeNameUI/Words/42/Text"));
            Play.Do("call ChangeNameScript.OnGenerateRandomName");
            string picked = Play.Text(Page + "/ChangeNameUI/DisplayName");
            // Confirming updates the lobby name and saves it in the PlayerData JSON stored under
            // the session id.
            Play.Do("call ChangeNameScript.OnConfirm");
            Assert.Equal(picked, Play.Text(Page + "/BasePanel/Name"));
            Assert.Equal(picked, PlayerData.FromJson(PlayerPrefs.GetString(GameGlobal.LocalPlayer.SessionID)).PlayerName);
            // An edit followed by cancel closes the dialog and keeps the saved name.
            Play.Do("call OnLineModeScript.ChangeName", "call ChangeNameScript.OnDeleteWord", "call ChangeNameScript.OnCancel");
            Assert.False(Play.Active(Page + "/ChangeNameUI"));
            Assert.Equal(picked, Play.Text(Page + "/BasePanel/Name"));
        }

        [Fact]
        public void AvatarPickerMarksChoosesAndSavesTheAvatar()
        {
            Lobby();
            Play.Do("call OnLineModeScript.ChangeAvatar");
            string grid = Page + "/ChangeAvatarUI/Avatars/";
            // Seven avatar cells. The current avatar, 0, starts marked.
            Assert.Equal(7, GameObject.Find(Page + "/ChangeAvatarUI/Avatars").transform.childCount);
            Assert.Equal(new Color(0.2f, 0.8f, 0.3f), Colour(grid + "0"));
            // Pressing cell 4 moves the mark from 0 to 4.
            Play.Do($"press {grid}4");
            Assert.Equal(Color.white, Colour(grid + "0"));
            Assert.Equal(new Color(0.2f, 0.8f, 0.3f), Colour(grid + "4"));
            // Saving shows sprite Avatar4 in the lobby and stores AvatarID 4.
            Play.Do("call ChangeAvatarScript.SaveAvatar");
            Assert.Equal("Avatar4", GameObject.Find(Page + "/BasePanel/Avatar").GetComponent<Image>().sprite.name);
            Assert.Equal(4, PlayerData.FromJson(PlayerPrefs.GetString(GameGlobal.LocalPlayer.SessionID)).AvatarID);
            // Choosing 2 and then cancelling leaves avatar 4 in place.
            Play.Do("call OnLineModeScript.ChangeAvatar", $"press {grid}2", "call ChangeAvatarScript.Cancel");
            Assert.Equal("Avatar4", GameObject.Find(Page + "/BasePanel/Avatar").GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void LobbyShowsToolsSwapsRadiosAndTheRewardAdGivesTools()
        {
            Lobby();
            string slots = Page + "/BasePanel/Inventory/";
            // The two tool slots start at counts 1 and 2.
            Assert.Equal(new[] { "1", "2" }, new[] { Play.Text(slots + "0/Count"), Play.Text(slots + "1/Count") });
            // Clicking an inventory item shows its name and the description of AllToolType[1].
            Play.Do("call InventoryItemScript#2.OnClick");
            Assert.Equal("透视镜", Play.Text(Page + "/BasePanel/ToolName"));
            Assert.Equal(GameGlobal.AllToolType[1].ToolDesc, Play.Text(Page + "/BasePanel/ToolDesc"));
            // ChooseSmall false checks the large-room radio and unchecks the small one.
            Play.Do("call OnLineModeScript.ChooseSmall false");
            Assert.Equal("CheckRatio", GameObject.Find(Page + "/BasePanel/LargeRatio").GetComponent<Image>().sprite.name);
            Assert.Equal("UncheckRatio", GameObject.Find(Page + "/BasePanel/SmallRatio").GetComponent<Image>().sprite.name);
            // After the ad, the tip lists the reward and no third slot appears. The reward is
            // added to the existing slots: 1 + 2 = 3 and 2 + 4 = 6.
            Play.Do("call OnLineModeScript.PlayAD", "wait 0.2");
            Assert.Equal("获得道具 保护罩X2 透视镜X4", Tip);
            Assert.Equal(2, GameObject.Find(Page + "/BasePanel/Inventory").transform.childCount);
            Assert.Equal(new[] { "3", "6" }, new[] { Play.Text(slots + "0/Count"), Play.Text(slots + "1/Count") });
            // Closing online mode returns to the title page.
            Play.Do("call OnLineModeScript.Close");
            Assert.True(Play.Active("/StartupPage/Title"));
        }

        [Fact]
        public void RoomsAreCreatedPrivateAndFoundByRandomMatch()
        {
            Lobby();
            // With the large option chosen, creating a room opens the waiting room. Its title ends
            // in a dash and a six-digit number, and the room is not visible to random matching.
            Play.Do("call OnLineModeScript.ChooseSmall false", "call OnLineModeScript.ClickCreateRoom", "wait 1");
            Assert.True(Play.Active(Page + "/InRoomUI"));
            Assert.Matches(new Regex(@"^4人局-\d{6}$"), Play.Text(Page + "/InRoomUI/RoomTitle"));
            Assert.False(PhotonNetwork.CurrentRoom.IsVisible);
            // After leaving, choosing small and letting Bea create room 333333, random match joins
            // Bea's room. The title then carries no number, and Bea fills the first seat.
            Play.Do("call InRoomScript.OnClickLeave", "wait 0.5", "call OnLineModeScript.ChooseSmall true", "peer create 333333 2 b Bea", "call OnLineModeScript.ClickRandomMatch", "wait 1");
            Assert.Equal("333333", PhotonNetwork.CurrentRoom.Name);
            Assert.Equal("2人局", Play.Text(Page + "/InRoomUI/RoomTitle"));
            Assert.Equal("Bea", Play.Text(Page + "/InRoomUI/Players/Player0/PlayerName"));
        }

        [Fact]
        public void JoinByNumberTakesSixDigitsAndReportsRoomsThatCannotBeJoined()
        {
            Lobby();
            Play.Do("call OnLineModeScript.ClickJoinRoom");
            // Seven key presses keep only six digits.
            Keypad("1234567");
            Assert.Equal("123456", Play.Text(Page + "/EnterRoomUI/Number"));
            // A backspace leaves five digits, so joining reports a wrong room number.
            Play.Do("call EnterRoomScript.OnBackSpace", "call EnterRoomScript.OnJoin");
            Assert.Equal("错误的房间编号！", Tip);
            // Closing the dialog returns to the lobby panel.
            Play.Do("call EnterRoomScript.Close");
            Assert.True(Play.Active(Page + "/BasePanel"));
            Assert.False(Play.Active(Page + "/EnterRoomUI"));
            Play.Do("peer create 222222 1 a Al", "call OnLineModeScript.ClickJoinRoom");
            // Both a room number no one created and Al's room 222222 end with the same cannot-join
            // tip, and both return to the lobby panel.
            foreach (var number in new[] { "111111", "222222" })
            {
                Play.Do("call OnLineModeScript.ClickJoinRoom");
                Keypad(number);
                Play.Do("call EnterRoomScript.OnJoin", "wait 0.5");
                Assert.Equal("无法加入房间", Tip);
                Assert.True(Play.Active(Page + "/BasePanel"));
            }
        }

        [Fact]
        public void ARoomOperationWithNoAnswerTimesOutAndIsGivenUpAndASecondOneWaits()
        {
            Lobby();
            // With rejoin off, the create operation gets no answer. A join started while it is
            // pending is refused with the busy tip, and the join dialog closes.
            Play.Do("net rejoin off", "call OnLineModeScript.ClickCreateRoom", "call OnLineModeScript.ClickJoinRoom");
            Keypad("123456");
            Play.Do("call EnterRoomScript.OnJoin");
            Assert.Equal("操作正在进行中，请稍后", Tip);
            Assert.True(Play.Active(Page + "/BasePanel"));
            Assert.False(Play.Active(Page + "/EnterRoomUI"));
            // Past 30 seconds with no answer, the pending operation times out and the timeout tip
            // is shown.
            Play.Do("wait 31");
            Assert.Equal("操作超时，请重试", Tip);
            // With the network answering again, random match works, which shows the timed-out
            // operation no longer blocks new ones.
            Play.Do("net rejoin on", "peer create 333333 2 b Bea", "call OnLineModeScript.ClickRandomMatch", "wait 1");
            Assert.Equal("333333", PhotonNetwork.CurrentRoom.Name);
        }

        [Fact]
        public void WaitingRoomShowsPlayersReadyStatesAndTips()
        {
            Lobby();
            Play.Do("call OnLineModeScript.ClickCreateRoom", "wait 1");
            string room = Page + "/InRoomUI/";
            // The creator holds the owner mark and a white status. Alone in the room, it cannot
            // press ready.
            Assert.True(Play.Active(room + "Players/Player0/TeamOwner"));
            Assert.Equal(Color.white, Colour(room + "Players/Player0/Status"));
            var ready = GameObject.Find(room + "Buttons/Ready").GetComponent<Button>();
            Assert.False(ready.interactable);
            // Three samples taken 5 seconds apart must show exactly two distinct tip texts.
            var tips = Enumerable.Range(0, 3).Select(_ => { Play.Do("wait 5"); return Play.Text(room + "Tip"); }).Distinct().Count();
            Assert.Equal(2, tips);
            // A second player fills seat 1 without the owner mark, and ready becomes usable.
            Play.Do("peer join p2 Bob 3", "wait 0.2");
            Assert.Equal("Bob", Play.Text(room + "Players/Player1/PlayerName"));
            Assert.False(Play.Active(room + "Players/Player1/TeamOwner"));
            Assert.True(ready.interactable);
            // Once ready is pressed, the button text changes, the button is disabled and the own
            // seat is marked.
            Play.Do("call InRoomScript.OnClickReady", "wait 0.2");
            Assert.Equal("已准备", Play.Text(room + "Buttons/Ready/Text"));
            Assert.False(ready.interactable);
            Assert.Equal(new Color(0.2f, 0.8f, 0.3f), Colour(room + "Players/Player0/Status"));
            // When Bob leaves, his seat is removed and the ready state resets.
            Play.Do("peer leave p2", "wait 0.2");
            Assert.False(Play.Active(room + "Players/Player1"));
            Assert.Equal("准备", Play.Text(room + "Buttons/Ready/Text"));
            // Leaving the room returns to the lobby and clears CurrentRoom.
            Play.Do("call InRoomScript.OnClickLeave", "wait 0.2");
            Assert.True(Play.Active(Page + "/BasePanel"));
            Assert.Null(PhotonNetwork.CurrentRoom);
        }

        [Fact]
        public void AMatchStartsOnlyWhenEveryoneNowInTheRoomHasConfirmedInIt()
        {
            Lobby();
            string room = Page + "/InRoomUI/";
            // Readiness confirmed in an earlier room must not carry over: in the new room the own
            // seat is unready and white.
            Play.Do("call OnLineModeScript.ClickCreateRoom", "wait 1", "peer join p2 Bob 3", "wait 0.2", "call InRoomScript.OnClickReady", "call InRoomScript.OnClickLeave", "wait 0.5", "call OnLineModeScript.ClickCreateRoom", "wait 1");
            Assert.Equal("准备", Play.Text(room + "Buttons/Ready/Text"));
            Assert.Equal(Color.white, Colour(room + "Players/Player0/Status"));
            // A ready peer alone does not start loading while this client is unready.
            Play.Do("peer join p3 Cid 2", "peer set p3 ReadyStatus true", "wait 0.2");
            Assert.DoesNotContain("Remote LoadMainGame", Play.Log);
            // Replacing that peer with another ready peer still starts nothing.
            Play.Do("peer leave p3", "peer join p4 Dan 1", "peer set p4 ReadyStatus true", "wait 0.2");
            Assert.DoesNotContain("Remote LoadMainGame", Play.Log);
            // Only when this client confirms too, with every current occupant ready, is the load
            // logged.
            Play.Do("call InRoomScript.OnClickReady", "wait 0.2");
            Assert.Contains("Remote LoadMainGame", Play.Log);
        }

        [Fact]
        public void EverySeatConfirmedLoadsTheMatchAndHandsOverTheAdapter()
        {
            Lobby();
            Play.Do("call OnLineModeScript.ClickCreateRoom", "wait 1", "peer join p2 Bob 3", "call InRoomScript.OnClickReady", "peer set p2 ReadyStatus true", "wait 1");
            // While the match loads, the Photon message queue is paused.
            Assert.False(PhotonNetwork.IsMessageQueueRunning);
            // After Bob reports 90, the Startup scene is gone and GameLogic holds the adapter
            // singleton itself. Local progress 90 is logged before 100, and the room is closed to
            // new joins.
            Play.Do("wait 2", "peer set p2 LoadProgress 90", "wait 3");
            Assert.Null(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Startup"));
            Assert.Same(RemoteAdapterPUN.Instance(), Object.FindObjectOfType<GameLogic>().RemoteAdapterInstance);
            Assert.True(Play.Log.IndexOf("Report load progress:90") < Play.Log.IndexOf("Report load progress:100"));
            Assert.False(PhotonNetwork.CurrentRoom.IsOpen);
        }

        [Fact]
        public void MasterRunsTheTurnsAndAppliesPeerActionsInTheirTurn()
        {
            var m = MasterGame();
            // As master, this client sends the seat order.
            Assert.Contains("[PUN] RPC OnSetOrderRPC", Play.Log);
            int bob = System.Array.IndexOf(m.Order, "p2");
            // Place and TurnOf are Match helpers. A piece of type 3 is set at cell 0,0 for Bob's
            // seat, and the turn goes to the other seat.
            m.Place(0, 0, 3, bob, false);
            m.TurnOf(1 - bob);
            // Bob's reveal and tool use sent outside his turn are ignored: the cell stays hidden
            // and no scope event is made.
            Play.Do($"peer rpc p2 RevealRPC {bob} 0 0", $"peer rpc p2 UseToolRPC {bob} 1 0 1", "wait 0.2");
            Assert.False(m.Revealed[0]);
            Assert.DoesNotContain(m.Events, e => e.StartsWith("scope"));
            // After 31 seconds with no action, the master passes the turn to Bob and broadcasts
            // it.
            Play.Do("wait 31");
            Assert.Equal(bob, m.Act);
            Assert.Contains("[PUN] RPC OnActivePlayerRPC(p2)", Play.Log);
            // In Bob's turn, his tool use and reveal are applied and broadcast, and the game data
            // shows soldier type 3 in the first grid.
            Play.Do($"peer rpc p2 UseToolRPC {bob} 1 2 2", $"peer rpc p2 RevealRPC {bob} 0 0", "wait 0.2");
            Assert.Contains(m.Events, e => e.StartsWith("scope 2 2 1 "));
            Assert.Contains($"reveal 0 0 3 {bob}", m.Events);
            Assert.Contains("[PUN] RPC OnRevealCharacterRPC(0, 0, 3, " + bob + ")", Play.Log);
            Assert.Equal(3, Play.Field<GameRoundData>(Object.FindObjectOfType<GameLogic>(), "<GameData>k__BackingField").GetAllGrids()[0].soldier.SoldierType);
            m.Place(0, 1, 1, 1 - bob);
            // With the turn back to Bob, his move from 0,0 to 0,1 is applied.
            m.TurnOf(bob);
            Play.Do($"peer rpc p2 MoveCharacterRPC {bob} 0 0 0 1", "wait 0.2");
            Assert.Contains("move 0 0 0 1", m.Events);
        }

        [Fact]
        public void GuestSendsItsActionsAndAppliesTheMastersEvents()
        {
            GuestGame();
            Assert.Equal("到您的回合了", Play.Text("/Canvas/GameTip/Text"));
            // This client is second in the order p1,me, so it is seat 1, and two taps on 0,0 send
            // RevealRPC(1, 0, 0).
            Play.Do("tap 0 0", "tap 0 0");
            Assert.Contains("[PUN] RPC RevealRPC(1, 0, 0)", Play.Log);
            // The master's reveal event is applied locally, and the board dump shows type 3 for
            // seat 1.
            Play.Do("peer rpc p1 OnRevealCharacterRPC 0 0 3 1", "wait 0.2");
            Assert.Contains(" 3/1", Play.Do("show"));
        }

        [Fact]
        public void APeerLeavingPausesTheGameAndItsReturnResumesIt()
        {
            var m = MasterGame();
            int bob = System.Array.IndexOf(m.Order, "p2");
            // When Bob leaves, his avatar shows the break line, the pause tip is shown, and the
            // action timer stays frozen for 3 seconds.
            Play.Do("peer leave p2", "wait 0.2");
            Assert.True(Play.Active("/Canvas/AvatarBar/Avatars/p2/Frame/BreakLine"));
            Assert.Equal("玩家 Bob 离开了棋局 游戏暂停", Play.Text("/Canvas/GameTip/Text"));
            string time = Play.Text("/Canvas/ActionTimer/Text");
            Play.Do("wait 3");
            Assert.Equal(time, Play.Text("/Canvas/ActionTimer/Text"));
            // When Bob rejoins, the break line hides and the timer moves again.
            Play.Do("peer join p2 Bob 3", "wait 2.2");
            Assert.False(Play.Active("/Canvas/AvatarBar/Avatars/p2/Frame/BreakLine"));
            Assert.NotEqual(time, Play.Text("/Canvas/ActionTimer/Text"));
        }

        [Fact]
        public void ADroppedGuestRejoinsAndReplaysTheMissedActionsOnce()
        {
            GuestGame();
            // After a client-timeout drop, the next timer event makes the rejoined guest ask for
            // history from index 1.
            Play.Do("peer rpc p1 OnRevealCharacterRPC 0 0 3 1", "net drop ClientTimeout", "wait 1", "peer rpc p1 OnCountTimeRPC 20 0 3", "wait 0.2");
            Assert.Contains("[PUN] RPC RetrieveHistoryRPC(1)", Play.Log);
            // History entries 1 to 3 are sent. Entry 1 was already applied before the drop, so it
            // must not be treated as a lost action. The grid checks show the replayed result.
            Play.Do("peer rpc p1 OnRetrieveHistoryRPC 1 0 0,0,3,1", "peer rpc p1 OnRetrieveHistoryRPC 2 0 0,1,2,0", "peer rpc p1 OnRetrieveHistoryRPC 3 1 0,1,1,1", "wait 0.2");
            Assert.DoesNotContain("Receive Lost Action index = 1 ", Play.Log);
            var grids = Object.FindObjectOfType<GameLogic>().GameData.GetAllGrids();
            Assert.Equal((2, 0), (grids[9].soldier.SoldierType, grids[9].soldier.Belong));
            Assert.Null(grids[1].soldier);
            // A later live move is applied normally, and no full-screen dialog appears.
            Play.Do("peer rpc p1 OnMoveCharacterRPC 1 1 1 2", "wait 6");
            Assert.Null(grids[9].soldier);
            Assert.False(Play.Active("/Canvas/FullScreenHint(Clone)"));
        }

        [Fact]
        public void AConnectionNotBackIn30SecondsAsksToRetryOrLeave()
        {
            const string dialog = "/Canvas/FullScreenHint(Clone)";
            GuestGame();
            // With rejoin off, a drop not recovered within 31 seconds brings up the retry-or-leave
            // dialog.
            Play.Do("net rejoin off", "net drop ServerTimeout", "wait 31");
            Assert.Equal("网络中断，是否重试连接？", Play.Text(dialog + "/Text"));
            // Choosing retry hides the dialog. If the connection is still not back 36 seconds
            // later, the dialog shows again.
            Play.Do("call FullScreenDialogScript.ClickButton true", "wait 30");
            Assert.False(Play.Active(dialog));
            Play.Do("wait 6");
            Assert.Equal("网络中断，是否重试连接？", Play.Text(dialog + "/Text"));
            // With rejoin on, retry rejoins room 654321, and the next timer event asks for history
            // from index 0.
            Play.Do("net rejoin on", "call FullScreenDialogScript.ClickButton true", "wait 0.5");
            Assert.Equal("654321", PhotonNetwork.CurrentRoom.Name);
            Play.Do("peer rpc p1 OnCountTimeRPC 20 0 3", "wait 0.2");
            Assert.Contains("[PUN] RPC RetrieveHistoryRPC(0)", Play.Log);
            // A fresh drop shows no dialog within 3 seconds. After 31 seconds in all, choosing
            // leave returns to the title.
            Play.Do("net rejoin off", "net drop ServerTimeout", "wait 3");
            Assert.False(Play.Active(dialog));
            Play.Do("wait 28", "call FullScreenDialogScript.ClickButton false", "wait 1");
            Assert.True(Play.Active("/StartupPage/Title"));
        }

        [Fact]
        public void ARoomGoneDuringTheMatchShowsItsDialogAndLeaves()
        {
            GuestGame();
            // When the connection drops and the master also leaves, the room cannot be recovered.
            // The dialog says so, and confirming returns to the title.
            Play.Do("net drop ClientTimeout", "peer leave p1", "wait 1");
            Assert.Equal("远程游戏已无法恢复，即将返回主界面。", Play.Text("/Canvas/FullScreenHint(Clone)/Text"));
            Play.Do("call FullScreenDialogScript.ClickButton true", "wait 1");
            Assert.True(Play.Active("/StartupPage/Title"));
        }

        [Fact]
        public void TestSendsTestPrcToAllAndItIsLogged()
        {
            Lobby();
            // RemoteAdapterPUN.Test sends a TestPRC call to all players, this client included, and
            // receiving it is logged with the sent text.
            Play.Do("call OnLineModeScript.ClickCreateRoom", "wait 1", "call RemoteAdapterPUN.Test hello", "wait 0.1");
            Assert.Contains("Receive RPC call:TestPRC:Stupid test:hello", Play.Log);
        }
    }
}
