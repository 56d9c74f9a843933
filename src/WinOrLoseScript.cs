using UnityEngine;

public class WinOrLoseScript : MonoBehaviour
{
    [SerializeField]
    private RectTransform TextImage;

    //点击了确认按钮
    public delegate void ClickOK();
    public event ClickOK OnClickOK;

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    //直接返回主页面
    public void OnGobackClick()
    {
        OnClickOK?.Invoke();
    }

    /// <summary>
    /// Only the vertical anchored position changes: y is 0 for a win and 150 for a loss, and x is
    /// kept.
    /// </summary>
    public void SetWin(bool win)
    {
        var rec = TextImage.anchoredPosition;

        if (win)
            rec.y = 0;
        else
            rec.y = 150;

        TextImage.anchoredPosition = rec;
    }
}
