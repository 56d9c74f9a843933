/*
 * Xunit facts that boot the startup page through Play with a prefs file or a simulated server
 * outage, then drive it with scripted calls, key presses and waits. They check which page objects
 * are active, the tip text and global flags such as EngineHost.QuitRequested.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheNoticeOnceADayThenTheTitle()
        {
            string prefs = System.IO.Path.GetTempFileName();
            // Boot starts without saved prefs, so the notice shows first; the second Boot reuses
            // the same file and skips it.
            System.IO.File.Delete(prefs);
            Play.Boot(prefs);
            Assert.True(Play.Active("/StartupPage/AnnouncementUI"));
            Assert.False(Play.Active("/StartupPage/Title"));
            Play.Do("call StartupScript.HideAnnouncement");
            Assert.True(Play.Active("/StartupPage/Title"));
            Play.Boot(prefs);
            Assert.False(Play.Active("/StartupPage/AnnouncementUI"));
            Assert.True(Play.Active("/StartupPage/Title"));
            Assert.True(Configuration.Config.EnableAD);
            System.IO.File.Delete(prefs);
        }

        [Fact]
        public void ServerDownShowsTheTipAndNoTitle()
        {
            Play.Boot(serverUp: false);
            // Without a server config the tip is shown, and even after 3 seconds the title stays
            // hidden and ServerConfItem.Conf stays null.
            Assert.Equal("无法获取服务器配置", Play.Text("/StartupPage/GlobalTip/Text"));
            Play.Do("wait 3");
            Assert.False(Play.Active("/StartupPage/Title"));
            Assert.Null(ServerConfItem.Conf);
        }

        [Fact]
        public void BackTwiceWithinThreeSecondsQuits()
        {
            Play.Boot();
            Play.Do("call StartupScript.HideAnnouncement", "key escape");
            Assert.Equal("3秒内再按一次退出应用", Play.Text("/StartupPage/GlobalTip/Text"));
            // The first escape opens a 3-second window; waiting 3.2 seconds lets it expire, so
            // this press only starts a new window, and a press 2 seconds later falls inside it and
            // requests quit.
            Play.Do("wait 3.2", "key escape");
            Assert.False(EngineHost.QuitRequested);
            Play.Do("wait 2", "key escape");
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void TitlePagesOpenAndCloseBackToTheTitle()
        {
            Play.Boot();
            // Each option page replaces the title, and its Close call brings the title back.
            Play.Do("call StartupScript.HideAnnouncement", "call StartupScript.PlayWithComputer");
            Assert.True(Play.Active("/StartupPage/ComputerOption"));
            Assert.False(Play.Active("/StartupPage/Title"));
            Play.Do("call LocalGameScript.Close");
            Assert.True(Play.Active("/StartupPage/Title"));
            Play.Do("call StartupScript.StartOnLineMode");
            Assert.True(Play.Active("/StartupPage/OnLineModeUI"));
            Play.Do("call OnLineModeScript.Close");
            Assert.True(Play.Active("/StartupPage/Title"));
            Assert.False(Play.Active("/StartupPage/OnLineModeUI"));
        }
    }
}
