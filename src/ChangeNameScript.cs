/*
 * Lets the player build a name from a grid of character buttons and passes it to OnSaveNewName
 * subscribers. Start creates 43 buttons under WordContainer. Each button calls OnInputWord with
 * its own position. Start then fills the button labels from a random WordTable. NameWord and
 * InputIndex hold the typed text and its length, and typing, deleting and SetDisplayName all
 * update them.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeNameScript : MonoBehaviour
{
    [SerializeField]
    private Text DisplayName;
    [SerializeField]
    private Transform WordContainer;
    [SerializeField]
    private GameObject WordButtonPref;
    public string NameWord;
    public string WordTable;
    private int InputIndex = 0;
    public delegate void SaveNewNameHandler(string newname);
    public event SaveNewNameHandler OnSaveNewName;
    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < 43; i++)
        {
            // Copies the loop variable so each listener keeps its own index instead of all sharing
            // the final i.
            int temp = i;
            GameObject go = Instantiate(WordButtonPref, WordContainer);
            go.GetComponent<Button>().onClick.AddListener(()=> { OnInputWord(temp); });
        }
        OnGenerateNewWord();
    }

    public void OnInputWord(int index)
    {
        // At most four characters can be typed; once InputIndex reaches 4, further presses are
        // ignored.
        if (InputIndex > 3)
            return;
        InputIndex++;
        NameWord += WordTable[index];
        UpdateDisplayName();
    }

    public void OnGenerateNewWord()
    {
        // The table is as long as the button count, so button i both shows and types WordTable[i].
        WordTable = GameGlobal.GenerateRandomNameWord(WordContainer.childCount);
        for (int i = 0; i < WordContainer.childCount; i++)
            WordContainer.GetChild(i).GetComponentInChildren<Text>().text = WordTable[i].ToString();
    }

    public void OnGenerateRandomName()
    {
        SetDisplayName(GameGlobal.GenerateRandomName());
        UpdateDisplayName();
    }

    public void SetDisplayName(string name)
    {
        NameWord = name;
        // InputIndex follows the new name's length, so a name longer than four characters blocks
        // typing until it is deleted down to three.
        InputIndex = name.Length;
        UpdateDisplayName();
    }

    public void OnDeleteWord()
    {
        if (InputIndex == 0)
            return;
        InputIndex--;
        // Keeps the first InputIndex characters; for example, "abcd" with InputIndex now 3 becomes
        // "abc".
        NameWord = NameWord.Substring(0, InputIndex);
        UpdateDisplayName();
    }

    private void UpdateDisplayName()
    {
        DisplayName.text = NameWord;
    }

    public void OnConfirm()
    {
        // An empty name is refused and the panel stays open.
        if (NameWord.Length == 0)
            return;
        OnSaveNewName?.Invoke(DisplayName.text);
        gameObject.SetActive(false);
    }

    public void OnCancel()
    {
        gameObject.SetActive(false);
    }

}
