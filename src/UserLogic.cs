using UnityEngine;

public class UserLogic : MonoBehaviour
{
    public string UserID;

    private void Awake()
    {
        // Empty when no GUID has been stored yet.
        UserID = PlayerPrefs.GetString("USERID", "");
    }

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
