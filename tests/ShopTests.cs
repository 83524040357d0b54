/*
 * Checks the shop, purchases, banner and interstitial and rewarded ads by driving the game with
 * GameTest's Run commands. Results are read from the SdkCalls log, the popup on screen, App's coin
 * and hint totals and the controllers' flags. Helpers build full store ids, buy straight through
 * IAPManager without the shop screen, and search the log. Tests that expect purchases to succeed
 * set Store.Pays first, while the first test leaves it as it is and expects failure popups. Coins
 * start at 200 in every test that reads them before earning.
 */
using System.Linq;
using Albeza;
using Five;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Water.Tests
{
    public class ShopTests : GameTest
    {
        /// <summary>
        /// The full product id is the app identifier, a dot, then the short name. Both Buy and the
        /// receipt and analytics checks below compare against this full form.
        /// </summary>
        static string Id(string product)
        {
            return Application.identifier + "." + product;
        }

        static void Buy(string product)
        {
            IAPManager.Instance.Purchase(Id(product));
        }

        /// <summary>
        /// This is a prefix match over every line logged so far, so a line from an earlier step of
        /// the same test also counts.
        /// </summary>
        static bool Logged(string start)
        {
            return SdkCalls.Lines.Any(line => line.StartsWith(start));
        }

        /// <summary>
        /// Asks for an interstitial several times in one frame; returns which calls showed one.
        /// </summary>
        static int[] Interstitials(int calls, bool throughApp = false)
        {
            // Where runs the lambda lazily, and ToArray forces the calls in order 1 to calls. The
            // result lists the 1-based numbers of the calls that showed an ad.
            return Enumerable.Range(1, calls).Where(call =>
            {
                // The log length is taken before each call, so only the lines this call added are
                // checked.
                int before = SdkCalls.Lines.Count;
                if (throughApp)
                {
                    App.ShowInterstitialAd();
                }
                else
                {
                    AlbezaController.Instance.ShowInterstitialAd();
                }
                return SdkCalls.Lines.Skip(before).Any(line => line.StartsWith("MoPub.ShowInterstitialAd"));
            }).ToArray();
        }

        void OpenShop()
        {
            // The one-second wait lets the shop open before any of its buttons are clicked.
            Run("click MainController.GotoShop", "wait 1");
        }

        [Fact]
        public void ShopShowsStorePricesAndTheUnpaidStoreFailsBuyingRemovingAdsAndRestoring()
        {
            OpenShop();
            var shop = Run("show");
            // Exactly five lines must carry the $0.99 price.
            Assert.Equal(5, shop.Split('\n').Count(line => line.Trim() == "priceText: $0.99"));
            Assert.Contains("valueText: 900", shop);

            Run("click IAPItem.OnClick");
            Assert.Equal("Purchase: Purchase failed... Please try again later! [Ok]", MNPopup.OnScreen);
            Run("popup Ok", "click ButtonRemoveAds.OnClick");
            Assert.Equal("Purchase: Purchase failed... Please try again later! [Ok]", MNPopup.OnScreen);
            Run("popup Ok", "click ButtonRestore.OnClick");
            Assert.Equal("Restore: Failed to restore transactions [Ok]", MNPopup.OnScreen);
            // Each failure leaves the starting 200 coins and the ads flag untouched.
            Assert.Equal(200, App.Coins);
            Assert.False(AlbezaController.Instance.HasRemoveAds);
        }

        [Fact]
        public void ShopVideoPaysCoinsThatReachTheCoinPanelAsTheCoinEffectLands()
        {
            OpenShop();
            Run("click ShopController.WatchVideo", "wait 0.1");
            Assert.Equal("Reward: You received 100 coins! [Ok]", MNPopup.OnScreen);
            Assert.Equal(300, App.Coins);
            Assert.Contains(SdkCalls.Lines, line => line.StartsWith("Swrve.NamedEvent player.watchVideo") && line.Contains("watchVideoSource: Shop"));

            // App.Coins already holds 300, but the panel still shows 200 at 0.2 seconds and only
            // shows 300 one second later.
            Run("popup Ok", "wait 0.2");
            Assert.Equal("200", PanelCoins.Instance.valueText.text);
            Run("wait 1");
            Assert.Equal("300", PanelCoins.Instance.valueText.text);
            Assert.Equal(300, App.Coins);
        }

        [Fact]
        public void PaidPurchasesGrantCoinsAndTheBundleWhoseButtonThenHides()
        {
            Store.Pays = true;
            OpenShop();
            Run("click IAPItem.OnClick");
            // The first item pays 900, so 200 + 900 = 1100.
            Assert.Equal(1100, App.Coins);
            Assert.Equal("Purchase: Thank you for the purchase! [Ok]", MNPopup.OnScreen);

            // The item clicked with 5 is the bundle. It adds 3000 coins (1100 + 3000 = 4100),
            // gives 15 hints and removes ads, and after that its button is gone.
            Run("popup Ok", "click IAPItem.OnClick 5");
            Assert.Equal(4100, App.Coins);
            Assert.Equal(15, App.Hints);
            Assert.True(AlbezaController.Instance.HasRemoveAds);
            Run("popup Ok");
            Assert.Equal("no button IAPItem.OnClick", Run("click IAPItem.OnClick 5"));
        }

        [Fact]
        public void GrantPaysCoinsByIdAndTheBundleOnceButRemovesAdsOnEveryBundleValidation()
        {
            Store.Pays = true;
            // Buying coins.3 takes 200 to 11200, so it pays 11000.
            Buy("coins.3");
            Assert.Equal(11200, App.Coins);

            Buy("bundle.1");
            // The stored flag is cleared between the two bundle buys, so the second validation has
            // to set it again. That second buy adds no coins or hints: 11200 + 3000 = 14200.
            SecurePrefs.SetBool("remove_ads", false);
            Buy("bundle.1");
            Assert.Equal(14200, App.Coins);
            Assert.Equal(15, App.Hints);
            Assert.True(AlbezaController.Instance.HasRemoveAds);
        }

        [Fact]
        public void StoreReceiptsParseAsGooglePurchasesAndReachAnalyticsOnlyWithConsent()
        {
            Store.Pays = true;
            string receipt = null;
            // The handler keeps the raw receipt and returns true so that the purchase is accepted.
            IAPManager.Instance.customReceiptValidation += e =>
            {
                receipt = e.purchasedProduct.receipt;
                return true;
            };
            // With consent off, the purchase still pays but writes no analytics lines.
            AlbezaController.Instance.SetConsentEnabled(false, false);
            Buy("coins.1");
            Assert.False(Logged("Swrve.IapGooglePlay") || Logged("AppsFlyer.validateReceipt") || Logged("Swrve.NamedEvent IAP."));

            var purchase = GooglePurchase.FromJson(receipt);
            Assert.Equal("GooglePlay", purchase.Store);
            Assert.Equal(Id("coins.1"), purchase.PayloadData.JsonData.productId);
            Assert.Equal(Application.identifier, purchase.PayloadData.JsonData.packageName);
            Assert.False(string.IsNullOrEmpty(purchase.PayloadData.signature));

            AlbezaController.Instance.SetConsentEnabled(true, true);
            Buy("coins.1");
            Assert.True(Logged("Swrve.IapGooglePlay " + Id("coins.1") + " 0.99 USD {"));
            Assert.True(Logged("AppsFlyer.validateReceipt 0.99 USD {"));
            Assert.True(Logged("Swrve.NamedEvent IAP." + Id("coins.1")));
            // Two coins.1 purchases at 900 each: 200 + 900 + 900 = 2000.
            Assert.Equal(2000, App.Coins);
        }

        [Fact]
        public void BannerPadsTheSafeAreaUntilAdsAreRemovedAndThenNoAdLoads()
        {
            Assert.True(Logged("MoPub.CreateBanner"));
            // While the banner exists, the safe area carries padding of 236.25. Once ads are
            // removed, the padding becomes an empty Rect.
            Assert.Equal(new Rect(0f, 236.25f, 0f, -236.25f), SafeArea.globalSafeAreaPadding);

            Store.Pays = true;
            OpenShop();
            Run("click ButtonRemoveAds.OnClick", "popup Ok");
            Assert.True(AlbezaController.Instance.HasRemoveAds);
            Assert.True(Logged("MoPub.DestroyBanner"));
            Assert.Equal(new Rect(), SafeArea.globalSafeAreaPadding);
            Assert.Equal("no button ButtonRemoveAds.OnClick", Run("click ButtonRemoveAds.OnClick"));

            Run("quit");
            // The asserts below pass only if Start begins a fresh SdkCalls log. They show the
            // removed-ads state outlasting the restart, so no banner or interstitial request is
            // made.
            Start();
            Assert.Empty(Interstitials(3));
            Assert.False(Logged("MoPub.CreateBanner") || Logged("MoPub.RequestInterstitialAd"));
        }

        [Fact]
        public void InterstitialCounterShowsEveryThirdCallOnceOneIsLoaded()
        {
            // Of three calls, only the third shows an ad.
            Assert.Equal(new[] { 3 }, Interstitials(3));
            // The runner steps at most ten times, until the controller reports no interstitial
            // loaded.
            for (int i = 0; i < 10 && AlbezaController.Instance.IsInterstitialAdAvailable; i++)
            {
                Runner.Step();
            }
            // While none is loaded, calls show nothing. After 0.1 seconds the very next call shows
            // one.
            Assert.Empty(Interstitials(3));
            Run("wait 0.1");
            Assert.Equal(new[] { 1 }, Interstitials(1));
        }

        [Fact]
        public void InterstitialTimerShowsOnceTheDelayHasPassed()
        {
            // In timer mode, a call shows nothing until 60 seconds have passed. After that the
            // first of two calls shows an ad and the second does not.
            AlbezaController.Instance.interstitialMethod = AlbezaController.InterstitialMethod.Timer;
            Assert.Empty(Interstitials(1));
            Run("wait 60");
            Assert.Equal(new[] { 1 }, Interstitials(2));
        }

        [Fact]
        public void RewardedAdRunsItsCallbackOnceAndHoldsInterstitialsBackForAMinute()
        {
            int paid = 0;
            App.ShowRewardedAd(() => paid++, "test");
            // The runner steps at most ten times, until the reward callback has run.
            for (int i = 0; i < 10 && paid == 0; i++)
            {
                Runner.Step();
            }
            // The shown ad has just closed and the next one is not loaded yet.
            App.ShowRewardedAd(() => paid++, "test");
            Assert.Equal("Sorry!: Ads is not available, try again later. [Ok]", MNPopup.OnScreen);
            Run("popup Ok", "wait 1");
            // The refused second request neither pays nor logs a second watchVideo event.
            Assert.Equal(1, paid);
            Assert.Single(SdkCalls.Lines, line => line.StartsWith("Swrve.NamedEvent player.watchVideo"));

            // Just after a rewarded ad, calls made through App show nothing. After 60 seconds the
            // third call shows one again.
            Assert.Empty(Interstitials(3, true));
            Run("wait 60");
            Assert.Equal(new[] { 3 }, Interstitials(3, true));
        }
    }
}
