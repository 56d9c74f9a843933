using UnityEngine;
using UnityEngine.UI;

public class SoldierInfoScript : MonoBehaviour
{
    [SerializeField]
    private Image OrderType;
    [SerializeField]
    private Text[] SoldierType;

    [SerializeField]
    private Color TextNormal;
    [SerializeField]
    private Color TextHighLight;

    private int CurrentHighlight;

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Moves the text highlight: type 6 highlights index 0 and type 1 highlights index 5. 6 - type
    /// must stay inside SoldierType, and the previous highlight is cleared first.
    /// </summary>
    public void SetVal(Color color, int type)
    {
        OrderType.color = color;

        SoldierType[CurrentHighlight].color = TextNormal;

        CurrentHighlight = 6 - type;
        SoldierType[CurrentHighlight].color = TextHighLight;
    }
}
