/*
 * Runs a turn-based board game with hidden soldiers and reports everything through events, leaving
 * connection and room handling to subclasses. On the master client, StartGame builds the board and
 * shuffles both the soldiers and the seat order. GameProcedure then loops over the seats and gives
 * each player who still has soldiers a timed turn. During a turn, MoveCharacter, Reveal and
 * UseTool check the caller's seat and the cell, change the shared board arrays, raise the matching
 * event and append an ActionRecord, which RetrieveHistory replays. Move and Reveal set
 * PlayerActDone to end the current wait, and protect masks decay once per round.
 */
using ExitGames.Client.Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class RemoteAdapter : MonoBehaviour
{
    public delegate void NetworkDisconnectedHandler();
    public delegate void RoomOperationFailedHandler(string msg);
    public delegate void EnterRoomHandler(string sessionid);
    public delegate void PlayerJoinHandler(string sessionid);
    public delegate void PlayerLeftHandler(string sessionid);
    public delegate void RoomReadyHandler();
    public delegate void PlayerConfirmHandler(string sessionid);
    public delegate void PlayerLoadProgressHandler(string sessionid, int percentage);
    public delegate void SetPlayOrderHandler(string[] sessionid);
    public delegate void NewGameHandler();
    public delegate void NewRoundHandler();
    public delegate void RevealCharacterHandler(int row, int col, int type, int belongto);
    public delegate void MoveCharacterHandler(int srcrow, int srccol, int targetrow, int targetcol);
    public delegate void UseProtectMaskHandler(int row, int col, int last, int tooltype, int belong);
    public delegate void UseRevealScopeHandler(int row, int col, int tooltype, int soldiertype, int belong);
    public delegate void SetActivePlayerHandler(string sessionid);
    public delegate void TimeCountDownHandler(int time, int playerorder, int act_no);
    public delegate void RetrieveHistoryHandler(int index, int type, int[] data);
    public delegate void GameFinishedHandler(string sessionid, bool win);

    public event NetworkDisconnectedHandler OnNetworkDisconnect;
    public event RoomOperationFailedHandler OnRoomOperationFailed;
    public event EnterRoomHandler OnEnterRoom;
    public event PlayerJoinHandler OnPlayerJoin;
    public event PlayerLeftHandler OnPlayerLeft;
    public event RoomReadyHandler OnRoomReady;
    public event PlayerConfirmHandler OnPlayerConfirm;
    public event PlayerLoadProgressHandler OnPlayerLoadProgress;
    public event SetPlayOrderHandler OnSetOrder;
    public event NewGameHandler OnStartGame;
    public event NewRoundHandler OnNewRound;
    public event RevealCharacterHandler OnRevealCharacter;
    public event MoveCharacterHandler OnMoveCharacter;
    public event UseProtectMaskHandler OnUseProtectMask;
    public event UseRevealScopeHandler OnUseRevealScope;
    public event SetActivePlayerHandler OnActivePlayer;
    public event TimeCountDownHandler OnCountTime;
    public event RetrieveHistoryHandler OnRetrieveHistory;
    public event GameFinishedHandler OnGameFinished;

    /// <summary>
    /// Maps a cell index to the number of rounds its shield still lasts; UpdateProtectMask counts
    /// it down, and MoveCharacter refuses any target whose value is above zero.
    /// </summary>
    protected readonly Dictionary<int, int> ProtectMask = new Dictionary<int, int>(16);

    /// <summary>
    /// Actions in the order they were applied; the list's count also serves as the action number
    /// sent with each countdown tick.
    /// </summary>
    protected List<ActionRecord> UserActionHistory = new List<ActionRecord>();

    /// <summary>
    /// Session ids of players that have reported 100 percent loading; each id is added only once.
    /// </summary>
    protected Dictionary<string, bool> PlayerLoadState = new Dictionary<string, bool>();

    //hardcode soliders
    protected static readonly int[] SoliderSmall = { 0, 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6 };

    //game specific data
    protected int[] AllSoldiers;

    /// <summary>
    /// Owner seat index of the soldier on each cell, parallel to AllSoldiers; both arrays hold -1
    /// on a cell emptied by a move or an even trade.
    /// </summary>
    protected int[] AllSoldierBelong;

    /// <summary>
    /// Soldiers left per seat index; a seat at zero gets no turn and counts as out when the winner
    /// is decided.
    /// </summary>
    protected int[] PlayerSoldierCount;

    /// <summary>
    /// True for cells whose contents have been revealed; MoveCharacter requires both ends of a move
    /// to be revealed.
    /// </summary>
    protected bool[] RevealMask;

    /// <summary>
    /// Seat index whose turn it is; the same index selects entries in PlayerActOrder and
    /// PlayerSoldierCount and matches owner values in AllSoldierBelong.
    /// </summary>
    protected int ActIndex;

    /// <summary>
    /// Set by a completed move or reveal to end the current turn's wait loop, and cleared by
    /// GameProcedure before the next seat plays.
    /// </summary>
    protected bool PlayerActDone = false;

    /// <summary>
    /// Session id per seat, assigned at the end of StartGameCo; a seat with no player stays null.
    /// </summary>
    protected string[] PlayerActOrder;

    protected const int TimeLimitPerUser = 30;

    /// <summary>
    /// Seconds left in the current turn; reset to TimeLimitPerUser after each turn.
    /// </summary>
    protected int CountTime;

    protected bool IsMasterClient;

    /// <summary>
    /// While true, the turn clock stops: GameProcedure yields one frame at a time without counting
    /// down.
    /// </summary>
    protected bool GamePaused;

    /// <summary>
    /// One logged action: its type is fixed at construction, and its payload stays null until the
    /// caller fills it through the method that matches that type.
    /// </summary>
    public class ActionRecord
    {
        public enum ActionTypeEnum:int
        {
            Reveal = 0,
            Move = 1,
            ProtectMask = 2,
            RevealScope = 3
        }

        private ActionTypeEnum _actionType;
        private int[] Data;
        
        public ActionTypeEnum ActionType
        {
            get { return _actionType; }
        }

        public int[] ActionData
        {
            get { return Data;  }
        }

        public ActionRecord(ActionTypeEnum actiontype)
        {
            _actionType = actiontype;
        }

        public void RevealCharacter(int row, int col, int type, int belongto)
        {
            Data = new int[4];
            Data[0] = row;
            Data[1] = col;
            Data[2] = type;
            Data[3] = belongto;
        }

        public void MoveCharacter(int srcrow, int srccol, int targetrow, int targetcol)
        {
            Data = new int[4];
            Data[0] = srcrow;
            Data[1] = srccol;
            Data[2] = targetrow;
            Data[3] = targetcol;
        }

        /// <summary>
        /// Stores the five arguments in the order given, so ActionData reads back whatever the
        /// caller passed in each position.
        /// </summary>
        public void UseProtectMask(int row, int col, int last, int belong, int type)
        {
            Data = new int[5];
            Data[0] = row;
            Data[1] = col;
            Data[2] = last;
            Data[3] = belong;
            Data[4] = type;
        }

        public void UseRevealScope(int row, int col, int tooltype, int soldiertype, int belong)
        {
            Data = new int[5];
            Data[0] = row;
            Data[1] = col;
            Data[2] = tooltype;
            Data[3] = soldiertype;
            Data[4] = belong;
        }

    }

    /// <summary>
    /// Local view of a room; Players is pre-sized to the capacity, and StartGameCo reads each
    /// player's session id from its values.
    /// </summary>
    public class Room
    {
        public string RoomID;
        public int Capacity;
        public string TeamOwner;
        public bool IsPrivate;
        public Dictionary<string, PlayerData> Players;

        public Room(string roomid, int cap)
        {
            TeamOwner = "n/a";
            RoomID = roomid;
            Capacity = cap;
            Players = new Dictionary<string, PlayerData>(cap);
        }
    }

    protected Room LocalRoom;

    public abstract void Login(string sessionid);
    public abstract void CreateRoom(int roomsize = 2);
    public abstract void JoinRandomRoom(int roomsize);
    public abstract void JoinRoom(string roomid);
    public abstract void LeaveRoom();
    public abstract Room GetCurrentRoom();
    public abstract void SetRoomReady(string roomid);
    public abstract void SetConfirmToPlay();
    public abstract void ReportLoading(int percentage);
    public abstract void ReportLoadFinished();

    /// <summary>
    /// Runs at each new round: a mask already at zero is removed and every other mask loses one
    /// round, so a shield set to 5 reads 4, 3, 2, 1, 0 over five rounds and disappears on the
    /// sixth. Keys are collected first because a Dictionary cannot be modified while it is being
    /// enumerated.
    /// </summary>
    protected void UpdateProtectMask()
    {
        List<int> removelist = new List<int>(ProtectMask.Count);
        List<int> editlist = new List<int>(ProtectMask.Count);
        foreach (var kv in ProtectMask)
        {
            if (kv.Value == 0)
                removelist.Add(kv.Key);
            else
                editlist.Add(kv.Key);

        }

        foreach (var k in editlist)
        {
            ProtectMask[k] = ProtectMask[k] - 1;
        }

        foreach (int k in removelist)
        {
            ProtectMask.Remove(k);
        }

        Debug.Log("Remove ProtectMask:"+ removelist.Count);
    }

    /// <summary>
    /// Rejects every cell before the board exists, then checks the column range and that the flat
    /// index falls inside RevealMask. The index is computed as a long so that a huge row cannot
    /// wrap around to a small, valid-looking index.
    /// </summary>
    private bool IsCellInBoard(int row, int col)
    {
        if (RevealMask == null || row < 0 || col < 0 || col >= GameGlobal.ColCount)
            return false;

        return (long)row * GameGlobal.ColCount + col < RevealMask.Length;
    }

    /// <summary>
    /// Fisher–Yates shuffle of vs that repeats each swap on idx, keeping every value paired with
    /// its owner. Random.Range with int bounds excludes the upper bound, so t lies between i and
    /// the length minus one. idx must be at least as long as vs.
    /// </summary>
    private void RandomizedArray(int[] vs, int[] idx)
    {
        for (int i = 0; i < vs.Length; i++)
        {
            var t = Random.Range(i, vs.Length);
            var b = vs[i];
            var c = idx[i];
            vs[i] = vs[t];
            vs[t] = b;
            idx[i] = idx[t];
            idx[t] = c;
        }
    }

    /// <summary>
    /// Polled every half second by StartGameCo before the order is announced; this base version
    /// never makes it wait.
    /// </summary>
    protected virtual bool CheckPlayerReady()
    {
        return true;
    }

    /// <summary>
    /// Only the master client runs the game; any other client just stores the flag and returns.
    /// </summary>
    public virtual void StartGame(string roomid, bool asMaster)
    {
        IsMasterClient = asMaster;

        if (!asMaster)
            return;

        StartCoroutine(StartGameCo(roomid, LocalRoom.Capacity, asMaster));
    }

    private IEnumerator StartGameCo(string roomid, int roomsize, bool asMaster)
    {
        Debug.Log("Start main game as master = " + asMaster);
        //master setup default soliders
        int smalllen = SoliderSmall.Length;
        int playercount = roomsize;
        // Each seat gets its own copy of the 16-value template in a block of 16 cells: five
        // soldiers of type 0 and two each of types 1 to 6. With two seats the board has 32 cells,
        // and seat 1 owns cells 16 to 31 until the shuffle.
        AllSoldiers = new int[smalllen * playercount];
        AllSoldierBelong = new int[smalllen * playercount];
        PlayerSoldierCount = new int[playercount];
        RevealMask = new bool[smalllen * playercount];
        //init data
        for (int i = 0; i < playercount; i++)
        {

            for (int s = 0; s < SoliderSmall.Length; s++)
            {
                AllSoldiers[i * smalllen + s] = SoliderSmall[s];
                AllSoldierBelong[i * smalllen + s] = i;
                RevealMask[i * smalllen + s] = false;
            }

            PlayerSoldierCount[i] = smalllen;


        }
    
        if (!asMaster)
        {
            yield break;
        }

        // Shuffles soldier types and owners together, so every cell keeps a valid type-and-owner
        // pair while positions become random.
        RandomizedArray(AllSoldiers, AllSoldierBelong);
        
        string[] order = new string[roomsize];
        var vs = new int[order.Length];

        //choose order
        for (int i = 0; i < vs.Length;i++)
        {
            vs[i] = i;
        }

        // Turns vs into a random permutation of seat numbers; for 3 seats it might become 2, 0, 1.
        for (int i = 0; i < roomsize; i++)
        {
            var r = Random.Range(i, roomsize);
            var a = vs[i];
            vs[i] = vs[r];
            vs[r] = a;
        }

        int j = 0 ;
        // Gives each player a shuffled slot. The number of players must not exceed roomsize, or
        // vs[j] runs past the end of the array.
        foreach(var item in LocalRoom.Players)
        {
            // The j-th player in dictionary enumeration order takes seat vs[j]; with vs = 2, 0, 1
            // the first player sits in seat 2. Seats left without a player stay null.
            order[vs[j++]] = item.Value.SessionID;
        }

        while (!CheckPlayerReady())
            yield return new WaitForSeconds(0.5f);

        //report order
        Debug.Log("OnSetOrder");
        TriggerOnSetOrder(order);

        // Listeners get five seconds between the order and the start; PlayerActOrder is assigned
        // only after OnStartGame fires, and GameProcedure is then started by method name.
        yield return new WaitForSeconds(5f);
        TriggerOnStartGame();
        PlayerActOrder = order;
        StartCoroutine("GameProcedure");
    }

    /// <summary>
    /// Runs for the whole game after a five-second delay, one seat per pass; ActIndex 0 marks a new
    /// round, which decays shields before OnNewRound fires.
    /// </summary>
    protected IEnumerator GameProcedure()
    {
        CountTime = TimeLimitPerUser;
        yield return new WaitForSeconds(5f);
        while (true)
        {
            //new round notifify
            if (ActIndex == 0)
            {
                Debug.Log("OnNewRound");
                UpdateProtectMask();
                TriggerOnNewRound();
            }

            //check winner
            int aliveplayer = 0;
            // Counts seats that still have soldiers; this check runs before every turn, not only
            // after a move.
            foreach(var c in PlayerSoldierCount)
            {
                if (c > 0)
                    aliveplayer++;
            }

            // One player left ends the game, and so does nobody left.
            if (aliveplayer <= 1)
            {
                //find winner
                for(int i=0; i < PlayerSoldierCount.Length; i++)
                {
                    // The first seat that still has soldiers wins; if no seat has any, the loop
                    // breaks and the game ends without a finish event.
                    if (PlayerSoldierCount[i] > 0)
                    {
                        TriggerOnGameFinished(PlayerActOrder[i], true);
                        yield break;
                    }
                }

                break;
                
            }


            //player's move
            if (PlayerSoldierCount[ActIndex] > 0)
            {
                TriggerOnActivePlayer(PlayerActOrder[ActIndex]);
                // Ticks once a second and sends 30, 29 and so on down to 1 with the current action
                // count; the post-decrement leaves CountTime at 0 after the last tick.
                // SkipCurrentPlayer or a completed action ends the wait early.
                while (CountTime > 0 && !PlayerActDone)
                {
                    if (GamePaused)
                    {
                        yield return null;
                        continue;
                    }

                    TriggerOnCountTime(CountTime--, ActIndex, UserActionHistory.Count);
                    yield return new WaitForSeconds(1f);
                }

                CountTime = TimeLimitPerUser;
                PlayerActDone = false;
            }

            //next player
            ActIndex = (ActIndex + 1) % PlayerActOrder.Length;
        }
    }

    protected void TriggerOnDisconnect()
    {
        OnNetworkDisconnect?.Invoke();
    }

    protected void TriggerOnRoomOperationFailed(string message)
    {
        OnRoomOperationFailed?.Invoke(message);
    }

    protected void TriggerOnRoomReady()
    {
        OnRoomReady?.Invoke();
    }

    protected void TriggerOnReadyToPlay(string sessionid)
    {
        OnPlayerConfirm?.Invoke(sessionid);
    }

    protected void TrigerOnJoinRoom(string sessionid)
    {
        OnPlayerJoin?.Invoke(sessionid);
    }

    protected void TriggerOnPlayerLeft(string sessionid)
    {
        OnPlayerLeft?.Invoke(sessionid);
    }

    protected void TriggerOnEnterRoom(string sessionid)
    {
        OnEnterRoom?.Invoke(sessionid);
    }

    /// <summary>
    /// Forwards every progress report, and on the first report of 100 or more records the session
    /// as loaded; later reports for that session skip the Add, so no duplicate key is inserted.
    /// </summary>
    protected virtual void TriggerOnLoadProgress(string sessionid, int percentage)
    {
        OnPlayerLoadProgress?.Invoke(sessionid, percentage);
        if (percentage >= 100 && !PlayerLoadState.ContainsKey(sessionid))
        {
            PlayerLoadState.Add(sessionid, true);
            Debug.Log("maingame loaded:" + sessionid);
        }
    }

    protected virtual void TriggerOnLoadFinished()
    {
        
    }

    protected virtual void TriggerOnSetOrder(string[] order)
    {
        Debug.Log("base.TriggerOnSetOrder");
        OnSetOrder?.Invoke(order);
    }

    protected virtual void TriggerOnStartGame()
    {
        OnStartGame?.Invoke();
    }

    protected virtual void TriggerOnNewRound()
    {
        OnNewRound?.Invoke();
    }

    protected virtual void TriggerOnActivePlayer(string sessionid)
    {
        OnActivePlayer?.Invoke(sessionid);
    }

    protected virtual void TriggerOnCountTime(int time, int playerorder, int act_no)
    {
        OnCountTime?.Invoke(time, playerorder, act_no);
    }

    protected virtual void TriggerOnRevealCharacter(int row, int col, int type, int belongto)
    {
        OnRevealCharacter?.Invoke(row, col, type, belongto);
    }

    protected virtual void TriggerOnMoveCharacter(int srcrow, int srccol, int targetrow, int targetcol)
    {
        OnMoveCharacter?.Invoke(srcrow, srccol, targetrow, targetcol);
    }

    protected virtual void TriggerOnUseProtectMask(int row, int col, int last, int type, int belong)
    {
        OnUseProtectMask?.Invoke(row, col, last, type, belong);
    }

    protected virtual void TriggerOnUseRevealScope(int row, int col, int tooltype, int soldiertype, int belong)
    {
        OnUseRevealScope?.Invoke(row, col, tooltype, soldiertype, belong);
    }

    protected virtual void TriggerOnRetrieveHistory(int index, int type, int[] data)
    {
        OnRetrieveHistory?.Invoke(index, type, data);
    }

    protected virtual void TriggerOnGameFinished(string sessionid, bool win)
    {
        OnGameFinished?.Invoke(sessionid, win);
    }

    public virtual void Reconnect()
    {

    }

    public virtual void Disconnect()
    {

    }

    /// <summary>
    /// Accepted only from the seat whose turn it is and only before it has acted. The move must
    /// join two revealed board cells with an unshielded target, start from a soldier the mover owns
    /// and end on a cell the mover does not own.
    /// </summary>
    public virtual void MoveCharacter(int playerorder, int srcrow, int srccol, int targetrow, int targetcol)
    {
        if (ActIndex != playerorder || PlayerActDone)
        {
            Debug.LogFormat("MoveCharacter ActIndex != playerorder {0}!={1}, PlayerActDone={2}", ActIndex, playerorder, PlayerActDone);
            return;
        }

        if (!IsCellInBoard(srcrow, srccol) || !IsCellInBoard(targetrow, targetcol))
            return;

        int src = srcrow * GameGlobal.ColCount + srccol;
        int target = targetrow * GameGlobal.ColCount + targetcol;

        if (!RevealMask[src] || !RevealMask[target] || (ProtectMask.ContainsKey(target) && ProtectMask[target]>0))
        {
            Debug.LogFormat("MoveCharacter RevealMask({0})={1},ProtectMask={2},{3}",target,RevealMask[target],ProtectMask.ContainsKey(target),ProtectMask.ContainsKey(target) ? ProtectMask[target] : 0);
            return;
        }

        // Empty cells have owner -1, so they pass the second test.
        if (AllSoldierBelong[src] != ActIndex || AllSoldierBelong[src] == AllSoldierBelong[target])
        {
            return;//run out of order
        }

        int srcplayerid = AllSoldierBelong[src];
        int targetplayerid = AllSoldierBelong[target];

        //target is empty
        int diff = AllSoldiers[src] - AllSoldiers[target];
        // The outcome depends on diff, the source type minus the target type: an empty target is
        // simply taken, equal types remove both soldiers, and the source wins when diff is
        // positive but not 6, or exactly -6.
        if (AllSoldiers[target] < 0)
        {
            AllSoldiers[target] = AllSoldiers[src];
            AllSoldiers[src] = -1;
            AllSoldierBelong[target] = AllSoldierBelong[src];
            AllSoldierBelong[src] = -1;
        }//same character type
        else if (diff == 0)
        {
            PlayerSoldierCount[AllSoldierBelong[src]]--;
            PlayerSoldierCount[AllSoldierBelong[target]]--;

            AllSoldiers[target] = -1;
            AllSoldiers[src] = -1;
            AllSoldierBelong[target] = -1;
            AllSoldierBelong[src] = -1;
        }//largger or smaller than 6 
        else if ((diff > 0 && diff != 6) || (diff == -6))
        {
            // With types 0 to 6, type 6 attacking type 0 gives diff 6 and is refused, while type 0
            // attacking type 6 gives -6 and wins; type 3 attacking type 5 gives -2 and is refused.
            PlayerSoldierCount[AllSoldierBelong[target]]--;
            AllSoldiers[target] = AllSoldiers[src];
            AllSoldiers[src] = -1;
            AllSoldierBelong[target] = AllSoldierBelong[src];
            AllSoldierBelong[src] = -1;
        }
        else
        {
            // A refused attack returns before the event, the history entry and PlayerActDone, so
            // the turn is not used up.
            return;
        }

        TriggerOnMoveCharacter(srcrow, srccol, targetrow, targetcol);
        var actionrecord = new ActionRecord(ActionRecord.ActionTypeEnum.Move);
        actionrecord.MoveCharacter(srcrow, srccol, targetrow, targetcol);
        UserActionHistory.Add(actionrecord);


        //check game finish
        if (srcplayerid >= 0 && PlayerSoldierCount[srcplayerid] == 0)
            TriggerOnGameFinished(PlayerActOrder[srcplayerid], false);
        // Each side that lost its last soldier gets a loss event; the winner is declared by
        // GameProcedure on its next pass.
        if (targetplayerid >= 0 && PlayerSoldierCount[targetplayerid] == 0)
            TriggerOnGameFinished(PlayerActOrder[targetplayerid], false);

        //remove protectmask
        if (ProtectMask.ContainsKey(src))
            ProtectMask.Remove(src);

        // The source cell's shield is dropped rather than carried to the target with the soldier;
        // setting PlayerActDone then ends the turn in GameProcedure.
        PlayerActDone = true;
    }

    /// <summary>
    /// Any cell on the board may be revealed, hidden or not. It exposes the cell's type and owner,
    /// both -1 for an emptied cell, logs the action and ends the turn.
    /// </summary>
    public virtual void Reveal(int playerorder, int row, int col)
    {
        if (ActIndex != playerorder || PlayerActDone)
            return;

        if (!IsCellInBoard(row, col))
            return;

        int cellid = row * GameGlobal.ColCount + col;
        RevealMask[cellid] = true;
        TriggerOnRevealCharacter(row, col, AllSoldiers[cellid], AllSoldierBelong[cellid]);
        var actionrecord = new ActionRecord(ActionRecord.ActionTypeEnum.Reveal);
        actionrecord.RevealCharacter(row, col, AllSoldiers[cellid], AllSoldierBelong[cellid]);
        UserActionHistory.Add(actionrecord);
        PlayerActDone = true;
    }

    /// <summary>
    /// The tool is looked up by type in the player's ToolType list, with its count at the same
    /// position in ToolCount. An unknown type, a zero count or a type that is neither shield nor
    /// detector does nothing. Neither tool sets PlayerActDone, so the turn goes on.
    /// </summary>
    public virtual void UseTool(int playerorder, int tooltype, int row, int col)
    {
        if (ActIndex != playerorder || PlayerActDone)
            return;

        var player = LocalRoom.Players[PlayerActOrder[playerorder]];
        int i;
        for (i = 0; i < player.ToolType.Length; i++)
        {
            if (player.ToolType[i] == tooltype)
                break;
        }
        if (i >= player.ToolType.Length || i >= player.ToolCount.Length)
            return;

        if (!IsCellInBoard(row, col))
            return;

        int count = player.ToolCount[i];
        if (count > 0)
        {
            int cellid = GameGlobal.ColCount * row + col;

            //shield
            if (tooltype == GameGlobal.AllToolType[0].Type)
            {
                // A shield needs a revealed cell owned by the current seat and lasts five rounds.
                if (!RevealMask[cellid] || AllSoldierBelong[cellid] != ActIndex)
                    return;//can only use on self

                ProtectMask[cellid] = 5;

                TriggerOnUseProtectMask(row, col, 5, tooltype, ActIndex);
                var actionrecord = new ActionRecord(ActionRecord.ActionTypeEnum.ProtectMask);
                actionrecord.UseProtectMask(row, col, 5, tooltype, ActIndex);
                UserActionHistory.Add(actionrecord);
                player.ToolCount[i] = --count;
            }//detector
            else if (tooltype == GameGlobal.AllToolType[1].Type)
            {
                // The detector reports the hidden type and owner to listeners without setting
                // RevealMask, so the cell still counts as hidden for moves.
                if (RevealMask[cellid])
                    return; //can not reveal on exist character, always use on unrevealed

                TriggerOnUseRevealScope(row, col, tooltype, AllSoldiers[cellid], AllSoldierBelong[cellid]);
                var actionrecord = new ActionRecord(ActionRecord.ActionTypeEnum.RevealScope);
                actionrecord.UseRevealScope(row, col, tooltype, AllSoldiers[cellid], AllSoldierBelong[cellid]);
                UserActionHistory.Add(actionrecord);
                player.ToolCount[i] = --count;
                
            }
        }


    }

    /// <summary>
    /// Replays history from startindex to the end, sending each entry with its 1-based number; with
    /// 5 entries and startindex 3 it sends entries 4 and 5. A startindex at or past the count sends
    /// nothing.
    /// </summary>
    public virtual void RetrieveHistory(int startindex)
    {
        if (startindex >= UserActionHistory.Count)
            return;

        Debug.LogFormat("RetrieveHistory request from {0} to {1}, totalcount={2}", startindex, UserActionHistory.Count-1, UserActionHistory.Count);
        for (int i = startindex; i < UserActionHistory.Count; i++)
        {
            Debug.LogFormat("Send {0}, type={1}", startindex, (int)UserActionHistory[i].ActionType);
            TriggerOnRetrieveHistory(i + 1, (int)UserActionHistory[i].ActionType, UserActionHistory[i].ActionData);
        }
            

    }

    /// <summary>
    /// Zeroing the clock makes the wait loop in GameProcedure exit on its next check, even while
    /// paused, and play moves to the next seat.
    /// </summary>
    public virtual void SkipCurrentPlayer()
    {
        CountTime = 0;
    }

    public virtual void PauseGame(bool pause)
    {
        GamePaused = pause;
    }
}
