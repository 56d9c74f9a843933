/*
 * Avatar picker panel: Start fills a container with one button per avatar sprite, and a click
 * moves the highlight. Save raises OnSaveAvatar with the chosen index and hides the panel, while
 * Cancel hides it without raising anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeAvatarScript : MonoBehaviour
{
    public delegate void SaveAvatarHandler(int index);
    public event SaveAvatarHandler OnSaveAvatar;

    [SerializeField]
    GameObject AvatarItemPref;

    [SerializeField]
    Transform AvatarContainer;

    [SerializeField]
    StaticResourcesRefScript SRR;

    [SerializeField]
    Color Normal;

    [SerializeField]
    Color Selected;

    public int CurrentSelect = 0;
    // Start is called before the first frame update
    void Start()
    {
        // Overwrites any serialized reference with the component found on the object named
        // "StaticResources".
        SRR = GameObject.Find("StaticResources").GetComponent<StaticResourcesRefScript>();
        for (int i = 0; i < SRR.AvatarSprites.Length; ++i)
        {
            // A per-iteration copy, so each click handler captures its own index rather than the
            // shared loop variable.
            int temp = i;
            var item = Instantiate(AvatarItemPref, AvatarContainer);
            item.transform.GetChild(0).GetComponent<Image>().sprite = SRR.AvatarSprites[i];

            var button = item.GetComponentInChildren<Button>();
            button.onClick.AddListener(() =>
            {
                ChooseAvatar(temp);
            });

            if (i == CurrentSelect)
            {
                item.GetComponent<Image>().color = Selected;
            }
        }
    }

    public void ChooseAvatar(int index)
    {
        // Relies on the container's child order matching the sprite order created in Start.
        // CurrentSelect keeps the last choice even after Cancel.
        AvatarContainer.GetChild(CurrentSelect).GetComponent<Image>().color = Normal;
        AvatarContainer.GetChild(index).GetComponent<Image>().color = Selected;

        CurrentSelect = index;
    }

    public void SaveAvatar()
    {
        OnSaveAvatar?.Invoke(CurrentSelect);
        gameObject.SetActive(false);
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }
}
