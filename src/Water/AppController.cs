/*
 * Acts as the app-wide store for progress, currency, level assets and screen navigation, keeping
 * state in SecurePrefs under keys built by GetLevelPrefsKey. Awake caches the main level count
 * from a Resources text file. Start hooks tracker events so analytics payloads and user properties
 * carry current level, coin, hint and star figures. OnSecurePrefsInitialized registers purchasable
 * items, a starting coin grant and RemoteVars values. Purchase receipts flow through
 * OnReceiptValidated into AddCoins and AddHints, which keep per-source counters alongside the
 * balances, while CompleteLevel updates per-level stars and the main star total that gates
 * chapters and levels in IsLevelUnlocked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using Facebook.Unity;
using Five;
using Albeza;
using UnityEngine;
using UnityEngine.SceneManagement;
using Water.Flows;

namespace Water
{
    public class AppController : Singleton<AppController>
    {
        public const string ResourcesLevelsPath = "Levels/";
        public const string ResourcesViewsPath = "Views/";
        public const string ResourcesItemsPath = "Items/";
        public const string ThumbnailPath = "Levels/main/Thumbs/";
        /// <summary>
        /// SecurePrefs bool key set once the bundle's coins and hints have been granted;
        /// OnReceiptValidated checks it so repeated validations grant them only once.
        /// </summary>
        public const string IAPBundle1Bought = "iap_bundle_1";
        public const string DefaultThumbnailPrefix = "thumbs_";
        public const string RatePrefsKey = "rate";
        public const string RateCounterPrefsKey = "rate_counter";
        /// <summary>
        /// Chapter n covers levels (n-1)*10+1 through n*10 and opens once the main star total
        /// reaches (n-1)*24; chapter 3, for instance, holds levels 21-30 and needs 48 stars.
        /// </summary>
        public const int LevelsPerChapter = 10;
        public const int StarsNeededEachChapter = 24;
        /// <summary>
        /// Keys of running counters in SecurePrefs, updated by AddCoins, AddHints and
        /// ShowRewardedAd and copied into tracker user properties in Start.
        /// </summary>
        public const string TkCoinSpend = "tracker_coin_spend";
        public const string TkCoinFromIAP = "tracker_coin_from_iap";
        public const string TkCoinFromSpin = "tracker_coin_from_spin";
        public const string TkCoinFromVideoStore = "tracker_coin_from_video_store";
        public const string TkHintUsage = "tracker_hint_usage";
        public const string TkHintFromIAP = "tracker_hint_from_iap";
        public const string TkHintFromSpin = "tracker_hint_from_spin";
        public const string TkClickNoAds = "tracker_click_no_ads";
        /// <summary>
        /// Converts playtime from seconds to minutes before handing it to Tracker.Decimal, so 90
        /// seconds is passed as 1.5.
        /// </summary>
        public static Dictionary<string, object> PayloadLevel(int totalStar, double playtimeToSuccess)
        {
            return new Dictionary<string, object>()
            {
                { "totalStar", totalStar },
                { "playtimeToSuccess", Tracker.Decimal(playtimeToSuccess  / 60) },
            };
        }

        /// <summary>
        /// Each of these payloads stores whatever Tracker.AddOrder returns for its own key name, so
        /// retry, fail and hint events each use a separate key.
        /// </summary>
        public static Dictionary<string, object> PayloadRetryLevel()
        {
            return new Dictionary<string, object>()
            {
                { "retryOrder", Tracker.AddOrder("retryOrder") },
            };
        }

        public static Dictionary<string, object> PayloadFail()
        {
            return new Dictionary<string, object>()
            {
                { "failOrder", Tracker.AddOrder("failOrder") },
            };
        }

        public static Dictionary<string, object> PayloadHint(int hintAmountSpendCoin)
        {
            return new Dictionary<string, object>()
            {
                { "hintAmountSpendCoin", hintAmountSpendCoin },
                { "hintOrder", Tracker.AddOrder("hintOrder") },
            };
        }

        public static Dictionary<string, object> PayloadChallengeLevel(long levelChallenge)
        {
            return new Dictionary<string, object>()
            {
                { "levelChallenge", levelChallenge }
            };
        }

        public int LevelCount { get { return levelCount; } }
        /// <summary>
        /// Rounds up so a partial last chapter still counts: 25 levels give CeilToInt(2.5) = 3
        /// chapters.
        /// </summary>
        public int ChapterCount { get { return Mathf.CeilToInt(levelCount / (float) LevelsPerChapter); } }
        /// <summary>
        /// Reading this may write, because GetLevelCurrent stores 1 when no main level has been
        /// chosen yet.
        /// </summary>
        public long CurrentLevel { get { return GetLevelCurrent("main"); } }
        public long CurrentStars { get { return SecurePrefs.GetLong("star"); } }
        public long Coins { get { return SecurePrefs.GetLong("coins"); } }
        public long Hints { get { return SecurePrefs.GetLong("hints"); } }
        public bool HasBoughtBundle1 { get { return SecurePrefs.GetBool(IAPBundle1Bought); } }

        private int levelCount;
        public AudioClip soundClick;

        /// <summary>
        /// Caches the main level count once; GetLevelCount fails with an exception if the
        /// Levels/main/count text asset is missing or not an integer, so that asset must exist
        /// before this object wakes.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            levelCount = GetLevelCount("main");
        }

        private void Start()
        {
            Input.multiTouchEnabled = false;
            
            IAPManager.Instance.onReceiptValidated += OnReceiptValidated;
            // Forwards first-completion events to the Facebook SDK: CompleteLevel logs
            // "unlockLevel.12", which splits on '.' into "unlockLevel" and "12" and sends fb_level
            // "12"; the companion "player.unlockLevel13" event does not start with "unlockLevel"
            // and is not forwarded.
            Tracker.onEventLogged += delegate(string eventId, Dictionary<string, string> payload) {
                if (eventId.StartsWith("unlockLevel"))
                {
                    string[] parts = eventId.Split('.');

                    if (parts.Length >= 2)
                    {
                        string level = parts[1];

                        FB.LogAppEvent("fb_mobile_level_achieved", 0, new Dictionary<string, object>() { { "fb_level", level } });

                        Debug.Log("AppEventName.AchievedLevel " + level);
                    }
                }
            };

            // Refreshes the user properties from current balances and the Tk* counters each time
            // the tracker raises this event.
            Tracker.onUserPropertiesUpdated += delegate(Dictionary<string, string> userProperties) {
                userProperties["user.level"] = CurrentLevel.ToString();
                userProperties["user.coinCurrent"] = Coins.ToString();
                userProperties["user.coinSpend"] = SecurePrefs.GetLong(TkCoinSpend).ToString();
                userProperties["user.coinFromIAP"] = SecurePrefs.GetLong(TkCoinFromIAP).ToString();
                userProperties["user.coinFromSpin"] = SecurePrefs.GetLong(TkCoinFromSpin).ToString();
                userProperties["user.coinFromVideoStore"] = SecurePrefs.GetLong(TkCoinFromVideoStore).ToString();
                userProperties["user.hint"] = Hints.ToString();
                userProperties["user.hintUsage"] = SecurePrefs.GetLong(TkHintUsage).ToString();
                userProperties["user.hintFromIAP"] = SecurePrefs.GetLong(TkHintFromIAP).ToString();
                userProperties["user.hintFromSpin"] = SecurePrefs.GetLong(TkHintFromSpin).ToString();
                userProperties["user.totalStar"] = CurrentStars.ToString();
                userProperties["user.clickNoAds"] = SecurePrefs.GetLong(TkClickNoAds).ToString();
            };

            // Every basic payload gets the current main level, which also creates the main level
            // key if it is unset.
            Tracker.onPayloadBasicCreated += delegate(Dictionary<string, object> payload) {
                payload["level"] = CurrentLevel;
            };

            Tracker.onPayloadIAPCreated += delegate(Dictionary<string, object> payload) {
                object _iapId;

                // Only IAP payloads carrying an iapID are enriched; others get no iapCoin or
                // iapHint entries.
                if (payload.TryGetValue("iapID", out _iapId))
                {
                    string iapId = (string) _iapId;

                    // Remove package name and bundle id part
                    iapId = iapId.Replace(Application.identifier + ".", String.Empty);

                    int coins = 0;
                    int hints = 0;

                    // After the prefix is stripped, an id such as "coins.2" reads the iap/coins.2
                    // value registered in OnSecurePrefsInitialized (5000); ids other than coins.*
                    // and bundle.1 report 0 coins and 0 hints.
                    if (iapId.StartsWith("coins."))
                    {
                        coins = RemoteVars.Get<int>("iap", iapId);
                    }
                    else if (iapId == "bundle.1")
                    {
                        coins = RemoteVars.Get<int>("iap", iapId + ".coins");
                        hints = RemoteVars.Get<int>("iap", iapId + ".hints");
                    }

                    payload["iapCoin"] = coins;
                    payload["iapHint"] = hints;
                }
            };
        }

        private void Update()
        {
            // Escape is also what Unity reports for the Android back button, so this opens the
            // quit prompt; NO does nothing and YES saves progress before quitting.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                MNPopup popup = new MNPopup("Quit", "Are you sure you want to quit?");

                popup.AddAction("NO", delegate() {
                    // no op
                });

                popup.AddAction("YES", delegate() {
                    AlbezaController.Instance.SaveProgress();
                    Application.Quit();
                });

                popup.Show();
            }
        }

        /// <summary>
        /// Builds a store product id by prefixing the app identifier; OnReceiptValidated and the
        /// IAP payload handler strip the same prefix back off.
        /// </summary>
        private string IapId(string id)
        {
            return Application.identifier + "." + id;
        }

        /// <summary>
        /// Registers the product list and the RemoteVars values; the iap entries added here are the
        /// ones OnReceiptValidated and the IAP payload handler look up by stripped product id.
        /// </summary>
        public void OnSecurePrefsInitialized()
        {
            AlbezaController.Instance.iapItems = new AlbezaController.IAPItem[]
            {
                new AlbezaController.IAPItem() { id = IapId("coins.1"), type = AlbezaController.IAPType.Consumable },
                new AlbezaController.IAPItem() { id = IapId("coins.2"), type = AlbezaController.IAPType.Consumable },
                new AlbezaController.IAPItem() { id = IapId("coins.3"), type = AlbezaController.IAPType.Consumable },
                new AlbezaController.IAPItem() { id = IapId("coins.4"), type = AlbezaController.IAPType.Consumable },
                new AlbezaController.IAPItem() { id = IapId("bundle.1"), type = AlbezaController.IAPType.NonConsumable },
            };
            
            // Grants 200 starting coins only when no coins key exists, so a player who spends down
            // to 0 is not refilled.
            if (!SecurePrefs.HasKey("coins")) {
                SecurePrefs.AddLong("coins", 200);
            }

            RemoteVars.Add("hint", "price", 100);
            RemoteVars.Add("iap", "coins.1", 900);
            RemoteVars.Add("iap", "coins.2", 5000);
            RemoteVars.Add("iap", "coins.3", 11000);
            RemoteVars.Add("iap", "coins.4", 24000);
            RemoteVars.Add("iap", "bundle.1.coins", 3000);
            RemoteVars.Add("iap", "bundle.1.hints", 15);
            RemoteVars.Add("game", "sim_max_duration", 5f);
            RemoteVars.Add("game", "sim_min_reset_duration", 3f);
            RemoteVars.Add("rate", "level", 33);
            RemoteVars.Add("rate", "iter", 20);
            RemoteVars.Add("ui", "challenge_min_level", 31);
            RemoteVars.Add("game", "dont_drop_hint", 100);
            RemoteVars.Add("game", "dont_drop_reward", 5);
            RemoteVars.Add("game", "dont_drop_reward_video", 15);
            RemoteVars.Add("game", "flip_revive", 100);
        }

        /// <summary>
        /// Each coin pack adds its configured amount on every validation, while bundle.1 grants
        /// coins and hints only until IAPBundle1Bought is set, yet reapplies ad removal every time
        /// it is validated.
        /// </summary>
        private void OnReceiptValidated(string id)
        {
            int coins = 0;

            // Remove package name and bundle id part
            id = id.Replace(Application.identifier + ".", String.Empty);

            if (id.StartsWith("coins."))
            {
                coins = RemoteVars.Get<int>("iap", id);
                AddCoins(coins, "iap");

                PanelCoins panelCoins = PanelCoins.Instance;
                if (panelCoins != null)
                {
                    // The coin fly-in starts at the last pointer position and runs only when
                    // PanelCoins.Instance exists; the balance is already updated either way.
                    CurrencyEffectController.Instance.SpawnCoins(coins, Input.mousePosition, panelCoins);
                }
            }
            else if (id == "bundle.1")
            {
                if (!SecurePrefs.GetBool(IAPBundle1Bought))
                {
                    coins = RemoteVars.Get<int>("iap", id + ".coins");
                    int hints = RemoteVars.Get<int>("iap", id + ".hints");

                    AddCoins(coins, "iap");
                    AddHints(hints, "iap");
                    AlbezaController.Instance.SaveProgress();

                    PanelCoins panelCoins = PanelCoins.Instance;
                    if (panelCoins != null)
                    {
                        CurrencyEffectController.Instance.SpawnCoins(coins, Input.mousePosition, panelCoins);
                    }

                    PanelHints panelHints = PanelHints.Instance;
                    if (panelHints != null)
                    {
                        CurrencyEffectController.Instance.SpawnHints(hints, Input.mousePosition, panelHints);
                    }

                    // The flag is set after the grants, so a later validation of bundle.1 skips
                    // straight to ad removal.
                    SecurePrefs.SetBool(IAPBundle1Bought, true);
                }

                AlbezaController.Instance.ApplyRemoveAds();
                AlbezaController.Instance.SaveProgress();
            }

            AlbezaController.Instance.SaveProgress();
        }

        /// <summary>
        /// The punch uses a negative offset, shrinking the button by 15% of its scale and back over
        /// 0.2 s; skipping it while the transform is already tweening keeps punches from stacking
        /// and drifting the scale, and the click sound plays either way.
        /// </summary>
        public void OnButtonExClicked(Transform transform)
        {
            if (!DG.Tweening.DOTween.IsTweening(transform)) {
                transform.DOPunchScale(transform.localScale * -0.15f, 0.2f, 1, 1f);
            }
            
            AudioManager.Instance.Play(soundClick);
        }

        public void ChooseLevel(long level)
        {
            ChooseLevel("main", level);
        }

        /// <summary>
        /// Sets the current level for a class under the key with no subkey, for example
        /// "legacy_level" for main or "level_flip" for flip.
        /// </summary>
        public void ChooseLevel(string levelClass, long level)
        {
            SecurePrefs.SetLong(GetLevelPrefsKey(levelClass), level);
        }

        /// <summary>
        /// A main level is open when its chapter is open and it is at most one past the highest
        /// starred level in that chapter. In chapter 2 (levels 11-20), stars on 11 through 14 give
        /// maxStar 14, so 15 is open and 16 is not; levels ending in 1 are open as soon as their
        /// chapter is.
        /// </summary>
        public bool IsLevelUnlocked(long level)
        {
            int chapter = GetLevelChapter(level);
            if (!IsChapterUnlocked(chapter))
            {
                return false;
            }

            if (level % LevelsPerChapter == 1)
            {
                return true;
            }

            int chapterStart = (chapter - 1) * LevelsPerChapter + 1;
            int chapterEnd = chapter * LevelsPerChapter;

            // Dropping to chapterStart-1 when the first level has no stars keeps maxStar+1 at the
            // first level; without it, level 12 would open with 11 still unstarred.
            int maxStar = chapterStart;
            if (GetLevelStars(maxStar) == 0)
            {
                maxStar--;
            }

            for (int i = chapterStart; i <= chapterEnd; i++)
            {
                int star = GetLevelStars(i);
                
                if (star > 0)
                {
                    maxStar = Mathf.Max(i, maxStar);
                }
            }

            if (level > (maxStar + 1))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Chapter 1 needs 0 stars and so is always open; chapter 2 needs 24.
        /// </summary>
        public bool IsChapterUnlocked(int chapter)
        {
            return CurrentStars >= GetStarsNeededInChapter(chapter);
        }

        /// <summary>
        /// Looks for a saved PNG such as thumbs_5.png in the persistent data folder, the same path
        /// SaveLevelPreview writes.
        /// </summary>
        public bool HasCustomLevelPreview(long level, string filePrefix = DefaultThumbnailPrefix)
        {
            return File.Exists(Path.Combine(AlbezaController.Instance.PersistentDataPath, filePrefix + level + ".png"));
        }

        /// <summary>
        /// A stored 0 means no level has been chosen yet, so 1 is added to the key and the value
        /// AddLong returns becomes the current level.
        /// </summary>
        public long GetLevelCurrent(string levelClass)
        {
            long current = SecurePrefs.GetLong(GetLevelPrefsKey(levelClass));
            if (current == 0)
            {
                current = SecurePrefs.AddLong(GetLevelPrefsKey(levelClass), 1);
            }
            
            return current;
        }

        /// <summary>
        /// Reads Resources/Levels/&lt;class&gt;/count as a text asset holding a single integer.
        /// </summary>
        public int GetLevelCount(string levelClass)
        {
            TextAsset levelFile = Resources.Load<TextAsset>(Path.Combine(Path.Combine(ResourcesLevelsPath, levelClass), "count"));

            return int.Parse(levelFile.text);
        }

        /// <summary>
        /// Resources.Load returns null when no level_&lt;n&gt; asset exists for the class, for
        /// example past the last level.
        /// </summary>
        public TextAsset LoadLevel(string levelClass, long level)
        {
            return Resources.Load<TextAsset>(Path.Combine(Path.Combine(ResourcesLevelsPath, levelClass), "level_" + level));
        }

        /// <summary>
        /// Maps a level class to its game flow; any other string, including a different letter
        /// case, yields null, which callers must handle.
        /// </summary>
        public BaseFlow LoadFlow(string levelClass)
        {
            switch (levelClass)
            {
                case "main":
                    return new MainFlow();
                case "dont_drop":
                    return new DontDropFlow();
                case "precise":
                    return new PreciseFlow();
                case "turn_on":
                    return new TurnOnFlow();
                case "flip":
                    return new FlipFlow();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The view prefab shares the level class name under Views/, for example Views/flip.
        /// </summary>
        public Water.Flows.Views.BaseFlowView LoadView(string levelClass)
        {
            return Resources.Load<Water.Flows.Views.BaseFlowView>(Path.Combine(ResourcesViewsPath, levelClass));
        }

        /// <summary>
        /// Prefers a saved screenshot; otherwise falls back to the bundled thumbnail
        /// Levels/main/Thumbs/level_&lt;n&gt;, which ignores filePrefix and comes back null if
        /// absent.
        /// </summary>
        public Texture2D GetLevelPreview(long level, string filePrefix = DefaultThumbnailPrefix)
        {
            string path = Path.Combine(AlbezaController.Instance.PersistentDataPath, filePrefix + level + ".png");

            if (File.Exists(path))
            {
                byte[] fileData = File.ReadAllBytes(path);
                Texture2D texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                texture.LoadImage(fileData); // auto-resizes the texture dimensions.

                return texture;
            }
            else
            {
                path = ThumbnailPath + "level_" + level;

                return Resources.Load<Texture2D>(path);
            }
        }

        /// <summary>
        /// Overwrites any existing preview for the level, which HasCustomLevelPreview and
        /// GetLevelPreview then pick up.
        /// </summary>
        public void SaveLevelPreview(long level, Texture2D texture, string filePrefix = DefaultThumbnailPrefix)
        {
            string path = Path.Combine(AlbezaController.Instance.PersistentDataPath, filePrefix + level + ".png");

            File.WriteAllBytes(path, texture.EncodeToPNG());
        }

        public int GetLevelStars(long level)
        {
            return GetLevelStars("main", level);
        }

        /// <summary>
        /// Stars live under the class key plus the level number, for example "legacy_level_7" for
        /// main level 7.
        /// </summary>
        public int GetLevelStars(string levelClass, long level)
        {
            return SecurePrefs.GetInt(GetLevelPrefsKey(levelClass, level.ToString()));
        }

        /// <summary>
        /// Level 10 gives CeilToInt(1.0) = 1 and level 11 gives CeilToInt(1.1) = 2, so chapters run
        /// 1-10, 11-20 and so on.
        /// </summary>
        public int GetLevelChapter(long level)
        {
            return Mathf.CeilToInt(level / (float) LevelsPerChapter);
        }
        
        public void CompleteLevel(long level, int stars, float totalActivePlaytime)
        {
            CompleteLevel("main", level, stars, totalActivePlaytime);
        }

        /// <summary>
        /// Only an improvement is saved: going from 1 to 3 stars stores 3 and, for main, adds 2 to
        /// the star total, while replaying for fewer stars changes nothing.
        /// </summary>
        public void CompleteLevel(string levelClass, long level, int stars, float totalActivePlaytime)
        {
            int prevStars = GetLevelStars(levelClass, level);
            if (stars > prevStars)
            {
                if (levelClass == "main")
                {
                    SecurePrefs.AddLong("star", Mathf.Max(0, stars - prevStars));
                }

                SecurePrefs.SetInt(GetLevelPrefsKey(levelClass, level.ToString()), stars);
            }

            if (levelClass == "main")
            {
                // Unlock events fire whenever the level had no stars before, so a 0-star finish
                // logs them and the next finish logs them again.
                if (prevStars == 0)
                {
                    // Log event unlock level before success current level
                    Tracker.Instance.Log("unlockLevel." + level,
                                         Tracker.PayloadBasic());
                    Tracker.Instance.Log("player.unlockLevel" + (level + 1),
                                         Tracker.PayloadBasic());
                }

                if (stars > 0)
                {
                    Tracker.Instance.Log("player.successLevel" + level,
                                         Tracker.PayloadBasic(),
                                         PayloadLevel(stars, totalActivePlaytime));
                }
            }
            else
            {
                // A challenge class is marked completed once its last level, as given by its count
                // file, is finished.
                if (level >= GetLevelCount(levelClass))
                {
                    SetChallengeCompleted(levelClass, true);
                }
            }
        }

        public void SetChallengeCompleted(string levelClass, bool completed)
        {
            SecurePrefs.SetBool(GetLevelPrefsKey(levelClass, "completed"), completed);
        }

        public bool IsChallengeCompleted(string levelClass)
        {
            return SecurePrefs.GetBool(GetLevelPrefsKey(levelClass, "completed"));
        }

        /// <summary>
        /// Tags the event name with the running game class and reports the running level in the
        /// payload.
        /// </summary>
        public void LogPlayChallengeEvent() {
            Tracker.Instance.Log("player.playChallenges." + GameController.Instance.CurrentGameClass,
                                 Tracker.PayloadBasic(),
                                 PayloadChallengeLevel(GameController.Instance.CurrentLevel));
        }
        
        /// <summary>
        /// Builds every progress key: main maps to "legacy_level", any other class to "level_" plus
        /// its name, and a non-empty subKey is joined with '_'. So ("dont_drop", "completed") gives
        /// "level_dont_drop_completed" and ("main", "4_playtime") gives "legacy_level_4_playtime".
        /// </summary>
        private string GetLevelPrefsKey(string levelClass, string subKey = null)
        {
            var builder = new System.Text.StringBuilder();

            switch (levelClass)
            {
                case "main":
                    builder.Append("legacy_level");
                    break;
                default:
                    builder.Append("level_" + levelClass);
                    break;
            }

            if (!String.IsNullOrEmpty(subKey))
            {
                builder.Append("_");
                builder.Append(subKey);
            }

            return builder.ToString();
        }

        public int GetStarsNeededInChapter(int chapter) {
            return (chapter - 1) * StarsNeededEachChapter;
        }

        /// <summary>
        /// Takes a signed amount: negatives add their magnitude to the spend counter, and the iap,
        /// spin or watch_video counter receives the signed amount. AddCoins(-100, "hint") adds 100
        /// to TkCoinSpend and takes 100 off the balance; the result is what AddLong returns for the
        /// coins key.
        /// </summary>
        public long AddCoins(long coins, string reason)
        {
            if (coins < 0) {
                SecurePrefs.AddLong(TkCoinSpend, -coins);
            }
            if (reason == "iap") {
                SecurePrefs.AddLong(TkCoinFromIAP, coins);
            } else if (reason == "spin") {
                SecurePrefs.AddLong(TkCoinFromSpin, coins);
            } else if (reason == "watch_video") {
                SecurePrefs.AddLong(TkCoinFromVideoStore, coins);
            }

            return SecurePrefs.AddLong("coins", coins);
        }

        /// <summary>
        /// Follows the same pattern as AddCoins but keeps no watch_video counter; AddHints(-1, ...)
        /// adds 1 to TkHintUsage.
        /// </summary>
        public long AddHints(long hints, string reason)
        {
            if (hints < 0) {
                SecurePrefs.AddLong(TkHintUsage, -hints);
            }
            if (reason == "iap") {
                SecurePrefs.AddLong(TkHintFromIAP, hints);
            } else if (reason == "spin") {
                SecurePrefs.AddLong(TkHintFromSpin, hints);
            }

            return SecurePrefs.AddLong("hints", hints);
        }

        /// <summary>
        /// Accumulates seconds under the level's playtime key and returns AddFloat's result;
        /// ResetLevelPlaytime sets the same key to 0.
        /// </summary>
        public float IncrementLevelPlaytime(string levelClass, long level, float time)
        {
            return SecurePrefs.AddFloat(GetLevelPrefsKey(levelClass, level.ToString () + "_playtime"), time);
        }

        public void ResetLevelPlaytime(string levelClass, long level)
        {
            SecurePrefs.SetFloat(GetLevelPrefsKey(levelClass, level.ToString () + "_playtime"), 0f);
        }

        /// <summary>
        /// Input stays disabled through the fade and is re-enabled in the fade callback just before
        /// the shop scene is added on top.
        /// </summary>
        public void OpenShop()
        {
            AlbezaController.Instance.DisableInput();
            PanelFade.Show(delegate() {
                AlbezaController.Instance.EnableInput();
                SceneManager.LoadScene("Shop", LoadSceneMode.Additive);
            });
        }

        public void ShowNotEnoughCoins(Action callback)
        {
            StartCoroutine(ShowNotEnoughCoinsCoroutine(callback));
        }

        /// <summary>
        /// An additive LoadScene finishes on a later frame, so the loop waits until the scene
        /// reports loaded before its controller receives the callback.
        /// </summary>
        private System.Collections.IEnumerator ShowNotEnoughCoinsCoroutine(Action callback)
        {
            SceneManager.LoadScene("NotEnoughCoins", LoadSceneMode.Additive);

            while (!SceneManager.GetSceneByName("NotEnoughCoins").isLoaded) {
                yield return null;
            }

            NotEnoughCoinsController.Instance.SetCallback(callback);
        }

        /// <summary>
        /// Any Gacha scene already open is unloaded before a fresh one is added.
        /// </summary>
        public void NewGacha()
        {
            if (SceneManager.GetSceneByName("Gacha").isLoaded) {
                SceneManager.UnloadSceneAsync("Gacha");
            }

            SceneManager.LoadScene("Gacha", LoadSceneMode.Additive);
        }

        /// <summary>
        /// The first two callbacks set the rate flag and report true, the third clears it and
        /// reports false, and the fourth reports false without touching the flag; callback may be
        /// null.
        /// </summary>
        public void ShowRateUs(Action<bool> callback = null)
        {
            AlbezaController.Instance.ShowRateUs("com.norvovex.lineandwater",
                                              "Enjoying Happy Glass?",
                                              "Please kindly leave a rate for us.",
                                              "RATE NOW!", "No, thanks", "Remind me later", 
                                              delegate() {
                                                SecurePrefs.SetBool(RatePrefsKey, true);
                                                if (callback != null) callback(true);
                                              },
                                              delegate() {
                                                SecurePrefs.SetBool(RatePrefsKey, true);
                                                if (callback != null) callback(true);
                                              },
                                              delegate() {
                                                SecurePrefs.SetBool(RatePrefsKey, false);
                                                if (callback != null) callback(false);
                                              },
                                              delegate() {
                                                if (callback != null) callback(false);
                                              });
        }

        public void OpenSettings()
        {
            AlbezaController.Instance.DisableInput();
            PanelFade.Show(delegate() {
                AlbezaController.Instance.EnableInput();
                SceneManager.LoadScene("Settings", LoadSceneMode.Additive);
            });
        }

        /// <summary>
        /// Interstitials are suppressed within 60 seconds of a completed rewarded ad; the -60
        /// starting value makes Time.time - (-60) at least 60 from launch, so the first
        /// interstitial is never blocked.
        /// </summary>
        public void ShowInterstitialAd()
        {
            if (Time.time - lastRewardedAdWatched < 60)
            {
                return;
            }

            AlbezaController.Instance.ShowInterstitialAd();
        }

        /// <summary>
        /// Clicks while no rewarded ad is ready are counted in TkClickNoAds, but the show request
        /// is still made; the wrapper records the time for the interstitial cooldown before calling
        /// callback.
        /// </summary>
        public void ShowRewardedAd(Action callback, string source)
        {
            if (!AlbezaController.Instance.IsRewardedAdAvailable)
            {
                SecurePrefs.AddLong(TkClickNoAds, 1);
            }

            AlbezaController.Instance.ShowRewardedAd(delegate() {
                                                    lastRewardedAdWatched = Time.time;
                                                    callback();
                                                  }, source);
        }

        private float lastRewardedAdWatched = -60f;
    }
}
