/*
 * Runs the pre-game room screen for an online match. It subscribes to RemoteAdapterPUN events for
 * joins, leaves, ready confirmations and load progress, and rebuilds the avatar slots from the
 * current room in ResetRoomStatus. When the ready count reaches room capacity, it loads MainGame
 * additively while pausing the Photon message queue. It then waits until as many players as the
 * room holds have reached 90 percent, unloads Startup and hands the adapter to GameLogic. Three
 * dictionaries keyed by session id hold each avatar slot, who is ready and who has loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
public class InRoomScript : MonoBehaviour
{
    [SerializeField]
    private Text RoomTitle;
    [SerializeField]
    private Transform PlayerAvatarContainer;
    [SerializeField]
    private GameObject Buttons;
    [SerializeField]
    private Text Tip;
    [SerializeField]
    private Color ReadyColor;
    [SerializeField]
    private Color NotReadyColor;
    private RemoteAdapterPUN remote = null;

    public delegate void RoomCloseHandler(bool gamestart);
    public event RoomCloseHandler OnRoomClose;
    /// <summary>
    /// Maps a session id to the avatar slot showing that player; rebuilt on each ResetRoomStatus.
    /// </summary>
    private readonly Dictionary<string, Transform> RemoteAvatarMapping = new Dictionary<string, Transform>(4);
    /// <summary>
    /// Session ids whose load progress reached 90 percent; the count is compared with room capacity
    /// before switching scenes.
    /// </summary>
    private readonly Dictionary<string, bool> LoadedPlayerMap = new Dictionary<string, bool>(4);

    /// <summary>
    /// Session ids that confirmed ready; only the presence of a key matters.
    /// </summary>
    private readonly Dictionary<string, bool> PlayerReady = new Dictionary<string, bool>(4);

    private bool EnableAutoTip = true;

    private readonly string[] tips = {
        "*所有玩家都确认后战局将自动开始。",
        "*将标题中的房号告诉你的朋友，邀请他们加入吧。"
    };
    private readonly List<string> DisplayTips = new List<string>();
    // Start is called before the first frame update
    void Start()
    {
        remote = RemoteAdapterPUN.Instance();
        remote.OnPlayerJoin += OnPlayerEnteredRoom;
        remote.OnPlayerLeft += OnPlayerLeftRoom;
        remote.OnPlayerConfirm += OnPlayerConfirm;
        remote.OnPlayerLoadProgress += OnPlayerLoadProgress;

        ResetRoomStatus();
        // Set only after the first reset, so OnEnable, which can run before Start, rebuilds only
        // once remote has been assigned.
        RoomUIDataReady = true;
    }

    private void OnPlayerLoadProgress(string sessionid, int percentage)
    {
        // Progress for a session id without an avatar slot is ignored.
        if (RemoteAvatarMapping.ContainsKey(sessionid))
        {
            var transform = RemoteAvatarMapping[sessionid];
            PlayerData playerData = remote.GetCurrentRoom().Players[sessionid];
            transform.Find("PlayerName").GetComponent<Text>().text = string.Format("{0}({1}%)", playerData.PlayerName, percentage);

            // A player counts as loaded at 90 percent, the value this script reports once its own
            // scene is ready; repeated reports are not added twice.
            if (percentage >= 90 && !LoadedPlayerMap.ContainsKey(sessionid))
            {
                LoadedPlayerMap.Add(sessionid, true);
                Debug.Log(playerData.PlayerName+" Loaded, count = "+ LoadedPlayerMap.Count);
            }
        }
    }

    private void OnDestroy()
    {
        remote.OnPlayerJoin -= OnPlayerEnteredRoom;
        remote.OnPlayerLeft -= OnPlayerLeftRoom;
        remote.OnPlayerConfirm -= OnPlayerConfirm;
        remote.OnPlayerLoadProgress -= OnPlayerLoadProgress;
    }

    private readonly float TipRefreshTime=5.0f;
    private float TipRefreshTimeLeft=0;
    private int CurrentDisplayIdx = 0;

    // Update is called once per frame
    void Update()
    {
        if (EnableAutoTip)
        {
            // TipRefreshTimeLeft starts at 0 and goes below zero only after one decrement, so the
            // first tip appears on the second frame and then changes every 5 seconds. With two
            // tips and CurrentDisplayIdx 0, the order is 1, 0, 1, and so on.
            if (TipRefreshTimeLeft < 0&&DisplayTips.Count>0)
            {
                CurrentDisplayIdx = (CurrentDisplayIdx + 1) % DisplayTips.Count;
                Tip.text = DisplayTips[CurrentDisplayIdx];
                TipRefreshTimeLeft = TipRefreshTime;
            }
            else
            {
                TipRefreshTimeLeft -= Time.deltaTime;
            }
        }
    }

    private bool RoomUIDataReady = false;
    private void OnEnable()
    {
        if(RoomUIDataReady)
        {
            ResetRoomStatus();
        }
    }

    private void StartGame()
    {
        GameGlobal.PlayWithAI = false;
        // Disables every button so the player cannot leave or confirm again while loading.
        for (int i=0;i<Buttons.transform.childCount;i++)
            Buttons.transform.GetChild(i).GetComponent<Button>().interactable = false;
        StartCoroutine(LoadMainGame());
    }

    private void FinishLoadMainGame(AsyncOperation obj)
    {
        PhotonNetwork.IsMessageQueueRunning = true;
        remote.ReportLoading(90);
        Debug.Log("Remote FinishLoadMainGame");
    }

    IEnumerator LoadMainGame()
    {
        Debug.Log("Remote LoadMainGame");
        EnableAutoTip = false;
        Tip.text = "全员已准备，游戏即将开始。";

        // Turning off the EventSystem object stops UI input while the scene changes.
        GameObject.Find("EventSystem").SetActive(false);
        // Pausing the Photon message queue holds incoming network events until the new scene is in
        // place.
        PhotonNetwork.IsMessageQueueRunning = false;
        yield return new WaitForSeconds(2.0f);

        AsyncOperation loading = SceneManager.LoadSceneAsync("MainGame", LoadSceneMode.Additive);
        // With activation off, progress stops at 0.9 until allowSceneActivation is set, which the
        // loop below waits for.
        loading.allowSceneActivation = false;
        loading.completed += FinishLoadMainGame;
        while (loading.progress < 0.9f)
        {
            yield return null;
        }

        loading.allowSceneActivation = true;
        PhotonNetwork.IsMessageQueueRunning = true;
        remote.ReportLoading(90);
        // Waits for activation to finish before polling the other players' load state.
        yield return new WaitUntil(() => { return loading.isDone; });
        while (true)
        {
            // Checks every half second until the loaded count equals room capacity, then waits 2
            // more seconds.
            if (LoadedPlayerMap.Count == remote.GetCurrentRoom().Capacity)
            {
                yield return new WaitForSeconds(2.0f);
                // The queue is paused again across the unload and resumed in completed, where
                // GameLogic receives the adapter and 100 percent is reported.
                PhotonNetwork.IsMessageQueueRunning = false;
                loading = SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName("Startup"));
                loading.completed += (e) => {
                    PhotonNetwork.IsMessageQueueRunning = true;
                    GameObject.Find("GameLogic").GetComponent<GameLogic>().RemoteAdapterInstance = remote;
                    remote.ReportLoading(100);
                };
                SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
                break;
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void OnClickReady()
    {
        remote.SetConfirmToPlay();
        // Child 0 of Buttons is the ready button; its label changes and it is disabled so ready is
        // sent only once.
        Text t = Buttons.transform.GetChild(0).GetComponent<Button>().GetComponentInChildren<Text>();
        t.text = "已准备";
        t.gameObject.transform.parent.GetComponent<Button>().interactable = false;
    }

    public void OnClickLeave()
    {
        remote.LeaveRoom();
        gameObject.SetActive(false);
        OnRoomClose?.Invoke(false);
    }

    public void ResetRoomStatus()
    {
        // Hides every slot first so slots of departed players do not stay visible.
        for (int i = 0; i < PlayerAvatarContainer.childCount; i++)
        {
            PlayerAvatarContainer.GetChild(i).gameObject.SetActive(false);
        }
            

        int idx = 0;
        RemoteAvatarMapping.Clear();
        var room = remote.GetCurrentRoom();
        
        foreach (var p in room.Players)
        {
            // Slots are filled in room.Players order, so the container needs at least as many
            // children as there are players.
            var t = PlayerAvatarContainer.GetChild(idx++);
            RemoteAvatarMapping.Add(p.Value.SessionID, t);
            t.gameObject.SetActive(true);
            t.Find("TeamOwner").gameObject.SetActive(false);
            if (p.Value.SessionID == room.TeamOwner)
            {
                t.Find("TeamOwner").gameObject.SetActive(true);
            }
            var c = t.Find("Status").GetComponent<Image>();
            if (PlayerReady.ContainsKey(p.Value.SessionID))
                c.color = ReadyColor;
            else
                c.color = NotReadyColor;
            t.transform.Find("PlayerName").GetComponent<Text>().text = p.Value.PlayerName;
        }
        // The ready button is enabled here only when the room is full.
        if (room.Capacity == room.Players.Count)
        {
            Buttons.transform.GetChild(0).GetComponent<Button>().interactable = true;
        }
        // The title shows the capacity and, for private rooms, a dash followed by the room id.
        RoomTitle.text = string.Format("{0}人局{1}",room.Capacity,room.IsPrivate?"-"+room.RoomID:"");

        // The tip list is rebuilt each time; the room-number tip is added only for private rooms.
        DisplayTips.Clear();
        DisplayTips.Add(tips[0]);
        if (room.IsPrivate)
            DisplayTips.Add(tips[1]);
    }

    private void OnPlayerEnteredRoom(string sessionid)
    {
        ResetRoomStatus();
        var room = remote.GetCurrentRoom();
        if (room.Capacity == room.Players.Count)
        {
            Buttons.transform.GetChild(0).GetComponent<Button>().interactable = true;
        }
    }

    public void OnPlayerLeftRoom(string sessionid)
    {
        // When anyone leaves, ready is locked and reset until the room is full again; whoever left
        // no longer counts as loaded, and when someone else leaves their avatar is hidden.
        PlayerReady.Clear();
        var t=Buttons.transform.GetChild(0);
        t.GetComponent<Button>().interactable = false;
        var tip = t.GetComponentInChildren<Text>(true);
        tip.text = "准备";
        if(sessionid != GameGlobal.LocalPlayer.SessionID)
        {
            RemoteAvatarMapping[sessionid].gameObject.SetActive(false);
            LoadedPlayerMap.Remove(sessionid);
        }
        else
        {
            LoadedPlayerMap.Clear();
            GlobalTipScript.Instance().ShowTip("已退出房间。");
            OnRoomClose?.Invoke(false);
        }
    }

    private void OnPlayerConfirm(string sessionid)
    {
        // Using the indexer means a repeated confirm neither throws nor raises the count.
        PlayerReady[sessionid] = true;
        var t = RemoteAvatarMapping[sessionid];
        var c = t.Find("Status").GetComponent<Image>();
        c.color = ReadyColor;

        // Once the confirmed count equals capacity, this client starts loading the game.
        if (PlayerReady.Count == remote.GetCurrentRoom().Capacity)
        {
            StartGame();
        }
    }
}
