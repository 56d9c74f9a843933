/*
 * Shows one player's avatar and name in a UI item and toggles its highlight. Bind must run before
 * Start, because Start reads the player and image fields that Bind fills from the item's child
 * paths.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerLogic : MonoBehaviour
{
    private PlayerData Player;
    private Image AvatarImg;
    private Text PlayerName;
    private GameObject HighlightBG;

    private StaticResourcesRefScript SRR;
    public int SoilderCount = 0;
    public int SoilderIndex = 0;

    // Start is called before the first frame update
    void Start()
    {
        // Avatar sprites come from a scene object named StaticResources and are indexed by the
        // player's AvatarID.
        SRR = GameObject.Find("StaticResources").GetComponent<StaticResourcesRefScript>();

        AvatarImg.sprite = SRR.AvatarSprites[Player.AvatarID];
        PlayerName.text = Player.PlayerName;
    }

    public void Bind(GameObject item, PlayerData player)
    {
        Player = player;
        AvatarImg = item.transform.Find("Frame/Mask/Avatar").GetComponent<Image>();
        PlayerName = item.transform.Find("PlayerName/Text").GetComponent<Text>();
        HighlightBG = item.transform.Find("Highlight").gameObject;
    }

    public void EnableHighlight(bool enable)
    {
        HighlightBG.SetActive(enable);
    }
}
