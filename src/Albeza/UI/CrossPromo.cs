/*
 * Provides lazily created, process-wide thumbnail and interstitial cross-promo ads backed by the
 * AppLovin Android SDK through JNI. Each implementation creates its Java objects on first use and
 * posts SDK and view work to the Android UI thread with runOnUiThread, so load results arrive
 * later through AppLovinAdLoadListener callbacks. The thumbnail is an MREC ad view added to the
 * activity, placed by fractions of the screen size, and after a failed load it requests again
 * following a delay. The interstitial requests one ad on first use and shows it in a dialog once
 * it has arrived.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Albeza.UI
{
	public static class CrossPromo
	{
		private static ICrossPromo thumbnail;
		private static ICrossPromo interstitial;

		/// <summary>
		/// Accessing either property creates both implementations together.
		/// </summary>
		public static ICrossPromo Thumbnail
		{
			get
			{
				Init();
				return thumbnail;
			}
		}

		public static ICrossPromo Interstitial
		{
			get
			{
				Init();
				return interstitial;
			}
		}

		private static void Init()
		{
			if(thumbnail == null)
			{
				thumbnail = new ThumbnailImpl();
				interstitial = new InterstitialImpl();
			}
		}

		private class ThumbnailImpl : ICrossPromo
		{
			private AndroidJavaClass unityPlayer;
			private AndroidJavaObject activity;
			private AndroidJavaObject displayMetrics;

			private AndroidJavaClass appLovinSdkClass;

			private AndroidJavaObject sdk;
			private AndroidJavaObject crossPromoView;
			private AndroidJavaObject viewLayoutParams;
			private AppLovinAdLoadListener adLoadListener;

			/// <summary>
			/// Starts true, but IsLoaded also needs crossPromoView, which exists only after Init's
			/// UI-thread block has run.
			/// </summary>
			private bool isLoaded = true;
			/// <summary>
			/// The last requested placement, reused to show the view again when a new ad renders.
			/// </summary>
			private Rect rect;
			private float rotation;
			/// <summary>
			/// The first Show adds the view to the activity; later Shows only replace its layout
			/// params.
			/// </summary>
			private bool addedToActivity;
			private bool isVisible;
			private bool showOnLoad;

			/// <summary>
			/// Runs its body once, guarded by unityPlayer; sdk and crossPromoView stay null until
			/// the posted UI-thread block runs.
			/// </summary>
			private void Init()
			{
				if (unityPlayer == null)
				{
					unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

					displayMetrics = new AndroidJavaClass(
						"android.content.res.Resources").CallStatic<AndroidJavaObject>(
						"getSystem").Call<AndroidJavaObject>("getDisplayMetrics");

					activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
					{
						var key = AlbezaSettings.AppLovinSDKKey;

						appLovinSdkClass = new AndroidJavaClass("com.applovin.sdk.AppLovinSdk");
						sdk = appLovinSdkClass.CallStatic<AndroidJavaObject>("getInstance",
							key, new AndroidJavaObject("com.applovin.sdk.AppLovinSdkSettings"), activity);

						var MREC = new AndroidJavaClass("com.applovin.sdk.AppLovinAdSize").GetStatic<AndroidJavaObject>("MREC");
						crossPromoView = new AndroidJavaObject("com.applovin.adview.AppLovinAdView", sdk, MREC, activity);

						// The view starts GONE (8), so it takes no space until Show.
						crossPromoView.Call("setVisibility", /*ViewCompat.GONE */ 8);
						LoadNextAd();
					}));
				}
			}

			/// <summary>
			/// isLoaded is set at once, while rendering is posted to the UI thread and may happen
			/// later.
			/// </summary>
			private void adLoadListener_AdReceived(AndroidJavaObject ad)
			{
				activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
				{
					crossPromoView.Call("renderAd", ad);

					// Shows the view again with the stored placement, so a refreshed ad keeps its
					// place; showOnLoad lets Preload(true) display the first ad.
					if (showOnLoad || isVisible)
						Show(rect.x, rect.y, rect.width, rect.height, rotation);
				}));

				isLoaded = true;
			}

			/// <summary>
			/// Schedules a delayed retry on AlbezaController's coroutine runner, so the controller
			/// instance must exist.
			/// </summary>
			private void adLoadListener_FailedToReceiveAd(int errorCode)
			{
				isLoaded = false;
				AlbezaController.Instance.StartCoroutine(PostRefresh());
			}

			/// <summary>
			/// Only records the flag; the load itself is started by Init.
			/// </summary>
			public void Preload(bool showOnLoad)
			{
				Init();
				this.showOnLoad = showOnLoad;
			}

			public void Refresh()
			{
				Init();

				activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
				{
					LoadNextAd();
				}));

				Debug.Log("Refresh Ads");
			}

			/// <summary>
			/// Each request gets a new listener; it runs only inside UI-thread blocks posted after
			/// the one in Init, which sets sdk first.
			/// </summary>
			private void LoadNextAd()
			{
				adLoadListener = new AppLovinAdLoadListener();
				adLoadListener.AdReceived += adLoadListener_AdReceived;
				adLoadListener.FailedToReceiveAd += adLoadListener_FailedToReceiveAd;

				var zone = "YOUR_APPLOVIN_THUMBNAIL_ZONE_ID";
				sdk.Call<AndroidJavaObject>("getAdService").Call("loadNextAdForZoneId", zone, adLoadListener);
			}

			public bool IsLoaded()
			{
				Init();
				return crossPromoView != null && isLoaded;
			}

			public bool IsVisible()
			{
				Init();
				return isVisible;
			}

			/// <summary>
			/// Arguments are fractions of the screen, e.g. on 1080x1920 a width of 0.5 and height
			/// of 0.25 give 540x480 px, and x = 0.25 places the view at 270 px.
			/// </summary>
			public void Show(float x, float y, float width, float height, float rotation)
			{
				Init();

				isVisible = true;
				rect = new Rect(x, y, width, height);
				this.rotation = rotation;

				// Before the view exists, only the state is stored; an ad arriving later shows the
				// view from it because isVisible is set.
				if (crossPromoView != null)
				{
					activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
					{
						// update layout
						int screenWidth = displayMetrics.Get<int>("widthPixels");
						int screenHeight = displayMetrics.Get<int>("heightPixels");

						if(!addedToActivity)
						{
							// The first call adds the view with RelativeLayout params; later calls
							// set FrameLayout params on the view already added.
							var adSize = new AndroidJavaObject(
								"android.widget.RelativeLayout$LayoutParams",
								Mathf.RoundToInt(screenWidth * width),
								Mathf.RoundToInt(screenHeight * height)
							);

							activity.Call("addContentView", crossPromoView, adSize);
							addedToActivity = true;
						}
						else
						{
							viewLayoutParams = new AndroidJavaObject(
								"android.widget.FrameLayout$LayoutParams",
								Mathf.RoundToInt(screenWidth * width),
								Mathf.RoundToInt(screenHeight * height)
							);

							crossPromoView.Call("setLayoutParams", viewLayoutParams);
						}

						crossPromoView.Call("setVisibility", /*ViewCompat.VISIBLE */ 0);
						crossPromoView.Call("setX", x * screenWidth);
						crossPromoView.Call("setY", y * screenHeight);
						crossPromoView.Call("setRotation", rotation);
					}));
				}
			}

			/// <summary>
			/// Clearing isVisible stops later ad loads from showing the view again, unless
			/// showOnLoad was set by Preload.
			/// </summary>
			public void Hide()
			{
				Init();
				isVisible = false;

				if (crossPromoView != null)
				{
					activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
					{
						// hide ad and cross promo result
						crossPromoView.Call("setVisibility", /*ViewCompat.GONE */ 8);
					}));
				}
			}

			/// <summary>
			/// Waits Five.Wait.For(10) before requesting again.
			/// </summary>
			private System.Collections.IEnumerator PostRefresh()
			{
				// adding delay to avoid flooding the server
				yield return Five.Wait.For(10); // delay before allowing to request again
				Refresh();
			}
		}

		/// <summary>
		/// Requests one ad in Init and keeps it; Refresh and Hide do nothing, IsLoaded always
		/// returns true and IsVisible always returns false.
		/// </summary>
		private class InterstitialImpl : ICrossPromo
		{
			private AndroidJavaClass unityPlayer;
			private AndroidJavaObject activity;

			private AndroidJavaClass appLovinSdkClass;
			private AndroidJavaClass appLovinInterstitialAd;

			private AndroidJavaObject sdk;
			private AppLovinAdLoadListener adLoadListener;

			private AndroidJavaObject interstitialAd;

			private bool showOnLoad;

			private void Init()
			{
				if (unityPlayer == null)
				{
					unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

					// The single load request is made here; the failure handler is empty, so there
					// is no retry.
					activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
					{
						var key = AlbezaSettings.AppLovinSDKKey;
						appLovinSdkClass = new AndroidJavaClass("com.applovin.sdk.AppLovinSdk");
						appLovinInterstitialAd = new AndroidJavaClass("com.applovin.adview.AppLovinInterstitialAd");
						sdk = appLovinSdkClass.CallStatic<AndroidJavaObject>("getInstance",
							key, new AndroidJavaObject("com.applovin.sdk.AppLovinSdkSettings"), activity
						);

						adLoadListener = new AppLovinAdLoadListener();
						adLoadListener.AdReceived += adLoadListener_AdReceived;
						adLoadListener.FailedToReceiveAd += adLoadListener_FailedToReceiveAd;

						var zone = "YOUR_APPLOVIN_INTERSTITIAL_ZONE_ID";
						sdk.Call<AndroidJavaObject>("getAdService").Call("loadNextAdForZoneId", zone, adLoadListener);
					}));
				}
			}

			public void Preload(bool showOnLoad)
			{
				this.showOnLoad = showOnLoad;
				Init();
			}

			public void Refresh()
			{
				// no-op
			}

			public bool IsLoaded()
			{
				return true;
			}

			public bool IsVisible()
			{	
				return false;
			}

			/// <summary>
			/// Returns silently until an ad has arrived and ignores its arguments; each call shows
			/// the stored ad in a newly created dialog.
			/// </summary>
			public void Show(float x, float y, float width, float height, float rotation)
			{
				Init();
				if (interstitialAd == null)
					return;

				activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
				{
					var adDialog = appLovinInterstitialAd.CallStatic<AndroidJavaObject>("create", sdk, activity);
					adDialog.Call("showAndRender", interstitialAd);
				}));
			}

			public void Hide()
			{
				// no-op
			}

			private void adLoadListener_AdReceived(AndroidJavaObject ad)
			{
				activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
				{
					// The ad is stored on the UI thread, so Show sees it once this block has run.
					interstitialAd = ad;
					if(showOnLoad)
						Show(0, 0, 0, 0, 0);
				}));
			}

			private void adLoadListener_FailedToReceiveAd(int errorCode)
			{
			}
		}

		/// <summary>
		/// A Java proxy for the SDK's load-listener interface; the Java method names adReceived and
		/// failedToReceiveAd forward to the C# delegates.
		/// </summary>
		private class AppLovinAdLoadListener : AndroidJavaProxy
		{
			public System.Action<AndroidJavaObject> AdReceived;
			public System.Action<int> FailedToReceiveAd;

			private static int lastId;
			private int id;

			public AppLovinAdLoadListener() :
				base("com.applovin.sdk.AppLovinAdLoadListener")
			{
				// Ids count up from 1 with each listener created, so the third one gets 3.
				id = lastId = lastId + 1;
			}

			public void adReceived(AndroidJavaObject ad)
			{
				if (AdReceived != null)
					AdReceived(ad);
			}

			public void failedToReceiveAd(int errorCode)
			{
				if (FailedToReceiveAd != null)
					FailedToReceiveAd(errorCode);
			}

			/// <summary>
			/// Gives each proxy its own identity on the Java side; equals compares the other
			/// object's hashCode with this id.
			/// </summary>
			public int hashCode()
			{
				return id;
			}

			public bool equals(AndroidJavaObject o)
			{
				return hashCode() == o.Call<int>("hashCode");
			}
		}

		public interface ICrossPromo
		{
			void Preload(bool showOnLoad);
			void Refresh();
			bool IsLoaded();
			bool IsVisible();
			void Show(float x, float y, float width, float height, float rotation);
			void Hide();
		}
	}
}
