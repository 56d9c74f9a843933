/*
 * Animates one slot of the player-order reveal: it keeps showing random players' avatars and names
 * with a sound, then settles on the player at AssignedIndex. PlayerOrderScript sets playerDatas,
 * sprites, ConfirmIndex and AssignedIndex before activating the object, so Start sees them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OrderItemScript : MonoBehaviour
{
    [SerializeField]
    private Image Avatar;
    [SerializeField]
    private Text PlayerName;
    [SerializeField]
    private AudioSource sound;

    private readonly float FlashTime = 0.2f;
    private float ConfirmIncTime = 1;//ime时间内必须嗯增加一级

    public List<PlayerData> playerDatas;
    public int ConfirmIndex;
    public Sprite[] sprites;
    public int AssignedIndex;   //被指派给的玩家选取

    private float TimeLeft;
    private float FlashTimeLeft;


    private int LastIndex;

    // Start is called before the first frame update
    private void Start()
    {
        //设置随机选取终止时间
        TimeLeft = AssignedIndex + 1;
        // Stop times are 1, 2, 3 and 3 seconds for indexes 0 to 3, so the last two slots settle
        // together.
        if (AssignedIndex == 3)
            TimeLeft -= 1;
    }

    // Update is called once per frame
    private void Update()
    {
        if (TimeLeft > 0)
        {
            // About once a second ConfirmIndex rises by one, which moves the random range up to
            // later players in the list.
            if (ConfirmIncTime < 0)
            {
                ConfirmIndex++;
                ConfirmIncTime = 1;
            }
            ConfirmIncTime -= Time.deltaTime;
            TimeLeft -= Time.deltaTime;

            // Only on the frame where the time runs out is the assigned player shown, and the
            // TimeLeft check above stops all later updates.
            if (TimeLeft < 0)
            {
                var player = playerDatas[AssignedIndex];
                SetInfo(sprites[player.AvatarID], player.PlayerName);
            }
            else
            {
                if (FlashTimeLeft < 0)
                {
                    // Picks are spaced 0.2 seconds apart; between picks, only the countdown runs.
                    FlashTimeLeft = FlashTime;

                    //随机选择（需与之前选择的玩家不重复)
                    int next = UnityEngine.Random.Range(ConfirmIndex, playerDatas.Count);
                    // On a repeat, the next index is shown instead (wrapping to ConfirmIndex), and
                    // LastIndex keeps its old value.
                    if (next == LastIndex)
                        next = LastIndex + 1 < playerDatas.Count ? LastIndex + 1 : ConfirmIndex;
                    else
                        LastIndex = next;

                    //刷新
                    var player = playerDatas[next];
                    SetInfo(sprites[player.AvatarID], player.PlayerName);
                }
                else
                    FlashTimeLeft -= Time.deltaTime;
            }
        }
    }

    private void SetInfo(Sprite avatar, string DisplayName)
    {
        Avatar.sprite = avatar;
        PlayerName.text = DisplayName;
        sound.Play();
    }
}
