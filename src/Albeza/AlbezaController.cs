/*
 * Serves as the app-wide singleton that stores settings in an encrypted preferences file, starts
 * third-party SDKs through launcher objects, and routes tracker events, purchases and ad callbacks
 * between them. Awake runs setup in a fixed order: it restores preferences, seeds defaults, wires
 * the tracker and purchase delegates, and builds the launchers. It then calls SetConsentEnabled,
 * which launches the launchers and pushes consent flags to each SDK. Ad state lives in a few
 * booleans that the MoPub event handlers set and that the Show and Refresh methods read. Update
 * polls MoPub for a GDPR decision and pads the safe area while a banner is loaded.
 */
using UnityEngine;
using UnityEngine.Events;
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Firebase;
using Firebase.Messaging;
using Five;
using Five.Module.Launcher;
using Five.Module;

namespace Albeza {

	/// <summary>
	/// Implements the Swrve push listener by forwarding each notification payload to a UnityEvent.
	/// Awake returns early on any instance other than the singleton, so only one instance ever
	/// initializes the SDKs.
	/// </summary>
	public sealed class AlbezaController : Five.Singleton<AlbezaController>, SwrveUnity.ISwrvePushNotificationListener{

		/// <summary>
		/// Carries the notification dictionary, typed as object, to listeners set in the inspector.
		/// </summary>
		[Serializable] 
		public class NotificationEvent : UnityEvent<object>{}

		[Serializable] 
		public class ButtonExClickedEvent : UnityEvent<Transform>{}

		/// <summary>
		/// Inspector entry for an extra store product; Awake maps its type to the matching Unity
		/// Purchasing ProductType.
		/// </summary>
		[Serializable]
		public struct IAPItem {
			public string id;
			public IAPType type;
		}

		/// <summary>
		/// Counter shows an interstitial after a set number of ShowInterstitialAd calls. Timer
		/// shows one after a set number of unscaled seconds.
		/// </summary>
		public enum InterstitialMethod {
			Counter,
			Timer
		}

		public enum BannerAdPosition {
			Bottom,
			Top
		}

		/// <summary>
		/// Moves from Uninitialized to Started on the first "ui.gameplayReady" event, to Closed
		/// when the app pauses after active play, and back to Started on resume.
		/// </summary>
		public enum SessionState{
			Uninitialized,
			Started,
			Closed
		}

		public enum IAPType{
			Consumable,
			NonConsumable
		}
			
		/// <summary>
		/// Keys into SecurePrefs, which Awake loads from and SaveProgress writes to the file.
		/// </summary>
		const string PrefsMute 	= "mute";
		const string PrefsVibration = "vibration";
		const string PrefsRemoveAds = "remove_ads";
		/// <summary>
		/// Holds the last whole-day count of total play time, so each retention milestone event
		/// fires on the day the count changes.
		/// </summary>
		const string PrefsUserLaunchDay = "user_launch_day";
		const string PrefsGDPRAnalytics = "gdpr_analytics";
		const string PrefsGDPRAds = "gdpr_ads";

		 /// <summary>
		 /// Set in Awake from the application identifier; compared against purchased product ids in
		 /// OnReceiptValidated.
		 /// </summary>
		 static string IAPRemoveAds;

		static bool isReady = false;
		/// <summary>
		/// Returned by the readiness delegate that Awake gives to Tracker; it becomes true only at
		/// the end of Awake, after the launchers have started.
		/// </summary>
		static bool isEzLauncherReady = false;

		/// <summary>
		/// Guards SaveProgress, so an empty store cannot overwrite the save file before Awake has
		/// read it.
		/// </summary>
		bool isSecurePrefsLoaded;
		/// <summary>
		/// Child Touchable found lazily; while its GameObject is active it blocks input.
		/// </summary>
		Touchable inputBlocker;
		SessionState currentSessionState = SessionState.Uninitialized;

		bool isInterstitialAdAvailable;
		bool isRewardedAdAvailable;
		bool isBannerAdLoaded;
		/// <summary>
		/// True while an ad is on screen. OnApplicationPause consumes it once, so the pause caused
		/// by an ad does not end the session.
		/// </summary>
		bool isWatchingAd;

		/// <summary>
		/// One-shot reward callback, cleared after the reward event runs it.
		/// </summary>
		Action rewardedAdCallback;
		string rewardedAdSource;

		/// <summary>
		/// Banner unit chosen in Awake; used by the parameterless Show and Hide banner methods.
		/// </summary>
		string moPubBannerAdId;

		/// <summary>
		/// -1 means unset. Awake replaces it with 0, and replaces the timer value with the current
		/// unscaled time, so both counting methods start from launch.
		/// </summary>
		int interstitialAdCounter = -1;
		float interstitialAdLastShown = -1;

		bool isPushNotificationRegistered;
		bool gdprApplicableChecked;

		/// <summary>
		/// Products whose receipts were sent to AppsFlyer for validation; other code reads and
		/// clears the list through the public accessors.
		/// </summary>
		List<UnityEngine.Purchasing.Product> iapValidationQueue = new List<UnityEngine.Purchasing.Product>();
		/// <summary>
		/// Launchers handed to EzLauncher.Launch. AddLauncher keeps nulls and duplicates out.
		/// </summary>
		List<ILauncher> launchers = new List<ILauncher>();

		SwrveLauncher swrveLauncher;
		MoPubLauncher moPubLauncher;
		AppsFlyerLauncher appsFlyerLauncher;
		IAPLauncher iapLauncher;
		FirebaseLauncher firebaseLauncher;
		AppLovinLauncher appLovinLauncher;
		FacebookLauncher facebookLauncher;

		[Header("SecurePrefs")]
		public string securePrefsKey;
		public string securePrefsSerializeKey;
		public string securePrefsFilename = "save.dat";

		[Header("AudioClips")]
		public AudioClip soundClick;

		[Header("Default Settings")]
		public InterstitialMethod interstitialMethod = InterstitialMethod.Counter;
		/// <summary>
		/// Default registered as a remote variable; ShowInterstitialAd reads the remote value, so a
		/// server value overrides this one.
		/// </summary>
		public int interstitialRepeat = 3;
		public float interstitialDelay = 60;
		public BannerAdPosition bannerAdPosition = BannerAdPosition.Bottom;
		public IAPItem[] iapItems;

