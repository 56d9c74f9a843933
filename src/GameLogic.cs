/*
 * Runs one match of a grid board game with hidden pieces in Unity. It subscribes to a
 * RemoteAdapter's events (turn order, start, active player, reveal, move, tools, rounds,
 * countdown, finish, join and leave) and applies each one to GameRoundData and to the grid and
 * character objects in the scene. Taps and drags go the other way and become reveal, move and tool
 * requests sent through the same adapter. Assigning RemoteAdapterInstance starts everything.
 * GameProcedure keeps reporting loading until OnStartGameEvent sets InGame, and then grows the
 * grid. LocalActNo counts the actions applied; after a rejoin, the countdown event compares it
 * with the server's number and, if they differ, fetches the missed actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;

/// <summary>
/// Unity adds a TouchInput if one is missing; Awake reads it and OnEnable subscribes tap and drag
/// handlers to it.
/// </summary>
[RequireComponent(typeof(TouchInput))]
public class GameLogic : MonoBehaviour
{
    /// <summary>
    /// Within this class only InGame is ever assigned, by OnStartGameEvent; GameProcedure waits for
    /// that value before building the grid.
    /// </summary>
    public enum GameState { Begin, PreparePlayer, DecideOrder, RandomReveal, InGame, GameEnd };

    [SerializeField]
    private GameObject GridPref;
    [SerializeField]
    private GameObject UnknowMaskPref;
    [SerializeField]
    private GameObject PlayerItemPref;
    [SerializeField]
    private GameObject RevealScopeSoldierPref;
    /// <summary>
    /// Indexed by the soldier type carried in reveal events, so the array order must match those
    /// type numbers.
    /// </summary>
    [SerializeField]
    private GameObject[] CharacterPref;
    [SerializeField]
    private GameObject FullScreenHintPref;
    [SerializeField]
    private GameObject RevealSmokePref;
    /// <summary>
    /// Sounds[0] is played on every applied reveal.
    /// </summary>
    [SerializeField]
    private AudioClip[] Sounds;

    [SerializeField]
    private Transform PlayerAvatarContainer;
    [SerializeField]
    private Transform RevealScopeSoldierContainer;
    [SerializeField]
    private GameObject PlayerOrderUI;
    [SerializeField]
    private GameTipScript GameTipUI;
    [SerializeField]
    private InventoryScript InventoryUI;
    [SerializeField]
    private SoldierInfoScript SoldierInfoUI;
    [SerializeField]
    private WinOrLoseScript WinLoseUI;
    [SerializeField]
    private GameMenuScript GameMenuUI;
    [SerializeField]
    private GameObject GreenHandUI;                 //新手规则提示
    /// <summary>
    /// Seconds CreateGridCo waits before creating each cell; at 0.5, a 4-row board with 8 columns
    /// would take about 16 seconds to appear.
    /// </summary>
    [SerializeField]
    float SproutIntval=0.5f;                        //单格萌发间隔
    [SerializeField]
    private Transform GridContainer;
    [SerializeField]
    private Transform CharacterContainer;
    [SerializeField]
    private Transform PlayerContainer;
    [SerializeField]
    private GameObject EventSystemInstance;

    private StaticResourcesRefScript SRR;
    /// <summary>
    /// Indexed by turn-order position (0 to Capacity-1); used for avatar name colours, piece
    /// outlines, soldier info and reveal-scope markers.
    /// </summary>
    public Color[] PlayerOrderColor;
    
    private PlayerData LocalPlayer;
    private Dictionary<string, PlayerData> m_Players;
    private RemoteAdapter.Room m_CurrentRoom;
    /// <summary>
    /// Filled once by OnSetOrderEvent and never replaced; avatar children and PlayerLogic
    /// components are created in this same order, so one index addresses all three.
    /// </summary>
    private string[] PlayerOrder;           //出牌顺序
    private int LocalPlayerOrder;
    /// <summary>
    /// Set by OnActivePlayerEvent; OnPlayerJoinEvent reads it to name whose turn it is after a
    /// rejoin.
    /// </summary>
    private int CurrentPlayerOrder;         //当前岀牌玩家
    /// <summary>
    /// Overwritten on every countdown tick from the turn order, and also by EnableUserControl;
    /// every input method checks it before sending a request.
    /// </summary>
    private bool PlayerIsActive;            //是否是当前玩家
    private bool PlayerWin;                 //当前玩家是否获胜
    private bool IsMasterClient;

    private bool GreenHand;                 //是否新手规则提示
    /// <summary>
    /// Each applied move, reveal, protect-mask and reveal-scope handler increments it; a reveal of
    /// an already exposed cell returns early and does not.
    /// </summary>
    private int LocalActNo;                 //本地动作序号，在HFG，此序号为每个回合每个动作的唯一序列号，服务器端复制缓存此序号。
    /// <summary>
    /// Set when the local player rejoins; cleared after a single history request so only one resync
    /// is triggered per rejoin.
    /// </summary>
    private bool ShoudCheckSync;
    /// <summary>
    /// The last act_no received from a countdown tick; OnRetrieveHistoryEvent compares LocalActNo
    /// with it to know when replay has caught up.
    /// </summary>
    private int RemoteActNo;

    /// <summary>
    /// Flat cell indices (row * ColCount + col) that carry a reveal-scope marker; emptied at each
    /// new round.
    /// </summary>
    private readonly List<int> UnderRevealScope = new List<int>(4);
    private readonly Dictionary<string, bool> GreenHandShowed = new Dictionary<string, bool>();

    ///////////////////////////////////////////////////////////////////////////////////////////////////
    /// 对于HFG, 游戏内容数据存储在GameData对象中，视图对象包括：
    ///////////////////////////////////////////////////////////////////////////////////////////////////
    /// GridContainer
    /// CharacterContainer
    /// PlayerContainer
    /// GameData
    /// 
    public  event OnUpdateTime  UpdateTimeHandler;
    /// <summary>
    /// Raised with the remaining time on each countdown tick.
    /// </summary>
    public delegate void OnUpdateTime(int time);
    public event OnUseToolResult UseToolResultHandler;
    /// <summary>
    /// Raised with the tool type and true after a tool use has been applied and the local count
    /// reduced.
    /// </summary>
    public delegate void OnUseToolResult(int type,bool success);

    private TouchInput InputManager;
    private RemoteAdapter m_RemoteAdapter;
    private GridLogic m_CurrentSelectedGrid;     //当前被选中的对象
    /// <summary>
    /// The cell the finger is currently dragged over, kept separate from the selected source cell
    /// so that its highlight can be reset.
    /// </summary>
    private GridLogic m_CurrentDragGrid;      //当前拖放区对象
    private AudioSource m_AudioSource;

    //////////////////////////////////////////////
    /// 单例模式，要求整个游戏只能有一个LogicObject对象
    private static GameLogic GLInstance;
    private GameState CurrentState;
    
    /// <summary>
    /// GameData is get-only, so it can be assigned only here; it therefore exists before Awake or
    /// any adapter event.
    /// </summary>
    public GameLogic()
    {
        GameData = new GameRoundData();
    }
    public RemoteAdapter.Room CurrentRoom { get { return m_CurrentRoom; } set { m_CurrentRoom = value;} }
    public GameRoundData GameData { get; }
    /// <summary>
    /// The first assignment does all the setup, and any later assignment is ignored, so handlers
    /// are never subscribed twice. The networked branch reads LocalPlayer, which Start sets, so
    /// Start must already have run.
    /// </summary>
    public RemoteAdapter RemoteAdapterInstance
    {
        get { return m_RemoteAdapter;}
        set
        {
            if (m_RemoteAdapter != null) return;
            m_RemoteAdapter = value;
            CurrentRoom = value.GetCurrentRoom();
            m_Players = CurrentRoom.Players;
            m_RemoteAdapter.OnSetOrder += OnSetOrderEvent;
            m_RemoteAdapter.OnStartGame += OnStartGameEvent;
            m_RemoteAdapter.OnActivePlayer += OnActivePlayerEvent;
            m_RemoteAdapter.OnRevealCharacter += OnRevealCharacterEvent;
            m_RemoteAdapter.OnMoveCharacter += OnMoveCharacter;
            m_RemoteAdapter.OnUseProtectMask += OnUseProtectMaskEvent;
            m_RemoteAdapter.OnUseRevealScope += OnUseRevealScopeEvent;
            m_RemoteAdapter.OnNewRound += OnNewRoundEvent;
            m_RemoteAdapter.OnCountTime += OnCountTimeEvent;
            m_RemoteAdapter.OnGameFinished += OnGameFinishedEvent;
            m_RemoteAdapter.OnPlayerLeft += OnPlayerLeftEvent;
            m_RemoteAdapter.OnPlayerJoin += OnPlayerJoinEvent;
            // Entering the room is handled the same way as a join, so a local rejoin also sets
            // ShoudCheckSync.
            m_RemoteAdapter.OnEnterRoom += OnPlayerJoinEvent;
            m_RemoteAdapter.OnRoomOperationFailed += OnRoomOperationFailedEvent;
            m_RemoteAdapter.OnNetworkDisconnect += OnNetworkDisconnectEvent;
            m_RemoteAdapter.OnRetrieveHistory += OnRetrieveHistoryEvent;
            // With AI, LocalPlay handles ads, the tutorial and the AI controllers first. Online,
            // the team owner becomes master client; GameProcedure starts before StartGame so that
            // loading reports are already being sent.
            if (GameGlobal.PlayWithAI)
                StartCoroutine(LocalPlay());
            else
            {
                IsMasterClient = LocalPlayer.SessionID == CurrentRoom.TeamOwner;
                StartCoroutine("GameProcedure");
                m_RemoteAdapter.StartGame(CurrentRoom.RoomID, IsMasterClient);
            }
        }
    }
    private void Awake()
    {
        InputManager = GetComponent<TouchInput>();
        m_AudioSource = GetComponent<AudioSource>();
    }
    /// <summary>
    /// Returns on the first step, so this coroutine runs as an ordinary Start.
    /// </summary>
    private IEnumerator Start()
    {
        SRR = GameObject.Find("StaticResources").GetComponent<StaticResourcesRefScript>();
        LocalPlayer = GameGlobal.LocalPlayer;
        EventSystemInstance.SetActive(true);
        // The tutorial's skip button stores SkipGreenHand=1 so LocalPlay hides the tutorial in
        // later games, and it clears GreenHand, which releases LocalPlay's WaitUntil.
        GreenHandUI.transform.GetChild(0).GetChild(3).GetComponent<Button>().onClick.AddListener(() => { PlayerPrefs.SetInt("SkipGreenHand", 1); GreenHand = false; GreenHandUI.SetActive(false); });
        // Input stays inert until OnActivePlayerEvent or a countdown tick marks the local player
        // as active.
        EnableUserControl(false);
        GameMenuUI.OnQuit += OnQuitEvent;
        yield break;
    }

    ///<summary>
    ///收到补齐动作的回调
    ///</summary>
    private void OnRetrieveHistoryEvent(int index, int type, int[] data)
    {
        if (index <= LocalActNo) return;
        Debug.Log("Receive Lost Action index = " + index.ToString() + " type=" + type.ToString());
        // The data layouts are: move = source row, source col, target row, target col; reveal =
        // row, col, type, owner; protect mask = row, col, duration, tool type, owner; reveal scope
        // = row, col, tool type, soldier type, owner.
        switch ((RemoteAdapter.ActionRecord.ActionTypeEnum)type)
        {
            case RemoteAdapter.ActionRecord.ActionTypeEnum.Move:
                OnMoveCharacter(data[0], data[1], data[2], data[3]);
                break;
            case RemoteAdapter.ActionRecord.ActionTypeEnum.Reveal:
                OnRevealCharacterEvent(data[0], data[1], data[2], data[3]);
                break;
            case RemoteAdapter.ActionRecord.ActionTypeEnum.ProtectMask:
                OnUseProtectMaskEvent(data[0], data[1], data[2], data[3], data[4]);
                break;
            case RemoteAdapter.ActionRecord.ActionTypeEnum.RevealScope:
                OnUseRevealScopeEvent(data[0], data[1], data[2], data[3], data[4]);
                break;
        }
        if (LocalActNo == RemoteActNo)
        {
            m_RemoteAdapter.OnRevealCharacter += OnRevealCharacterEvent;
            m_RemoteAdapter.OnMoveCharacter += OnMoveCharacter;
            m_RemoteAdapter.OnUseProtectMask += OnUseProtectMaskEvent;
            m_RemoteAdapter.OnUseRevealScope += OnUseRevealScopeEvent;
        }
    }
    private void OnNetworkDisconnectEvent()
    {
        // Confirm asks the adapter to reconnect; cancel disconnects and returns to the main
        // screen.
        PopupMessageWithAction("网络中断，是否重试连接？", () => { m_RemoteAdapter.Reconnect();}, () => { m_RemoteAdapter.Disconnect(); OnQuitEvent();});
    }
    /// <summary>
    /// Shows one full-screen dialog at a time. If the Canvas's last child is an earlier dialog, it
    /// is destroyed first. The new dialog is put last so it draws on top, and whichever button is
    /// pressed runs its action and then destroys the dialog.
    /// </summary>
    private void PopupMessageWithAction(string message,Action confirmAction,Action cancelAction)
    {
        var canvas = GameObject.Find("Canvas");
        if (canvas == null) return;
        var lastdialog = canvas.transform.GetChild(canvas.transform.childCount - 1).GetComponent<FullScreenDialogScript>();
        if (lastdialog != null) Destroy(lastdialog.gameObject);
        GameObject hint = GameObject.Instantiate(FullScreenHintPref, canvas.transform);
        hint.transform.SetAsLastSibling();
        FullScreenDialogScript hintscript = hint.GetComponent<FullScreenDialogScript>();
        hintscript.ShowMessage(message);
        hintscript.OnButtonClick += (confirm) => {
            if (confirm)
            {
                confirmAction?.Invoke();
            }
            else
            {
                cancelAction?.Invoke();
            }
            Destroy(hint);
        };
    }
    /// <summary>
    /// 处理远程操作
    /// </summary>
    private void OnRoomOperationFailedEvent(string msg)
    {
        // Both buttons lead to the same exit, so the dialog only lets the player acknowledge the
        // message.
        PopupMessageWithAction("远程游戏已无法恢复，即将返回主界面。", () => { m_RemoteAdapter.Disconnect(); OnQuitEvent();}, () => { m_RemoteAdapter.Disconnect(); OnQuitEvent(); });
    }
    /// <summary>
    /// A leave by the local player shows a reconnect tip; a leave by anyone else marks that avatar
    /// as broken. Either way, the master client pauses the game.
    /// </summary>
    private void OnPlayerLeftEvent(string sessionid)
    {
        if (sessionid==LocalPlayer.SessionID)
        {
            ShowTips("网络出现错误，正在尝试重连。",30);
        }
        else
        {
            UpdatePlayerNetStatus(false, sessionid);
        }
        if (IsMasterClient)
        {
            m_RemoteAdapter.PauseGame(true);
        }
    }
    /// <summary>
    /// A local rejoin sets ShoudCheckSync so the next countdown tick can compare action numbers.
    /// The master client resumes only once the room is full again.
    /// </summary>
    private void OnPlayerJoinEvent(string sessionid)
    {
        if (sessionid == LocalPlayer.SessionID)
        {
            ShoudCheckSync = true;
            if (PlayerIsActive)
                ShowTips("到您的回合了", 30);
            else
                ShowTips(string.Format("{0} 的回合", CurrentRoom.Players[PlayerOrder[CurrentPlayerOrder]].PlayerName), 30);
        }
        else
        {
            UpdatePlayerNetStatus(true, sessionid);
        }
        if (IsMasterClient&&CurrentRoom.Players.Count==CurrentRoom.Capacity)
        {
            m_RemoteAdapter.PauseGame(false);
        }
    }
    /// <summary>
    /// Looks up the turn-order index of the session, which is also the index of its avatar because
    /// OnStartGameEvent adds avatars in PlayerOrder order; it then shows a join or leave tip and
    /// toggles that avatar's BreakLine.
    /// </summary>
    private void UpdatePlayerNetStatus(bool joined,string sessionid)
    {
        int index = 0;
        for (; index < PlayerOrder.Length; index++)
        {
            if (sessionid == PlayerOrder[index]) break;
        }
        var player = m_Players[sessionid];
        ShowTips(string.Format("玩家 {0} {1}", player.PlayerName, joined ? "加入了棋局" : "离开了棋局 游戏暂停"), 30);
        PlayerAvatarContainer.GetChild(index).Find("Frame/BreakLine").gameObject.SetActive(!joined);
    }
    private void OnDestroy()
    {
        // The adapter stays null if the scene is destroyed before one was assigned, and then there
        // is nothing to unsubscribe.
        if (m_RemoteAdapter == null) return;
        m_RemoteAdapter.OnSetOrder -= OnSetOrderEvent;
        m_RemoteAdapter.OnStartGame -= OnStartGameEvent;
        m_RemoteAdapter.OnActivePlayer -= OnActivePlayerEvent;
        m_RemoteAdapter.OnRevealCharacter -= OnRevealCharacterEvent;
        m_RemoteAdapter.OnMoveCharacter -= OnMoveCharacter;
        m_RemoteAdapter.OnUseProtectMask -= OnUseProtectMaskEvent;
        m_RemoteAdapter.OnUseRevealScope -= OnUseRevealScopeEvent;
        m_RemoteAdapter.OnNewRound -= OnNewRoundEvent;
        m_RemoteAdapter.OnCountTime -= OnCountTimeEvent;
        m_RemoteAdapter.OnGameFinished -= OnGameFinishedEvent;
        m_RemoteAdapter.OnPlayerLeft -= OnPlayerLeftEvent;
        m_RemoteAdapter.OnPlayerJoin -= OnPlayerJoinEvent;
        m_RemoteAdapter.OnEnterRoom -= OnPlayerJoinEvent;
        m_RemoteAdapter.OnRoomOperationFailed -= OnRoomOperationFailedEvent;
        m_RemoteAdapter.OnNetworkDisconnect -= OnNetworkDisconnectEvent;
        m_RemoteAdapter.OnRetrieveHistory -= OnRetrieveHistoryEvent;
    }
    //退出当前界面，回到主界面
    private void OnQuitEvent()
    {
        // Disconnects and destroys the adapter before leaving, so the handlers removed in
        // OnDestroy are unhooked from an adapter that is about to go away.
        m_RemoteAdapter.Disconnect();
        Destroy(m_RemoteAdapter.gameObject);
        if (Configuration.Config.EnableAD && Configuration.Config.IntersitialADReady)
        {
            // The scene change is hooked to both the closed and the failed-to-show callbacks, so
            // quitting goes ahead even when the ad cannot be displayed.
            Configuration.Config.InterstitialAD.OnAdClosed += (object e, EventArgs a) => { ShowADandLoadScene(); };
            Configuration.Config.InterstitialAD.OnAdFailedToShow += (object w, AdErrorEventArgs a) => { ShowADandLoadScene(); };
            Configuration.Config.ShowInterstitialAd();
        }
        else
            ShowADandLoadScene();
    }

    private void ShowADandLoadScene()
    {
        // Loads Startup on top of the current scene; only after that load completes is MainGame
        // unloaded and Startup made active, so there is always a scene loaded.
        SceneManager.LoadSceneAsync("Startup", LoadSceneMode.Additive).completed += (AsyncOperation s) =>
        {
                SceneManager.UnloadSceneAsync("MainGame");
                SceneManager.SetActiveScene(SceneManager.GetSceneByName("Startup"));
        };        
    }

    /// <summary>
    /// The AI match start: wait 1 s, then up to 5 s for an interstitial to be ready (no wait if ads
    /// are off), and show it if it is ready. It then shows the tutorial unless it was skipped,
    /// creates one AIController per non-local player, waits for the tutorial to close, and starts
    /// the game as master.
    /// </summary>
    private IEnumerator LocalPlay()
    {
        yield return new WaitForSeconds(1.0f);
        var t = Time.time;
        while(Time.time-t<5)
        {
            if (!Configuration.Config.EnableAD || Configuration.Config.IntersitialADReady)
                break;
            yield return null;
        }
        if (Configuration.Config.EnableAD && Configuration.Config.IntersitialADReady)
        {
            Configuration.Config.ShowInterstitialAd();
        }
        GreenHand = PlayerPrefs.GetInt("SkipGreenHand", 0) == 0;
        if (GreenHand) GreenHandUI.SetActive(true);
        foreach(var player in m_Players)
        {
            if (player.Value == LocalPlayer)  continue;
            // Each AI controller gets its own GameObject named after its session id and shares
            // this adapter.
            var controller = new GameObject(player.Value.SessionID).AddComponent<AIController>();
            controller.SID = player.Value.SessionID;
            controller.remoteAdapter = m_RemoteAdapter;
            controller.StartGame(CurrentRoom.Capacity);
        }
        yield return null;
        // GreenHand turns false only through the skip button wired in Start, so the match waits
        // here until the player dismisses the tutorial.
        yield return new WaitUntil(()=> { return !GreenHand; });
        StartCoroutine("GameProcedure");
        m_RemoteAdapter.StartGame(CurrentRoom.RoomID, true);
    }
    private void OnEnable()
    { 
        InputManager.TapHandler += OnTap;
        InputManager.DragHandler += OnDrag;
        InputManager.DragStartHandler += OnDragStart;
        InputManager.DragReleaseHandler += OnDragRelease;
    }
    /// <summary>
    /// Only the local player's result is kept; the win/lose panel appears 2 s later through Invoke.
    /// </summary>
    private void OnGameFinishedEvent(string sessionid,bool win)
    {
        if (sessionid==LocalPlayer.SessionID)
        {
            PlayerWin = win;
            Invoke("GameFinishedHandler", 2.0f);
        }
    }
    private void GameFinishedHandler()
    {
        WinLoseUI.gameObject.SetActive(true);
        WinLoseUI.SetWin(PlayerWin);
        // Pressing OK on the result panel runs the same exit path as the menu's quit.
        WinLoseUI.OnClickOK += OnQuitEvent;
    }
    /// <summary>
    /// Each tick forwards the time, sets PlayerIsActive from whose order is running, and, once
    /// after a rejoin, checks sync. For example, with LocalActNo=5 and act_no=8, the four action
    /// handlers are unhooked, so live actions cannot interleave with replayed ones, and history is
    /// requested from 5.
    /// </summary>
    private void OnCountTimeEvent(int time,int playerorder,int act_no)
    {
        UpdateTimeHandler?.Invoke(time);
        if (playerorder == LocalPlayerOrder)
            PlayerIsActive = true;
        else
        {
            PlayerIsActive = false;
        }
        if (ShoudCheckSync && act_no != LocalActNo)
        {
            m_RemoteAdapter.OnRevealCharacter -= OnRevealCharacterEvent;
            m_RemoteAdapter.OnMoveCharacter -= OnMoveCharacter;
            m_RemoteAdapter.OnUseProtectMask -= OnUseProtectMaskEvent;
            m_RemoteAdapter.OnUseRevealScope -= OnUseRevealScopeEvent;
            m_RemoteAdapter.RetrieveHistory(LocalActNo);
            Debug.LogFormat("同步失调，正在请求同步 LocalActNo={0},RemoteNo={1}",LocalActNo,act_no);
            ShoudCheckSync = false;
        }
        // Stored even when no resync is pending, so a replay in progress always compares against
        // the latest server number.
        RemoteActNo = act_no;
    }
    /// <summary>
    /// 趟结束，恢复对象初始状态,
    /// </summary>
    private void OnNewRoundEvent()
    {
        // GameData.UpdateProtectMask yields the flat indices whose mask must be removed; with
        // ColCount 8, index 19 becomes row 2, column 3.
        foreach(int index in GameData.UpdateProtectMask())
        {
            int r = index / GameGlobal.ColCount;
            int c = index % GameGlobal.ColCount;
            GridContainer.transform.GetChild(r).GetChild(c).GetComponent<GridLogic>().EnableProtectMask(false);
        }    
        for (int i = RevealScopeSoldierContainer.childCount -1; i >= 0 ; i--)
        {
            Destroy(RevealScopeSoldierContainer.GetChild(i).gameObject);
        }
        // Markers and their indices are both cleared, so scopes last only one round.
        if (UnderRevealScope.Count > 0) UnderRevealScope.Clear();
    }
    private void OnUseRevealScopeEvent(int row,int col,int tooltype,int soldiertype,int belong)
    {
        // Counted before the active check, so every client's action number advances even though
        // only the active player's client draws the marker.
        LocalActNo++;
        if (!PlayerIsActive) return;
        var gridlogic = GridContainer.transform.GetChild(row).GetChild(col).GetComponent<GridLogic>();
        //使用目标显示工具，在对象上添加遮罩
        var soldier = GameObject.Instantiate(RevealScopeSoldierPref, RevealScopeSoldierContainer);
        // The name "row_col" lets OnRevealCharacterEvent find and remove this marker when the cell
        // is revealed.
        soldier.name = row.ToString() + "_" + col.ToString();
        soldier.transform.position = gridlogic.transform.position+new Vector3(0,0.7f,0);
        UnderRevealScope.Add(row * GameGlobal.ColCount + col);
        // Sorting order row*10+2 keeps the marker above that row's unknown mask (row*10+1) and
        // below reveal smoke (row*10+3); row 3 gives 32.
        soldier.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = row * 10 + 2;
        soldier.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = SRR.AvatarSprites[soldiertype];
        soldier.transform.GetChild(1).GetComponent<SpriteRenderer>().sortingOrder = row * 10 + 2;
        soldier.transform.GetChild(1).GetComponent<SpriteRenderer>().color = PlayerOrderColor[belong];     //设置玩家对应的颜色
        //修改可用数量-1
        LocalPlayer.ToolCount[GetToolIndex(ref LocalPlayer, tooltype)]--;
        UseToolResultHandler?.Invoke(tooltype,true);
    }
    /// <summary>
    /// Linear search for the slot holding this tool type; if no slot matches, the result is
    /// ToolType.Length.
    /// </summary>
    private int GetToolIndex(ref PlayerData player,int type)
    {
        int i = 0;
        for (i = 0; i < player.ToolType.Length; i++)
        {
            if (player.ToolType[i] == type) break;
        }
        return i;
    }
    /// <summary>
    /// The mask and its duration are stored in GameData and shown on every client. belong is a
    /// turn-order index, so only the owner's client reduces its tool count.
    /// </summary>
    private void OnUseProtectMaskEvent(int row,int col,int last,int type,int belong)
    {
        GameData.SetProtectMask(row, col, last);
        if (PlayerOrder[belong] == LocalPlayer.SessionID)
        {
            LocalPlayer.ToolCount[GetToolIndex(ref LocalPlayer, type)]--;
            UseToolResultHandler?.Invoke(type,true);
        }
        GridContainer.transform.GetChild(row).GetChild(col).GetComponent<GridLogic>().EnableProtectMask(true);
        LocalActNo++;
    }
    /// <summary>
    /// 执行角色对象move操作
    /// </summary>
    /// <param name="srcrow"></param>
    /// <param name="srccol"></param>
    /// <param name="targetrow"></param>
    /// <param name="targetcol"></param>
    private void OnMoveCharacter(int srcrow,int srccol,int targetrow,int targetcol)
    {
        Debug.LogFormat("OnMoveCharacter:sr={0},sc={1},tr={2},tc={3}", srcrow, srccol, targetrow, targetcol);
        var source = GridContainer.transform.GetChild(srcrow).GetChild(srccol).GetComponent<GridLogic>();
        var target = GridContainer.transform.GetChild(targetrow).GetChild(targetcol).GetComponent<GridLogic>();
        var sourceobj = source.GetCharacter();
        var targetobj = target.GetCharacter();
        int result= GameData.MoveCharacter(srcrow, srccol, targetrow, targetcol);
        if (result == 0)
        {
            target.AssignCharacter(sourceobj);
            source.SetCharacter(null);
        }
        else if (result == 1) 
        {
            source.SetCharacter(null);
            target.SetCharacter(null);
            Destroy(sourceobj);
            Destroy(targetobj);
        }
        else{
            target.AssignCharacter(sourceobj);
            source.SetCharacter(null);
            Destroy(targetobj);
        }
        source.EnableProtectMask(false);
        LocalActNo++;
    }
    /// <summary>
    /// Shows whose turn it is and enables input only for the local player's turn. It then
    /// highlights the PlayerLogic at the same turn-order index, which lines up because
    /// OnStartGameEvent adds one component per player in PlayerOrder order.
    /// </summary>
    private void OnActivePlayerEvent(string sessionid)
    {
        if (sessionid == LocalPlayer.SessionID)
        {
            ShowTips("到您的回合了", 30);
            EnableUserControl(true);
        }
        else
        {
            ShowTips(string.Format("{0} 的回合", CurrentRoom.Players[sessionid].PlayerName),30);
            EnableUserControl(false);
        }
        int index = 0;
        for (; index < PlayerOrder.Length; index++)
        {
            if (PlayerOrder[index] == sessionid) break;
        }
        PlayerLogic[] pls = PlayerContainer.GetComponents<PlayerLogic>();
        for (int i = 0; i < pls.Length; i++)
        {
            pls[i].EnableHighlight(i == index);
        }
        CurrentPlayerOrder = index;
    }
    /// <summary>
    /// Only the first order is accepted. The loop reads Capacity entries, so the array must hold at
    /// least that many session ids, each present in Players; it also records the local player's
    /// position.
    /// </summary>
    private void OnSetOrderEvent(string[] sessionid)
    {
        if (PlayerOrder != null) return;
        PlayerOrder = sessionid;
        var script = PlayerOrderUI.GetComponent<PlayerOrderScript>();
        for (int i = 0; i < CurrentRoom.Capacity; i++)
        {
            script.AddByOrder(CurrentRoom.Players[sessionid[i]]);
            if (sessionid[i] == LocalPlayer.SessionID)
            {
                LocalPlayerOrder = i;
            }
        }
        PlayerOrderUI.SetActive(true);
    }
    /// <summary>
    /// A reveal of an already exposed cell is ignored, and LocalActNo is not advanced for it.
    /// Otherwise this creates the piece with its owner's outline colour, exposes the cell, plays
    /// smoke and sound, and records the piece in GameData.
    /// </summary>
    private void OnRevealCharacterEvent(int row,int col,int type,int belongto)
    {
        var gridlogic = GridContainer.transform.GetChild(row).GetChild(col).GetComponent<GridLogic>();
        if (gridlogic.Exposed)
        {
            Debug.LogFormat("row={0},col={1} is exposed, got second call", row, col);
            return;
        }
        var soldierobj = GameObject.Instantiate(CharacterPref[type]);
        soldierobj.transform.SetParent(CharacterContainer);
        soldierobj.GetComponent<SpriteRenderer>().material.SetColor("_OutlineColor", PlayerOrderColor[belongto]);
        gridlogic.AssignCharacter(soldierobj);
        gridlogic.ExposeContent();
        var revealSmoke = GameObject.Instantiate(RevealSmokePref);
        revealSmoke.GetComponent<SpriteRenderer>().sortingOrder = row * 10 + 3;
        revealSmoke.transform.position = gridlogic.GetCharacter().transform.position;
        GameData.RevealCharacter(row, col, type,belongto);
        m_AudioSource.clip = Sounds[0];
        m_AudioSource.Play();
        //地图有变化，如果当前状态下已有对象，需要检测一下
        int index = row * GameGlobal.ColCount + col;
        foreach(var item in UnderRevealScope)
        {
            if(item==index)
            {
                Transform node = RevealScopeSoldierContainer.Find(row.ToString() + "_" + col.ToString());
                if (node == null) break;
                Destroy(node.gameObject);
                break;
            }
        }
        LocalActNo++;    
    }
    /// <summary>
    /// Needs PlayerOrder from OnSetOrderEvent. It sizes the avatar bar (900 for two players, 1185
    /// otherwise) and adds one PlayerLogic and one avatar per player in turn order. Setting InGame
    /// releases GameProcedure's loading loop so the grid starts growing.
    /// </summary>
    private void OnStartGameEvent()
    {
        PlayerAvatarContainer.parent.gameObject.SetActive(true);
        var rect = PlayerAvatarContainer.GetComponent<RectTransform>();
        var size = rect.sizeDelta;
        size.x = CurrentRoom.Capacity == 2 ? 900 : 1185;
        rect.sizeDelta = size;
        for (int i = 0; i < CurrentRoom.Capacity; i++)
        {
            PlayerData p = m_Players[PlayerOrder[i]];
            PlayerLogic pl = PlayerContainer.gameObject.AddComponent<PlayerLogic>();    //为每个玩家添加逻辑处理对象
            var playeritem = GameObject.Instantiate(PlayerItemPref);
            playeritem.transform.Find("PlayerName").GetComponent<Image>().color = PlayerOrderColor[i];
            playeritem.name = p.SessionID;
            playeritem.transform.SetParent(PlayerAvatarContainer);
            playeritem.transform.localScale = new Vector3(1, 1, 1);
            pl.Bind(playeritem, p);
        }
        PlayerOrderUI.SetActive(false);
        SetGameState(GameState.InGame);
        //同时有4个玩家的情况需要显示更大范围，并允许调整视角
        Camera.main.GetComponent<AutoCamera>().FocusDistance = CurrentRoom.Capacity == 2 ? 6 : 8.4f;
        Camera.main.GetComponent<AutoCamera>().EnableZooming = true;
    }
    private void OnDisable()
    {
        InputManager.TapHandler -= OnTap;
        InputManager.DragHandler -= OnDrag;
        InputManager.DragStartHandler -= OnDragStart;
        InputManager.DragReleaseHandler -= OnDragRelease;
        GameMenuUI.OnQuit -= OnQuitEvent;
    }

    private void Update()
    {
    }
    //按游戏进度创建方格，并安排角色数据
    private IEnumerator GameProcedure()
    {
        // Reports loading as complete once a second until OnStartGameEvent switches the state to
        // InGame.
        while (CurrentState != GameState.InGame)
        {
            m_RemoteAdapter.ReportLoading(100);          //Report Loading Completed To Server
            yield return new WaitForSeconds(1.0f);
        }
        yield return CreateGridCo();
        InventoryUI.gameObject.SetActive(true);
        GameMenuUI.gameObject.SetActive(true);
        yield return null;
        // Runs one frame after the inventory object is activated.
        InventoryUI.SetValue();      //创建ToolUI 
    }
    /// <summary>
    /// The GameData cell index is col + row * ColCount, the same flat layout used elsewhere. Info
    /// is shown only for an exposed piece; a hidden or empty cell hides the panel.
    /// </summary>
    private void ShowSoldierInfo(int row,int col)
    {
        var soldier = GameData.GetAllGrids()[col + row * GameGlobal.ColCount].soldier;
        if (soldier != null && soldier.Exposed)
        {
            SoldierInfoUI.gameObject.SetActive(true);
            SoldierInfoUI.SetVal(PlayerOrderColor[soldier.Belong], soldier.SoldierType);
        }
        else
        {
            SoldierInfoUI.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// 处理单击事件
    /// </summary>
    /// <param name="mousepos"></param>
    private void OnTap(Vector3 mousepos)
    {
        GameObject hitObject = GetColliderOnPoint(mousepos);
        if (hitObject)
        {
            GridLogic grid = hitObject.GetComponent<GridLogic>();
            if (m_CurrentSelectedGrid != null)
            {
                if (grid == m_CurrentSelectedGrid)
                    if (!grid.Exposed && PlayerIsActive)
                    {
                        m_RemoteAdapter.Reveal(LocalPlayerOrder,grid.Row, grid.Col);
                    }
                    else
                    {
                        ShowSoldierInfo(grid.Row, grid.Col);//显示当前对象对应角色信息
                    }
                else
                {//选中显示状态
                    m_CurrentSelectedGrid.SetState(GridLogic.GridState.Normal);
                    grid.SetState(GridLogic.GridState.Selected);
                    m_CurrentSelectedGrid = grid;
                    ShowSoldierInfo(grid.Row, grid.Col);
                }
            }
            else
            {
                grid.SetState(GridLogic.GridState.Selected);
                m_CurrentSelectedGrid = grid;
                ShowSoldierInfo(grid.Row, grid.Col);
            }
        }
        else
        {//不在Tag对象上,清除显示效果
            if (m_CurrentSelectedGrid != null)//是否前一次单击格子
            {
                SoldierInfoUI.gameObject.SetActive(false);
                m_CurrentSelectedGrid.SetState(GridLogic.GridState.Normal);
                m_CurrentSelectedGrid = null;
            }
        }
    }
    /// <summary>
    /// A drag always starts from the cell under the finger, which replaces any earlier selection.
    /// </summary>
    private void OnDragStart(Vector3 mousepos)
    {
        var hitObject = GetColliderOnPoint(mousepos);
        if (hitObject)
        {
            GridLogic grid = hitObject.GetComponent<GridLogic>();//开始拖放
            if (m_CurrentSelectedGrid != null && m_CurrentSelectedGrid != grid)
            {
                m_CurrentSelectedGrid.SetState(GridLogic.GridState.Normal);
            }
            m_CurrentSelectedGrid = grid;
            m_CurrentSelectedGrid.SetState(GridLogic.GridState.Selected);
        }
    }
    /// <summary>
    /// Tracks one hover target other than the source and marks it with the Disable state. Moving
    /// back onto the source, or off every collider, resets and forgets that target.
    /// </summary>
    private void OnDrag(Vector3 mousepos)
    {
        if (m_CurrentSelectedGrid != null)
        {
            GameObject hitObject = GetColliderOnPoint(mousepos);
            if (hitObject)
            {
                GridLogic grid = hitObject.GetComponent<GridLogic>();
                if (grid == m_CurrentSelectedGrid)
                {
                    if (m_CurrentDragGrid != null)
                    {
                        m_CurrentDragGrid.SetState(GridLogic.GridState.Normal);
                        m_CurrentDragGrid = null;
                    }
                }
                else
                {
                    if (m_CurrentDragGrid != grid)
                    {
                        if (m_CurrentDragGrid != null)
                        {
                            m_CurrentDragGrid.SetState(GridLogic.GridState.Normal);
                        }
                        m_CurrentDragGrid = grid;
                        m_CurrentDragGrid.SetState(GridLogic.GridState.Disable);
                    }
                }
            }
            else
            {
                if (m_CurrentDragGrid != null)
                {
                    m_CurrentDragGrid.SetState(GridLogic.GridState.Normal);
                    m_CurrentDragGrid = null;
                }
            }
        }
    }
    /// <summary>
    /// A move is requested only on the local turn and only to one of the eight neighbours. From
    /// (2,3), the cell (3,4) gives rd=1, cd=1 and is sent; (2,5) gives cd=2 and is dropped. The
    /// hover highlight is reset either way.
    /// </summary>
    private void OnDragRelease(Vector3 mousepos)
    {
        if (m_CurrentDragGrid != null)
        {
            int rd = m_CurrentDragGrid.Row - m_CurrentSelectedGrid.Row;
            int cd = m_CurrentDragGrid.Col - m_CurrentSelectedGrid.Col;
            if (PlayerIsActive && Mathf.Abs(rd) <= 1 && Mathf.Abs(cd) <= 1)
            {
                m_RemoteAdapter.MoveCharacter(LocalPlayerOrder,m_CurrentSelectedGrid.Row, m_CurrentSelectedGrid.Col,
                    m_CurrentDragGrid.Row, m_CurrentDragGrid.Col);
            }
            m_CurrentDragGrid.SetState(GridLogic.GridState.Normal);
            m_CurrentDragGrid = null;
        }
    }

    /// <summary>
    /// The next countdown tick overwrites this flag from the turn order.
    /// </summary>
    private void EnableUserControl(bool enable)
    {
        PlayerIsActive = enable;
    }

    /// <summary>
    /// Grows the board one cell at a time, with 4 rows for two players and 8 otherwise. Each row is
    /// shifted left by a further GridLineOffset, which gives a slanted layout. Each unknown mask
    /// gets sorting order row*10+1. GameData's cells are created only after the last visual cell,
    /// so GameData holds no cells while the board is still growing.
    /// </summary>
    private IEnumerator CreateGridCo()
    {
        float timeleft = SproutIntval;          //单格萌发间隔
        int row = CurrentRoom.Capacity==2?4:8;
        int col = GameGlobal.ColCount;
        float lineoffset = 0;
        GridContainer.position = new Vector3(-4 * GameGlobal.GridW + row * GameGlobal.GridLineOffset, row * GameGlobal.GridH / 2 - 1.0f*GameGlobal.GridH);
        yield return null;
        for (int i = 0; i < row; i++)
        {
            GameObject gridrow = new GameObject("Row" + i);
            gridrow.transform.SetParent(GridContainer);
            gridrow.transform.localPosition = new Vector3(lineoffset, -GameGlobal.GridH * i);
            for (int j = 0; j < col; j++)
            {
                // Spends SproutIntval seconds, frame by frame, before each cell is created.
                while (timeleft>0)
                {
                    timeleft -= Time.deltaTime;
                    yield return null;
                }
                timeleft = SproutIntval;
                GameObject grid = GameObject.Instantiate(GridPref);
                grid.transform.SetParent(gridrow.transform);
                grid.transform.localPosition = new Vector3(GameGlobal.GridW * j, 0);
                var script = grid.GetComponent<GridLogic>();
                script.UnknowMask = GameObject.Instantiate(UnknowMaskPref, grid.transform);
                script.UnknowMask.GetComponentInChildren<SpriteRenderer>().sortingOrder = i * 10 + 1;
                script.AssignID(i, j);
                script.SetState(GridLogic.GridState.Normal);
            }
            lineoffset -= GameGlobal.GridLineOffset;
        }
        GameData.InitializeGrids(row * col);
    }
    private GameObject GetColliderOnPoint(Vector3 point)
    {
        // Converts the screen point with the main camera and returns the object of the first 2D
        // collider found there, or null.
        var v = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(point));
        if (v != null) return v.gameObject;
        return null;
    }
    public void SetGameState(GameState state)
    {
        CurrentState = state;
    }
    /// <summary>
    /// Cancels any pending hide so the new tip stays for its full time; the default is 5 seconds.
    /// </summary>
    public void ShowTips(string text,int time=5)
    {
        CancelInvoke("HideGameTips");
        GameTipUI.gameObject.SetActive(true);
        GameTipUI.SetText(text);
        Invoke("HideGameTips", time);
    }
    //当前正在执行放置工具操作，确定哪个玩家相应按钮上显示
    public void UseTool(int type)
    {
        if (PlayerIsActive)
        {
            if(m_CurrentSelectedGrid==null)
            {
                ShowTips("请选择格子后再使用");
                return;
            }
            m_RemoteAdapter.UseTool(LocalPlayerOrder,type,m_CurrentSelectedGrid.Row,m_CurrentSelectedGrid.Col);
        }
    }
    private void HideGameTips()
    {
        GameTipUI.gameObject.SetActive(false);
    }

    //单例模式实现
    public static GameLogic Instance()
    {
        // If the instance reference has not been set, yet, 
        if (GLInstance == null)
        {
            // Try to locate the LogicObject object if it exists already in the scene.
            GameLogic logic = FindObjectOfType<GameLogic>();

            // If the LogicObject does not exit, yet, create a new one.
            if (logic == null)
            {
                // Create a new game object and add the logic object as component
                
                GLInstance = new GameObject("GameLogicObject").AddComponent<GameLogic>();
            } else {
                // Set the instance reference
                GLInstance = logic.GetComponent<GameLogic>();
            }
        }
        // Once set, the cached instance is returned. The first call looks for a GameLogic in the
        // scene and, if there is none, creates a GameObject named GameLogicObject with one
        // attached.
        return GLInstance;
    }

}
