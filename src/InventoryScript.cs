/*
 * Builds the local player's tool slots and toggles a tool info panel. SetValue creates one slot
 * for each entry of LocalPlayer.ToolType, with the matching count. Clicking a slot opens the
 * panel, and using a tool goes through GameLogic. On success, every slot is refreshed from the
 * player's arrays. lasttype remembers which tool's panel is open.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryScript : MonoBehaviour
{
    [SerializeField]
    private ToolInfoScript ToolInfoUI;
    [SerializeField]
    private Transform ToolContainer;
    [SerializeField]
    private GameLogic GL;
    [SerializeField]
    private GameObject ToolItemPref;
    private PlayerData LocalPlayer;
    private StaticResourcesRefScript ResRef;
    // Start is called before the first frame update
    void Start()
    {
        ToolInfoUI.UseToolHandler += OnUseTool;
        LocalPlayer = GameGlobal.LocalPlayer;
        GL.UseToolResultHandler += GL_UseToolResultHandler;
        // ResRef is found here, so SetValue must run after Start because it hands ResRef to each
        // slot.
        ResRef= GameObject.Find("StaticResources").GetComponent<StaticResourcesRefScript>();
    }

    private void GL_UseToolResultHandler(int type, bool success)
    {
        if(success)
        {
            int[] tooltypes = LocalPlayer.ToolType;
            int[] toolcounts = LocalPlayer.ToolCount;
            // The refresh assumes slot i still matches array index i, as laid out by SetValue.
            for (int i=0;i< ToolContainer.childCount;i++)
            {
                var tool = ToolContainer.GetChild(i).GetComponent<InventoryItemScript>();
                tool.SetValue(tooltypes[i], toolcounts[i]);
            }
        }
    }

    public void SetValue()
    {
        int[] tooltypes = LocalPlayer.ToolType;
        int[] toolcounts = LocalPlayer.ToolCount;
        for (int i = 0; i < tooltypes.Length; i++)
        {
            var tool = Instantiate(ToolItemPref, ToolContainer).GetComponent<InventoryItemScript>();
            tool.SetValue(tooltypes[i], toolcounts[i]);
            tool.SRR = ResRef;
            tool.ClickHandler += Itemscript_ClickHandler;
        }
    }

    /// <summary>
    /// -1 means no tool panel is open.
    /// </summary>
    private int lasttype = -1;
    private void Itemscript_ClickHandler(int type)
    {
        // Clicking the same tool again closes the panel.
        if(lasttype==type)
        {
            lasttype = -1;
            ToolInfoUI.gameObject.SetActive(false);
            return;
        }
        lasttype = type;
        int[] tooltypes = LocalPlayer.ToolType;
        int[] toolcounts = LocalPlayer.ToolCount;
        int i=0;
        // Finds the clicked type's array index to check whether any remain; for example, types
        // {3,5} with counts {1,0} open the panel for 5 with usable set to false.
        for (; i < tooltypes.Length; i++)
        {
            if (tooltypes[i] == type)
                break;
        }
        ToolInfoUI.SetValue(type, toolcounts[i] > 0);
        ToolInfoUI.gameObject.SetActive(true);
    }

    private void OnUseTool(int type)
    {
        GL.UseTool(type);
        ToolInfoUI.gameObject.SetActive(false);
        // Reset so the next click on any tool opens the panel again.
        lasttype = -1;
    }

    public void HideToolInfo()
    {
        ToolInfoUI.gameObject.SetActive(false);
        lasttype = -1;
    }
}
