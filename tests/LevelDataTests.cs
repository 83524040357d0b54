/*
 * Loads every main level and every Don't Drop level in turn and wins each by dragging along its
 * own hint strokes. A level whose hint does not win fails with its number. HintStrokes turns the
 * loaded metadata into drag commands.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Water.Tests
{
    public class LevelDataTests : GameTest
    {
        /// <summary>
        /// The player's drag along each hint of the level on screen: its points turned by its rotation and
        /// moved to its position, where DrawController shows it.
        /// </summary>
        static string[] HintStrokes()
        {
            // For example, point (1, 0) with rotation 90 and position (2, 3) becomes (2, 4).
            // Invariant culture keeps the dot decimal mark that these drag commands use.
            return LevelController.Instance.Metadata.data.hints.Select(hint => "drag " + string.Join(" ", hint.points
                .Select(point => hint.position + Quaternion.AngleAxis(hint.rotation, Vector3.forward) * (Vector3)point)
                .Select(point => string.Format(CultureInfo.InvariantCulture, "{0} {1}", point.x, point.y)))).ToArray();
        }

        [Fact]
        public void EveryLevelTheListOffersHasDataAndIsWonInARowByDrawingItsOwnHint()
        {
            Run("click MainController.LoadGame", "wait 1");
            for (long level = 1; level <= App.ChapterCount * AppController.LevelsPerChapter; level++)
            {
                Assert.NotNull(App.LoadLevel("main", level));
                Assert.Equal(level, GameController.Instance.CurrentLevel);
                Run(HintStrokes());
                Run("wait 12");
                Assert.True(GameController.Instance.IsCompleted, "main level " + level);
                // Clicks for screens that did not appear, such as the two-star panel or the rate
                // popup, only return a report, so the same chain works after any win.
                Run("click CompleteStarsController.Back", "wait 2", "click MainFlowView.NextLevel", "popup Dismiss", "click MainFlowView.NextLevel", "wait 2");
            }

            Run("click LevelsController.Home", "wait 1", "click MainController.ChooseChallenges", "wait 1", "click ChallengesController.PlayDontDropMe", "wait 1");
            for (long level = 1; level <= App.GetLevelCount("dont_drop"); level++)
            {
                Assert.Equal(level, GameController.Instance.CurrentLevel);
                Run(HintStrokes());
                Run("wait 8");
                Assert.True(GameController.Instance.IsCompleted, "Don't Drop level " + level);
                Run("click DontDropFlowView.NextLevel", "wait 3");
            }
            Assert.True(App.IsChallengeCompleted("dont_drop"));
        }
    }
}
