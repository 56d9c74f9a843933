using UnityEngine;
using UnityEngine.UI;

public class ToolInfoScript : MonoBehaviour
{
    [SerializeField]
    private Text ToolName;
    [SerializeField]
    private Text ToolDesc;
    [SerializeField]
    private Button UseButton;

    //正在使用道具
    public delegate void OnUseTool(int type);
    public OnUseTool UseToolHandler;

    private int ToolType;

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// type indexes GameGlobal.AllToolType and is kept for the use button. enable affects only
    /// whether the button is interactable.
    /// </summary>
    public void SetValue(int type, bool enable)
    {
        ToolType = type;

        var t = GameGlobal.AllToolType[type];

        ToolName.text = t.ToolName;
        ToolDesc.text = t.ToolDesc;

        UseButton.interactable = enable;
    }

    public void OnUseToolButton()
    {
        //使用道具
        UseToolHandler?.Invoke(ToolType);
    }
}
