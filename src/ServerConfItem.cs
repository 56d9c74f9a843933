/*
 * Server settings read and written as JSON; Conf holds the current instance, and each
 * ServerAddress entry packs its fields separated by vertical bars.
 */
using UnityEngine;

public class ServerConfItem
{
    public string Version = "1";    
    // 是否默认开启AD 
    public bool EnableAD = true;
    public string Announcement = "";
    public string[] ServerAddress = { "1.0.0|Photon|cn|ns.photonengine.cn" };
    public static ServerConfItem Conf;

    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }

    public static ServerConfItem FromJson(string json)
    {
        return JsonUtility.FromJson<ServerConfItem>(json);
    }
}
