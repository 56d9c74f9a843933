/*
 * Maps the game's room and match flow onto Photon PUN. Lobby calls publish the local player's
 * name, avatar and tools as custom properties and queue a room operation, which a coroutine runs
 * once connected. Photon callbacks then rebuild LocalRoom and raise the base class events. During
 * play the master client runs the game logic: other clients forward their actions to it by RPC,
 * and the master's Trigger overrides send results out by RPC. Readiness and load progress travel
 * as player properties, and a disconnect after the game starts pauses play and begins a timed
 * rejoin loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using System.Linq;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RemoteAdapterPUN : RemoteAdapter, IConnectionCallbacks, IInRoomCallbacks, IMatchmakingCallbacks
{
    /// <summary>
    /// Indexes into SyncNames. The Ready entry maps to the key "ReadyStatus", which
    /// OnPlayerPropertiesUpdate checks by its literal string.
    /// </summary>
    enum SyncName
    {
        SessionID, AvatarID, PlayerName, Ready, LoadProgress, LoadFinished
    }

    PlayerData LocalPlayer;
    PhotonView photonView;

    /// <summary>
    /// Room operations wait here until RequestHandler sees IsConnected, so CreateRoom or JoinRoom
    /// may be called before the Photon connection is up. LeaveRoom drops any that are still
    /// waiting.
    /// </summary>
    readonly Queue<System.Action> PendingRequest = new Queue<System.Action>();
    /// <summary>
    /// Set by StartGame. From then on, join and leave callbacks no longer edit LocalRoom, and a
    /// recoverable disconnect starts a rejoin.
    /// </summary>
    bool GameHasStart = false;
    float LastDisconnectedTime;
    string CurrentRoomName = "";
    /// <summary>
    /// Guards ReconnectCo so that repeated OnDisconnected calls during a rejoin don't start a
    /// second loop.
    /// </summary>
    bool Reconnecting = false;

    /// <summary>
    /// Set by OnConnectedToMaster and OnJoinedRoom and cleared by OnDisconnected. It gates the
    /// request queue and Reconnect.
    /// </summary>
    public bool IsConnected;

    /// <summary>
    /// The Photon Custom Propreties naming constant array
    /// </summary>
    readonly string[] SyncNames = { "SessionID", "AvatarID", "PlayerName", "ReadyStatus", "LoadProgress", "LoadFinished" };

    /// <summary>
    /// Does nothing while connected. Otherwise it makes a single Recover attempt rather than
    /// running the timed loop in ReconnectCo.
    /// </summary>
    public override void Reconnect()
    {
        if (IsConnected)
            return;

        Recover();
    }

    public override void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Builds a six-character id of random digits 0 to 9, such as "048213", where the leading zero
    /// survives because it is a string. It then queues creation of a hidden room. PlayerTtl and
    /// EmptyRoomTtl are in milliseconds, so 30000 keeps a dropped player's slot and an empty room
    /// for 30 seconds, the same window ReconnectCo uses.
    /// </summary>
    public override void CreateRoom(int roomsize = 2)
    {
        //Setup room capicity
        string roomid = "";

        for (int i = 0; i < 6; ++i)
        {
            roomid += Random.Range(0, 10).ToString();
        }

        // LocalPlayer is assigned only in Login, so Login must run first. Properties set before
        // joining are carried into the room, where OnJoinedRoom and OnPlayerEnteredRoom on other
        // clients read AvatarID, ToolType and ToolCount.
        PhotonNetwork.LocalPlayer.NickName = LocalPlayer.PlayerName;
        PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable() { { SyncNames[(int)SyncName.AvatarID], LocalPlayer.AvatarID }, { "ToolType", LocalPlayer.ToolType }, { "ToolCount", LocalPlayer.ToolCount } });

        Debug.Log("random room id = " + roomid);

        PendingRequest.Enqueue(() =>
        {
            PhotonNetwork.CreateRoom(roomid, new RoomOptions() { IsVisible = false, MaxPlayers = (byte)roomsize, PlayerTtl = 30000, EmptyRoomTtl = 30000 });
        });
    }

    /// <summary>
    /// Same property setup as CreateRoom, then queues a join by exact room id. A failure arrives
    /// through OnJoinRoomFailed.
    /// </summary>
    public override void JoinRoom(string roomid)
    {
        Debug.Log("On JoinRoom");

        PhotonNetwork.LocalPlayer.NickName = LocalPlayer.PlayerName;
        PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable() { { SyncNames[(int)SyncName.AvatarID], LocalPlayer.AvatarID }, { "ToolType", LocalPlayer.ToolType }, { "ToolCount", LocalPlayer.ToolCount } });

        PendingRequest.Enqueue(() =>
        {
            PhotonNetwork.JoinRoom(roomid);
        });
    }

    public override void JoinRandomRoom(int roomsize)
    {
        PhotonNetwork.LocalPlayer.NickName = LocalPlayer.PlayerName;
        PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable() { { SyncNames[(int)SyncName.AvatarID], LocalPlayer.AvatarID }, { "ToolType", LocalPlayer.ToolType }, { "ToolCount", LocalPlayer.ToolCount } });

        PendingRequest.Enqueue(() =>
        {
            // Null filters and an expected size of 0 accept any open room. The RoomOptions apply
            // only when no match exists and a new, visible room is created.
            PhotonNetwork.JoinRandomOrCreateRoom(null, 0, MatchmakingMode.RandomMatching, null, null, null, new RoomOptions() { MaxPlayers = (byte)roomsize, PlayerTtl = 30000, EmptyRoomTtl = 30000 });
        });
    }

    /// <summary>
    /// Passing false leaves the room for good instead of staying inactive for a rejoin. Queued
    /// requests and LocalRoom are cleared so a later join starts fresh.
    /// </summary>
    public override void LeaveRoom()
    {
        if (PhotonNetwork.CurrentRoom != null)
            PhotonNetwork.LeaveRoom(false);

        PendingRequest.Clear();
        LocalRoom = null;
    }

    /// <summary>
    /// Starts the connection first, then publishes the session id only on the first call, because
    /// LocalPlayer stays set afterwards. Every lookup of a remote player's identity reads this
    /// SessionID property.
    /// </summary>
    public override void Login(string sessionid)
    {
        ConnectIfNot();

        if (LocalPlayer != null)
            return;

        LocalPlayer = GameGlobal.LocalPlayer;

        var table = new Hashtable
        {
            { SyncNames[(int)SyncName.SessionID], LocalPlayer.SessionID }
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(table);
    }

    /// <summary>
    /// Sent as a player property, so every client in the room, this one included, sees it in
    /// OnPlayerPropertiesUpdate and raises TriggerOnLoadProgress.
    /// </summary>
    public override void ReportLoading(int percentage)
    {
        Hashtable table = new Hashtable();
        table.Add(SyncNames[(int)SyncName.LoadProgress], percentage);
        PhotonNetwork.LocalPlayer.SetCustomProperties(table);

        Debug.Log("Report load progress:" + percentage);
    }

    /// <summary>
    /// True once PlayerLoadState holds as many entries as the room's capacity, for example 2 of 2.
    /// </summary>
    protected override bool CheckPlayerReady()
    {
        if (PlayerLoadState.Count == LocalRoom.Capacity)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clients react through the "ReadyStatus" key in OnPlayerPropertiesUpdate.
    /// </summary>
    public override void SetConfirmToPlay()
    {
        var table = new Hashtable
        {
            { SyncNames[(int)SyncName.Ready], true }
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(table);
    }

    public override void ReportLoadFinished()
    {
        Hashtable table = new Hashtable();
        table.Add(SyncNames[(int)SyncName.LoadFinished], true);
        PhotonNetwork.LocalPlayer.SetCustomProperties(table);
    }

    /// <summary>
    /// Setting GameHasStart freezes LocalRoom membership and enables rejoin. Closing the room stops
    /// new players joining a match in progress.
    /// </summary>
    public override void StartGame(string roomid, bool asMaster)
    {
        GameHasStart = true;
        PhotonNetwork.CurrentRoom.IsOpen = false;
        base.StartGame(roomid, asMaster);
    }

    /// <summary>
    /// Each client adds its own PhotonView with the same fixed ViewID, so an RPC sent from one
    /// client reaches the matching view on the others.
    /// </summary>
    void Awake()
    {
        photonView = this.gameObject.AddComponent<PhotonView>();
        photonView.ViewID = 1001;
    }

    /// <summary>
    /// Runs at most one queued request per frame, and only while connected. Requests queued during
    /// a disconnect wait for the next connection.
    /// </summary>
    IEnumerator RequestHandler()
    {
        while (true)
        {
            if (IsConnected && PendingRequest.Count > 0)
            {
                PendingRequest.Dequeue()();
            }
            yield return null;
        }
    }

    /// <summary>
    /// Registers for Photon callbacks before the queue starts running; OnDestroy unregisters.
    /// </summary>
    void Start()
    {
        PhotonNetwork.AddCallbackTarget(this);
        StartCoroutine(RequestHandler());
    }

    void OnDestroy()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Only the master client runs game rules. It applies the move directly, while any other client
    /// sends it by RPC to the others, and among them only the master acts on it.
    /// </summary>
    public override void MoveCharacter(int playerorder, int srcrow, int srccol, int targetrow, int targetcol)
    {
        if (IsMasterClient)
        {
            base.MoveCharacter(playerorder, srcrow, srccol, targetrow, targetcol);
        }
        else
        {
            photonView.RPC("MoveCharacterRPC", RpcTarget.Others, playerorder, srcrow, srccol, targetrow, targetcol);
        }
    }

    [PunRPC]
    void MoveCharacterRPC(int playerorder, int srcrow, int srccol, int targetrow, int targetcol)
    {
        // Ignored while GamePaused is set. OnDisconnected sets it and OnJoinedRoom clears it after
        // a rejoin.
        if (IsMasterClient && !GamePaused)
            base.MoveCharacter(playerorder, srcrow, srccol, targetrow, targetcol);
    }

    /// <summary>
    /// Same master-or-forward routing as MoveCharacter.
    /// </summary>
    public override void Reveal(int playerorder, int row, int col)
    {
        if (IsMasterClient)
        {
            base.Reveal(playerorder, row, col);
        }
        else
        {
            photonView.RPC("RevealRPC", RpcTarget.Others, playerorder, row, col);
        }
    }

    [PunRPC]
    void RevealRPC(int playerorder, int row, int col)
    {
        if (IsMasterClient && !GamePaused)
            base.Reveal(playerorder, row, col);
    }

    /// <summary>
    /// Same master-or-forward routing as MoveCharacter.
    /// </summary>
    public override void UseTool(int playerorder, int type, int row, int col)
    {
        if (IsMasterClient)
        {
            base.UseTool(playerorder, type, row, col);
        }
        else
        {
            photonView.RPC("UseToolRPC", RpcTarget.Others, playerorder, type, row, col);
        }
    }

    [PunRPC]
    void UseToolRPC(int playerorder, int type, int row, int col)
    {
        if (IsMasterClient && !GamePaused)
            base.UseTool(playerorder, type, row, col);
    }

    /// <summary>
    /// Always asks the other clients, and only the master's handler answers, by running the base
    /// retrieval.
    /// </summary>
    public override void RetrieveHistory(int startindex)
    {
        photonView.RPC("RetrieveHistoryRPC", RpcTarget.Others, startindex);
    }

    [PunRPC]
    void RetrieveHistoryRPC(int startindex)
    {
        if (IsMasterClient)
        {
            base.RetrieveHistory(startindex);
        }
    }

    /// <summary>
    /// The array is wrapped in object[] so it travels as one RPC argument instead of being spread
    /// into separate parameters. AllViaServer makes the sender run OnSetOrderRPC too, so every
    /// client sets PlayerActOrder in server order.
    /// </summary>
    protected override void TriggerOnSetOrder(string[] order)
    {
        Debug.Log("TriggerOnSetOrder:perform RPC call");
        photonView.RPC("OnSetOrderRPC", RpcTarget.AllViaServer, new object[] { order });
    }

    /// <summary>
    /// Diagnostic RPC. Test sends a message that every client, the sender included, logs.
    /// </summary>
    [PunRPC]
    void TestPRC(string message)
    {
        Debug.Log("Receive RPC call:TestPRC:" + message);
    }

    public void Test(string text = "")
    {
        photonView.RPC("TestPRC", RpcTarget.AllViaServer, "Stupid test:" + text);
    }

    [PunRPC]
    void OnSetOrderRPC(string[] order)
    {
        Debug.Log("OnSetOrderRPC:Receive RPC call");
        PlayerActOrder = order;
        base.TriggerOnSetOrder(order);
    }

    /// <summary>
    /// AllViaServer routes the call through the server to every client, the sender included, so the
    /// local base trigger runs only from the RPC handler.
    /// </summary>
    protected override void TriggerOnStartGame()
    {
        photonView.RPC("OnStartGameRPC", RpcTarget.AllViaServer);
    }

    [PunRPC]
    void OnStartGameRPC()
    {
        base.TriggerOnStartGame();
    }

    protected override void TriggerOnNewRound()
    {
        photonView.RPC("OnNewRoundRPC", RpcTarget.AllViaServer);
    }

    [PunRPC]
    void OnNewRoundRPC()
    {
        base.TriggerOnNewRound();
    }

    /// <summary>
    /// RPC to the others plus a direct base call: peers run the trigger from the RPC while the
    /// sender runs it at once, so every client fires it once. The move, protect mask and reveal
    /// scope triggers below follow the same pattern.
    /// </summary>
    protected override void TriggerOnRevealCharacter(int row, int col, int type, int belongto)
    {
        photonView.RPC("OnRevealCharacterRPC", RpcTarget.Others, row, col, type, belongto);
        base.TriggerOnRevealCharacter(row, col, type, belongto);
    }

    [PunRPC]
    void OnRevealCharacterRPC(int row, int col, int type, int belongto)
    {
        base.TriggerOnRevealCharacter(row, col, type, belongto);
    }

    protected override void TriggerOnMoveCharacter(int srcrow, int srccol, int targetrow, int targetcol)
    {
        photonView.RPC("OnMoveCharacterRPC", RpcTarget.Others, srcrow, srccol, targetrow, targetcol);
        base.TriggerOnMoveCharacter(srcrow, srccol, targetrow, targetcol);
    }

    [PunRPC]
    void OnMoveCharacterRPC(int srcrow, int srccol, int targetrow, int targetcol)
    {
        base.TriggerOnMoveCharacter(srcrow, srccol, targetrow, targetcol);
    }

    protected override void TriggerOnUseProtectMask(int row, int col, int last, int belong, int type)
    {
        photonView.RPC("OnUseProtectMaskRPC", RpcTarget.Others, row, col, last, belong, type);
        base.TriggerOnUseProtectMask(row, col, last, belong, type);
    }

    [PunRPC]
    void OnUseProtectMaskRPC(int row, int col, int last, int belong, int type)
    {
        base.TriggerOnUseProtectMask(row, col, last, belong, type);
    }

    protected override void TriggerOnUseRevealScope(int row, int col, int tooltype, int soldiertype, int belong)
    {
        photonView.RPC("OnUseRevealScopeRPC", RpcTarget.Others, row, col, tooltype, soldiertype, belong);
        base.TriggerOnUseRevealScope(row, col, tooltype, soldiertype, belong);
    }

    [PunRPC]
    void OnUseRevealScopeRPC(int row, int col, int tooltype, int soldiertype, int belong)
    {
        base.TriggerOnUseRevealScope(row, col, tooltype, soldiertype, belong);
    }

    protected override void TriggerOnActivePlayer(string sessionid)
    {
        photonView.RPC("OnActivePlayerRPC", RpcTarget.AllViaServer, sessionid);
    }

    [PunRPC]
    void OnActivePlayerRPC(string sessionid)
    {
        base.TriggerOnActivePlayer(sessionid);
    }

    protected override void TriggerOnCountTime(int time, int playerorder, int act_no)
    {
        photonView.RPC("OnCountTimeRPC", RpcTarget.AllViaServer, time, playerorder, act_no);
    }

    [PunRPC]
    void OnCountTimeRPC(int time, int playerorder, int act_no)
    {
        base.TriggerOnCountTime(time, playerorder, act_no);
    }

    /// <summary>
    /// Sent to all other clients and not raised locally on the master.
    /// </summary>
    protected override void TriggerOnRetrieveHistory(int index, int type, int[] data)
    {
        photonView.RPC("OnRetrieveHistoryRPC", RpcTarget.Others, index, type, data);
    }

    [PunRPC]
    void OnRetrieveHistoryRPC(int index, int type, int[] data)
    {
        base.TriggerOnRetrieveHistory(index, type, data);
    }

    protected override void TriggerOnGameFinished(string sessionid, bool win)
    {
        photonView.RPC("OnGameFinishedRPC", RpcTarget.AllViaServer, sessionid, win);
    }

    [PunRPC]
    void OnGameFinishedRPC(string sessionid, bool win)
    {
        base.TriggerOnGameFinished(sessionid, win);
    }

    public override Room GetCurrentRoom()
    {
        return LocalRoom;
    }

    /// <summary>
    /// Reuses an existing LocalRoom but replaces its Players dictionary. OnJoinedRoom adds every
    /// player with Dictionary.Add, which throws on a session id left over from an earlier join.
    /// </summary>
    void PrepareLcalRoom(int roomsize)
    {
        if (LocalRoom == null)
        {
            LocalRoom = new Room("local", roomsize);
        }
        else
        {
            LocalRoom.Capacity = roomsize;
            LocalRoom.Players = new Dictionary<string, PlayerData>(roomsize);
        }
    }

    public override void SetRoomReady(string roomid)
    {

    }

    /// <summary>
    /// Global Instance point to the RemoteAdapterPUN object, created on first use
    /// </summary>
    static RemoteAdapterPUN _Instance;

    /// <summary>
    /// Returns the cached adapter. Failing that, it adopts the component on an existing object
    /// named "RemoteAdapterPUN", or else creates that object and keeps it across scene loads.
    /// </summary>
    public static RemoteAdapterPUN Instance()
    {
        if (_Instance == null)
        {
            var adt = GameObject.Find("RemoteAdapterPUN");

            if (adt == null)
            {
                adt = new GameObject("RemoteAdapterPUN");
                GameObject.DontDestroyOnLoad(adt);
                _Instance = adt.AddComponent<RemoteAdapterPUN>();
            }
            else
            {
                _Instance = adt.GetComponent<RemoteAdapterPUN>();
            }
        }
        return _Instance;
    }

    /// <summary>
    /// Before the game starts, adds the newcomer to LocalRoom using the properties it set in
    /// CreateRoom, JoinRoom or JoinRandomRoom. After the start the roster stays fixed, so a
    /// rejoining player is not added twice, but TrigerOnJoinRoom still fires.
    /// </summary>
    public void OnPlayerEnteredRoom(Player newPlayer)
    {
        Debug.Log("OnPlayerEnteredRoom " + newPlayer.NickName);

        var properties = newPlayer.CustomProperties;

        string sid = (string)newPlayer.CustomProperties[SyncNames[(int)SyncName.SessionID]];

        //When the game has started, we don't mod local room at all.
        if (!GameHasStart)
        {
            var p = new PlayerData()
            {
                AvatarID = (int)properties[SyncNames[(int)SyncName.AvatarID]],
                ToolType = (int[])properties["ToolType"],
                ToolCount = (int[])properties["ToolCount"],
                PlayerName = newPlayer.NickName,
                SessionID = sid
            };

            LocalRoom.Players.Add(p.SessionID, p);
        }

        TrigerOnJoinRoom(sid);
    }

    /// <summary>
    /// Raises the leave event before removing the player, so handlers can still find that player in
    /// LocalRoom.
    /// </summary>
    public void OnPlayerLeftRoom(Player otherPlayer)
    {
        Debug.Log("OnPlayerLeftRoom " + otherPlayer.NickName);

        string sid = (string)otherPlayer.CustomProperties[SyncNames[(int)SyncName.SessionID]];

        TriggerOnPlayerLeft(sid);

        //When the game has started, we don't mod local room at all.
        if (!GameHasStart)
        {
            LocalRoom.Players.Remove(sid);
        }
    }

    public void OnMasterClientSwitched(Player newMasterClient)
    {
        Debug.Log("OnMasterClientSwitched");
    }

    public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
    }

    /// <summary>
    /// Reacts to two keys only. ReadyStatus raises TriggerOnReadyToPlay, and LoadProgress passes
    /// the integer percentage on; both identify the player by their SessionID property.
    /// </summary>
    public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        if (changedProps.ContainsKey("ReadyStatus"))
        {
            TriggerOnReadyToPlay((string)targetPlayer.CustomProperties["SessionID"]);
        }

        if (changedProps.ContainsKey("LoadProgress"))
        {
            int p = (int)changedProps["LoadProgress"];
            TriggerOnLoadProgress((string)targetPlayer.CustomProperties["SessionID"], p);
        }
    }

    public void OnFriendListUpdate(List<FriendInfo> friendList)
    {
    }

    /// <summary>
    /// All three failure callbacks pass Photon's message to the same room-failure event; the return
    /// code is not passed on.
    /// </summary>
    public void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log("OnCreateRoomFailed " + message);
        TriggerOnRoomOperationFailed(message);
    }

    public void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log("OnJoinRoomFailed" + message);
        TriggerOnRoomOperationFailed(message);
    }

    public void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.Log("OnJoinRandomFailed" + message);
        TriggerOnRoomOperationFailed(message);
    }

    /// <summary>
    /// Reports the local player as having left whether the cause was the network or a LeaveRoom
    /// call. LocalPlayer must already be set by Login.
    /// </summary>
    public void OnLeftRoom()
    {
        if (!PhotonNetwork.IsConnectedAndReady)
            Debug.Log("OnLeftRoom by network failure.");
        else
            Debug.Log("OnLeftRoom by Client.");

        TriggerOnPlayerLeft(LocalPlayer.SessionID);
    }

    public void OnCreatedRoom()
    {
    }

    /// <summary>
    /// Marks the connection live and resumes a paused game if this is a rejoin. It then rebuilds
    /// LocalRoom from every player now in the Photon room and raises TriggerOnEnterRoom.
    /// CurrentRoomName is kept for the RejoinRoom fallback in Recover.
    /// </summary>
    public void OnJoinedRoom()
    {
        IsConnected = true;
        if (GameHasStart)
        {
            GamePaused = false;
            Debug.Log("recover from last net break, continue game");
        }

        CurrentRoomName = PhotonNetwork.CurrentRoom.Name;
        PrepareLcalRoom(PhotonNetwork.CurrentRoom.MaxPlayers);

        // The master takes ownership of the shared view. Other clients record the master's actor
        // number as its owner, so all clients agree on the owner.
        if (PhotonNetwork.LocalPlayer.IsMasterClient)
        {
            photonView.RequestOwnership();
        }
        else
        {
            photonView.OwnerActorNr = PhotonNetwork.CurrentRoom.MasterClientId;
        }

        Debug.LogFormat("photonView is assigned:{0},{1},{2}", photonView.ViewID, photonView.Owner, photonView.AmOwner);

        photonView.Synchronization = ViewSynchronization.UnreliableOnChange;

        Debug.Log("OnJoinedRoom");
        // The local player is stored as the existing LocalPlayer object, and other players are
        // rebuilt from their properties. The master client's session id becomes TeamOwner.
        foreach (var p in PhotonNetwork.CurrentRoom.Players)
        {
            var table = p.Value.CustomProperties;
            string sid = (string)table[SyncNames[(int)SyncName.SessionID]];

            if (sid == LocalPlayer.SessionID)
            {
                LocalRoom.Players.Add(sid, LocalPlayer);
            }
            else
            {
                var pdata = new PlayerData()
                {
                    AvatarID = (int)table[SyncNames[(int)SyncName.AvatarID]],
                    ToolType = (int[])table["ToolType"],
                    ToolCount = (int[])table["ToolCount"],
                    PlayerName = p.Value.NickName,
                    SessionID = sid
                };

                LocalRoom.Players.Add(sid, pdata);
            }

            Debug.Log("Local room add player:" + sid);

            if (p.Value.IsMasterClient)
            {
                LocalRoom.TeamOwner = sid;
            }
        }

        // CreateRoom makes hidden rooms, so those count as private; rooms created by
        // JoinRandomRoom keep the default visible setting.
        LocalRoom.IsPrivate = !PhotonNetwork.CurrentRoom.IsVisible;
        LocalRoom.RoomID = PhotonNetwork.CurrentRoom.Name;

        TriggerOnEnterRoom(LocalPlayer.SessionID);
    }

    /// <summary>
    /// Reads the first configured server entry, split on '|'. Unless its second field is "Photon",
    /// nothing connects here. Otherwise the fourth field becomes the server, and if no connection
    /// exists yet, ConnectUsingSettings starts a name-server connection using the game version.
    /// </summary>
    public void ConnectIfNot()
    {
        string[] tokens = ServerConfItem.Conf.ServerAddress[0].Split('|');

        //Not load balanced server, acting as game server.
        if (tokens[1] != "Photon")
            return;

        if (IsConnected == false && PhotonNetwork.IsConnected == false)
        {
            PhotonNetwork.PhotonServerSettings.AppSettings.UseNameServer = true;
            PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime = "YOUR_PHOTON_APP_ID";
            PhotonNetwork.PhotonServerSettings.AppSettings.Server = tokens[3];

            PhotonNetwork.GameVersion = GameGlobal.GameVersion;
            PhotonNetwork.ConnectUsingSettings();
        }
    }

    /// <summary>
    /// Only the five listed causes allow a rejoin. Any other cause reaches the default and returns
    /// false, so OnDisconnected does not retry.
    /// </summary>
    bool CanRecoverFromDisconnect(DisconnectCause cause)
    {
        switch (cause)
        {
            // the list here may be non exhaustive and is subject to future additions
            case DisconnectCause.Exception:
                return true;
            case DisconnectCause.ServerTimeout:
                return true;
            case DisconnectCause.ClientTimeout:
                return true;
            case DisconnectCause.DisconnectByServerLogic:
                return true;
            case DisconnectCause.DisconnectByServerReasonUnknown:
                return true;
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// Tries ReconnectAndRejoin first. If that can't start and the client is not connected and
    /// ready, it falls back to Reconnect and then to ConnectUsingSettings. A client that is still
    /// connected instead rejoins the room name saved in OnJoinedRoom.
    /// </summary>
    void Recover()
    {
        if (!PhotonNetwork.ReconnectAndRejoin())
        {
            Debug.Log("ReconnectAndRejoin failed, trying Reconnect");
            if (!PhotonNetwork.IsConnectedAndReady)
            {
                if (PhotonNetwork.Reconnect() == false)
                {
                    Debug.Log("Reconnect failed, trying ConnectUsingSettings");
                    if (!PhotonNetwork.ConnectUsingSettings())
                    {
                        Debug.Log("ConnectUsingSettings failed");
                    }
                }
            }
            else
            {
                PhotonNetwork.RejoinRoom(CurrentRoomName);
            }
        }
    }

    /// <summary>
    /// Reaching the master server counts as connected, which releases queued room requests.
    /// </summary>
    public void OnConnectedToMaster()
    {
        Debug.Log("PUN Basics Tutorial/Launcher: OnConnectedToMaster() was called by PUN");
        IsConnected = true;
    }

    /// <summary>
    /// Calls Recover every 5 seconds until the local player reports HasRejoined or 30 seconds pass,
    /// giving about six attempts, at 0, 5, 10, 15, 20 and 25 seconds. If IsConnected is still false
    /// afterwards, the upper layer gets TriggerOnDisconnect.
    /// </summary>
    IEnumerator ReconnectCo()
    {
        Reconnecting = true;
        float elapsetime = Time.time;

        while (PhotonNetwork.LocalPlayer.HasRejoined == false && (Time.time - elapsetime) < 30.0f)
        {
            Recover();
            yield return new WaitForSeconds(5.0f);
        }

        //Report to upper layer for network failure
        if (!IsConnected)
        {
            TriggerOnDisconnect();
        }

        Reconnecting = false;
    }

    /// <summary>
    /// Pausing first makes the master drop forwarded actions until OnJoinedRoom. Only a started
    /// game with a recoverable cause and no loop already running begins ReconnectCo.
    /// </summary>
    public void OnDisconnected(DisconnectCause cause)
    {
        IsConnected = false;
        LastDisconnectedTime = Time.time;
        GamePaused = true;

        if (GameHasStart && CanRecoverFromDisconnect(cause) && !Reconnecting)
        {
            StartCoroutine(ReconnectCo());
        }

        Debug.LogWarningFormat("PUN Basics Tutorial/Launcher: OnDisconnected() was called by PUN with reason {0}", cause);
    }

    public void OnConnected()
    {
        Debug.Log("PUN OnConnected");
    }

    public void OnRegionListReceived(RegionHandler regionHandler)
    {
        Debug.Log("PUN OnRegionListReceived");

    }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
        Debug.Log("PUN OnCustomAuthenticationResponse");

    }

    public void OnCustomAuthenticationFailed(string debugMessage)
    {
        Debug.Log("PUN OnCustomAuthenticationFailed");
    }
}
