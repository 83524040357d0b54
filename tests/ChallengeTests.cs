/*
 * Drives the three challenge modes and the prize wheel through host commands and checks the "show"
 * report, coins, hints and saved progress. Each test starts from a fresh save through GameTest, so
 * balances begin at 200 coins. The menu offers Challenges only after OpenChallenges has saved
 * enough stars and restarted. The mode tests enter their mode through PlayChallenge. The wheel
 * tests read the stopped wheel's angle through SpinToSlice and compare each payout with the
 * PrizeCoins and PrizeHints tables.
 */
using System.Linq;
using System.Reflection;
using Five;
using UnityEngine;
using UnityEngine.SceneManagement;
using Water.Flows;
using Water.Items;
using Xunit;

namespace Water.Tests
{
    public class ChallengeTests : GameTest
    {
        /// <summary>
        /// Drag strokes in world units. Support draws a flat line under the Don't Drop glass. Flick
        /// pushes the flip glass so that it lands upright. KnockOver pushes it sideways so that it
        /// falls.
        /// </summary>
        const string Support = "drag -2.5 -0.6 2.5 -0.6";
        const string Flick = "drag 0 -2 0.3 1";
        const string KnockOver = "drag 0 -2 2 -1";

        /// <summary>
        /// Earns the stars that show the menu's Challenges button (level 31), restarts, and opens it.
        /// </summary>
        string OpenChallenges()
        {
            // Saves 72 stars, three for each of the first 24 levels.
            for (int level = 1; level <= 24; level++)
            {
                App.CompleteLevel(level, 3, 1f);
            }
            // Quitting and calling Start resets every static and reloads the save from the same
            // data folder, so the menu is rebuilt with the new stars.
            Run("quit");
            Start();
            return Run("click MainController.ChooseChallenges", "wait 1", "show");
        }

        string PlayChallenge(string method)
        {
            OpenChallenges();
            // The click name is the ChallengesController method that starts the mode; the returned
            // report is that mode's first screen.
            return Run("click ChallengesController." + method, "wait 1", "show");
        }

        /// <summary>
        /// An unknown name gives an invalid scene, whose isLoaded is false.
        /// </summary>
        static bool Loaded(string scene)
        {
            return SceneManager.GetSceneByName(scene).isLoaded;
        }

        [Theory]
        [InlineData("PlayDontDropMe", "levelText: 3/3")]
        [InlineData("PlayFlippyGlass", "bestScoreText: 7")]
        [InlineData("PlayTurnMeOn", "levelText: 2/2")]
        public void ChallengesScreenShowsEachModesProgressAndStartsIt(string play, string shown)
        {
            // The menu shows one less than the chosen level: 3 gives 2/3 and 2 gives 1/2. The game
            // screen shows the chosen level itself. Flip shows the best score of 7 saved by
            // CompleteLevel instead.
            App.ChooseLevel("dont_drop", 3);
            App.CompleteLevel("flip", 1, 7, 0f);
            App.ChooseLevel("turn_on", 2);

            var menu = OpenChallenges();
            Assert.Contains("dontDropText: 2/3", menu);
            Assert.Contains("flipText: 7", menu);
            Assert.Contains("turnOnText: 1/2", menu);

            var game = Run("click ChallengesController." + play, "wait 1", "show");
            Assert.Contains("scenes: Main Game", game);
            Assert.Contains(shown, game);
        }

        [Fact]
        public void DontDropIsWonBySupportingTheGlassAndPaysTheReward()
        {
            PlayChallenge("PlayDontDropMe");

            // One second after the support stroke the panel timer reads 4. Seven more seconds let
            // it run out with the glass still held, which wins the level and moves the saved level
            // to 2.
            Assert.Contains("panelTimerText: 4", Run(Support, "wait 1", "show"));
            var result = Run("wait 7", "show");
            Assert.Contains("rewardText: 5", result);
            Assert.Equal(2, App.GetLevelCurrent("dont_drop"));

            // The reward of 5 is paid when NextLevel is clicked: 200 + 5 = 205.
            Run("click DontDropFlowView.NextLevel", "wait 3");
            Assert.Equal(205, App.Coins);
            Assert.Contains("levelText: 2/3", Run("show"));

            Run("click DontDropFlowView.Home", "wait 1");
            // Back on the menu, current level 2 shows as 1/3, the same offset as in the screen
            // test.
            Assert.Contains("dontDropText: 1/3", Run("click MainController.ChooseChallenges", "wait 1", "show"));
        }