		[Header("Events")]
		public UnityEvent onSecurePrefsInitialized = new UnityEvent ();
		public ButtonExClickedEvent onButtonExClicked = new ButtonExClickedEvent ();
		public NotificationEvent onPushNotificationReceived = new NotificationEvent ();
		public NotificationEvent onPushNotificationOpened = new NotificationEvent ();

		/// <summary>
		/// Raised once from Update when MoPub says GDPR applies and a consent dialog should show;
		/// SetConsentEnabled is the public way to record the answer.
		/// </summary>
		public UnityEvent onShouldShowGDPRConsent = new UnityEvent ();
		/// <summary>
		/// Raised when EzLauncher reports progress 1, after consent settings are reapplied and ads
		/// are requested.
		/// </summary>
		public UnityEvent onSDKInitialized = new UnityEvent ();

		/// <summary>
		/// Makes the MoPub launcher treat GDPR as applicable.
		/// </summary>
		public bool forceGDPR;

		/// <summary>
		/// True once the singleton instance has run Awake.
		/// </summary>
		public static bool IsReady{
			get {
				return isReady;
			}
		}

		//Persistent Data Path can change between launch due iOS sandbox hash that changes every launch and can be different between Game Update.
		//Because of that we used an PlayerPrefs to keep the latest persistentDataPath and fallback to that 
		public string PersistentDataPath {
			// The first read stores Application.persistentDataPath in PlayerPrefs. Every later
			// read returns that stored value, even if the live path has changed since.
			get {
				string path = PlayerPrefs.GetString("persistentDataPath");
				if (string.IsNullOrEmpty(path)) {
					path = Application.persistentDataPath;
					PlayerPrefs.SetString("persistentDataPath", path);
					PlayerPrefs.Save();
				}
				return path;
			}
		}

		public bool IsMuted{
			get {
				return SecurePrefs.GetBool (PrefsMute);
			}
		}

		public bool IsVibrationEnabled{
			get {
				return SecurePrefs.GetBool (PrefsVibration);
			}
		}

		/// <summary>
		/// Set by ApplyRemoveAds; read by RefreshAllAds and ShowInterstitialAd to skip banners and
		/// interstitials.
		/// </summary>
		public bool HasRemoveAds{
			get {
				return SecurePrefs.GetBool (PrefsRemoveAds);
			}
		}

		public string RemoveAdsPrice{
			get {
				return IAPManager.Instance.GetProductCompletePrice(IAPRemoveAds);
			}
		}

		public bool IsRewardedAdAvailable{
			get {
				return isRewardedAdAvailable;
			}
		}

		public bool IsInterstitialAdAvailable{
			get {
				return isInterstitialAdAvailable;
			}
		}

		public bool IsBannerAdLoaded{
			get {
				return isBannerAdLoaded;
			}
		}

		public bool AnalyticsConsent{
			get{
				return SecurePrefs.GetBool (PrefsGDPRAnalytics);
			}
		}

		public bool AdsConsent{
			get{
				return SecurePrefs.GetBool (PrefsGDPRAds);
			}
		}

		/// <summary>
		/// Null until the MoPub SDK is initialized; after that, whatever MoPub reports.
		/// </summary>
		public bool? IsGDPRApplicable{
			get{
				if (MoPubAndroid.IsSdkInitialized) {
					return MoPubAndroid.IsGdprApplicable;
				}
				return null;
			}
		}

		void Reset(){
			

		}

