/*
 * Plays main levels through host commands and checks ink, stars, hints, unlocking, result buttons,
 * popups, saving and engine-side helpers. Win plays a level with one stroke and waits ten seconds;
 * its default stroke wins level 1 with three stars. View reads the running game screen and Hints
 * counts Hint objects. Assertions read the "show" report, the log captured by GameTest, or
 * AppController state.
 */
using System;
using System.IO;
using System.Linq;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using Water.Flows.Views;
using Xunit;
using Object = UnityEngine.Object;

namespace Water.Tests
{
    public class PlayTests : GameTest
    {
        static MainFlowView View => (MainFlowView)GameController.Instance.View;

        static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;

        /// <summary>
        /// Both tutorial guides and bought hints count here.
        /// </summary>
        static int Hints => Object.FindObjectsOfType<Hint>().Length;

        void Win(long level, string stroke = "drag -3 3 -2 3")
        {
            Play(level);
            Run(stroke, "wait 10");
        }

        [Fact]
        public void Level1IsWonByAStrokeThatSpendsInkAndStartsTheWater()
        {
            Play(1);
            // Ink follows stroke length: the drag from x -3 to -2 is one unit and uses 10%.
            Assert.Contains("inkText: 100%", Run("wait 1", "show"));
            Assert.Equal(0, WaterDrop.Count);

            Run("drag -3 3 -2 3", "wait 0.2");
            Assert.Contains("inkText: 90%", Run("show"));
            Assert.True(WaterDrop.Count > 0);

            Run("wait 10");
            // Winning saves three stars, moves the current level to 2 and writes a thumbnail into
            // the data folder. After Start the stars load back from the save.
            Assert.Contains("resultLevelText: Level 1", Run("show"));
            Assert.Equal(3, App.GetLevelStars(1));
            Assert.Equal(2, App.CurrentLevel);
            Assert.True(File.Exists(Path.Combine(Data, "thumbs_1.png")));
            Start();
            Assert.Equal(3, App.GetLevelStars(1));
        }

        [Fact]
        public void ALostLevelRestartsWithTheBoughtHintAndRetryIsLogged()
        {
            Play(2);
            // The hint is bought for 100 coins. The far stroke loses the level after 12 seconds
            // and the Game scene reloads with a new DrawController. The bought hint is still shown
            // without another charge.
            Run("click MainFlowView.ShowHint");
            var draw = DrawController.Instance;

            Run("drag 4 8 4.5 8", "wait 12");
            Assert.Contains("player.failLevel2", Log);
            Assert.True(Loaded("Game"));
            Assert.NotSame(draw, DrawController.Instance);
            Assert.True(DrawController.Instance.IsHintShown);
            Assert.Equal(1, Hints);
            Assert.Equal(100, App.Coins);

            Run("click MainFlowView.Retry", "wait 2");
            // The first retry is logged with retryOrder 1, and only one hint stays on screen.
            Assert.Matches(@"player\.retryLevel2 \{.*retryOrder: 1\}", Log);
            Assert.Equal(1, Hints);
        }

        [Fact]
        public void AGlassFallenOutFailsTheLevelAtOnce()
        {
            Play(1);
            var draw = DrawController.Instance;
            Run("drag -3 3 -2 3", "wait 0.5");

            // Moving the glass far below fails the level within two seconds, with no stars saved.
            LevelController.Instance.GetComponentInChildren<Items.Glass>().transform.position = new Vector3(0f, -10f, 0f);
            Run("wait 2");
            Assert.Contains("player.failLevel1", Log);
            Assert.NotSame(draw, DrawController.Instance);
            Assert.Equal(0, App.GetLevelStars(1));
        }

        [Theory]
        [InlineData(1, 200, 200, false)]
        [InlineData(0, 200, 100, false)]
        [InlineData(0, 99, 99, true)]
        public void AHintComesFromTheInventoryElseForCoinsElseTheShopOpens(int hints, int coins, int coinsLeft, bool shop)
        {
            // Coins are set by adding the difference from the current balance. With one hint in
            // stock, the hint is spent and coins are untouched. With no hints, 200 coins pay 100.
            // With 99 coins the Shop opens and no hint shows.
            App.AddHints(hints, "test");
            App.AddCoins(coins - App.Coins, "test");
            Play(2);

            Run("click MainFlowView.ShowHint", "wait 1");
            Assert.Equal(0, App.Hints);
            Assert.Equal(coinsLeft, App.Coins);
            Assert.Equal(!shop, DrawController.Instance.IsHintShown);
            Assert.Equal(shop ? 0 : 1, Hints);
            Assert.Equal(shop, Loaded("Shop"));
        }