        [Fact]
        public void DontDropIsLostWhenTheGlassFalls()
        {
            PlayChallenge("PlayDontDropMe");
            // Kept to show that the glass is destroyed: Unity's overloaded == reports a destroyed
            // object as null.
            var glass = Object.FindObjectOfType<Glass>();

            // The stroke is drawn high up and away from the glass, so nothing holds it. The level
            // restarts with a new glass at height 1, and the level and coins stay unchanged.
            var report = Run("drag -4 6 -3 6", "wait 4", "show");

            Assert.True(glass == null);
            Assert.Equal(1f, Object.FindObjectOfType<Glass>().transform.position.y);
            Assert.Contains("levelText: 1/3", report);
            Assert.DoesNotContain("rewardText", report);
            Assert.Equal(1, App.GetLevelCurrent("dont_drop"));
            Assert.Equal(200, App.Coins);
        }

        [Fact]
        public void DontDropHintIsPaidOnceKeptOnRetryAndEarnsTheVideoBonus()
        {
            PlayChallenge("PlayDontDropMe");

            // The hint costs 100 of the 200 starting coins. A second request in the same attempt
            // only shows the "No more hints" popup and charges nothing.
            Run("click DontDropFlowView.ShowHint");
            Assert.Equal(100, App.Coins);
            Assert.True(DrawController.Instance.IsHintShown);
            Run("click DontDropFlowView.ShowHint");
            Assert.StartsWith("Hint: No more hints", MNPopup.OnScreen);
            // Retry keeps the bought hint on screen without paying again.
            Run("popup Ok", "click DontDropFlowView.Retry", "wait 2");
            Assert.True(DrawController.Instance.IsHintShown);

            // After the win and the bonus video: 100 + 5 reward + 15 bonus = 120 coins.
            var result = Run(Support, "wait 8", "show");
            Assert.Contains("bonusRewardText: +15 COINS?", result);
            Run("click DontDropFlowView.BonusReward", "wait 3");
            Assert.Equal(120, App.Coins);
        }

        [Fact]
        public void DontDropHintWithoutEnoughCoinsOpensTheShop()
        {
            PlayChallenge("PlayDontDropMe");
            // Leaves 50 coins, below the hint price of 100. The request then opens the Shop scene;
            // it neither pays nor shows the hint.
            App.AddCoins(-150, "test");

            Run("click DontDropFlowView.ShowHint", "wait 1");

            Assert.True(Loaded("Shop"));
            Assert.Equal(50, App.Coins);
            Assert.False(DrawController.Instance.IsHintShown);
        }

        [Fact]
        public void DontDropLastLevelReturnsToChallengesCompletedAndStartsOver()
        {
            // Starts on the last of the three levels, so NextLevel after the win has no further
            // level.
            App.ChooseLevel("dont_drop", 3);
            PlayChallenge("PlayDontDropMe");

            Run(Support, "wait 8", "click DontDropFlowView.NextLevel", "wait 3");

            // The mode returns to the Challenges screen and marks dont_drop completed with its
            // badge; playing again starts at level 1.
            Assert.False(Loaded("Game"));
            Assert.Contains("dontDropText: 3/3", Run("show"));
            Assert.True(App.IsChallengeCompleted("dont_drop"));
            Assert.True(Object.FindObjectOfType<ChallengesController>().dontDropCompleted.gameObject.activeSelf);
            Assert.Contains("levelText: 1/3", Run("click ChallengesController.PlayDontDropMe", "wait 1", "show"));
        }