		/// <summary>
		/// Owns all SDK and preference setup; later steps depend on earlier ones, such as launchers
		/// needing consent flags that only exist after preferences load.
		/// </summary>
		protected override void Awake () {
			base.Awake ();
			// Any duplicate instance stops here, so the hooks below are registered once.
			if (this != Instance) {
				return;
			}
			isReady = true;
			Application.targetFrameRate = 60;

			// For an identifier such as com.example.game this produces
			// com.example.game.ads.remove.
			IAPRemoveAds = Application.identifier + ".ads.remove";

			SecurePrefs.Init (securePrefsKey, securePrefsSerializeKey);

			string persistentDataPathForFile = Path.Combine (PersistentDataPath, securePrefsFilename);
			// With no file, preferences start empty. A parse error is logged and startup continues
			// with whatever state SecurePrefs holds.
			if (File.Exists (persistentDataPathForFile)) {
				try{
					SecurePrefs.Deserialize(File.ReadAllBytes(persistentDataPathForFile));
				} catch(Exception e){
					Debug.LogError("Error parsing save file: "+e.Message);
				}
			}

			// Set even after a failed parse, so the next SaveProgress overwrites an unreadable
			// file.
			isSecurePrefsLoaded = true;

			// A missing mute key marks a first launch, and all three defaults are written
			// together.
			if (!SecurePrefs.HasKey (PrefsMute)) {
				SecurePrefs.SetBool (PrefsMute, false);
				SecurePrefs.SetBool(PrefsVibration, true);
				SecurePrefs.SetBool(PrefsRemoveAds, false);
			}

			if (IsMuted) {
				AudioManager.Instance.Mute ();
			}

			onSecurePrefsInitialized.Invoke ();

			// Defaults are registered before Swrve's init callback loads server values over them.
			RemoteVars.Add ("ads", "interstitial_repeat", interstitialRepeat);
			RemoteVars.Add ("ads", "interstitial_delay", interstitialDelay);

			IAPManager.Instance.customReceiptValidation += CustomReceiptValidation;
			IAPManager.Instance.onReceiptValidated += OnReceiptValidated;
			IAPManager.Instance.onPurchaseFailed += OnPurchaseFailed;

			// Requires a Touchable child; without one the lookup returns null and the call throws.
			EnableInput();

			UI.ButtonRemoveAds.UpdateUI ();

			Tracker.InitializeSession ();
			// Tracker treats itself as not ready until the launchers have been started at the end
			// of Awake.
			Tracker.isReadyValidation += delegate {
				return isEzLauncherReady;
			};

			// Every logged event passes through here. Without analytics consent nothing is
			// forwarded and the retention check below is skipped. Swrve gets every event except
			// unlockLevel ones, while AppsFlyer gets only the selected ones below.
			Tracker.onEventLogged += delegate (string eventId, Dictionary<string, string> payload) {
				if (!AnalyticsConsent) {
					return;
				}
				if (SwrveLauncher.IsSDKInitialized && 
                        !eventId.StartsWith("unlockLevel")) {
						SwrveComponent.Instance.SDK.NamedEvent(eventId, payload);
				} 

				if (AppsFlyerLauncher.IsLaunched) {
					if (eventId == "ui.gameplayReady") {
						// sessionStart is sent only on the first gameplayReady. Later sessions are
						// started from OnApplicationPause on resume.
						if (currentSessionState == SessionState.Uninitialized) {
							AppsFlyer.trackRichEvent ("sessionStart", new Dictionary<string, string> ());
							Debug.Log("ALBEZA: New session started.");
						}
						currentSessionState = SessionState.Started;
					} else if(eventId == "player.watchVideo"){
						// The payload must hold watchVideoSource, or the indexer throws.
						string watchVideoSource = payload["watchVideoSource"];
						// Milestone events fire only at orders 1, 5, 10, 15, 20, 30, 40 and 50.
						// For example, the 7th video sends only the generic event.
						long watchVideoOrder = Tracker.GetOrder("watchVideoOrder");
						if(watchVideoSource == "interstitial"){
							AppsFlyer.trackRichEvent("interstitialVideo", new Dictionary<string, string>());
							switch(watchVideoOrder){
								case 1:
									AppsFlyer.trackRichEvent("interstitialVideo.1times", new Dictionary<string, string>());
									break;
								case 5:
									AppsFlyer.trackRichEvent("interstitialVideo.5times", new Dictionary<string, string>());
									break;
								case 10:
									AppsFlyer.trackRichEvent("interstitialVideo.10times", new Dictionary<string, string>());
									break;
								case 15:
									AppsFlyer.trackRichEvent("interstitialVideo.15times", new Dictionary<string, string>());
									break;
								case 20:
									AppsFlyer.trackRichEvent("interstitialVideo.20times", new Dictionary<string, string>());
									break;
								case 30:
									AppsFlyer.trackRichEvent("interstitialVideo.30times", new Dictionary<string, string>());
									break;
								case 40:
									AppsFlyer.trackRichEvent("interstitialVideo.40times", new Dictionary<string, string>());
									break;
								case 50:
									AppsFlyer.trackRichEvent("interstitialVideo.50times", new Dictionary<string, string>());
									break;
							}
						} else {
							AppsFlyer.trackRichEvent("watchVideo", new Dictionary<string, string>());
							switch(watchVideoOrder){
								case 1:
									AppsFlyer.trackRichEvent("watchVideo.1times", new Dictionary<string, string>());
									break;
								case 5:
									AppsFlyer.trackRichEvent("watchVideo.5times", new Dictionary<string, string>());
									break;
								case 10:
									AppsFlyer.trackRichEvent("watchVideo.10times", new Dictionary<string, string>());
									break;
								case 15:
									AppsFlyer.trackRichEvent("watchVideo.15times", new Dictionary<string, string>());
									break;
								case 20:
									AppsFlyer.trackRichEvent("watchVideo.20times", new Dictionary<string, string>());
									break;
								case 30:
									AppsFlyer.trackRichEvent("watchVideo.30times", new Dictionary<string, string>());
									break;
								case 40:
									AppsFlyer.trackRichEvent("watchVideo.40times", new Dictionary<string, string>());
									break;
								case 50:
									AppsFlyer.trackRichEvent("watchVideo.50times", new Dictionary<string, string>());
									break;
							}
						}
					} else if(eventId.StartsWith("IAP.")){
						// Reports revenue "0" and quantity 1, with currency taken from the
						// payload's iapCurrency entry.
						AppsFlyer.trackRichEvent (eventId, new Dictionary<string, string>(){
							{AFInAppEvents.CURRENCY, payload["iapCurrency"]},
							{AFInAppEvents.REVENUE, "0"},
							{AFInAppEvents.QUANTITY, "1"}
                    });
                } else if (eventId.StartsWith("unlockLevel")) {
                    AppsFlyer.trackRichEvent(eventId, new Dictionary<string, string>());
                }
				}

				// Integer division gives whole days of total play time; 3.5 days of ticks gives 3.
				// The stored day is updated even when AppsFlyer is not launched, so a milestone
				// missed then is not sent later.
				long day = Tracker.PlayTimeTotal / TimeSpan.TicksPerDay;
				long recordedDay = SecurePrefs.GetLong(PrefsUserLaunchDay);
				if(day != recordedDay){
					if(AppsFlyerLauncher.IsLaunched){
						switch(day){
							case 1:
								AppsFlyer.trackRichEvent("retained.1day", new Dictionary<string, string>());
								break;
							case 3:
								AppsFlyer.trackRichEvent("retained.3day", new Dictionary<string, string>());
								break;
							case 7:
								AppsFlyer.trackRichEvent("retained.7day", new Dictionary<string, string>());
								break;
							case 14:
								AppsFlyer.trackRichEvent("retained.14day", new Dictionary<string, string>());
								break;
							case 30:
								AppsFlyer.trackRichEvent("retained.30day", new Dictionary<string, string>());
								break;
							case 60:
								AppsFlyer.trackRichEvent("retained.60day", new Dictionary<string, string>());
								break;
							case 90:
								AppsFlyer.trackRichEvent("retained.90day", new Dictionary<string, string>());
								break;
						}
					}
					SecurePrefs.SetLong(PrefsUserLaunchDay, day);
				}
            };

			// Adds the AppsFlyer id to the shared dictionary in place, before it reaches the ready
			// handler.
			Tracker.onUserPropertiesUpdated += delegate (Dictionary<string, string> userProperties) {
				if(!AnalyticsConsent){
					return;
				}
				if (AppsFlyerLauncher.IsLaunched) {
					userProperties ["user.appsflyerID"] = AppsFlyer.getAppsFlyerId ();
				}
			};

			Tracker.onUserPropertiesReady += delegate (Dictionary<string, string> userProperties) {
				if(!AnalyticsConsent){
					return;
				}
				if (SwrveLauncher.IsSDKInitialized) {
					SwrveComponent.Instance.SDK.UserUpdate (userProperties);
				}
			};

			// The remove-ads product is always registered as non-consumable, ahead of the
			// inspector items.
			iapLauncher = new IAPLauncher ()
				.SetListener (IAPManager.Instance)
				.AddProduct (IAPRemoveAds, ProductType.NonConsumable);
			for (int i = 0; i < iapItems.Length; i++) {
				iapLauncher.AddProduct (
                    iapItems[i].id,
                    iapItems[i].type == IAPType.Consumable ? ProductType.Consumable : ProductType.NonConsumable
                );
            }

			// Push notifications on Android go through Firebase, with the app's product name as
			// the title.
			SwrveUnity.SwrveConfig swrveConfig = new SwrveUnity.SwrveConfig () {
				PushNotificationEnabled = true,
				AndroidPushProvider = SwrveUnity.AndroidPushProvider.GOOGLE_FIREBASE,
				AndroidPushNotificationTitle = Application.productName
			};
			// Passes this as the push listener. Once Swrve initializes, its callback loads
			// RemoteVars from Swrve resource attributes, falling back to each default value.
			swrveLauncher = new SwrveLauncher (
				AlbezaSettings.SwrveAppId, 
				"SWRVE_API_KEY",
				swrveConfig, 
				this,
				delegate() {
					RemoteVars.Load (delegate(string collection, string id, string defaultValue) {
						var resourceManager = SwrveComponent.Instance.SDK.ResourceManager;
						return resourceManager.GetResourceAttribute (collection, id, defaultValue);
					});
				});

			// One configured id is used as is. With two ids, index 1 goes to tablets (diagonal
			// over 6.5 inches) and index 0 to phones. Any other count leaves no banner unit for
			// the MoPub launcher.
			List<string> moPubBannerAdIds = new List<string> ();
			if (AlbezaSettings.MoPubBannerAdIds.Length == 1) {
				moPubBannerAdId = AlbezaSettings.MoPubBannerAdIds [0];
			} else if(AlbezaSettings.MoPubBannerAdIds.Length == 2){
				if (IsTablet ()) {
					moPubBannerAdId = AlbezaSettings.MoPubBannerAdIds [1];
				} else {
					moPubBannerAdId = AlbezaSettings.MoPubBannerAdIds [0];
				}
			}
			if (!string.IsNullOrEmpty (moPubBannerAdId)) {
				moPubBannerAdIds.Add (moPubBannerAdId);
			}

			moPubLauncher = new MoPubLauncher ()
				.LoadInterstitialAdUnits (AlbezaSettings.MoPubInterstitialAdIds)
				.LoadRewardedVideoAdUnits (AlbezaSettings.MoPubRewardedAdIds)
				.LoadBannerAdUnits (moPubBannerAdIds.ToArray())
				.AddMediationSetting (new MoPubBase.MediationSetting.AdMob () { { "npa",  AdsConsent ? 0 : 1 }});
			if (forceGDPR) {
				moPubLauncher.ForceGdprApplicable ();
			}

			appsFlyerLauncher = new AppsFlyerLauncher (
				"APPSFLYER_APP_ID", "APPSFLYER_DEV_KEY");

			firebaseLauncher = new FirebaseLauncher ();

			appLovinLauncher = new AppLovinLauncher("APPLOVIN_SDK_KEY");

			facebookLauncher = new FacebookLauncher ();

			// Only ad and purchase launchers are added here; the analytics launchers join in
			// SetConsentEnabled when analytics consent is true.
			AddLauncher (moPubLauncher);
			AddLauncher (appLovinLauncher);
			AddLauncher (facebookLauncher);
			AddLauncher (iapLauncher);

			// These handlers keep the ad availability and watching flags current.
			MoPubManager.OnInterstitialDismissedEvent += MoPubManager_OnInterstitialDismissedEvent;
			MoPubManager.OnInterstitialLoadedEvent += MoPubManager_OnInterstitialLoadedEvent;
			MoPubManager.OnInterstitialShownEvent += MoPubManager_OnInterstitialShownEvent;

			MoPubManager.OnRewardedVideoClosedEvent += MoPubManager_OnRewardedVideoClosedEvent;
			MoPubManager.OnRewardedVideoExpiredEvent += MoPubManager_OnRewardedVideoExpiredEvent;
			MoPubManager.OnRewardedVideoReceivedRewardEvent += MoPubManager_OnRewardedVideoReceivedRewardEvent;
			MoPubManager.OnRewardedVideoFailedEvent += MoPubManager_OnRewardedVideoFailedEvent;
			MoPubManager.OnRewardedVideoLoadedEvent += MoPubManager_OnRewardedVideoLoadedEvent;
			MoPubManager.OnRewardedVideoShownEvent += MoPubManager_OnRewardedVideoShownEvent;

			MoPubManager.OnAdLoadedEvent += MoPubManager_OnAdLoadedEvent;

			// Progress 1 means the launch has finished. Consent is reapplied here because
			// UpdateSDKConsentSettings skips any SDK that was not yet launched when
			// SetConsentEnabled first called it.
			EzLauncher.onProgress += delegate (float p) {
                if (p == 1) {
                    if (AnalyticsConsent) {
                        Tracker.Instance.FlushLogQueue();
                    }
                    UpdateSDKConsentSettings(AnalyticsConsent, AdsConsent);
					AlbezaController.Instance.RefreshAllAds();
					onSDKInitialized.Invoke();
                }
            };

			// Forwards the Firebase token to AppsFlyer for uninstall tracking.
			FirebaseMessaging.TokenReceived += delegate (object sender, TokenReceivedEventArgs token) {
				if(AppsFlyerLauncher.IsLaunched){
					AppsFlyer.updateServerUninstallToken(token.Token);
				}
			};

			//Setup Consent Options Here
			SetConsentEnabled(AnalyticsConsent, AdsConsent);

			// Set after SetConsentEnabled has launched the SDKs, which makes Tracker report ready.
			isEzLauncherReady = true;

			if (interstitialAdCounter == -1) {
				interstitialAdCounter = 0;
			}

			if (interstitialAdLastShown == -1) {
				interstitialAdLastShown = Time.unscaledTime;
			}
		}

