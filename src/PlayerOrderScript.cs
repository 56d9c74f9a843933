/*
 * Collects players in order through AddByOrder and, in Start, gives each OrderItems slot the
 * shared list, the avatar sprites, a starting ConfirmIndex of 0 and its own index, then activates
 * it. Players must be added before Start because the slots are set up only once, and OrderItems
 * needs an entry for each player.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerOrderScript : MonoBehaviour
{
    private StaticResourcesRefScript SRR;
    [SerializeField]
    private float ConfirmIntval = 1; //逐个方框出现时间
    private List<PlayerData> playerDatas = new List<PlayerData>();
    [SerializeField]
    private OrderItemScript[] OrderItems;

    // Start is called before the first frame update
    private void Start()
    {
        SRR = GameObject.Find("StaticResources").GetComponent<StaticResourcesRefScript>();
        DisplayRandom();
    }

    // Update is called once per frame
    private void Update()
    {
    }

    private void DisplayRandom()
    {
        for (int i = 0; i < playerDatas.Count; i++)
        {
            OrderItems[i].playerDatas = playerDatas;
            OrderItems[i].ConfirmIndex = 0;
            OrderItems[i].sprites = SRR.AvatarSprites;
            OrderItems[i].AssignedIndex = i;
            OrderItems[i].gameObject.SetActive(true);
        }
    }

    public void AddByOrder(PlayerData data)
    {
        playerDatas.Add(data);
    }
}
