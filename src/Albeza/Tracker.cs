/////////////////////////////////////////////////////////////////
//
//  Handles event triggering and user data tracking.
//
/////////////////////////////////////////////////////////////////

using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Five;

namespace Albeza
{
	/// <summary>
	/// Holds all tracking state in static fields shared by every instance; events logged before
	/// IsReady are queued and replayed by FlushLogQueue.
	/// </summary>
	public sealed class Tracker : Five.Singleton<Tracker>
	{
		#region Pref Keys

		/// <summary>
		/// Keys under which totals and first-session facts are persisted in SecurePrefs.
		/// </summary>
		public const string PrefsActiveTime = "TRB_PlayActiveTime";
		public const string PrefsFirstSessionTime = "TRB_FirstSessionTime";
		public const string PrefsFirstSessionBuildVersion = "TRB_FirstSessionBuildVersion";
		public const string PrefsFirstSessionPlayTime = "TRB_FirstSessionPlayTime";
		/// <summary>
		/// Counters from AddOrder and GetOrder are stored under this prefix, so the key "iapOrder"
		/// is saved as "TR_iapOrder".
		/// </summary>
		public const string TrackerPrefix = "TR_";

		#endregion
		#region Private Fields

		private static bool isInstantiated;
		/// <summary>
		/// Set on the first Start or on the first read of CurrentPlayTimeActive, whichever comes
		/// first.
		/// </summary>
		private static DateTime? instantiateTime;
		/// <summary>
		/// Null until InitializeSession; afterwards it marks where the last PlayTimeActive
		/// increment ended.
		/// </summary>
		private static DateTime? lastTrackTime;
		/// <summary>
		/// Time.realtimeSinceStartup of the last completed UpdateUserProperties; it starts at 0, so
		/// calls in the first 10 seconds after launch are skipped.
		/// </summary>
		private static float lastUserUpdate;
		private static bool isFirstSession;
		/// <summary>
		/// Events logged before IsReady wait here in arrival order.
		/// </summary>
		private static List<LogQueue> logQueue = new List<LogQueue>();

		private struct LogQueue
		{
			public string name;
			public Dictionary<string, object>[] payloads;
		}

		#endregion
		#region Public Fields

		/// <summary>
		/// Optional extra condition for IsReady; while it returns false, logged events keep
		/// queueing.
		/// </summary>
		public static Func<bool> isReadyValidation;

		public static Action<string, Dictionary<string, string>> onEventLogged;
		public static Action<Dictionary<string, string>> onUserPropertiesUpdated;
		public static Action<Dictionary<string, string>> onUserPropertiesReady;

		public static Action<Dictionary<string, object>> onPayloadBasicCreated;
		public static Action<Dictionary<string, object>> onPayloadIAPCreated;

		#endregion

		/// <summary>
		/// True only after SecurePrefs is initialized and Start has run, and then only if
		/// isReadyValidation, when set, agrees.
		/// </summary>
		public static bool IsReady
		{
			get
			{
				if (!SecurePrefs.IsInitialized)
					return false;

				if (!isInstantiated)
					return false;

				if (isReadyValidation != null)
					return isReadyValidation();

				return true;
			}
		}

		/// <summary>
		/// Ticks (100 ns each) since instantiation in this run; it is not persisted.
		/// </summary>
		public static long CurrentPlayTimeActive
		{
			get
			{
				if (!instantiateTime.HasValue)
					instantiateTime = DateTime.UtcNow;

				return DateTime.UtcNow.Ticks - instantiateTime.Value.Ticks;
			}
		}

		/// <summary>
		/// Each read adds the time since the previous read to the stored total and moves the
		/// marker, so reading twice in a row adds almost nothing. A read before InitializeSession
		/// starts the session first, so it adds nothing.
		/// </summary>
		public static long PlayTimeActive
		{
			get
			{
				InitializeSession();
				// InitializeSession has already set lastTrackTime, so GetValueOrDefault never
				// falls back to the default here.
				var time = SecurePrefs.AddLong(
					PrefsActiveTime,
					DateTime.UtcNow.Ticks - lastTrackTime.GetValueOrDefault().Ticks
				);

				lastTrackTime = DateTime.UtcNow;
				return time;
			}
		}

