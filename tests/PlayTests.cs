using System.IO;
using Water.Flows.Views;
using Xunit;

namespace Water.Tests
{
    public class PlayTests : GameTest
    {
        [Fact]
        public void Level1IsWonByAStrokeAndItsStarsAreSaved()
        {
            Play(1);
            Run("drag -3 3 -2 3", "wait 10");

            var report = Run("show");
            Assert.Contains("resultLevelText: Level 1", report);
            Assert.Equal(3, App.GetLevelStars(1));
            Assert.Equal(2, App.CurrentLevel);
            Assert.True(File.Exists(Path.Combine(Data, "thumbs_1.png")));
        }
    }
}
