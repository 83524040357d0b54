// Stand-in for the studio framework's SDK launchers (Five.Module.Launcher): launching one marks its SDK stand-in
// launched, logs it and reports done.
using System;
using System.Collections.Generic;
using System.Linq;
using SwrveUnity;

namespace Five.Module.Launcher
{
	public class MoPubLauncher : ILauncher
	{
		string[] interstitialAdUnits = new string[0];
		string[] rewardedVideoAdUnits = new string[0];
		string[] bannerAdUnits = new string[0];
		readonly List<MoPubBase.MediationSetting> mediationSettings = new List<MoPubBase.MediationSetting>();
		bool gdprApplicable;

		public MoPubLauncher LoadInterstitialAdUnits(string[] adUnits)
		{
			interstitialAdUnits = adUnits;
			return this;
		}

		public MoPubLauncher LoadRewardedVideoAdUnits(string[] adUnits)
		{
			rewardedVideoAdUnits = adUnits;
			return this;
		}

		public MoPubLauncher LoadBannerAdUnits(string[] adUnits)
		{
			bannerAdUnits = adUnits;
			return this;
		}

		public MoPubLauncher AddMediationSetting(MoPubBase.MediationSetting setting)
		{
			mediationSettings.Add(setting);
			return this;
		}

		/// <summary>Makes the SDK report GDPR as applicable once launched.</summary>
		public MoPubLauncher ForceGdprApplicable()
		{
			gdprApplicable = true;
			return this;
		}

		public void Launch(Action onDone)
		{
			MoPubAndroid.sdkInitialized = true;
			MoPubAndroid.gdprApplicable = gdprApplicable;
			SdkCalls.Log("MoPub initialized: interstitial [" + string.Join("|", interstitialAdUnits) + "] rewarded [" + string.Join("|", rewardedVideoAdUnits)
				+ "] banner [" + string.Join("|", bannerAdUnits) + "] mediation " + string.Join(" ", mediationSettings.Select(SdkCalls.Format)) + " gdpr " + gdprApplicable);
			onDone();
		}
	}

	public class AppsFlyerLauncher : ILauncher
	{
		public static bool IsLaunched = false;
		readonly string appId;

		/// <summary>
		/// The dev key is dropped and no AppsFlyer SDK starts; Launch only sets IsLaunched and logs
		/// the app id.
		/// </summary>
		public AppsFlyerLauncher(string appId, string devKey)
		{
			this.appId = appId;
		}

		public void Launch(Action onDone)
		{
			IsLaunched = true;
			SdkCalls.Log("AppsFlyer initialized: " + appId);
			onDone();
		}
	}

	public class SwrveLauncher : ILauncher
	{
		public static bool IsSDKInitialized = false;
		readonly int appId;
		readonly Action onReady;

		/// <summary>
		/// The API key, config and push listener are dropped, so no Swrve session starts and no
		/// notification ever reaches the listener.
		/// </summary>
		public SwrveLauncher(int appId, string apiKey, SwrveConfig config, ISwrvePushNotificationListener listener, Action onReady)
		{
			this.appId = appId;
			this.onReady = onReady;
		}

		public void Launch(Action onDone)
		{
			IsSDKInitialized = true;
			SdkCalls.Log("Swrve initialized: " + appId);
			onReady?.Invoke();
			onDone();
		}
	}

	public class FirebaseLauncher : ILauncher
	{
		public static bool IsInitialized = false;

		public void Launch(Action onDone)
		{
			IsInitialized = true;
			SdkCalls.Log("Firebase initialized");
			onDone();
		}
	}

	public class AppLovinLauncher : ILauncher
	{
		public static bool IsLaunched = false;

		public AppLovinLauncher(string sdkKey)
		{
		}

		public void Launch(Action onDone)
		{
			IsLaunched = true;
			SdkCalls.Log("AppLovin initialized");
			onDone();
		}
	}

	public class FacebookLauncher : ILauncher
	{
		public void Launch(Action onDone)
		{
			SdkCalls.Log("Facebook initialized");
			onDone();
		}
	}
}
