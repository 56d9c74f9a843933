/*
 * Drives the online-mode lobby panel: it shows the local player's name, avatar and tool inventory,
 * saves name and avatar edits, and lets the player pick a 2- or 4-player room size before random
 * matching, creating or joining a room. Start wires the child panels' events and the remote
 * adapter's enter and failure events into flags. Each room coroutine logs in, sends one room
 * request, then polls those flags for up to 30 seconds before switching to the in-room panel.
 * RoomFunctionEnble works as a lock, so a new room coroutine cannot start while one is running. A
 * rewarded ad can raise the tool counts and redraw the inventory.
 */
using GoogleMobileAds.Api;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OnLineModeScript : MonoBehaviour
{
    //大小选择
    [SerializeField]
    private Image SmallRatio;
    [SerializeField]
    private Image LargeRatio;
    /// <summary>
    /// True asks for 2-player rooms and false for 4-player rooms in JoinRandomRoom and CreateRoom;
    /// ChooseSmall keeps it and the two radio sprites in step.
    /// </summary>
    [SerializeField]
    private bool IsSmall = true;

    [SerializeField]
    private Text DisplayName;
    [SerializeField]
    private Image UserAvatar;
    [SerializeField]
    private Transform Inventory;
    //道具信息
    [SerializeField]
    private Text ToolName;
    [SerializeField]
    private Text ToolDesc;
    [SerializeField]
    private GameObject ToolItemPref;

    //视图
    [SerializeField]
    private ChangeNameScript ChangeNameUI;
    [SerializeField]
    private ChangeAvatarScript ChangeAvatarUI;
    [SerializeField]
    private GameObject BasePanelUI;
    [SerializeField]
    private InRoomScript InRoomUI;
    [SerializeField]
    private EnterRoomScript EnterRoomUI;

    private StaticResourcesRefScript SRR;
    private int MatchMode;

    private bool HasAddTool;

    /// <summary>
    /// Set only by the remote OnEnterRoom callback, and reset to false by each coroutine before it
    /// waits, so an earlier room entry does not end a new wait.
    /// </summary>
    private bool HasEnterRoom;//加入房间，等待其他玩家状态
    /// <summary>
    /// Set by the remote failure callback and cleared only in a coroutine's failure branch, so a
    /// leftover true value ends the next wait at once.
    /// </summary>
    private bool RoomOperationFailed;//标记房间操作失败状态
    /// <summary>
    /// False while a room coroutine runs; each coroutine sets it back to true on its failure,
    /// timeout and success paths.
    /// </summary>
    private bool RoomFunctionEnble = true;//加入房间相关操作不可用
    private PlayerData Player;

    private const string PlayerName = "PlayerName";
    private const string PlayerAvatar = "PlayerAvatar";
    private RemoteAdapterPUN remote;

    //关闭当前窗口（返回上一层）
    public delegate void PageClose();
    public event PageClose OnPageClose;

    private void Start()
    {
        ChangeNameUI.OnSaveNewName += ChangeNameUI_OnSaveNewName;
        ChangeAvatarUI.OnSaveAvatar += ChangeAvatarUI_OnSaveAvatar;
        InRoomUI.OnRoomClose += InRoomUI_OnRoomClose;
        EnterRoomUI.OnJoinRoom += EnterRoomUI_OnJoinRoom;
        // Must be found before the avatar lookup below; it depends on the object that
        // StartupScript.Awake creates under the name "StaticResources".
        SRR = GameObject.Find("StaticResources").GetComponent<StaticResourcesRefScript>();

        //从全局获取Player信息
        Player = GameGlobal.LocalPlayer;
        // AvatarID is used directly as an index into AvatarSprites, so it must be within that
        // array's range.
        UserAvatar.sprite = SRR.AvatarSprites[Player.AvatarID];
        DisplayName.text = Player.PlayerName;
        ChangeAvatarUI.CurrentSelect = Player.AvatarID;

        // Runs on every Start and overwrites the player's tools with types {0, 1} and counts {1,
        // 2} before the first redraw.
        ResetPlayerInventory();

        RefreshInventoryUI();

        //初始化Remote
        remote = RemoteAdapterPUN.Instance();
        // These callbacks only set flags; the coroutines poll the flags in their WaitUntil.
        remote.OnEnterRoom += OnEnterRoom;
        remote.OnRoomOperationFailed += Remote_OnRoomOperationFailed;
    }

    private void RewardAD_OnUserEarnedReward(object sender, Reward e)
    {
        HasAddTool = true;
        // Tool types stay {0, 1}, so the counts go from 1 to 3 and from 2 to 6.
        GameGlobal.LocalPlayer.ToolCount = new int[] { 3, 6 };

        RefreshInventoryUI();
        GlobalTipScript.Instance().ShowTip("获得道具 保护罩X2 透视镜X4", 5);
    }

    private void Remote_OnRoomOperationFailed(string msg)
    {
        RoomOperationFailed = true;
    }

    /// <summary>
    /// A null id only brings back the base panel, which ClickJoinRoom hid.
    /// </summary>
    private void EnterRoomUI_OnJoinRoom(string roomid)
    {
        if (roomid != null)
        {
            // When busy, the base panel is restored because ClickJoinRoom hid it and no coroutine
            // will be started to show another panel.
            if (!RoomFunctionEnble)
            {
                GlobalTipScript.Instance().ShowTip("操作正在进行中，请稍后", 5);
                Debug.Log("Connect coroutine is in progress.");
                BasePanelUI.SetActive(true);
                return;
            }
            RoomFunctionEnble = false;
            StartCoroutine(JoinRoomCo(roomid));
        }
        else
            BasePanelUI.SetActive(true);
    }

    private void OnEnterRoom(string sessionid)
    {
        HasEnterRoom = true;
    }


    //修改头像
    private void ChangeAvatarUI_OnSaveAvatar(int index)
    {
        UserAvatar.sprite = SRR.AvatarSprites[index];
        Player.AvatarID = index;
        // Each profile change is saved at once as JSON in PlayerPrefs under the player's
        // SessionID.
        PlayerPrefs.SetString(Player.SessionID, Player.ToJson());
    }

    private void ChangeNameUI_OnSaveNewName(string newname)
    {
        DisplayName.text = newname;
        Player.PlayerName = newname;
        PlayerPrefs.SetString(Player.SessionID, Player.ToJson());
    }

    //重置显示道具
    private void ResetPlayerInventory()
    {
        Player.ToolType = new int[] { 0, 1 };
        Player.ToolCount = new int[] { 1, 2 };
        HasAddTool = false;
    }

    //刷新背包道具显示
    private void RefreshInventoryUI()
    {
        //清空显示
        for (int i = 0; i < Inventory.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount does not shrink during
            // this loop and each index stays valid.
            Destroy(Inventory.GetChild(i).gameObject);
        }

        // The item count comes from ToolType, so ToolCount needs at least as many entries.
        var items = Player.ToolType.Length;
        for (int i = 0; i < items; i++)
        {
            GameObject obj = Instantiate(ToolItemPref, Inventory);
            var item = obj.GetComponent<InventoryItemScript>();
            // A click on an item calls OnClickTool, which fills the name and description texts.
            item.ClickHandler += OnClickTool;
            item.SRR = SRR;
            item.SetValue(Player.ToolType[i], Player.ToolCount[i]);
        }
    }

    //更改头像
    public void ChangeAvatar()
    {
        ChangeAvatarUI.gameObject.SetActive(true);
    }

    //更改名字
    public void ChangeName()
    {
        ChangeNameUI.SetDisplayName(DisplayName.text);
        ChangeNameUI.gameObject.SetActive(true);
    }

    //随机匹配
    public void ClickRandomMatch()
    {
        if (!RoomFunctionEnble)
        {
            Debug.Log("Connect coroutine is in progress.");
            return;
        }
        RoomFunctionEnble = false;
        StartCoroutine(RandomMatchCo());
    }

    private IEnumerator RandomMatchCo()
    {
        MatchMode = 0;

        // The tip lasts 30 seconds, the same as the wait limit below.
        GlobalTipScript.Instance().ShowTip("处理中，请稍后", 30);
        remote.Login(GameGlobal.LocalPlayer.SessionID);
        remote.JoinRandomRoom(IsSmall ? 2 : 4);

        HasEnterRoom = false;
        var now = Time.time;
        // Ends on entry, failure or timeout; for example, a wait that starts at Time.time 12.0
        // gives up once Time.time passes 42.0.
        yield return new WaitUntil(() => HasEnterRoom || RoomOperationFailed || (Time.time - now > 30));

        // Failure is checked first, so a failure and an entry in the same frame count as a
        // failure.
        if (RoomOperationFailed)//加入房间失败
        {
            GlobalTipScript.Instance().ShowTip("无法加入房间", 5);

            remote.LeaveRoom();
            BasePanelUI.SetActive(true);
            RoomOperationFailed = false;
            RoomFunctionEnble = true;
            yield break;
        }

        // ClickRandomMatch never hid the base panel, so this branch only leaves the room and
        // unlocks.
        if (!HasEnterRoom)
        {
            GlobalTipScript.Instance().ShowTip("操作超时，请重试", 5);

            remote.LeaveRoom();
            RoomFunctionEnble = true;

            yield break;
        }

        // Success path: the lobby is swapped for the in-room panel, whose OnRoomClose later brings
        // the lobby back.
        BasePanelUI.SetActive(false);
        InRoomUI.gameObject.SetActive(true);
        GlobalTipScript.Instance().HideTip();
        RoomFunctionEnble = true;
    }

    //自定义匹配
    public void ClickCreateRoom()
    {
        if (!RoomFunctionEnble)
        {
            Debug.Log("Connect coroutine is in progress.");
            return;
        }
        RoomFunctionEnble = false;
        StartCoroutine(CreateRoomCo());
    }

    /// <summary>
    /// Follows the same wait and branches as RandomMatchCo but sends CreateRoom.
    /// </summary>
    private IEnumerator CreateRoomCo()
    {
        MatchMode = 1;

        GlobalTipScript.Instance().ShowTip("处理中，请稍后", 30);
        remote.Login(GameGlobal.LocalPlayer.SessionID);
        remote.CreateRoom(IsSmall ? 2 : 4);

        HasEnterRoom = false;
        var now = Time.time;
        yield return new WaitUntil(() => HasEnterRoom || RoomOperationFailed || (Time.time - now > 30));

        if (RoomOperationFailed)//加入房间失败
        {
            GlobalTipScript.Instance().ShowTip("无法加入房间", 5);

            remote.LeaveRoom();
            BasePanelUI.SetActive(true);
            RoomOperationFailed = false;
            RoomFunctionEnble = true;
            yield break;
        }

        if (!HasEnterRoom)
        {
            GlobalTipScript.Instance().ShowTip("操作超时，请重试", 5);

            remote.LeaveRoom();
            RoomFunctionEnble = true;

            yield break;
        }

        BasePanelUI.SetActive(false);
        InRoomUI.gameObject.SetActive(true);
        GlobalTipScript.Instance().HideTip();
        RoomFunctionEnble = true;
    }

    //加入房间
    public void ClickJoinRoom()
    {
        // The join panel reports back through OnJoinRoom, which starts JoinRoomCo or restores this
        // panel.
        BasePanelUI.SetActive(false);
        EnterRoomUI.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlike the other two coroutines, the timeout branch also restores the base panel, because
    /// ClickJoinRoom hid it.
    /// </summary>
    private IEnumerator JoinRoomCo(string roomid)
    {
        MatchMode = 2;

        GlobalTipScript.Instance().ShowTip("处理中，请稍后", 30);
        remote.Login(GameGlobal.LocalPlayer.SessionID);
        remote.JoinRoom(roomid);

        HasEnterRoom = false;
        var now = Time.time;
        yield return new WaitUntil(() => HasEnterRoom || RoomOperationFailed || (Time.time - now > 30));

        if (RoomOperationFailed)//加入房间失败
        {
            GlobalTipScript.Instance().ShowTip("无法加入房间", 5);

            remote.LeaveRoom();
            BasePanelUI.SetActive(true);
            RoomOperationFailed = false;
            RoomFunctionEnble = true;
            yield break;
        }

        if (!HasEnterRoom)
        {
            GlobalTipScript.Instance().ShowTip("操作超时，请重试", 5);

            remote.LeaveRoom();
            BasePanelUI.SetActive(true);
            RoomFunctionEnble = true;

            yield break;
        }

        BasePanelUI.SetActive(false);
        InRoomUI.gameObject.SetActive(true);
        GlobalTipScript.Instance().HideTip();
        RoomFunctionEnble = true;
    }

    /// <summary>
    /// Blocks a second ad coroutine; it is cleared as soon as ShowRewardAD is called, not when the
    /// ad ends.
    /// </summary>
    private bool watching_reward = false;
    // 广告按键事件
    public void PlayAD()
    {
        //防止重复点击
        if (watching_reward)
            return;
        watching_reward = true;
        GlobalTipScript.Instance().ShowTip("请稍后，广告加载中...", 30);
        StartCoroutine(ShowRewardADCo());
    }

    private IEnumerator ShowRewardADCo()
    {//等待广告播放就绪
        // This wait has no time limit, so the coroutine stays here until the ad reports ready.
        yield return new WaitUntil(() => Configuration.Config.RewardADReady);
        //播放
        Configuration.Config.RewardAD.OnUserEarnedReward -= RewardAD_OnUserEarnedReward;
        // Paired with the removal just above, so repeated plays leave a single reward handler
        // attached.
        Configuration.Config.RewardAD.OnUserEarnedReward += RewardAD_OnUserEarnedReward;
        Configuration.Config.ShowRewardAD();
        watching_reward = false;
    }

    public void ClickEMail()
    {
    }

    public void ChooseSmall(bool small)
    {
        IsSmall = small;
        if (IsSmall)
        {
            SmallRatio.sprite = SRR.CheckRatioSprite;
            LargeRatio.sprite = SRR.UncheckRatioSprite;
        }
        else
        {
            SmallRatio.sprite = SRR.UncheckRatioSprite;
            LargeRatio.sprite = SRR.CheckRatioSprite;
        }
    }

    //点击背包道具
    public void OnClickTool(int index)
    {
        // The index is used directly as a position in GameGlobal.AllToolType.
        var t = GameGlobal.AllToolType[index];
        ToolName.text = t.ToolName;
        ToolDesc.text = t.ToolDesc;
    }

    //返回上一层
    public void Close()
    {
        gameObject.SetActive(false);
        // StartupScript listens to this event and shows its title screen again.
        OnPageClose?.Invoke();
    }

    //房间关闭事件
    private void InRoomUI_OnRoomClose(bool gamestart)
    {
        // When the game starts, the lobby stays hidden.
        if (!gamestart)
            BasePanelUI.SetActive(true);
    }
}
