/*
 * Static game-wide settings and helpers: board geometry, mode flags, Importance scores indexed by
 * SoldierType, tool definitions and the local player's profile. LocalPlayer loads the profile from
 * PlayerPrefs on first access, creating and saving a new one with a random name and a GUID when no
 * USERID is stored. Random names are drawn character by character from the two name pools.
 */
using UnityEngine;

/// <summary>
/// 游戏全局信息
/// </summary>
public class GameGlobal 
{
    // 版本号
    public static string GameVersion = "1.0";
    /// <summary>
    /// Read by AIController to shrink the reveal search radius and skip landing-square risk
    /// scoring.
    /// </summary>
    public static bool IsSimple = true;
    public static int PlayerCount = 2;
    public static bool PlayWithAI = true;
    public static float GridW = 1.85f;
    public static float GridH = 1.15f;
    public static float GridLineOffset = 0.33f;
    /// <summary>
    /// Converts row and column to a flat index as row * ColCount + col throughout.
    /// </summary>
    public static int ColCount = 8;

    public static bool HasShowAnnouncement = false;

    /// <summary>
    /// Indexed by SoldierType value, so Bing scores 100 and Jiang 700; only types 0 to 6 are in
    /// range.
    /// </summary>
    public static readonly int[] Importance = { 100,200, 300, 400, 500, 600, 700 };

    public static readonly string LastName = "赵钱孙李周吴郑王冯陈褚卫蒋沈韩杨朱秦尤许何吕施张孔曹严华金魏陶姜云苏潘葛奚范彭郎鲁韦昌马苗花方俞袁唐";
    public static readonly string FirstName = "乃了力丁刀刁二又人入七十几口干工弓久己土大丈女己巾勺丸也于弋巳兀三下上乞士夕千子寸小山川巳才凡公孔亢勾中之丹井介今内及太天屯斗斤牛丑支允元勿午友尤尹引文月日牙王云匀牛四丑仁什切升收壬少心手日氏水尤仍双尺仇止才不互分匹化卡卞肥反夫巴幻户方木比毛仆丰火片古切可瓜甘刊五丘加去句叫外巧巨玉甲令加占主巨冬他代只仗另句召尼正田旦奴凸立叮仝伏台奶凹五外央右未永以戊玉瓦由幼仕巧丘仙兄司且史左世出市玄仔冉穴示生申充主仞仟册加去只叫求正甲申石匝甩丙平母弘末包本弗北必丕半布皿目乏禾皮疋矛乎付兄卉戊民冰玄白卯伉光匡共各考交件价企伍伎仰吉圭曲机艮六仲吉州朱兆决匠地旨朵吏列年劣同打汀至臼灯竹老舟伎吊吏圳的宅机老肉虫伊仰伍印因宇安屹有羊而耳衣亦吃夷奸聿丞企休任先全再冲刑向在夙如宅守字存寺式戌收早旭旬曲次此求系肉臣自舌血圳西休交件企匠吉尖而至色伏后名回好妃帆灰牟百份米伐亥卉冰刑合向旭朴系行汜复知识别红蛋峰锋紫轩萱英禄珑";


    public struct GameTool
    {
        public int Type;
        public string ToolName;
        public string ToolDesc;
    }

    public enum SoldierType
    {
        Bing = 0,
        Pao = 1,
        Ma = 2,
        Che = 3,
        Xiang = 4,
        Shi = 5,
        Jiang = 6        
    };

    /// <summary>
    /// Each tool's Type equals its position in this array.
    /// </summary>
    public static readonly GameTool[] AllToolType = {
        new GameTool{Type=0,ToolName="保护罩",ToolDesc="5个回合内，敌方无法攻击遭到保护的对象。期间，遭保护的对象不能移动，一旦移动，则保护罩失效。" },
        new GameTool{Type=1,ToolName="透视镜",ToolDesc="在该回合内提前查看某个未知格子的棋子，回合结束后效果消失。"}
    };

    private static PlayerData LocalPlayerInstance;
    public static PlayerData LocalPlayer
    {
        get
        {
            if (LocalPlayerInstance == null)
            {                
                // The USERID key holds the id, and the profile JSON is stored under a key equal to
                // the id itself.
                string userid = PlayerPrefs.GetString("USERID", "");
                if (userid.Length == 0)
                {
                    // The N format gives 32 hex digits with no hyphens.
                    userid = System.Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString("USERID", userid);
                    Debug.Log("Create new local player data:" + userid);
                    LocalPlayerInstance = new PlayerData { AvatarID = 0, PlayerName = GenerateRandomName(), SessionID = userid };
                    PlayerPrefs.SetString(userid, LocalPlayerInstance.ToJson());
                }
                else
                {
                    LocalPlayerInstance = PlayerData.FromJson(PlayerPrefs.GetString(userid));
                }
            }
            return LocalPlayerInstance;
        }
    }

    public static string GenerateRandomName()
    {
        // The integer overload gives 0 to 10: values 0 to 3 give length 2, 9 and 10 give length 4,
        // the rest length 3.
        float v = Random.Range(0, 11);
        int len = v < 4 ? 2 : v > 8 ? 4 : 3;        
        string result = "";
        result += LastName[Random.Range(0, LastName.Length)].ToString();
        for(int i=1;i< len;++i)
        {
            result += FirstName[Random.Range(0, FirstName.Length)].ToString();
        }
        return result;
    }

    public static string GenerateRandomNameWord(int len)
    {
        string result = "";        
        for (int i = 0; i < len; ++i)
        {
            // The first 11 characters come from LastName and the rest from FirstName; a length of
            // 13 gives 11 plus 2.
            if (i < 11)
                result += LastName[Random.Range(0, LastName.Length)].ToString();
            else
                result += FirstName[Random.Range(0, FirstName.Length)].ToString();
        }
        return result;
    }

}