		/// <summary>
		/// Skipping nulls and duplicates lets SetConsentEnabled run again without queuing a
		/// launcher twice.
		/// </summary>
		void AddLauncher(ILauncher launcher){
			if (launcher == null) {
				return;
			}
			if (launchers.Contains (launcher)) {
				return;
			}
			launchers.Add (launcher);
		}

		/// <summary>
		/// Persists both flags, then launches the collected launchers. With none, it fires progress
		/// 1 directly so completion handlers still run. Turning analytics off does not remove
		/// launchers already added; only the SDK flags change.
		/// </summary>
		public void SetConsentEnabled (bool analytics, bool ads) {
			SecurePrefs.SetBool (PrefsGDPRAnalytics, analytics);
			SecurePrefs.SetBool (PrefsGDPRAds, ads);

			if (analytics) {
				AddLauncher (appsFlyerLauncher);
				AddLauncher (firebaseLauncher);
				AddLauncher (swrveLauncher);
			}

			if (launchers.Count > 0) {
				EzLauncher.Launch(launchers.ToArray ());
			} else {
				if (EzLauncher.onProgress != null) {
					EzLauncher.onProgress.Invoke (1);
				}
			}
			UpdateSDKConsentSettings(analytics, ads);
		}

		/// <summary>
		/// Each SDK block runs only if that SDK is launched or initialized, so an early call
		/// affects only the SDKs already running.
		/// </summary>
		void UpdateSDKConsentSettings (bool analytics, bool ads) {
			//AppsFlyer
			if (AppsFlyerLauncher.IsLaunched) {
				AppsFlyer.setDeviceTrackingDisabled (!analytics);
				AppsFlyer.stopTracking (!analytics);
				AppsFlyer.setCollectAndroidID (analytics);
				AppsFlyer.setCollectIMEI (analytics);
			}

			//Firebase
			if (FirebaseLauncher.IsInitialized) {
				FirebaseMessaging.TokenRegistrationOnInitEnabled = analytics;
			}

			//Unity Analytics
			#pragma warning disable 0618
			try{
				UnityEngine.Analytics.Analytics.enabled = analytics;
			} catch(Exception e){
				Debug.LogError(e);
			}
			try{
				UnityEngine.Analytics.Analytics.deviceStatsEnabled = analytics;
			} catch(Exception e){
				Debug.LogError(e);
			}
			try{
				UnityEngine.Analytics.Analytics.limitUserTracking = !analytics;
			} catch(Exception e){
				Debug.LogError(e);
			}
			try{
				// A MissingMethodException from PerformanceReporting is ignored without logging.
				UnityEngine.Analytics.PerformanceReporting.enabled = analytics;
			} catch(MissingMethodException){
			} catch(Exception e){
				Debug.LogError(e);
			}
			#pragma warning restore 0618

			//MoPub
			if (ads) {
				if (MoPubAndroid.IsSdkInitialized) {
					MoPubAndroid.PartnerApi.GrantConsent ();
				}
				try {
					if (AppLovinLauncher.IsLaunched) {
						AppLovin.SetHasUserConsent ("true");
					}
				} catch(Exception) {
				}
			} else {
				if (MoPubAndroid.IsSdkInitialized) {
					MoPubAndroid.PartnerApi.RevokeConsent ();
				}
				try {
					if (AppLovinLauncher.IsLaunched) {
						AppLovin.SetHasUserConsent ("false");
					}
				} catch(Exception) {
				}
			}

		}

