/*
 * Boots the title screen. Awake makes sure there is one persistent "StaticResources" object and
 * one AudioListener. The Start coroutine wires the two mode pages' close events and caps the frame
 * rate. On the first load only, it fetches the server configuration, applies the ad flag, shows
 * the announcement at most once a day and waits for it to close before showing the title. Pressing
 * Escape twice within 3 seconds quits.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class StartupScript : MonoBehaviour
{
    //StaticResource prefab
    [SerializeField]
    private GameObject SSRPref;

    //配置文件
    [SerializeField]
    private TextAsset ServerEntry;

    //显示公告
    [SerializeField]
    private Transform AnnouncementUI;
    [SerializeField]
    private Text Announcement;

    //启动界面
    [SerializeField]
    private GameObject Title;

    //模式界面 ComputerOption;   OnLineModeUI
    [SerializeField]
    private LocalGameScript ComputerOption;
    [SerializeField]
    private OnLineModeScript OnLineModeUI;

    private bool wantstoquit;

    #region Unity Life Cycle

    //先完成初始化
    private void Awake()
    {
        // The lookup by name keeps a scene reload from making a second copy, and other scripts
        // find the object by this same name.
        if (GameObject.Find("StaticResources") == null)
        {
            var obj = Instantiate(SSRPref);
            obj.name = "StaticResources";
            DontDestroyOnLoad(obj);
        }

        if (GameObject.Find("AudioListener") == null)
        {
            GameObject go = new GameObject("AudioListener");
            go.AddComponent<AudioListener>();
            DontDestroyOnLoad(go);
        }
    }

    // Start is called before the first frame update
    private IEnumerator Start()
    {
        OnLineModeUI.OnPageClose += OnPageCloseEvent;
        ComputerOption.OnPageClose += OnPageCloseEvent;

        Application.targetFrameRate = 30;

        // Conf is stored after the first successful fetch, so later loads go straight to the
        // title.
        if (ServerConfItem.Conf == null)
        {
            //更新配置
            GlobalTipScript.Instance().ShowTip("检查数据中...", 15);

            // The text of the ServerEntry asset is used as the request URL.
            UnityWebRequest fetchserver = UnityWebRequest.Get(ServerEntry.text);
            fetchserver.timeout = 15;
            yield return fetchserver.SendWebRequest();

            if (fetchserver.result != UnityWebRequest.Result.Success)
            {
                GlobalTipScript.Instance().ShowTip("无法获取服务器配置", 5);
                fetchserver.Dispose();
                // On failure the coroutine ends here, so the title is never activated.
                yield break;
            }
            GlobalTipScript.Instance().HideTip();

            var server = fetchserver.downloadHandler.text;
            fetchserver.Dispose();
            Debug.Log("server:" + server);

            var conf = ServerConfItem.FromJson(server);
            ServerConfItem.Conf = conf;

            //更新广告设置
            GameObject.Find("UnityAds").GetComponent<Configuration>().EnableAD = conf.EnableAD;

            var lastdate = PlayerPrefs.GetString("AnnounccementShowedDate", "");
            var today = DateTime.Today.ToShortDateString();

            // The stored date must differ from today's short date string and the announcement must
            // be non-empty; the date is saved before it is shown, so it appears at most once a
            // day.
            if (today != lastdate && conf.Announcement.Length > 0)
            {
                PlayerPrefs.SetString("AnnounccementShowedDate", today);
                Announcement.text = conf.Announcement;
                AnnouncementUI.gameObject.SetActive(true);
            }

            // HideAnnouncement ends this wait; if the panel was not activated above and starts
            // inactive, the wait passes at once.
            yield return new WaitUntil(() => !AnnouncementUI.gameObject.activeSelf);
        }

        Title.SetActive(true);
    }

    private void OnDestroy()
    {
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application_wantsToQuit();
        }
    }

    #endregion Unity Life Cycle

    #region SP

    /// <summary>
    /// The first press arms the flag and schedules ResetWantToQuit by name after 3 seconds; only a
    /// second press inside that window calls Application.Quit.
    /// </summary>
    private void Application_wantsToQuit()
    {
        if (wantstoquit)
        {
            Application.Quit();
        }
        else
        {
            wantstoquit = true;
            GlobalTipScript.Instance().ShowTip("3秒内再按一次退出应用", 3);
            Invoke("ResetWantToQuit", 3);
        }
    }

    private void ResetWantToQuit()
    {
        wantstoquit = false;
    }

    private void OnPageCloseEvent()
    {
        // Both mode pages hide themselves before raising this event, so the title becomes the only
        // visible page.
        Title.SetActive(true);
    }

    #endregion SP

    #region 按钮事件

    public void CheckVersion()
    {
    }

    public void PlayWithComputer()
    {
        Title.SetActive(false);
        ComputerOption.gameObject.SetActive(true);
    }

    public void StartOnLineMode()
    {
        Title.SetActive(false);
        OnLineModeUI.gameObject.SetActive(true);
    }

    public void HideAnnouncement()
    {
        AnnouncementUI.gameObject.SetActive(false);
    }

    #endregion 按钮事件
}
