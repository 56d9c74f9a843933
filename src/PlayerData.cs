/*
 * Serializable player profile converted to and from JSON with JsonUtility; GameGlobal saves it in
 * PlayerPrefs.
 */
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    public string SessionID = "";
    public string PlayerName = "";
    public uint DataVersion;
    public int AvatarID;
    public int[] ToolType;
    public int[] ToolCount;

    public static PlayerData FromJson(string playerdata)
    {
        return (PlayerData)JsonUtility.FromJson(playerdata, typeof(PlayerData));
    }

    /// <summary>
    /// Round-trips a sample profile through JSON and logs both ToolType values, which should read 2
    /// and 1.
    /// </summary>
    public static void TestFunc()
    {
        PlayerData update = new PlayerData();
        update.PlayerName = "lalal";
        update.AvatarID = 2;
        update.ToolType = new int[] { 2, 1 };
        update.ToolCount = new int[2];
        PlayerData data = FromJson(update.ToJson());
        Debug.Log(data.ToolType[0] + ":" + data.ToolType[1]);
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }


}
