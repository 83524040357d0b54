/////////////////////////////////////////////////////////////////
//
//  Regions that needs to be set per project
//
/////////////////////////////////////////////////////////////////

namespace Albeza
{
	/// <summary>
	/// Values here are per-project placeholders that each build must replace before the matching
	/// service can start.
	/// </summary>
	public sealed class AlbezaSettings
	{
		public const string AppsFlyerAppId = "YOUR_APPSFLYER_APP_ID";
		public const string AppsFlyerSDKKey = "YOUR_APPSFLYER_SDK_KEY";
		public const string GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

		/// <summary>
		/// Zero is kept as the unset value for this id.
		/// </summary>
		public const int SwrveAppId = 0;
		public const string SwrveApiKey = "YOUR_SWRVE_API_KEY";
		public const string AppLovinSDKKey = "YOUR_APPLOVIN_SDK_KEY";

		public static readonly string[] MoPubInterstitialAdIds =
		{
			"YOUR_MOPUB_INTERSTITIAL_AD_ID",
		};
		public static readonly string[] MoPubRewardedAdIds =
		{
			"YOUR_MOPUB_REWARDED_AD_ID",
		};
		/// <summary>
		/// A phone and a tablet banner id; AlbezaController uses the one that fits the screen.
		/// </summary>
		public static readonly string[] MoPubBannerAdIds =
		{
			"YOUR_MOPUB_BANNER_AD_ID_1",
			"YOUR_MOPUB_BANNER_AD_ID_2",
		};
	}
}