		/// <summary>
		/// Sets the safe-area padding for a loaded banner and checks GDPR status each frame until a
		/// decision is made.
		/// </summary>
		void Update () {
			if (isBannerAdLoaded) {
				// Screen height in dp picks the banner margin. At 320 dpi, 1920 px is 960 dp,
				// which gives 90 dp, or 180 px of padding at top and bottom.
				float safeAreaInDp = PxToDp (Screen.height);
				int marginInDp = 32;
				if (safeAreaInDp >= 720) { // Use [Banner height = 90] in XHDPI or greater devices
					marginInDp = 90;
				} else if (safeAreaInDp >= 400) { // Use [Banner height = 50] in HDPI or greater devices
					marginInDp = 50;
				}
				float safeAreaInPx = DpToPx (marginInDp);
				SafeArea.globalSafeAreaPadding = new Rect (0, safeAreaInPx, 0, -safeAreaInPx);
			} else {
				SafeArea.globalSafeAreaPadding = new Rect (0, 0, 0, 0);
			}

			// If GDPR applies but no dialog is needed, or MoPub has no answer yet, the flag stays
			// false and the check repeats next frame. When GDPR does not apply, both consents are
			// granted, which relaunches with the analytics launchers.
			if (!gdprApplicableChecked) {
				if (MoPubAndroid.IsSdkInitialized) {
					if (MoPubAndroid.IsGdprApplicable == true && MoPubAndroid.ShouldShowConsentDialog) {
						onShouldShowGDPRConsent.Invoke ();
						gdprApplicableChecked = true;
					} else if (MoPubAndroid.IsGdprApplicable == false) {
						SetConsentEnabled (true, true);
						gdprApplicableChecked = true;
					}
					// Queued tracker logs are flushed once a decision is made and analytics
					// consent is held.
					if (gdprApplicableChecked && AnalyticsConsent) {
						Tracker.Instance.FlushLogQueue();
					}
				}
			}
		}

