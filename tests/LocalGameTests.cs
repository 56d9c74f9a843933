using UnityEngine;
using Xunit;

namespace Tests
{
    public class LocalGameTests
    {
        /// <summary>From the start to the first turn of a local game, the beginner hints closed.</summary>
        public static void StartGame(bool small = true, bool simple = true)
        {
            Play.Boot();
            Play.Do("call StartupScript.HideAnnouncement", "call StartupScript.PlayWithComputer",
                "call LocalGameScript.ChooseSmall " + small, "call LocalGameScript.ChooseSimple " + simple, "call LocalGameScript.StartLocalGame", "wait 2");
            Play.Do("press /Canvas/GreenHand/Panel/Close", "wait 11");
        }
    }
}