		public static long PlayTimeTotal
		{
			get
			{
				// Wall-clock ticks since the first session was recorded.
				var time = DateTime.UtcNow.Ticks - SecurePrefs.GetLong(PrefsFirstSessionTime);
				// Keeps total from falling below active time; each PlayTimeActive read also adds
				// elapsed time to the stored total, so this getter advances it as well.
				if (time < PlayTimeActive )
					time = PlayTimeActive;
				return time;
			}
		}

		public static long GetOrder(string key)
		{
			return SecurePrefs.GetLong(TrackerPrefix + key);
		}

		public static long AddOrder(string key, long amount = 1)
		{
			return SecurePrefs.AddLong(TrackerPrefix + key, amount);
		}

		/// <summary>
		/// Invariant culture keeps "." as the separator on every locale, e.g. 0.5 gives "0.50".
		/// </summary>
		public static string Decimal(double v)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", v);
		}

		public static string Decimal3(double v)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:0.000}", v);
		}

		#region Payload Types

		/// <summary>
		/// Each call raises the stored sendTrackEventOrder counter by one and advances the stored
		/// active time.
		/// </summary>
		public static Dictionary<string, object> PayloadBasic()
		{
			// guideline code
			// var t = ticks[way of counting] / ticks per hour
			// hours = t / 10,000,000 / 60/60 = t / 36,000,000,000

			// https://stackoverflow.com/questions/4269200/float-and-double-decimal-places
			// this rounds up to 2nd decimal float value

			const float HOUR_TICKS = TimeSpan.TicksPerHour;

			// Ticks divided by TicksPerHour (36,000,000,000) give hours, e.g. 54,000,000,000 ticks
			// gives 1.5, sent as "1.50".
			float playtimeActive = Tracker.PlayTimeActive / HOUR_TICKS;
			// PlayTimeTotal reads PlayTimeActive again, so the stored active time is advanced a
			// second time.
			float playtimeTotal = Tracker.PlayTimeTotal / HOUR_TICKS;

			var payload = new Dictionary<string, object>
			{
				{ "playtimeActive", Decimal(playtimeActive) },
				{ "playtimeTotal", Decimal(playtimeTotal) },
				{ "sendTrackEventOrder", AddOrder("sendTrackEventOrder", 1) },
			};

			if (onPayloadBasicCreated != null)
				onPayloadBasicCreated(payload);

			return payload;
		}

		/// <summary>
		/// With addOrder false the counter gets 0 added, so the payload carries the current
		/// purchase count without raising it.
		/// </summary>
		public static Dictionary<string, object> PayloadIAP(string id, string iapCurrency, decimal iapPrice, bool addOrder)
		{
			var payload = new Dictionary<string, object>
			{
				{ "iapID", id },
				{ "iapCurrency", iapCurrency },
				{ "iapPrice", iapPrice },
				{ "iapOrder", AddOrder("iapOrder", addOrder ? 1 : 0) },
			};

			if (onPayloadIAPCreated != null)
				onPayloadIAPCreated(payload);

			return payload;
		}

		public static Dictionary<string, object> PayloadWatchVideo(string source)
		{
			return new Dictionary<string, object>
			{
				{ "watchVideoSource", source },
				{ "watchVideoOrder", AddOrder("watchVideoOrder", 1) },
			};
		}

		public static Dictionary<string, object> PayloadRequestInterstitial()
		{
			return new Dictionary<string, object>
			{
				{ "interstitialRequestOrder", AddOrder("interstitialRequestOrder", 1) },
			};
		}

		public static Dictionary<string, object> PayloadInterstitial()
		{
			return new Dictionary<string, object>
			{
				{ "interstitialOrder", AddOrder("interstitialOrder", 1) },
			};
		}

		#endregion
		#region Session

		/// <summary>
		/// The body runs once per app run because lastTrackTime stays set; a first session is one
		/// where no first-session time has been stored yet.
		/// </summary>
		public static void InitializeSession()
		{
			if (!lastTrackTime.HasValue)
			{
				lastTrackTime = DateTime.UtcNow;

				isFirstSession = !SecurePrefs.HasKey(PrefsFirstSessionTime);

				if (isFirstSession)
				{
					// Written once, on the first session only; later sessions read these values
					// back.
					SecurePrefs.SetLong(PrefsFirstSessionTime, DateTime.UtcNow.Ticks);
					SecurePrefs.SetString(PrefsFirstSessionBuildVersion, Application.version);
				}
			}
		}

		/// <summary>
		/// Marks the tracker instantiated, which IsReady needs; queued events are not flushed here
		/// but wait for FlushLogQueue.
		/// </summary>
		private void Start()
		{
			isInstantiated = true;

			if (!instantiateTime.HasValue)
				instantiateTime = DateTime.UtcNow;

			InitializeSession();
		}

		/// <summary>
		/// Restarts CurrentPlayTimeActive from zero without touching the persisted totals.
		/// </summary>
		public void ForceResetInstantiateTime()
		{
			instantiateTime = DateTime.UtcNow;
		}

		#endregion
		#region Event Logging

		/// <summary>
		/// Replays queued events first in, first out; nothing is sent while IsReady is false.
		/// </summary>
		public void FlushLogQueue()
		{
			if (!IsReady)
				return;

			while (logQueue.Count > 0)
			{
				var queue = logQueue[0];
				// The entry is removed before logging; since IsReady holds, Log sends it rather
				// than queueing it again.
				logQueue.RemoveAt(0);

				Instance.Log(queue.name, queue.payloads);
			}
		}

		/// <summary>
		/// Merges all payloads into one string map, where a later payload overwrites a key set by
		/// an earlier one, then hands the map to onEventLogged.
		/// </summary>
		public void Log(string name, params Dictionary<string, object>[] payloads)
		{
			if (!IsReady)
			{
				logQueue.Add(new LogQueue { name = name, payloads = payloads });
				return;
			}

			var body = new Dictionary<string, string>();

			for (int i = 0; i < payloads.Length; i++)
			{
				foreach (var kvp in payloads[i])
					body[kvp.Key] = kvp.Value is IFormattable value ? value.ToString(null, CultureInfo.InvariantCulture) : kvp.Value.ToString();
			}

			if (onEventLogged != null)
				onEventLogged(name, body);
		}

		/// <summary>
		/// Runs at most once every 10 seconds of real time, and both callbacks receive the same
		/// map.
		/// </summary>
		public void UpdateUserProperties()
		{
			if (!IsReady)
				return;

			if (Time.realtimeSinceStartup - lastUserUpdate < 10)
				return;

			var userUpdate = new Dictionary<string, string>();

			userUpdate["user.installBuildVersion"] =
				SecurePrefs.GetString(PrefsFirstSessionBuildVersion);
			userUpdate["user.currentBuildVersion"] =
				Application.version;

			if (isFirstSession)
			{
				// Whole minutes since the first session began, e.g. 5,400 seconds gives 90; it is
				// saved on each update, so later sessions report the last value saved.
				var playtimeFirstSession = (DateTime.UtcNow.Ticks
					- SecurePrefs.GetLong(PrefsFirstSessionTime)) / TimeSpan.TicksPerMinute;

				userUpdate["user.playtimeFirstSession"] = playtimeFirstSession.ToString();
				SecurePrefs.SetLong(PrefsFirstSessionPlayTime, playtimeFirstSession);
			}
			else
			{
				userUpdate["user.playtimeFirstSession"] =
					SecurePrefs.GetLong(PrefsFirstSessionPlayTime).ToString();
			}

			if (onUserPropertiesUpdated != null)
				onUserPropertiesUpdated(userUpdate);

			if (onUserPropertiesReady != null)
				onUserPropertiesReady(userUpdate);

			// Updated only after a successful pass, so skipped calls do not extend the throttle.
			lastUserUpdate = Time.realtimeSinceStartup;
		}

		#endregion
	}
}
