/*
 * Collects a six-digit room number from keypad calls and hands it to OnJoinRoom subscribers.
 * RoomID and InputIndex hold the digits and their count, and OnEnable clears both each time the
 * panel is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EnterRoomScript : MonoBehaviour
{
    [SerializeField]
    private Text DisplayNumber;
    private System.String RoomID = "";
    private int InputIndex = 0;
    public delegate void OnJoinRoomHandler(string roomid);
    public event OnJoinRoomHandler OnJoinRoom;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnEnterNumber(int number)
    {
        // Digits after the sixth are ignored.
        if (InputIndex >= 6)
            return;
        RoomID += number.ToString();
        DisplayNumber.text = RoomID;
        InputIndex++;
    }

    public void OnBackSpace()
    {
        if (InputIndex == 0)
            return;
        InputIndex--;
        RoomID = RoomID.Substring(0, InputIndex);
        DisplayNumber.text = RoomID;
    }

    private void OnEnable()
    {
        RoomID = "";
        InputIndex = 0;
        DisplayNumber.text = "";
    }

    public void OnJoin()
    {
        // Fewer than six digits shows an error tip and keeps the panel open.
        if (RoomID.Length != 6)
        {
            GlobalTipScript.Instance().ShowTip("错误的房间编号！");
            return;
        }
        OnJoinRoom?.Invoke(RoomID);
        gameObject.SetActive(false);
    }

    public void Close()
    {
        // Null tells subscribers the panel was closed without joining.
        OnJoinRoom?.Invoke(null);
        gameObject.SetActive(false);
    }
}