        [Fact]
        public void ASecondHintInTheSameAttemptIsRefused()
        {
            Play(2);
            // The second click in the same attempt only shows the popup and costs nothing more.
            Run("click MainFlowView.ShowHint", "click MainFlowView.ShowHint");

            Assert.Equal("Hint: No more hints available. [Ok]", MNPopup.OnScreen);
            Assert.Equal(100, App.Coins);
            Assert.Equal(1, Hints);
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(11, true)]
        [InlineData(2, false)]
        public void TutorialLevelsShowTheGuideUntilTheFirstStroke(long level, bool tutorial)
        {
            // Levels 1 and 11 open with the tutorial guide as one Hint object. Any stroke ends the
            // tutorial, and the guide is gone a tenth of a second later.
            Play(level);
            Assert.Equal(tutorial, DrawController.Instance.IsTutorial);
            Assert.Equal(tutorial ? 1 : 0, Hints);

            Run("drag 4 8 4.5 8");
            Assert.False(DrawController.Instance.IsTutorial);
            Run("wait 0.1");
            Assert.Equal(0, Hints);
        }

        [Theory]
        [InlineData("MainFlowView.NextLevel", "Main Game", "levelText: Level 2")]
        [InlineData("MainFlowView.ChooseLevels", "Main Levels", "starText: 3/120")]
        [InlineData("MainFlowView.Home", "Main", "levelText: LEVEL 2")]
        [InlineData("MainFlowView.Gacha", "Main Game Gacha", "resultLevelText: Level 1")]
        public void ThreeStarsOfferThePrizeWheelAndTheResultLeadsOn(string button, string scenes, string text)
        {
            Win(1);
            // Three stars show the wheel button instead of the rate button. The newline ends the
            // scene list, so a shorter list cannot match a longer one. 3/120 is three stars out of
            // four chapters of 30.
            Assert.True(View.buttonGacha.gameObject.activeSelf);
            Assert.False(View.buttonRateUs.gameObject.activeSelf);

            var report = Run("click " + button, "wait 2", "show");
            Assert.Contains("scenes: " + scenes + "\n", report);
            Assert.Contains(text, report);
        }

        [Fact]
        public void NextAfterAChapterWithTooFewStarsShowsItLocked()
        {
            // This stroke wins level 10 with three stars, the only stars saved. The next chapter
            // needs 24, so NextLevel shows the lock popup and stays on level 10.
            Win(10, "drag 4.5 -8 5 -8");
            Assert.Equal(3, App.CurrentStars);

            Run("click MainFlowView.NextLevel", "wait 2");
            Assert.Equal("Locked: Collect 24 stars to unlock more levels. [Ok]", MNPopup.OnScreen);
            Assert.Equal(10, App.CurrentLevel);
            Assert.Contains("resultLevelText: Level 10", Run("show"));
        }

        [Fact]
        public void TheRatePromptComesFromTheRemoteLevelWhenItsCounterIsZero()
        {
            // A remote value of 1 for rate/level makes level 1 show the rate button instead of the
            // wheel. After the prompt is dismissed, a second win of level 1 no longer shows it.
            RemoteVars.Load((section, key, value) => section == "rate" && key == "level" ? "1" : value);
            Win(1);
            Assert.True(View.buttonRateUs.gameObject.activeSelf);
            Assert.False(View.buttonGacha.gameObject.activeSelf);

            Run("click MainFlowView.NextLevel");
            Assert.StartsWith("Enjoying Happy Glass?", MNPopup.OnScreen);
            Run("popup Dismiss", "click MainFlowView.Retry", "wait 2", "drag -3 3 -2 3", "wait 10");
            Assert.Contains("resultLevelText: Level 1", Run("show"));
            Assert.False(View.buttonRateUs.gameObject.activeSelf);
        }

