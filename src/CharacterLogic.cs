using UnityEngine;

/// <summary>
/// Spawns the prefab chosen by CharacterType as a child of this object.
/// </summary>
public class CharacterLogic : MonoBehaviour
{
    [SerializeField]
    private GameObject[] CharacterPref;
    public int CharacterType;
    
    // Start is called before the first frame update
    void Start()
    {
        // A type index past the end of the array spawns nothing, and no error is raised.
        if(CharacterType<CharacterPref.Length)
        {
            GameObject.Instantiate(CharacterPref[CharacterType], this.transform);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void AssignCharacter(int idx)
    {

    }

    public void AssignPlayerIndex(int idx)
    {

    }
}
