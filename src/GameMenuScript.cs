/*
 * In-game menu. The back button or Escape opens a full-screen leave dialog; confirm raises OnQuit
 * and cancel hides the dialog. The menu also toggles background music mute and opens a help panel.
 */
using UnityEngine;
using UnityEngine.UI;


public class GameMenuScript : MonoBehaviour
{
    public delegate void Quit();
    public event Quit OnQuit;
    [SerializeField]
    private GameObject FullScreen;
    [SerializeField]
    private Sprite[] SoundSprite;
    [SerializeField]
    private Image MuteButton;
    [SerializeField]
    private AudioSource BackGroundMusic;
    [SerializeField]
    private GameObject GreenHandUI;


    private bool mute = false;
    // Start is called before the first frame update
    void Start()
    {
        FullScreenDialogScript FS = FullScreen.GetComponent<FullScreenDialogScript>();
        // The message and handler are set once here, so the dialog is wired before OnGoBack can
        // show it.
        FS.ShowMessage("您确定要离开当前棋局吗？");
        FS.OnButtonClick += Full_OnButtonClick;
        BackGroundMusic.Play();
    }

    private void Full_OnButtonClick(bool isConfirm)
    {
        if (isConfirm)
        {
            OnQuit?.Invoke();
        }
        else
        {
            FullScreen.SetActive(false);
        }
    }


    public void OnGoBack()
    {
        FullScreen.SetActive(true);
    }

    public void OnMute()
    {
        // Each press flips mute. SoundSprite[1] is shown while muted and SoundSprite[0] while
        // sound is on, so the array needs at least two sprites.
        mute = !mute;
        if (mute)
        {
            MuteButton.sprite = SoundSprite[1];
            BackGroundMusic.mute = true;
        }
        else
        {
            MuteButton.sprite = SoundSprite[0];
            BackGroundMusic.mute = false;
        }
    }

    public void OnGreenHand()
    {
        GreenHandUI.SetActive(true);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape only opens the dialog; leaving still requires confirm.
            OnGoBack();
        }
    }
}
