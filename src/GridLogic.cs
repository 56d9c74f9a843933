/*
 * Drives one board cell: it tints its sprite by state, hides its unknown cover once exposed,
 * toggles a protect overlay and holds the character standing on it.
 */
using UnityEngine;


public class GridLogic : MonoBehaviour
{
    /// <summary>
    /// Each value's ordinal indexes StateColor in SetState, so that array needs four colours in
    /// this order.
    /// </summary>
    public enum GridState
    {
        Normal,
        Selected,
        CanMove,
        Disable,
        
    };
    
    [SerializeField] private GameObject ProtectMask;
    public GameObject UnknowMask;
    public bool Exposed = false;
    [SerializeField] private SpriteRenderer GridImage;
    [SerializeField] private Sprite NormalSprite, HighlightSprite;
    [SerializeField] private Color[] StateColor;
    public int Row, Col;

    private GameObject Character;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ExposeContent()
    {
        UnknowMask.SetActive(false);
        Exposed = true;
    }

    public void SetState(GridState state)
    {
        var c = StateColor[(int)state];

        GridImage.material.color = c;
    }

    public void AssignID(int row, int col)
    {
        Row = row;
        Col = col;
    }

    public void EnableProtectMask(bool enable)
    {
        ProtectMask.SetActive(enable);
    }

    public void AssignCharacter(GameObject character)
    {
        character.transform.position = transform.position + new Vector3(0f, 0.7f, 0f);
        Character = character;
        // Sorting orders go ten per row, with the mask one above the character: on Row 2 they get
        // 21 and 22, which draw above row 1's 11 and 12.
        Character.GetComponent<SpriteRenderer>().sortingOrder = Row * 10 + 1;
        ProtectMask.GetComponent<SpriteRenderer>().sortingOrder = Row * 10 + 2;
    }

    public GameObject GetCharacter()
    {
        return Character;
    }

    /// <summary>
    /// Changes only the reference; unlike AssignCharacter, it neither moves the object nor sets
    /// sorting orders.
    /// </summary>
    public void SetCharacter(GameObject character)
    {
        Character = character;
    }
}
