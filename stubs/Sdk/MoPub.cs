// Stand-in for the MoPub ads SDK (MoPubBase, MoPubAndroid, MoPubManager; the ad network is not available here):
// calls are logged, requested ads report loaded on the next frame, a shown ad plays through at once.
using System;
using System.Collections.Generic;

public class MoPubBase
{
	public enum AdPosition { TopCenter, BottomCenter }

	public class MediationSetting : Dictionary<string, object>
	{
		public class AdMob : MediationSetting
		{
		}
	}

	public class TargetingInfo
	{
	}
}

public class MoPubAndroid : MoPubBase
{
	internal static bool sdkInitialized = false;
	internal static bool gdprApplicable = false;
	static bool consentGranted = false;

	/// <summary>True once MoPubLauncher launched.</summary>
	public static bool IsSdkInitialized
	{
		get { return sdkInitialized; }
	}

	/// <summary>
	/// Never null here, unlike the MoPub SDK, where null means applicability is not yet known.
	/// </summary>
	public static bool? IsGdprApplicable
	{
		get { return gdprApplicable; }
	}

	public static bool ShouldShowConsentDialog
	{
		get { return gdprApplicable && !consentGranted; }
	}

	public static class PartnerApi
	{
		public static void GrantConsent()
		{
			consentGranted = true;
			SdkCalls.Log("MoPub.PartnerApi.GrantConsent");
		}

		public static void RevokeConsent()
		{
			consentGranted = false;
			SdkCalls.Log("MoPub.PartnerApi.RevokeConsent");
		}
	}

	public static void RequestInterstitialAd(string adUnitId)
	{
		SdkCalls.Log("MoPub.RequestInterstitialAd " + adUnitId);
		// Each request reports loaded a frame later and never fails, unlike the SDK's network
		// load.
		FramePump.NextFrame(() => MoPubManager.OnInterstitialLoadedEvent?.Invoke(adUnitId));
	}

	public static void ShowInterstitialAd(string adUnitId)
	{
		SdkCalls.Log("MoPub.ShowInterstitialAd " + adUnitId);
		FramePump.NextFrame(() =>
		{
			MoPubManager.OnInterstitialShownEvent?.Invoke(adUnitId);
			FramePump.NextFrame(() => MoPubManager.OnInterstitialDismissedEvent?.Invoke(adUnitId));
		});
	}

	public static void RequestRewardedVideo(string adUnitId, List<MediationSetting> mediationSettings = null, string keywords = null, string userDataKeywords = null, double latitude = 99999, double longitude = 99999, TargetingInfo targetingInfo = null)
	{
		SdkCalls.Log("MoPub.RequestRewardedVideo " + adUnitId);
		FramePump.NextFrame(() => MoPubManager.OnRewardedVideoLoadedEvent?.Invoke(adUnitId));
	}

	public static void ShowRewardedVideo(string adUnitId)
	{
		SdkCalls.Log("MoPub.ShowRewardedVideo " + adUnitId);
		// No video plays: reward (empty label, amount 0) and close follow shown by one frame, with
		// no wait for the viewer as in the SDK.
		FramePump.NextFrame(() =>
		{
			MoPubManager.OnRewardedVideoShownEvent?.Invoke(adUnitId);
			FramePump.NextFrame(() =>
			{
				MoPubManager.OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, "", 0);
				MoPubManager.OnRewardedVideoClosedEvent?.Invoke(adUnitId);
			});
		});
	}

	/// <summary>The banner reports loaded on the next frame with the standard banner height of 50 dp.</summary>
	public static void CreateBanner(string adUnitId, AdPosition position)
	{
		SdkCalls.Log("MoPub.CreateBanner " + adUnitId + " " + position);
		FramePump.NextFrame(() => MoPubManager.OnAdLoadedEvent?.Invoke(adUnitId, 50));
	}

	public static void ShowBanner(string adUnitId, bool shouldShow)
	{
		SdkCalls.Log("MoPub.ShowBanner " + adUnitId + " " + shouldShow);
	}

	public static void DestroyBanner(string adUnitId)
	{
		SdkCalls.Log("MoPub.DestroyBanner " + adUnitId);
	}
}

/// <summary>The SDK's callbacks, as static delegates the code adds handlers to.</summary>
public static class MoPubManager
{
	public static Action<string> OnInterstitialLoadedEvent = null;
	public static Action<string> OnInterstitialShownEvent = null;
	public static Action<string> OnInterstitialDismissedEvent = null;
	public static Action<string> OnRewardedVideoLoadedEvent = null;
	public static Action<string, string> OnRewardedVideoFailedEvent = null;
	public static Action<string> OnRewardedVideoExpiredEvent = null;
	public static Action<string> OnRewardedVideoShownEvent = null;
	public static Action<string, string, float> OnRewardedVideoReceivedRewardEvent = null;
	public static Action<string> OnRewardedVideoClosedEvent = null;
	public static Action<string, float> OnAdLoadedEvent = null;
}
