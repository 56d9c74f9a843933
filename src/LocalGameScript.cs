/*
 * Sets up and starts an offline game against AI. Awake makes sure a persistent RemoteAdapter
 * object holds a fresh RemoteAdapterLocal, and the radio buttons set IsSimple and IsSmall.
 * StartLocalGame copies these into GameGlobal and takes the adapter through login, room creation,
 * join, ready and confirm. It then loads MainGame additively while showing progress. When loading
 * completes, the script fills the room with the local player and AI players, hands the adapter to
 * GameLogic and unloads Startup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LocalGameScript : MonoBehaviour
{
    [SerializeField]
    private Sprite RatioChecked;
    [SerializeField]
    private Sprite RatioUncheck;
    [SerializeField]
    private Image SimpleRatio;
    [SerializeField]
    private Image HardRatio;
    [SerializeField]
    private Image SmallRatio;
    [SerializeField]
    private Image LargeRatio;
    private bool IsSimple=true;
    private bool IsSmall = true;
    private RemoteAdapterLocal remote;

    public delegate void PageClose();
    public delegate void StartLocalGameHandler();
    public event PageClose OnPageClose;
    public event StartLocalGameHandler OnStartLocalGame;
    private void Awake()
    {
        GameObject go = GameObject.Find("RemoteAdapter");
        // The adapter object is created once and kept across scene loads; DontDestroyOnLoad is
        // applied only when it is new.
        if(go==null)
        {
            go = new GameObject("RemoteAdapter");
            DontDestroyOnLoad(go);
        }
        else
        {
            // An existing local adapter is destroyed so each page instance gets one with no
            // earlier state.
            var oldRemote = go.GetComponent<RemoteAdapterLocal>();
            if (oldRemote != null)
                Destroy(oldRemote);
        }
        remote=go.AddComponent<RemoteAdapterLocal>();
    }
    

    public void StartLocalGame()
    {
        GameGlobal.IsSimple = IsSimple;
        GameGlobal.PlayWithAI = true;
        // Small means 2 players and large means 4.
        GameGlobal.PlayerCount = IsSmall ? 2 : 4;

        PlayerData Local = GameGlobal.LocalPlayer;
        // The adapter is taken through the same sequence an online room uses: login, create, join,
        // ready, then confirm.
        remote.Login(Local.SessionID);
        remote.CreateRoom(GameGlobal.PlayerCount);
        remote.JoinRoom("1234");
        remote.SetRoomReady("1234");
        remote.SetConfirmToPlay();
        StartCoroutine("LoadMainGame");
    }

    public void ChooseSimple(bool simple)
    {
        if (simple)
        {
            SimpleRatio.sprite = RatioChecked;
            HardRatio.sprite = RatioUncheck;
        }
        else
        {
            SimpleRatio.sprite = RatioUncheck;
            HardRatio.sprite = RatioChecked;
        }
        IsSimple = simple;
    }

    public void ChooseSmall(bool small)
    {
        if (small)
        {
            SmallRatio.sprite = RatioChecked;
            LargeRatio.sprite = RatioUncheck;
        }
        else
        {
            SmallRatio.sprite = RatioUncheck;
            LargeRatio.sprite = RatioChecked;
        }
        IsSmall = small;
    }

    public void Close()
    {
        gameObject.SetActive(false);
        OnPageClose?.Invoke();
    }

    IEnumerator LoadMainGame()
    {
        // Scene activation is left on, so loading runs to completion and completed calls
        // FinishLoadMainGame.
        AsyncOperation loading = SceneManager.LoadSceneAsync("MainGame", LoadSceneMode.Additive);
        loading.completed += FinishLoadMainGame;
        while (true)
        {
            // Progress shown is loading.progress as a percent, e.g. 0.45 shows 45; from 0.9 it
            // shows 100 and stops. The 60-second duration keeps the tip up while loading.
            if (loading.progress >= 0.9f)
            {
                GlobalTipScript.Instance().ShowTip(string.Format("加载中({0:d}%)", 100),60);
                break;
            }
            GlobalTipScript.Instance().ShowTip(string.Format("加载中({0:d}%)", (int)(loading.progress*100)),60);
            yield return null;
        }
    }

    private void FinishLoadMainGame(AsyncOperation obj)
    {
        remote.ReportLoading(100);
        var room = remote.GetCurrentRoom();
        PlayerData Local = GameGlobal.LocalPlayer;
        //tool debug:
        Local.ToolType = new int[] { (int)GameCard.ToolTypeID.Aim, (int)GameCard.ToolTypeID.Eye };
        // ToolType and ToolCount are parallel arrays, so the counts 1 and 2 belong to Aim and Eye
        // respectively.
        Local.ToolCount = new int[] { 1, 2 };
        // The local player is added before the AI players and made team owner.
        room.Players.Add(Local.SessionID, Local);
        room.TeamOwner = Local.SessionID;
        // Adds PlayerCount - 1 AI seats; for example, 4 players gives AI_0 to AI_2, each with a
        // random avatar from 0 to 6 and a name prefix that depends on difficulty.
        for (int i = 0; i < GameGlobal.PlayerCount-1; ++i)
        {
            var sessionid = "AI_"+i.ToString();
            room.Players.Add(sessionid, new PlayerData()
            {
                AvatarID = UnityEngine.Random.Range(0, 7),
                PlayerName = (IsSimple ? "简单AI_" : "普通AI_")+i.ToString(),
                SessionID = sessionid
            });
        }
        // GameLogic receives the adapter before Startup is unloaded and MainGame is made the
        // active scene.
        GameObject.Find("GameLogic").GetComponent<GameLogic>().RemoteAdapterInstance = remote;
        Debug.Log("Local FinishLoadMainGame");
        SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName("Startup"));
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
    }


}