		/// <summary>
		/// On pause, a pending isWatchingAd flag marks an ad-caused pause: the flag is cleared and
		/// the session stays open. Otherwise a started session with positive active seconds sends
		/// sessionEnd and is marked Closed; 90 active seconds reports 1.5 minutes. Progress is
		/// saved either way.
		/// </summary>
		void OnApplicationPause(bool pause){

			if (pause) {
				if (SecurePrefs.IsInitialized) {
					if (!isWatchingAd) {
						long playTimeForSession = Tracker.CurrentPlayTimeActive / TimeSpan.TicksPerSecond;
						if (currentSessionState == SessionState.Started && Tracker.IsReady) {
							if (playTimeForSession > 0) {
								if (AppsFlyerLauncher.IsLaunched) {
									AppsFlyer.trackRichEvent ("sessionEnd", 
                                        new Dictionary<string, string>  (){
										{ "af_param_1", Tracker.Decimal (Tracker.CurrentPlayTimeActive / (float)TimeSpan.TicksPerMinute)}
									});
									AppsFlyer.trackRichEvent ("playtimeActive", new Dictionary<string, string>  (){
										{ "af_param_1", Tracker.Decimal (Tracker.PlayTimeActive / (float)TimeSpan.TicksPerMinute)}
									});
								}
								currentSessionState = SessionState.Closed;
								Debug.Log("ALBEZA: Session closed: "+playTimeForSession+"s");
							}
						}
						Tracker.Instance.UpdateUserProperties ();
					} else {
						isWatchingAd = false;
					}
					SaveProgress ();
				}
			} else {
				// Resuming a closed session starts a new one and resets the tracker's start time.
				if (currentSessionState == SessionState.Closed) {
					if (AppsFlyerLauncher.IsLaunched) {
						AppsFlyer.trackRichEvent ("sessionStart", new Dictionary<string, string> ());
					}
					currentSessionState = SessionState.Started;
					Tracker.Instance.ForceResetInstantiateTime ();
					Debug.Log("ALBEZA: New session started.");
				}
			}

		}

