/*
 * One inventory slot: it shows a tool sprite and count and passes its tool type to ClickHandler
 * when clicked. SRR must be assigned before Start, because Start looks up the sprite by ToolType.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryItemScript : MonoBehaviour
{
    [SerializeField]
    private Image ToolImage;
    [SerializeField]
    private Text ToolCountText;
    public StaticResourcesRefScript SRR;
    public int ToolType;
    public int ToolCount;
    public delegate void OnClickTool(int type);
    public event OnClickTool ClickHandler;

    // Start is called before the first frame update
    void Start()
    {
        ToolCountText.text = ToolCount.ToString();
        ToolImage.sprite = SRR.ToolSprites[ToolType];
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetValue(int tooltype,int toolcount)
    {
        ToolCount = toolcount;
        ToolType = tooltype;
        // Only the count text is refreshed here; the sprite is set once in Start.
        ToolCountText.text = ToolCount.ToString();
    }

    public void OnClick()
    {
        ClickHandler?.Invoke(ToolType);
    }

}
