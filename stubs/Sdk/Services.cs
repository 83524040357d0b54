// Stand-in for the analytics and push SDKs (AppsFlyer, AppLovin, Facebook, Firebase Messaging, Swrve; services not
// available here): each call is logged and answered as a service with no data would.
using System;
using System.Collections.Generic;

public static class AFInAppEvents
{
	public const string CURRENCY = "af_currency";
	public const string REVENUE = "af_revenue";
	public const string QUANTITY = "af_quantity";
}

public static class AppsFlyer
{
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		SdkCalls.Log("AppsFlyer.trackRichEvent " + eventName + " " + SdkCalls.Format(eventValues));
	}

	/// <summary>
	/// Nothing is validated and no result comes back here, unlike the AppsFlyer SDK, which checks
	/// the receipt and reports the outcome; the key, signature and extra parameters are ignored.
	/// </summary>
	public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> additionalParameters)
	{
		SdkCalls.Log("AppsFlyer.validateReceipt " + price + " " + currency + " " + purchaseData);
	}

	/// <summary>No id has been issued here: empty.</summary>
	public static string getAppsFlyerId()
	{
		SdkCalls.Log("AppsFlyer.getAppsFlyerId");
		return "";
	}

	public static void setDeviceTrackingDisabled(bool disabled)
	{
		SdkCalls.Log("AppsFlyer.setDeviceTrackingDisabled " + disabled);
	}

	public static void stopTracking(bool stop)
	{
		SdkCalls.Log("AppsFlyer.stopTracking " + stop);
	}

	public static void setCollectAndroidID(bool collect)
	{
		SdkCalls.Log("AppsFlyer.setCollectAndroidID " + collect);
	}

	public static void setCollectIMEI(bool collect)
	{
		SdkCalls.Log("AppsFlyer.setCollectIMEI " + collect);
	}

	public static void updateServerUninstallToken(string token)
	{
		SdkCalls.Log("AppsFlyer.updateServerUninstallToken " + token);
	}
}

public static class AppLovin
{
	public static void SetHasUserConsent(string hasUserConsent)
	{
		SdkCalls.Log("AppLovin.SetHasUserConsent " + hasUserConsent);
	}
}

namespace Facebook.Unity
{
	public static class FB
	{
		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			SdkCalls.Log("FB.LogAppEvent " + logEvent + " " + valueToSum + " " + SdkCalls.Format(parameters));
		}
	}
}

namespace Firebase.Messaging
{
	public sealed class TokenReceivedEventArgs : EventArgs
	{
		public TokenReceivedEventArgs(string token)
		{
			Token = token;
		}

		public string Token { get; private set; }
	}

	/// <summary>No device token is issued here, so TokenReceived is never raised.</summary>
	public static class FirebaseMessaging
	{
		static bool tokenRegistrationOnInitEnabled = true;

		public static event EventHandler<TokenReceivedEventArgs> TokenReceived = null;

		public static bool TokenRegistrationOnInitEnabled
		{
			get { return tokenRegistrationOnInitEnabled; }
			set
			{
				tokenRegistrationOnInitEnabled = value;
				SdkCalls.Log("FirebaseMessaging.TokenRegistrationOnInitEnabled " + value);
			}
		}
	}
}

public class SwrveComponent
{
	public static SwrveComponent Instance = new SwrveComponent();

	public SwrveUnity.SwrveSDK SDK = new SwrveUnity.SwrveSDK();
}

namespace SwrveUnity
{
	public enum AndroidPushProvider { GOOGLE_FIREBASE }

	public class SwrveConfig
	{
		public bool PushNotificationEnabled;
		public AndroidPushProvider AndroidPushProvider;
		public string AndroidPushNotificationTitle;
	}

	public interface ISwrvePushNotificationListener
	{
		void OnNotificationReceived(Dictionary<string, object> notificationJson);
		void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
	}

	public class SwrveSDK
	{
		public SwrveResourceManager ResourceManager = new SwrveResourceManager();

		public void NamedEvent(string name, Dictionary<string, string> payload = null)
		{
			SdkCalls.Log("Swrve.NamedEvent " + name + " " + SdkCalls.Format(payload));
		}

		public void UserUpdate(Dictionary<string, string> attributes)
		{
			SdkCalls.Log("Swrve.UserUpdate " + SdkCalls.Format(attributes));
		}

		public void IapGooglePlay(string productId, double productPrice, string currency, string purchaseData, string dataSignature)
		{
			SdkCalls.Log("Swrve.IapGooglePlay " + productId + " " + productPrice + " " + currency + " " + purchaseData);
		}
	}

	/// <summary>No campaign runs here: every attribute is the default asked with.</summary>
	public class SwrveResourceManager
	{
		public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
		{
			SdkCalls.Log("Swrve.GetResourceAttribute " + resourceId + " " + attributeName + " " + defaultValue);
			return defaultValue;
		}
	}
}