        [Fact]
        public void FlipScoresAnUprightLandingAndKeepsTheBestScore()
        {
            PlayChallenge("PlayFlippyGlass");

            // One upright landing scores 1 point and pays 2 coins: 200 + 2 = 202.
            var landed = Run(Flick, "wait 4", "show");
            Assert.Contains("scoreText: 1", landed);
            Assert.Equal(202, App.Coins);

            // Falling with a score offers a revive priced at 100. Skipping it restarts at 0 and
            // saves the best score of 1 as the flip stars.
            Assert.Contains("panelReviveText: 100", Run(KnockOver, "wait 4", "show"));
            var restarted = Run("click FlipFlowView.SkipRevive", "wait 2", "show");
            Assert.Contains("scoreText: 0", restarted);
            Assert.Contains("bestScoreText: 1", restarted);
            Assert.Equal(1, App.GetLevelStars("flip", 1));
        }

        [Fact]
        public void FlipReviveCostsCoinsAndCarriesTheScore()
        {
            PlayChallenge("PlayFlippyGlass");

            // Revive pays 100 of the 202 coins and keeps the score of 1.
            Run(Flick, "wait 4", KnockOver, "wait 4", "click FlipFlowView.Revive", "wait 2");

            Assert.Equal(102, App.Coins);
            Assert.Contains("scoreText: 1", Run("show"));
            Assert.Equal(1, App.GetLevelStars("flip", 1));
        }

        [Fact]
        public void FlipLostWithoutScoreRestartsAtOnce()
        {
            PlayChallenge("PlayFlippyGlass");
            var glass = Object.FindObjectOfType<Glass>();

            // Falling with a score of 0 destroys the old glass and restarts at once, with no
            // revive panel.
            var report = Run(KnockOver, "wait 4", "show");

            Assert.True(glass == null);
            Assert.DoesNotContain("panelReviveText", report);
            Assert.Contains("scoreText: 0", report);
        }