        [Theory]
        [InlineData("CompleteStarsController.WatchVideo", 3)]
        [InlineData("CompleteStarsController.Back", 2)]
        public void TwoStarsOfferAVideoForTheThird(string button, int stars)
        {
            // This stroke earns two stars and opens the CompleteStars scene. The video raises the
            // stars to three, Back keeps two, and the result view shows as many opaque stars.
            Win(2, "drag -3.2 1.6 1.0 0.1");
            Assert.True(Loaded("CompleteStars"));
            Assert.Equal(2, App.GetLevelStars(2));

            Run("click " + button, "wait 3");
            Assert.False(Loaded("CompleteStars"));
            Assert.Equal(stars, App.GetLevelStars(2));
            Assert.Equal(stars, View.stars.Count(star => star.alpha == 1));
        }

        [Fact]
        public void LevelSelectionShowsStarsAndLocksAndPlaysTheChosenLevel()
        {
            Win(1);
            Run("click MainFlowView.ChooseLevels", "wait 2");
            var chapters = Object.FindObjectsOfType<LevelsCategoryItem>();
            // Only chapter 1 is open, with three of its 30 stars; chapter 2 answers with the
            // 24-star lock. In chapter 1 the won level and the next are open and level 3 is
            // locked. Level 2 then plays from the list.
            Assert.Equal(new[] { "3/30", "0/30", "0/30", "0/30" }, chapters.Select(chapter => chapter.starText.text));
            Assert.Equal(new[] { false, true, true, true }, chapters.Select(chapter => chapter.panelLocked.gameObject.activeSelf));
            Run("click LevelsCategoryItem.OnClick 2");
            Assert.Equal("Locked: Collect 24 stars to unlock more levels. [Ok]", MNPopup.OnScreen);

            Run("popup Ok", "click LevelsCategoryItem.OnClick 1", "wait 1");
            var levels = Object.FindObjectsOfType<LevelsItem>();
            Assert.Equal(3, levels[0].starImages.Count(star => star.sprite == levels[0].starActive));
            Assert.Equal(new[] { false, false, true }, levels.Take(3).Select(level => level.panelLocked.gameObject.activeSelf));
            Run("click LevelsItem.OnClick 3");
            Assert.Equal("Locked: Complete previous levels to unlock. [Ok]", MNPopup.OnScreen);

            Run("popup Ok", "click LevelsItem.OnClick 2", "wait 2");
            Assert.Contains("levelText: Level 2", Run("show"));
            Assert.False(Loaded("Levels"));
        }

        [Fact]
        public void NotEnoughCoinsPaysAfterTheVideoOrOpensTheShop()
        {
            bool paid = false;
            // The callback runs after the video. With a null callback, the shop button still opens
            // the Shop.
            App.ShowNotEnoughCoins(() => paid = true);
            Run("wait 1", "click NotEnoughCoinsController.WatchVideo", "wait 1");
            Assert.True(paid);
            Assert.False(Loaded("NotEnoughCoins"));

            App.ShowNotEnoughCoins(null);
            Run("wait 1", "click NotEnoughCoinsController.GotoShop", "wait 1");
            Assert.True(Loaded("Shop"));
        }

        [Fact]
        public void TheCrossPromoIsPlacedAtItsScreenRect()
        {
            // The ad view's place is read from its logged setter calls. Moving the panel
            // repositions it by the next frame.
            Assert.Contains("AppLovinAdView.setX(240)", Log);
            Assert.Contains("AppLovinAdView.setY(1470)", Log);

            Object.FindObjectOfType<PanelCrossPromo>().transform.position = new Vector3(540f, 1200f, 0f);
            Run("wait 0.1");
            Assert.Contains("AppLovinAdView.setY(570)", Log);
        }

        [Fact]
        public void APrivacyLinkOpensItsUrl()
        {
            Start(forceGdpr: true);
            Run("wait 1");
            var link = Object.FindObjectOfType<TextMeshProLink>();

            // The mouse is placed over the link and one step runs before the click is delivered.
            // The opened URL appears in the log.
            Runner.SetMouse(link.transform.position, false);
            Runner.Step();
            link.OnPointerClick(null);
            Assert.Contains("Application.OpenURL https://example.com/privacy", Log);
        }