		/// <summary>
		/// Does nothing before preferences are loaded or when serialization returns null; write
		/// errors are logged, not thrown.
		/// </summary>
		public void SaveProgress(){

			if (!isSecurePrefsLoaded) {
				return;
			}

			byte[] data = SecurePrefs.Serialize ();
			if (data != null) {
				string persistentDataPathForFile = Path.Combine (PersistentDataPath, securePrefsFilename);
				try {
					File.WriteAllBytes (persistentDataPathForFile, data);
				} catch(Exception ex){
					Debug.LogError ("Error while saving data: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Deactivating the blocker lets input through; DisableInput activates it to block input.
		/// </summary>
		public void EnableInput () {
			if (inputBlocker == null) {
				inputBlocker = GetComponentInChildren<Touchable> ();
			}
			inputBlocker.gameObject.SetActive (false);
		}

		public void DisableInput () {
			if (inputBlocker == null) {
				inputBlocker = GetComponentInChildren<Touchable> ();
			}
			inputBlocker.gameObject.SetActive (true);
		}

		/// <summary>
		/// Flips the stored flag, then applies it to AudioManager; it does not save to disk.
		/// </summary>
		public void ToggleMute(){
			SecurePrefs.SetBool (PrefsMute, !SecurePrefs.GetBool (PrefsMute));
			if (IsMuted) {
				AudioManager.Instance.Mute ();
			} else {
				AudioManager.Instance.Unmute ();
			}
		}

		public void ToggleVibration(){
			SecurePrefs.SetBool (PrefsVibration, !SecurePrefs.GetBool (PrefsVibration));
		}

		/// <summary>
		/// The result arrives through callback; the remove-ads effect is applied in
		/// OnReceiptValidated.
		/// </summary>
		public void PurchaseRemoveAds (Action<IAPManager.PurchaseResult> callback) {
			IAPManager.Instance.Purchase (IAPRemoveAds, callback);
		}

		/// <summary>
		/// With analytics consent, parses the Google Play receipt, reports it to Swrve and
		/// AppsFlyer, and logs two tracker events, the "IAP." one flagged true. It returns true in
		/// every branch.
		/// </summary>
		bool CustomReceiptValidation (PurchaseEventArgs e) {
			if (AnalyticsConsent) {
				GooglePurchase receipt = GooglePurchase.FromJson(e.purchasedProduct.receipt);

				if (SwrveLauncher.IsSDKInitialized) {
					SwrveComponent.Instance.SDK.IapGooglePlay (
						e.purchasedProduct.definition.id,
						Convert.ToDouble(e.purchasedProduct.metadata.localizedPrice),
						e.purchasedProduct.metadata.isoCurrencyCode,
						receipt.PayloadData.json,
						receipt.PayloadData.signature);
				}

				if (AppsFlyerLauncher.IsLaunched) {
					iapValidationQueue.Add (e.purchasedProduct);
					AppsFlyer.validateReceipt (
						"GOOGLE_PLAY_PUBLIC_KEY", 
						receipt.PayloadData.json, 
						receipt.PayloadData.signature, 
						e.purchasedProduct.metadata.localizedPrice.ToString(),
						e.purchasedProduct.metadata.isoCurrencyCode,
						new Dictionary<string, string> {
                    });
				}

				Tracker.Instance.Log (
					"IAP." + e.purchasedProduct.definition.id, 
					Tracker.PayloadBasic(), 
					Tracker.PayloadIAP(e.purchasedProduct.definition.id, 
						e.purchasedProduct.metadata.isoCurrencyCode, 
						e.purchasedProduct.metadata.localizedPrice,
						true
					)
				);
				Tracker.Instance.Log (
					"player.buyIAP", 
					Tracker.PayloadBasic(), 
					Tracker.PayloadIAP(e.purchasedProduct.definition.id, 
						e.purchasedProduct.metadata.isoCurrencyCode, 
						e.purchasedProduct.metadata.localizedPrice,
						false
					)
				);
			}
			return true;
		}

		/// <summary>
		/// Unlocks remove-ads for that product id, saves for any product, and thanks the player.
		/// </summary>
		void OnReceiptValidated (string id) {
			if (id == IAPRemoveAds) {
				ApplyRemoveAds ();
			}
			SaveProgress ();

			MNPopup pop = new MNPopup("Purchase", "Thank you for the purchase!");
			pop.AddAction("Ok", delegate {});
			pop.Show();
		}

		/// <summary>
		/// User cancellations stay silent; other failures show a popup.
		/// </summary>
		void OnPurchaseFailed (bool cancelled) {
			if (!cancelled) {
				MNPopup pop = new MNPopup ("Purchase", "Purchase failed... Please try again later!");
				pop.AddAction ("Ok", delegate {});
				pop.Show ();
			}
		}

		public void ClearIAPValidationQueue () {
			iapValidationQueue.Clear ();
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<Product> GetIAPValidationQueue () {
			return iapValidationQueue;
		}

		/// <summary>
		/// Destroys every configured banner unit, not just the chosen one, and clears the ad flags.
		/// Rewarded ads stay available, and the change is not saved here.
		/// </summary>
		public void ApplyRemoveAds () {
			SecurePrefs.SetBool (PrefsRemoveAds, true);

			if (MoPubAndroid.IsSdkInitialized) {
				for(int i = 0; i < AlbezaSettings.MoPubBannerAdIds.Length; i++){
					MoPubAndroid.DestroyBanner (AlbezaSettings.MoPubBannerAdIds [i]);
				}
			}

			isBannerAdLoaded = false;
			isInterstitialAdAvailable = false;
		}

		/// <summary>
		/// Requests only ad types not already available. Rewarded video is requested even after
		/// remove-ads, while interstitials and banners are not.
		/// </summary>
		public void RefreshAllAds(){
			if (!MoPubAndroid.IsSdkInitialized) {
				return;
			}
			if (!isRewardedAdAvailable) {
				for (int i = 0; i < AlbezaSettings.MoPubRewardedAdIds.Length; i++) {
					MoPubAndroid.RequestRewardedVideo (AlbezaSettings.MoPubRewardedAdIds [i], null, null, null, 99999, 99999, null as MoPubBase.TargetingInfo);
				}
			}

			if (!HasRemoveAds) {
				if (!isInterstitialAdAvailable) {
					for (int i = 0; i < AlbezaSettings.MoPubInterstitialAdIds.Length; i++) {
						MoPubAndroid.RequestInterstitialAd (AlbezaSettings.MoPubInterstitialAdIds [i]);
					}
				}
				if (!isBannerAdLoaded) {
					for(int i = 0; i < AlbezaSettings.MoPubBannerAdIds.Length; i++) {
							if (bannerAdPosition == BannerAdPosition.Bottom) {
								MoPubAndroid.CreateBanner (AlbezaSettings.MoPubBannerAdIds [i], MoPubBase.AdPosition.BottomCenter);
							} else if (bannerAdPosition == BannerAdPosition.Top) {
								MoPubAndroid.CreateBanner (AlbezaSettings.MoPubBannerAdIds [i], MoPubBase.AdPosition.TopCenter);
							}
					}
				}
			}
		}

		public void Vibrate () {
			if (!SecurePrefs.GetBool (PrefsVibration)) {
				return;
			}
			Handheld.Vibrate ();
		}

		/// <summary>
		/// Power 0 or below does nothing, up to 1 gives a light impact, up to 2 medium, and above 2
		/// heavy; 1.5 gives medium.
		/// </summary>
		public void TriggerTaptic (float power) {
			if (iOSHapticController.instance == null) {
				return;
			}
			if (!SecurePrefs.GetBool (PrefsVibration)) {
				return;
			}
			if (power <= 0) {
				return; // Disable Vibration
			}
			if (power <= 1) {
				iOSHapticController.instance.TriggerImpactLight ();
			} else if (power <= 2) {
				iOSHapticController.instance.TriggerImpactMedium ();
			} else  {
				iOSHapticController.instance.TriggerImpactHeavy ();
			}
		}

		public void PlayClickSound () {
			if (soundClick != null) {
				AudioManager.Instance.Play (soundClick);
			}
		}

		/// <summary>
		/// Clears the flags, requests the next ad on the same unit and logs the view.
		/// </summary>
		void MoPubManager_OnInterstitialDismissedEvent (string obj) {
			isInterstitialAdAvailable = false;
			isWatchingAd = false;
			MoPubAndroid.RequestInterstitialAd (obj);
			Tracker.Instance.Log (
				"player.interstitial", 
				Tracker.PayloadBasic(),
				Tracker.PayloadInterstitial()
			);
		}

		/// <summary>
		/// Closing or expiry reloads the same rewarded unit.
		/// </summary>
		void MoPubManager_OnRewardedVideoClosedEvent (string obj) {
			isRewardedAdAvailable = false;
			isWatchingAd = false;
			MoPubAndroid.RequestRewardedVideo (obj, null, null, null, 99999, 99999, null as MoPubBase.TargetingInfo);
		}

		void MoPubManager_OnRewardedVideoExpiredEvent (string obj) {
			isRewardedAdAvailable = false;
			isWatchingAd = false;
			MoPubAndroid.RequestRewardedVideo (obj, null, null, null, 99999, 99999, null as MoPubBase.TargetingInfo);
		}

		/// <summary>
		/// Runs the stored callback once, then logs player.watchVideo with its source, which feeds
		/// the AppsFlyer milestone branch.
		/// </summary>
		void MoPubManager_OnRewardedVideoReceivedRewardEvent (string arg1, string arg2, float arg3) {
			if (rewardedAdCallback != null) {
				rewardedAdCallback ();
				rewardedAdCallback = null;
			}
			Tracker.Instance.Log (
				"player.watchVideo", 
				Tracker.PayloadBasic(),
				Tracker.PayloadWatchVideo(rewardedAdSource)
			);
		}

		/// <summary>
		/// No reload here; RefreshAllAds requests again while the flag is false.
		/// </summary>
		void MoPubManager_OnRewardedVideoFailedEvent (string obj1, string obj2) {
			isRewardedAdAvailable = false;
			isWatchingAd = false;
		}

		void MoPubManager_OnRewardedVideoLoadedEvent (string obj) {
			isRewardedAdAvailable = true;
		}

		void MoPubManager_OnRewardedVideoShownEvent (string obj) {
			isWatchingAd = true;
		}

		void MoPubManager_OnInterstitialLoadedEvent (string obj) {
			isInterstitialAdAvailable = true;
			Tracker.Instance.Log (
				"player.requestInterstitial", 
				Tracker.PayloadBasic(),
				Tracker.PayloadRequestInterstitial()
			);
		}

		void MoPubManager_OnInterstitialShownEvent (string obj) {
			isWatchingAd = true;
		}

		/// <summary>
		/// Marks the banner loaded, which turns on the padding in Update.
		/// </summary>
		void MoPubManager_OnAdLoadedEvent (string arg1, float arg2) {
			isBannerAdLoaded = true;
		}

		/// <summary>
		/// Uses the first interstitial unit and does nothing when none are configured.
		/// </summary>
		public void ShowInterstitialAd () {
			if (AlbezaSettings.MoPubInterstitialAdIds.Length == 0) {
				return;
			}
			ShowInterstitialAd (AlbezaSettings.MoPubInterstitialAdIds [0]);
		}

		/// <summary>
		/// With repeat 3 under Counter, calls one and two only count and call three shows and
		/// resets to 0. If no ad is loaded at three, counting continues and the next call with a
		/// loaded ad shows. Under Timer, the ad shows once the delay has passed and an ad is
		/// loaded, and the clock restarts.
		/// </summary>
		public void ShowInterstitialAd (string unitId) {
			if (HasRemoveAds) {
				return;
			}
			bool showInterstitial = false;
			if (interstitialMethod == InterstitialMethod.Counter) {
				if(interstitialAdCounter == -1){
					showInterstitial = true;
					interstitialAdCounter = 0;
				}
				if (!showInterstitial) {
					interstitialAdCounter += 1;
					if (interstitialAdCounter >= RemoteVars.Get<int> ("ads", "interstitial_repeat") && isInterstitialAdAvailable) {
						showInterstitial = true;
						interstitialAdCounter = 0;
					}
				}
			} else if (interstitialMethod == InterstitialMethod.Timer) {
				if(interstitialAdLastShown == -1){
					showInterstitial = true;
					interstitialAdLastShown = Time.unscaledTime;
				}
				if (!showInterstitial) {
					if (Time.unscaledTime - interstitialAdLastShown >= RemoteVars.Get<float> ("ads", "interstitial_delay") && isInterstitialAdAvailable) {
						showInterstitial = true;
						interstitialAdLastShown = Time.unscaledTime;
					}
				}
			}
			if (showInterstitial) {
				if (isInterstitialAdAvailable) {
					isWatchingAd = true;
					MoPubAndroid.ShowInterstitialAd (unitId);
				}
			}
		}

		/// <summary>
		/// Shows a rewarded ad with a logging callback and source "test".
		/// </summary>
		public void ShowRewardedAd () {
			ShowRewardedAd (delegate() {
				Debug.Log("Rewarded ads success");
			}, "test");
		}

		/// <summary>
		/// Shows a popup when no rewarded ad is loaded; otherwise uses the first rewarded unit.
		/// </summary>
		public void ShowRewardedAd (Action callback, string source) {
			if (!IsRewardedAdAvailable) {
				MNPopup pop = new MNPopup ("Sorry!", "Ads is not available, try again later.");
				pop.AddAction ("Ok", delegate {});
				pop.Show ();
				return;
			}
			ShowRewardedAd (AlbezaSettings.MoPubRewardedAdIds [0], callback, source);
		}

		/// <summary>
		/// Callback and source are stored before showing so the reward handler can use them.
		/// isWatchingAd keeps the ad's pause from ending the session.
		/// </summary>
		public void ShowRewardedAd (string unitId, Action callback, string source) {
			rewardedAdCallback = callback;
			rewardedAdSource = source;
			isWatchingAd = true;
			MoPubAndroid.ShowRewardedVideo (unitId);
		}

		public void ShowBannerAd () {
			ShowBannerAd (moPubBannerAdId);
		}

		/// <summary>
		/// The second argument toggles visibility: true shows, false hides.
		/// </summary>
		public void ShowBannerAd (string unitId) {
			MoPubAndroid.ShowBanner (unitId, true);
		}

		public void HideBannerAd () {
			HideBannerAd (moPubBannerAdId);
		}

		public void HideBannerAd (string unitId) {
			MoPubAndroid.ShowBanner (unitId, false);
		}

		/// <summary>
		/// Builds a rate popup whose Android store link ends in urlOrAppId as the app id, then
		/// attaches the four callbacks.
		/// </summary>
		public void ShowRateUs (
			string urlOrAppId, 
			string title, 
			string message, 
			string rateUs, 
			string decline,
			string remind,
			MNPopup.MNPopupAction rateUsCallback, 
			MNPopup.MNPopupAction declineCallback, 
			MNPopup.MNPopupAction remindCallback,
			MNPopup.MNPopupAction dismissCallback) {
			MNRateUsPopup rateUsPop = new MNRateUsPopup (title, message, rateUs, decline, remind);
			rateUsPop.SetAndroidAppUrl ("https://play.google.com/store/apps/details?id=" + urlOrAppId);
			rateUsPop.AddRateUsListener (rateUsCallback);
			rateUsPop.AddDeclineListener (declineCallback);
			rateUsPop.AddRemindListener (remindCallback);
			rateUsPop.AddDismissListener (dismissCallback);
			rateUsPop.Show ();
		}

		/// <summary>
		/// Uses the 160 dpi baseline: 50 dp at 480 dpi is 150 px.
		/// </summary>
		float DpToPx (float dp) {
			return dp * (Screen.dpi / 160f);
		}

		float PxToDp (float px) {
			return px * (160f / Screen.dpi);
		}

		/// <summary>
		/// A 1080 x 1920 screen at 400 dpi is 2.7 by 4.8 inches, a diagonal of about 5.5, so
		/// IsTablet returns false.
		/// </summary>
		public float ScreenSizeInInches () {
			float wInches = Screen.width / Screen.dpi;
			float hInches = Screen.height / Screen.dpi;
			return Mathf.Sqrt (Mathf.Pow (wInches, 2) + Mathf.Pow (hInches, 2));
		}

		public bool IsTablet () {
			return ScreenSizeInInches () > 6.5f;
		}

		/// <summary>
		/// Swrve push callbacks forward the payload unchanged to the matching UnityEvent.
		/// </summary>
		public void OnNotificationReceived (Dictionary<string, object> notificationJson)
		{
			onPushNotificationReceived.Invoke (notificationJson);
		}

		public void OnOpenedFromPushNotification (Dictionary<string, object> notificationJson)
		{
			onPushNotificationOpened.Invoke (notificationJson);
		}
}

}
