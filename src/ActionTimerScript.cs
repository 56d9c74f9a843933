/*
 * Shows each countdown value from GameLogic's UpdateTimeHandler in the text, coloured normal above
 * 5 and alert at 5 or below, so 6 is normal and 5 is alert.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionTimerScript : MonoBehaviour
{
    [SerializeField]
    GameLogic GL;

    [SerializeField]
    Text CountDownText;

    [SerializeField]
    Color NormalColor;

    [SerializeField]
    Color AlertColor;
    // Start is called before the first frame update
    void Start()
    {
        GL.UpdateTimeHandler += OnUpdateTime;
    }

    void OnUpdateTime(int time)
    {
        if (time > 5)
        {
            CountDownText.color = NormalColor;
        }
        else
        {
            CountDownText.color = AlertColor;
        }

        CountDownText.text = time.ToString();
    }
}
