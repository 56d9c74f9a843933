using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheNoticeThenTheTitle()
        {
            Play.Boot();
            Assert.True(Play.Active("/StartupPage/AnnouncementUI"));
            Assert.False(Play.Active("/StartupPage/Title"));
            Play.Do("call StartupScript.HideAnnouncement");
            Assert.True(Play.Active("/StartupPage/Title"));
        }
    }
}