        [Fact]
        public void ALevelSavedAndLoadedAgainHasTheSameItems()
        {
            Play(2);
            var level = LevelController.Instance;
            // Serialize reproduces the stored level text exactly. The 0.1 second wait lets Unity
            // finish destroying every item before Deserialize rebuilds them, so the text
            // round-trips.
            string data = level.Serialize();
            Assert.Equal(App.LoadLevel("main", 2).text, data);

            foreach (var item in level.GetComponentsInChildren<Items.Item>())
            {
                Object.Destroy(item.gameObject);
            }
            Run("wait 0.1");
            level.Deserialize(data);
            Assert.Equal(data, level.Serialize());
        }

        [Fact]
        public void TheLineCameraCropsTheBoundsPixelSize()
        {
            Play(1);
            Texture2D crop = null;
            // Bounds of 5 by 2.5 units give a 128 by 64 texture, the same 2 to 1 ratio. The
            // texture is checked only after the wait.
            LineCamera.Instance.Crop(new Bounds(new Vector3(1f, 2f, 0f), new Vector3(5f, 2.5f, 0f)), texture => crop = texture);
            Run("wait 0.1");

            Assert.Equal(128, crop.width);
            Assert.Equal(64, crop.height);
        }

        [Fact]
        public void LevelsAndChaptersUnlockByStars()
        {
            Assert.True(App.IsLevelUnlocked(1));
            Assert.False(App.IsLevelUnlocked(2));
            Assert.False(App.IsChapterUnlocked(2));
            Assert.False(App.IsLevelUnlocked(11));

            // Eight three-star levels give 24 stars. That unlocks level 9 and chapter 2 with its
            // first level, 11, but not 10 or 12. A one-star win of 13 opens 14 only, so even one
            // star unlocks the next level.
            for (int level = 1; level <= 8; level++)
            {
                App.CompleteLevel(level, 3, 0f);
            }
            Assert.True(App.IsLevelUnlocked(9));
            Assert.False(App.IsLevelUnlocked(10));
            Assert.True(App.IsChapterUnlocked(2));
            Assert.False(App.IsChapterUnlocked(3));
            Assert.True(App.IsLevelUnlocked(11));
            Assert.False(App.IsLevelUnlocked(12));

            App.CompleteLevel(13, 1, 0f);
            Assert.True(App.IsLevelUnlocked(14));
            Assert.False(App.IsLevelUnlocked(15));
        }

        [Fact]
        public void ReplayingALevelOnlyRaisesItsStars()
        {
            // Saved stars keep the best result, and CurrentStars sums the saved stars.
            App.CompleteLevel(1, 2, 0f);
            App.CompleteLevel(1, 1, 0f);
            Assert.Equal(2, App.GetLevelStars(1));
            Assert.Equal(2, App.CurrentStars);

            App.CompleteLevel(1, 3, 0f);
            Assert.Equal(3, App.GetLevelStars(1));
            Assert.Equal(3, App.CurrentStars);
        }

        [Theory]
        [InlineData(3.3f, "67%", 3)]
        [InlineData(3.5f, "65%", 2)]
        [InlineData(6.6f, "34%", 2)]
        [InlineData(6.8f, "32%", 1)]
        [InlineData(11f, "0%", 1)]
        public void StarsComeFromTheShareOfInkLeft(float length, string inkLeft, int stars)
        {
            Play(1);
            // The stroke runs from x -5.5 for the given length. Ink left is 100% less 10% per
            // unit, capped at 10 units: 3.3 leaves 67% and three stars, 3.5 leaves 65% and two,
            // 6.8 leaves 32% and one, and 11 uses all 10 units. The trailing newline makes the
            // match end at the value.
            Run(FormattableString.Invariant($"drag -5.5 3 {length - 5.5f} 3"), "wait 0.1");

            Assert.Contains("inkText: " + inkLeft + "\n", Run("show"));
            Assert.Equal(Math.Min(length, 10f), DrawController.Instance.InkUsed, 0.01f);
            Assert.Equal(stars, LevelController.Instance.Flow.GetStarReceived());
        }
    }
}
