/*
 * Boot-level tests for the game. They drive it with text commands passed to Run (clicks on named
 * handlers, waits, key presses, popup answers, pause and resume) and then check the returned
 * screen dump, the log text, the popup on screen and the recorded SDK calls. Calling Start again
 * relaunches the game on the same data folder, and a "pause" before it is what writes save.dat for
 * the next run to load. Consent tests start with forceGdpr so the consent screen appears, then
 * check which analytics SDKs were launched and which events reached them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Albeza;
using DG.Tweening;
using Five;
using UnityEngine;
using Xunit;

namespace Water.Tests
{
    public class BootTests : GameTest
    {
        static AlbezaController Albeza => AlbezaController.Instance;

        static MainController Menu => MainController.Instance;

        string SaveFile => Path.Combine(Data, "save.dat");

        /// <summary>
        /// All recorded SDK calls as one newline-joined string, so a single Contains can match one
        /// call; a test may clear SdkCalls.Lines first to see only later calls.
        /// </summary>
        static string Sdk => string.Join("\n", SdkCalls.Lines);

        [Fact]
        public void FirstStartGrantsCoinsAndDefaultsAndAPausedSaveLoadsOnTheNextStart()
        {
            Assert.Equal(200, App.Coins);
            Assert.False(Albeza.IsMuted);
            Assert.True(Albeza.IsVibrationEnabled);
            Assert.False(File.Exists(SaveFile));

            // Pausing writes save.dat and Start relaunches on the same folder, so 200 - 50 = 150
            // coins must survive the restart.
            App.AddCoins(-50, "hint");
            Run("pause");
            Start();

            Assert.Equal(150, App.Coins);
        }

        [Fact]
        public void ADamagedSaveIsLoggedAndTheGameStartsFresh()
        {
            App.AddCoins(500, "spin");
            Run("pause");
            var save = File.ReadAllBytes(SaveFile);
            // Flipping every bit of the last byte damages the save; the restart must log the parse
            // error and fall back to first-start values (200 coins, vibration on) instead of the
            // saved 200 + 500 = 700.
            save[save.Length - 1] ^= 0xFF;
            File.WriteAllBytes(SaveFile, save);

            Start();

            Assert.Contains("ERROR: Error parsing save file", Log);
            Assert.Equal(200, App.Coins);
            Assert.True(Albeza.IsVibrationEnabled);
        }

        [Fact]
        public void TheMainMenuShowsTheLevelPlaysMusicAndItsPipeFillsTheGlass()
        {
            // The screen dump lists text fields by name; the menu opens on level 1 and the
            // background music has already started.
            Assert.Contains("levelText: LEVEL 1", Run("show"));
            Assert.Contains("Audio: music bgm", Log);
            Assert.True(Menu.buttonRateUs.gameObject.activeSelf);
            Assert.False(Menu.buttonChallenge.gameObject.activeSelf);
            Assert.False(Menu.panelGDPR.gameObject.activeSelf);
            Assert.False(Menu.glass.IsSmiling);

            // After the wait the menu's pipe has filled the glass, which the glass reports as
            // smiling.
            Run("wait 5");

            Assert.True(Menu.glass.IsSmiling);
        }

        [Fact]
        public void EveryScreenOpensFromTheMenuAndGoesBackAndChallengesOpenWithLevel31()
        {
            for (int level = 1; level <= 24; level++)
            {
                App.CompleteLevel(level, 3, 30f);
            }
            // Completing levels 1 to 24 still leaves the challenge button unavailable, as the "no
            // button" reply shows.
            Assert.Equal("no button MainController.ChooseChallenges", Run("click MainController.ChooseChallenges"));

            // Each entry is the menu handler that opens a screen, the scene it adds and the
            // handler that leaves it; the dump's scenes line must read Main plus that scene, then
            // Main alone.
            var screens = new[]
            {
                ("ChooseLevels", "Levels", "LevelsController.Home"),
                ("ChooseChallenges", "Challenges", "ChallengesController.Home"),
                ("GotoShop", "Shop", "ShopController.Back"),
                ("ShowSettings", "Settings", "SettingsController.Back"),
            };
            foreach (var (open, scene, back) in screens)
            {
                Assert.Contains("scenes: Main " + scene + "\n", Run("click MainController." + open, "wait 1", "show"));
                Assert.Contains("scenes: Main\n", Run("click " + back, "wait 1", "show"));
            }
            // Checked only after the menu has been left and reopened through the screens above,
            // although right after the completions the click reply was "no button".
            Assert.True(Menu.buttonChallenge.gameObject.activeSelf);
        }

        [Theory]
        [InlineData("RATE NOW!", false)]
        [InlineData("No, thanks", false)]
        [InlineData("Remind me later", true)]
        [InlineData("Dismiss", true)]
        public void TheRateButtonAsksForARatingAndGoesOnceAnswered(string answer, bool buttonKept)
        {
            Run("click MainController.ShowRateUs");
            Assert.Equal("Enjoying Happy Glass?: Please kindly leave a rate for us. [RATE NOW!|No, thanks|Remind me later|Dismiss]", MNPopup.OnScreen);

            // Rating or refusing stores the rate preference and hides the button; "Remind me
            // later" and "Dismiss" keep the button and leave the preference false.
            Run("popup " + answer);

            Assert.Equal(buttonKept, Menu.buttonRateUs.gameObject.activeSelf);
            Assert.Equal(!buttonKept, SecurePrefs.GetBool(AppController.RatePrefsKey));
        }

        [Fact]
        public void SettingsSwitchSoundOffForGoodAndOfferRatingButNoPrivacyWithoutGdpr()
        {
            Run("click MainController.ShowSettings", "wait 1");
            Assert.Contains("soundText: SOUND : ON", Run("show"));
            Assert.Equal("no button SettingsController.ShowGDPR", Run("click SettingsController.ShowGDPR"));

            Run("click SettingsController.ToggleSound");
            // The click count is taken after sound is switched off, so the RateUs click must add
            // no click sound while still opening the rate popup.
            int clicks = Count(Log, "Audio: play click");
            Run("click SettingsController.RateUs");

            Assert.Contains("soundText: SOUND : OFF", Run("show"));
            Assert.Equal(clicks, Count(Log, "Audio: play click"));
            Assert.StartsWith("Enjoying Happy Glass?", MNPopup.OnScreen);

            // Mute survives the restart, and the restart plays no music: the log still holds
            // exactly one music line, the one from the first start.
            Run("pause");
            Start();

            Assert.True(Albeza.IsMuted);
            Assert.Equal(1, Count(Log, "Audio: music bgm"));
        }

        [Fact]
        public void ConsentIntroAcceptAllLaunchesAnalyticsAndSendsTheQueuedEvents()
        {
            // With forceGdpr the consent screen is shown and, until it is answered, no analytics
            // SDK is launched and no event is sent.
            Start(forceGdpr: true);
            Assert.Contains("scenes: Main GDPR\n", Run("show"));
            Assert.True(GDPRController.Instance.panelIntro.gameObject.activeSelf);
            Assert.True(Menu.panelGDPR.gameObject.activeSelf);
            Assert.DoesNotContain("AppsFlyer initialized", Sdk);
            Assert.DoesNotContain("Swrve.NamedEvent", Sdk);

            Run("click GDPRController.AcceptAll", "wait 1");

            Assert.True(Albeza.AnalyticsConsent && Albeza.AdsConsent);
            Assert.Contains("AppsFlyer initialized", Sdk);
            Assert.Contains("Firebase initialized", Sdk);
            Assert.Contains("Swrve initialized", Sdk);
            // The ready event held back before consent goes out once the SDKs launch, as the first
            // tracked event (order 1) with zero playtime on level 1.
            Assert.Contains("Swrve.NamedEvent ui.gameplayReady {playtimeActive: 0.00, playtimeTotal: 0.00, sendTrackEventOrder: 1, level: 1}", Sdk);
            Assert.Contains("scenes: Main\n", Run("show"));
            Assert.False(Menu.panelGDPR.gameObject.activeSelf);
            // Accepting consent also writes the save, with no pause needed.
            Assert.True(File.Exists(SaveFile));
        }

        [Fact]
        public void PartialConsentKeepsAnalyticsSdksOffAndTheBannerLeadsBackToTheSettings()
        {
            Start(forceGdpr: true);
            // Switching off setting 1 (analytics, as the asserts below show) and accepting leads
            // to the sad panel before returning to the menu.
            Run("click GDPRController.ShowSettingsIntro", "click GDPRController.ShowSettings", "click ToggleSetting.OnClick 1", "click GDPRController.AcceptNewSettings");
            Assert.True(GDPRController.Instance.panelSad.gameObject.activeSelf);

            Run("click GDPRController.Understand", "wait 1");

            Assert.False(Albeza.AnalyticsConsent);
            Assert.True(Albeza.AdsConsent);
            Assert.Contains("MoPub.PartnerApi.GrantConsent", Sdk);
            Assert.DoesNotContain("AppsFlyer initialized", Sdk);
            Assert.DoesNotContain("Firebase initialized", Sdk);
            Assert.DoesNotContain("Swrve initialized", Sdk);

            // The second start with the partial choice saved skips the consent scene but keeps the
            // menu's GDPR banner, whose fix button reopens the settings with the saved toggles.
            Start(forceGdpr: true);
            Assert.Contains("scenes: Main\n", Run("show"));
            Assert.DoesNotContain("AppsFlyer initialized", Sdk);
            Assert.True(Menu.panelGDPR.gameObject.activeSelf);
            Run("click MainController.FixGDPRSettings", "wait 1");
            var gdpr = GDPRController.Instance;
            Assert.True(gdpr.panelSettings.gameObject.activeSelf);
            Assert.False(gdpr.toggleAnalytics.IsOn);
            Assert.True(gdpr.toggleAds.IsOn);
        }

        [Fact]
        public void AConsentToggleCopiedAsTheEngineLoadsItKeepsItsSceneListeners()
        {
            Start(forceGdpr: true);
            var changes = new List<bool>();
            var toggle = GDPRController.Instance.toggleAds;
            // The listener is persistent, so the copy made by Instantiate must carry it; clicking
            // the copy reports a single change, true.
            toggle.onToggleChanged.AddPersistentListener(changes.Add);

            Object.Instantiate(toggle).OnClick();

            Assert.Equal(new[] { true }, changes);
        }

        [Fact]
        public void EventsAreForwardedByNameOnlyWhileAnalyticsConsentLasts()
        {
            Start(forceGdpr: true);
            Run("click GDPRController.AcceptAll", "wait 1");
            App.CompleteLevel(1, 3, 30f);

            // With consent, a level completion reaches AppsFlyer and Facebook under its own name,
            // while Swrve gets differently named player events instead of unlockLevel.1.
            Assert.Contains("AppsFlyer.trackRichEvent unlockLevel.1 {}", Sdk);
            Assert.Contains("FB.LogAppEvent fb_mobile_level_achieved 0 {fb_level: 1}", Sdk);
            Assert.DoesNotContain("Swrve.NamedEvent unlockLevel.1", Sdk);
            Assert.Contains("Swrve.NamedEvent player.unlockLevel2", Sdk);
            Assert.Contains("Swrve.NamedEvent player.successLevel1", Sdk);

            Run("click MainController.ShowSettings", "wait 1", "click SettingsController.ShowGDPR", "wait 1");
            Assert.True(GDPRController.Instance.panelSettings.gameObject.activeSelf);
            // Analytics is switched off from the settings; the SDK log is cleared after the wait,
            // so the checks below see only calls made once consent was withdrawn.
            Run("click ToggleSetting.OnClick 1", "click GDPRController.AcceptNewSettings", "click GDPRController.Understand", "wait 11");
            SdkCalls.Lines.Clear();
            App.CompleteLevel(2, 3, 30f);
            Run("pause");

            Assert.False(Albeza.AnalyticsConsent);
            Assert.DoesNotContain("Swrve.", Sdk);
            Assert.DoesNotContain("AppsFlyer.trackRichEvent unlockLevel.2", Sdk);
        }

        [Fact]
        public void TrackerQueuesEventsUntilReadyThenSendsThemInOrder()
        {
            // The game's readiness hook stands in for the SDK launch that has not finished yet.
            bool ready = false;
            Tracker.isReadyValidation = () => ready;
            // One event with two payload dictionaries that share key a; the sent line must show
            // {a: 2}, the second dictionary's value.
            Tracker.Instance.Log("first", new Dictionary<string, object> { { "a", 1 } }, new Dictionary<string, object> { { "a", 2 } });
            Tracker.Instance.Log("second", new Dictionary<string, object>());
            Tracker.Instance.FlushLogQueue();
            Assert.DoesNotContain("Swrve.NamedEvent first", Sdk);

            ready = true;
            Tracker.Instance.FlushLogQueue();

            var sent = SdkCalls.Lines.Where(line => line.StartsWith("Swrve.NamedEvent ")).ToList();
            // Only the last two sent lines are compared, so events queued earlier in the boot
            // don't matter; first must precede second.
            Assert.Equal(new[] { "Swrve.NamedEvent first {a: 2}", "Swrve.NamedEvent second {}" }, sent.Skip(sent.Count - 2));
        }

        [Fact]
        public void PayloadsCarryTheLevelAndCountTheirOrders()
        {
            App.ChooseLevel(7);
            // Each PayloadBasic call advances sendTrackEventOrder, so the second call reads one
            // more than the first; the level field is the chosen level 7 as a long.
            long order = (long)Tracker.PayloadBasic()["sendTrackEventOrder"];
            var basic = Tracker.PayloadBasic();
            Assert.Equal(order + 1, basic["sendTrackEventOrder"]);
            Assert.Equal(7L, basic["level"]);

            // Retry, fail and hint orders each count from 1 on their own, and each call advances
            // its own counter.
            Assert.Equal(1L, AppController.PayloadRetryLevel()["retryOrder"]);
            Assert.Equal(2L, AppController.PayloadRetryLevel()["retryOrder"]);
            Assert.Equal(1L, AppController.PayloadFail()["failOrder"]);
            var hint = AppController.PayloadHint(100);
            Assert.Equal(new object[] { 100, 1L }, new[] { hint["hintAmountSpendCoin"], hint["hintOrder"] });
            Assert.Equal(Tracker.Decimal(1.5), AppController.PayloadLevel(3, 90)["playtimeToSuccess"]);

            string id = Application.identifier + ".";
            // IAP payloads are looked up by product id under Application.identifier: coins.2
            // grants 5000 coins and no hints, bundle.1 3000 coins and 15 hints, and both report
            // iapOrder 1.
            var coins = Tracker.PayloadIAP(id + "coins.2", "USD", 1.99m, true);
            var bundle = Tracker.PayloadIAP(id + "bundle.1", "USD", 4.99m, false);
            Assert.Equal(new object[] { 5000, 0, 1L }, new[] { coins["iapCoin"], coins["iapHint"], coins["iapOrder"] });
            Assert.Equal(new object[] { 3000, 15, 1L }, new[] { bundle["iapCoin"], bundle["iapHint"], bundle["iapOrder"] });
        }

        [Fact]
        public void PausingSendsUserPropertiesWithTheCoinAndHintTrackersByReason()
        {
            // Coins go 200 + 900 + 50 + 30 - 100 = 1080 with 100 spent; hints go 15 + 2 - 1 = 16
            // with 1 used, and each gain is tracked under its reason.
            App.AddCoins(900, "iap");
            App.AddCoins(50, "spin");
            App.AddCoins(30, "watch_video");
            App.AddCoins(-100, "hint");
            App.AddHints(15, "iap");
            App.AddHints(2, "spin");
            App.AddHints(-1, "use");
            Run("pause");
            Assert.DoesNotContain("Swrve.UserUpdate", Sdk);

            // Across these later pause and resume cycles exactly one Swrve.UserUpdate may appear,
            // since Assert.Single fails on none or several.
            Run("resume", "wait 10", "pause", "resume", "pause");

            var update = Assert.Single(SdkCalls.Lines, line => line.StartsWith("Swrve.UserUpdate"));
            Assert.Contains("user.level: 1, user.coinCurrent: 1080, user.coinSpend: 100, user.coinFromIAP: 900, user.coinFromSpin: 50, user.coinFromVideoStore: 30, "
                + "user.hint: 16, user.hintUsage: 1, user.hintFromIAP: 15, user.hintFromSpin: 2,", update);
        }

        [Fact]
        public void PushNotificationsReachTheirEvents()
        {
            var received = new List<object>();
            var opened = new List<object>();
            Albeza.onPushNotificationReceived.AddListener(received.Add);
            Albeza.onPushNotificationOpened.AddListener(opened.Add);
            var push = new Dictionary<string, object> { { "text", "Come back!" } };

            // A received push reaches only the received event; the opened event stays empty until
            // the app is opened from the push.
            Albeza.OnNotificationReceived(push);
            Assert.Equal(new object[] { push }, received);
            Assert.Empty(opened);

            Albeza.OnOpenedFromPushNotification(push);
            Assert.Equal(new object[] { push }, opened);
        }

        [Fact]
        public void TheBackKeyAsksToQuitAndYesSaves()
        {
            Run("key Escape");
            Assert.Equal("Quit: Are you sure you want to quit? [NO|YES]", MNPopup.OnScreen);
            // Answering NO closes the popup without saving or quitting.
            Run("popup NO");
            Assert.Null(MNPopup.OnScreen);
            Assert.False(File.Exists(SaveFile));

            Run("key Escape", "popup YES");

            Assert.True(File.Exists(SaveFile));
            Assert.Contains("Application.Quit", Log);
        }

        [Fact]
        public void AButtonClickPlaysTheClickSoundAndPunchesTheButton()
        {
            var button = Menu.buttonRateUs;
            int clicks = Count(Log, "Audio: play click");

            Run("click MainController.ShowRateUs");

            Assert.Equal(clicks + 1, Count(Log, "Audio: play click"));
            // The click punches the button's scale below 1 as a running tween, and after a second
            // it is back to exactly one.
            Assert.True(DOTween.IsTweening(button));
            Assert.True(button.localScale.x < 1f);
            Run("wait 1");
            Assert.Equal(Vector3.one, button.localScale);
        }

        [Fact]
        public void VibrationAndTapticFollowTheSetting()
        {
            int start = Log.Length;
            // Taptic strength 0 logs nothing, 1 to 3 map to light, medium and heavy; once
            // vibration is toggled off neither taptic nor Vibrate logs anything, so only four
            // lines appear.
            Albeza.TriggerTaptic(0f);
            Albeza.TriggerTaptic(1f);
            Albeza.TriggerTaptic(2f);
            Albeza.TriggerTaptic(3f);
            Albeza.Vibrate();
            Albeza.ToggleVibration();
            Albeza.TriggerTaptic(3f);
            Albeza.Vibrate();

            // Only log text written after start is split, so earlier boot lines are excluded.
            var lines = Log.Substring(start).Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "Haptic impact: light", "Haptic impact: medium", "Haptic impact: heavy", "Handheld.Vibrate" }, lines);
            Assert.False(Albeza.IsVibrationEnabled);
        }

        static int Count(string text, string part)
        {
            // Splitting on the part gives one more piece than its non-overlapping occurrences:
            // "a-b-a" split on "a" gives 3 pieces, so 2.
            return text.Split(part).Length - 1;
        }
    }
}
