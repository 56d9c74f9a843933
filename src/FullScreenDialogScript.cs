/*
 * A confirm/cancel dialog: ShowMessage sets its text, and ClickButton passes which button was
 * pressed to OnButtonClick subscribers, which decide whether to hide it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullScreenDialogScript : MonoBehaviour
{
    [SerializeField]
    private Text DisplayText;
    public delegate void ButtonClickHandler(bool isConfirm);
    public event ButtonClickHandler OnButtonClick;
    public void ShowMessage(string message)
    {
        DisplayText.text = message;
    }
    public void ClickButton(bool isConfirm)
    {
        OnButtonClick?.Invoke(isConfirm);
    }
}