        [Theory]
        [InlineData(99f, 0)]
        [InlineData(100f, 1)]
        [InlineData(459f, 1)]
        [InlineData(460f, 2)]
        [InlineData(820f, 3)]
        public void FlipRewardIsAPointAndAPointPerTurnPastAHundredDegreesWithCoinsDouble(float spin, int points)
        {
            // Writes the private rotation field by reflection, calls ForceExcited on the glass and
            // calls the landing handler directly, so the score depends only on the spin. Points
            // are 0 below 100 degrees, then 1 plus one per full 360 past 100: 459 gives 1, 460
            // gives 2, and 820 gives 1 + 720/360 = 3. If the field is renamed, GetField returns
            // null and SetValue throws.
            PlayChallenge("PlayFlippyGlass");
            var flow = (FlipFlow)LevelController.Instance.Flow;
            typeof(FlipFlow).GetField("rotation", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(flow, spin);
            Object.FindObjectOfType<Glass>().ForceExcited();

            flow.Glass_onCollided();

            Assert.Contains("scoreText: " + points, Run("show"));
            // Each point pays two coins on top of the starting 200.
            Assert.Equal(200 + 2 * points, App.Coins);
        }

        [Fact]
        public void TurnOnPowerLightsTheBulbsCompletesAndOpensThePrizeWheel()
        {
            PlayChallenge("PlayTurnMeOn");
            var bulbs = Object.FindObjectsOfType<LightBulb>();

            // The stroke sets the pinwheel turning. The bulbs show the sad face first, the excited
            // face half a second later, and the happy face two seconds after that. At that point
            // the level completes, the Gacha scene opens and the saved turn_on level becomes 2.
            Run("drag -4 -6 -3 -6", "wait 1");
            Assert.True(Object.FindObjectOfType<PinwheelPower1>().Power > 0f);
            Assert.All(bulbs, bulb => Assert.True(bulb.faceSad.activeSelf));
            Run("wait 0.5");
            Assert.All(bulbs, bulb => Assert.True(bulb.faceExcited.activeSelf));

            Run("wait 2");
            Assert.All(bulbs, bulb => Assert.True(bulb.faceHappy.activeSelf));
            Assert.True(Loaded("Gacha"));
            Assert.Equal(2, App.GetLevelCurrent("turn_on"));

            // The wheel is skipped after its spin; the menu then shows current level 2 as 1/2.
            Run("wait 10", "click GachaController.Skip", "click TurnOnFlowView.Home", "wait 1");
            Assert.Contains("turnOnText: 1/2", Run("click MainController.ChooseChallenges", "wait 1", "show"));
        }

        /// <summary>
        /// The prize for each slice index as SpinToSlice counts them. Each slice pays either hints
        /// or coins, never both and never nothing.
        /// </summary>
        static readonly int[] PrizeHints = { 1, 0, 0, 3, 0, 0, 0 };
        static readonly int[] PrizeCoins = { 0, 150, 50, 0, 250, 100, 25 };

        /// <summary>
        /// Spins the wheel on screen and returns the slice under the pointer, read from where the wheel stopped.
        /// </summary>
        int SpinToSlice(out long coins, out long hints)
        {
            // Balances are read before and after the spin, so only this spin's payout is returned.
            // Nine seconds lets the wheel stop.
            long coinsBefore = App.Coins, hintsBefore = App.Hints;
            Run("click GachaController.Spin", "wait 9");
            coins = App.Coins - coinsBefore;
            hints = App.Hints - hintsBefore;
            // The stopped angle z is measured back from 360, rounded to whole degrees and mapped
            // onto seven equal slices counted downward. For example, z = 300 gives 60 turned and 6
            // - 420/360 = 5, and z = 1 gives 359 and slice 0. The % 360 turns a stop at 0 into 0
            // turned and slice 6 instead of -1.
            int turned = Mathf.RoundToInt(360f - Object.FindObjectOfType<GachaController>().wheel.eulerAngles.z) % 360;
            return 6 - turned * 7 / 360;
        }

        [Fact]
        public void PrizeWheelPaysAndSavesThePrizeSpinsAgainAndSkips()
        {
            // The default stroke wins level 1 with three stars, which offers the wheel.
            Play(1);
            Run("drag -3 3 -2 3", "wait 10", "click MainFlowView.Gacha", "wait 1");
            Assert.True(Loaded("Gacha"));

            SpinToSlice(out long coins, out long hints);
            Assert.True(coins > 0 || hints > 0);
            long savedCoins = App.Coins, savedHints = App.Hints;

            var wheel = Object.FindObjectOfType<GachaController>();
            // SpinAgain reloads the wheel scene and destroys the old controller. The new
            // controller shows Spin and has no Skip button yet, which Run reports as text instead
            // of failing.
            Run("click GachaController.SpinAgain", "wait 1");
            Assert.True(wheel == null);
            Assert.True(Object.FindObjectOfType<GachaController>().buttonSpin.gameObject.activeInHierarchy);
            Assert.Equal("no button GachaController.Skip", Run("click GachaController.Skip"));

            SpinToSlice(out coins, out hints);
            Run("wait 1", "click GachaController.Skip", "wait 1");
            Assert.False(Loaded("Gacha"));

            // Start reloads the saved balances, which match what was paid. Being higher than after
            // the first spin shows that the second spin paid as well.
            long paidCoins = App.Coins, paidHints = App.Hints;
            Start();
            Assert.Equal(paidCoins, App.Coins);
            Assert.Equal(paidHints, App.Hints);
            Assert.True(paidCoins + paidHints > savedCoins + savedHints);
        }

        [Fact]
        public void PrizePaidIsTheSliceUnderThePointer()
        {
            // Spins until every slice has stopped under the pointer; the Challenges screen keeps the menu's water off.
            OpenChallenges();
            // NewGacha opens the wheel over the Challenges screen. At most 300 spins run, and the
            // loop stops once all seven slices have been seen.
            App.NewGacha();
            Run("wait 1");
            var seen = new bool[7];
            for (int spin = 0; spin < 300 && !seen.All(s => s); spin++)
            {
                int slice = SpinToSlice(out long coins, out long hints);
                // The tuples compare coins and hints together against the slice's table entries.
                Assert.Equal((PrizeCoins[slice], PrizeHints[slice]), (coins, hints));
                seen[slice] = true;
                Run("click GachaController.SpinAgain", "wait 0.5");
            }
            Assert.All(seen, Assert.True);
        }
    }
}
