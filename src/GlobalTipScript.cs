/*
 * Shows a tip message that hides itself when its countdown runs out. Instance gives static access;
 * the reference is set in Start or found by scene path on the first call.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlobalTipScript : MonoBehaviour
{
    [SerializeField]
    private Text DisplayText;
    
    private float ShowTimeLeft = 0;

    private static GlobalTipScript GT;

    // Start is called before the first frame update
    void Start()
    {
        GT = this;
    }

    // Update is called once per frame
    void Update()
    {
        if(ShowTimeLeft>0)
        {
            // Counts down each frame; once the time is at or below zero the object deactivates,
            // which also stops Update.
            ShowTimeLeft -= Time.deltaTime;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void ShowTip(string text,float time= 5)
    {
        DisplayText.text = text;
        // Durations are clamped to 0–60 seconds; a duration of 0 hides the tip on the next frame.
        ShowTimeLeft = Mathf.Clamp(time,0,60);
        gameObject.SetActive(true);
    }

    public void HideTip()
    {
        // Zeroing the time lets Update deactivate the tip on the next frame.
        ShowTimeLeft = 0;
    }

    public static GlobalTipScript Instance()
    {
        if (GT == null)
            GT = GameObject.Find("/StartupPage/GlobalTip").GetComponent<GlobalTipScript>();
        return GT;
    }
}
