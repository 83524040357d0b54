/*
 * Drives the main-mode game screen and its result screen. Each frame, Update refreshes the ink
 * meter, the star icons, the hint count and buttons, and the simulation countdown, shakes the hint
 * button when the player is idle, and adds to the playtime. When the level completes,
 * ResultCoroutine updates the rate-prompt counter, saves the best star count and may offer the
 * additive CompleteStars scene. It then captures a thumbnail behind a fade, switches to the result
 * panel and animates the stars, the ribbon and the buttons. The showRateUs flag it sets is shared
 * with NextLevel, ChooseLevels, Home and Retry, which show the rate prompt once before acting.
 */
using System.Collections;
using DG.Tweening;
using Five;
using Albeza;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Water.Items;

namespace Water.Flows.Views
{
    public class MainFlowView : BaseFlowView
    {
        [Header("UI")]
        public TextMeshProUGUI levelText;
        public TextMeshProUGUI hintQuantityText;

        [Header("Panel Game")]
        public RectTransform panelGame;
        public Slider ink;
        public TextMeshProUGUI inkText;
        public Image[] inkStars;
        public Button buttonHint;
        public RectTransform buttonHintInventory;
        public RectTransform buttonHintBuy;
        public TextMeshProUGUI buttonHintPriceText;
        public RectTransform panelTimer;
        public TextMeshProUGUI panelTimerText;

        [Header("Panel Result")]
        public RectTransform panelResult;
        public TextMeshProUGUI resultLevelText;
        public CanvasGroup[] stars;
        public GameObject[] starEffects;
        public GameObject[] confetti;
        public CanvasGroup ribbonCompleted;
        public RectTransform buttonGacha;
        public RectTransform buttonRateUs;
        public RectTransform buttonNextLevel;
        public RectTransform[] animatedTransforms;
        public RectTransform panelCrossPromo;

        [Header("Sounds")]
        public AudioClip soundStar;
        public AudioClip soundComplete;

        /// <summary>
        /// Hint count last written to hintQuantityText; the initial -1 makes the first frame write
        /// the text unless the count is also -1.
        /// </summary>
        private long lastHints = -1;
        /// <summary>
        /// Seconds since the last mouse press or shake; a press resets it and each shake takes 3
        /// off, so past 10 seconds the shake repeats about every 3 seconds.
        /// </summary>
        private float playerIdleDuration;
        /// <summary>
        /// Set by ResultCoroutine when the rate prompt is due; while it is true, each navigation
        /// method shows the prompt instead and clears it.
        /// </summary>
        private bool showRateUs = false;
        /// <summary>
        /// Seconds of play counted in Update for this run, added to the level's stored playtime on
        /// completion or retry.
        /// </summary>
        private float playtime;

        public override void Initialize()
        {
            panelGame.gameObject.SetActive(true);
            panelResult.gameObject.SetActive(false);
            string levelString = "Level " + GameController.Instance.CurrentLevel;
            // The game header and the result header share one string.
            levelText.text = resultLevelText.text = levelString;
            // Shows the same remote value that ShowHint charges in coins.
            buttonHintPriceText.text = RemoteVars.Get<int>("hint", "price").ToString();

            // For a level that already has stars, the stored playtime is reset, so this run's
            // playtime is added to a fresh total.
            if(AppController.Instance.GetLevelStars(GameController.Instance.CurrentLevel) > 0)
            {
                AppController.Instance.ResetLevelPlaytime(GameController.Instance.CurrentGameClass, GameController.Instance.CurrentLevel);
            }
        }

        private void Update()
        {
            // Runs before the completion check so that the cross-promo panel keeps updating on the
            // result screen.
            UpdateRemoveAdsUI();

            if(GameController.Instance.IsCompleted)
            {
                return;
            }

            // A held mouse button counts as activity: it resets the idle timer and kills any
            // running hint-button shake.
            if(Input.GetMouseButton(0))
            {
                playerIdleDuration = 0;
                buttonHint.transform.DOKill();
            }

            if(LevelController.Instance.Metadata != null)
            {
                // The remaining ink is clamped at 0. For example, ink 200 with 50 used gives a
                // slider value of 150 and shows "75%".
                float levelInk = LevelController.Instance.Metadata.data.ink;
                float inkAmount = Mathf.Max(0, levelInk - DrawController.Instance.InkUsed);
                ink.maxValue = levelInk;
                ink.value = inkAmount;
                inkText.text = Mathf.RoundToInt(inkAmount / levelInk * 100f) + "%";
            }

            // Stars the current drawing would earn; the first that many icons are shown, so 2
            // shows icons 0 and 1.
            int star = LevelController.Instance.Flow.GetStarReceived();
            for(int i = 0; i < inkStars.Length; i++)
            {
                inkStars[i].gameObject.SetActive(i < star);
            }

            long hintsQuantity = AppController.Instance.Hints;

            if(lastHints != hintsQuantity)
            {
                hintQuantityText.text = hintsQuantity.ToString();
                lastHints = hintsQuantity;
            }

            UpdateButtonHint();

            // The countdown shows only in the last SimulationMinResetDuration seconds of a
            // running, unfinished simulation, rounded up (2.3 shows 3).
            if(GameController.Instance.TimeRemaining <= GameController.Instance.SimulationMinResetDuration && LevelController.Instance.IsSimulated && !LevelController.Instance.IsFinished)
            {
                panelTimer.gameObject.SetActive(true);
                panelTimerText.text = Mathf.CeilToInt(GameController.Instance.TimeRemaining).ToString();
            }
            else
            {
                panelTimer.gameObject.SetActive(false);
            }

            if(!DrawController.Instance.IsHintShown && !GameController.Instance.IsCompleted)
            {
                playerIdleDuration += Time.deltaTime;

                // The shake is not restarted while a tween is still running on the button.
                if(playerIdleDuration > 10 && !DOTween.IsTweening(buttonHint.transform))
                {
                    DOTween.Sequence().Append(buttonHint.transform.DOPunchRotation(Vector3.forward * -10, 0.1f, 10)).Append(buttonHint.transform.DOPunchRotation(Vector3.forward * 10, 0.1f, 10)).Play();
                    playerIdleDuration -= 3;
                }
            }

            playtime += Time.deltaTime;
        }

        private void UpdateButtonHint()
        {
            // Exactly one of the two hint buttons is active: the inventory button when hints are
            // owned, the buy button otherwise.
            buttonHintInventory.gameObject.SetActive(AppController.Instance.Hints > 0);
            buttonHintBuy.gameObject.SetActive(!buttonHintInventory.gameObject.activeSelf);
        }

        public override void OnCompleted()
        {
            StartCoroutine(ResultCoroutine());
        }

        private IEnumerator ResultCoroutine()
        {
            // Input stays off through the first pause and is turned back on before the
            // CompleteStars offer or after the 2-second wait.
            AlbezaController.Instance.DisableInput();

            long currentLevel = GameController.Instance.CurrentLevel;
            showRateUs = false;

            // Once the level passes the remote threshold and the rating flag is unset, the prompt
            // shows when the counter reads 0. With iter 3, the counter goes 0→1 (prompt), 1→2,
            // then 2→3 and resets to 0, so every third eligible completion prompts.
            if(!SecurePrefs.GetBool(AppController.RatePrefsKey) && currentLevel >= RemoteVars.Get<int>("rate", "level"))
            {
                int counter = SecurePrefs.GetInt(AppController.RateCounterPrefsKey);

                if(counter == 0)
                {
                    showRateUs = true;
                }

                counter = SecurePrefs.AddInt(AppController.RateCounterPrefsKey, 1);

                if(counter >= RemoteVars.Get<int>("rate", "iter"))
                {
                    SecurePrefs.SetInt(AppController.RateCounterPrefsKey, 0);
                }
            }

            int oldStar = AppController.Instance.GetLevelStars(currentLevel);
            int starReceived = LevelController.Instance.Flow.GetStarReceived();

            // A replay never lowers the saved result: with a best of 3 and this run's 1, 3 is
            // saved.
            if(starReceived < oldStar)
            {
                starReceived = oldStar;
            }

            float totalPlaytime = AppController.Instance.IncrementLevelPlaytime("main", currentLevel, playtime);

            // Saved right away, so the result is kept even if the CompleteStars offer is declined.
            ApplyStarsToLevel(starReceived, totalPlaytime);

            // Fixed here, before the offer, so a star gained by watching does not change whether
            // the gacha button shows.
            bool gacha = starReceived == 3 && !showRateUs;
            bool isWatchedCompleteStars = false;
            
            // A 2-star result loads the CompleteStars scene additively. The loop polls until the
            // scene is loaded, then waits for its callback; watching raises the result to 3 and
            // saves it again.
            if(starReceived == 2 && oldStar <= 2)
            {
                bool isDone = false;

                yield return Wait.For(2);

                SceneManager.LoadScene("CompleteStars", LoadSceneMode.Additive);

                while(!SceneManager.GetSceneByName("CompleteStars").isLoaded)
                {
                    yield return null;
                }

                AlbezaController.Instance.EnableInput();

                CompleteStarsController.Instance.SetCallback(delegate(bool watched) {
                    if(watched)
                    {
                        isWatchedCompleteStars = true;
                        starReceived = 3;
                        ApplyStarsToLevel(starReceived, totalPlaytime);
                    }
                    
                    isDone = true;
                });

                while(!isDone)
                {
                    yield return null;
                }
            }
            else
            {
                AlbezaController.Instance.DisableInput();
                yield return Wait.For(2);
                AlbezaController.Instance.EnableInput();
            }

            // Both flags must be set before going on. The fade callback clears the hints and, when
            // the level has a thumbnail prefix, captures and saves a preview asynchronously; with
            // no prefix the capture counts as done at once.
            bool isPanelFadeDone = false;
            bool isCaptureDone = false;

            PanelFade.Show(delegate {
                isPanelFadeDone = true;
                DrawController.Instance.ClearHints();

                if(!string.IsNullOrEmpty(LevelController.Instance.ThumbnailPrefix))
                {
                    ThumbnailCapturer.Instance.Capture(delegate(Texture2D texture) {
                        AppController.Instance.SaveLevelPreview(currentLevel, texture, LevelController.Instance.ThumbnailPrefix);
                        isCaptureDone = true;
                    });
                }
                else
                {
                    isCaptureDone = true;
                }
            });

            while(!isPanelFadeDone || !isCaptureDone)
            {
                yield return null;
            }

            PanelFade.Hide();

            // The game view and its level objects are cleared and hidden, and every result element
            // starts at zero scale or zero alpha, ready for the reveal.
            panelGame.gameObject.SetActive(false);
            panelResult.gameObject.SetActive(true);

            Pipe.ClearWaters();
            DrawController.Instance.ClearLines();
            LevelController.Instance.gameObject.SetActive(false);

            buttonGacha.gameObject.SetActive(gacha);
            buttonRateUs.gameObject.SetActive(showRateUs);
            buttonGacha.transform.localScale = Vector3.zero;
            buttonRateUs.transform.localScale = Vector3.zero;
            buttonNextLevel.transform.localScale = Vector3.zero;

            foreach(RectTransform rect in animatedTransforms)
            {
                rect.transform.localScale = Vector3.zero;
            }

            for(int i = 0; i < stars.Length; i++)
            {
                stars[i].alpha = 0;
            }

            ribbonCompleted.alpha = 0;

            yield return Wait.For(0.3f);

            // The reveal shows this run's stars, not the saved best, except that watching
            // CompleteStars forces 3; a best of 3 with this run's 1 shows one star.
            starReceived = LevelController.Instance.Flow.GetStarReceived();

            if(isWatchedCompleteStars)
            {
                starReceived = 3;
            }

            for(int i = 0; i < starReceived; i++)
            {
                // j copies i so that each completion callback turns on its own confetti entry. The
                // stars start 0.2 s apart and each shrinks from scale 2 to 1.
                int j = i;
                stars[i].transform.localScale = Vector2.one * 2;
                stars[i].alpha = 1;
                stars[i].transform.DOScale(1, 0.3f).OnComplete(delegate {
                    confetti[j].SetActive(true);
                    AlbezaController.Instance.TriggerTaptic(2);
                });
                starEffects[i].SetActive(true);
                AudioManager.Instance.Play(soundStar);
                yield return Wait.For(0.2f);
            }

            ribbonCompleted.transform.localScale = Vector2.one * 3;
            ribbonCompleted.transform.DOScale(1, 0.3f).SetEase(Ease.InQuad).OnComplete(delegate {
                // The last confetti entry belongs to the ribbon.
                confetti[confetti.Length - 1].SetActive(true);
                AlbezaController.Instance.TriggerTaptic(2);
            });
            ribbonCompleted.DOFade(1, 0.2f);

            yield return Wait.For(0.1f);

            AudioManager.Instance.Play(soundComplete);

            yield return Wait.For(0.9f);
            
            // Gacha excludes showRateUs, so at most one of these two buttons scales in; it then
            // shakes every second in an endless loop.
            if(gacha)
            {
                buttonGacha.DOScale(1, 0.3f).SetEase(Ease.OutBack).OnComplete(delegate {
                    DOTween.Sequence()
                        .AppendInterval(1)
                        .Append(buttonGacha.transform.DOPunchRotation(Vector3.forward * -10, 0.1f, 10))
                        .Append(buttonGacha.transform.DOPunchRotation(Vector3.forward * 10, 0.1f, 10))
                        .SetLoops(-1)
                        .Play();
                });

                yield return Wait.For(1);
            }
            else if(showRateUs)
            {
                buttonRateUs.DOScale(1, 0.3f).SetEase(Ease.OutBack).OnComplete(delegate {
                    DOTween.Sequence()
                        .AppendInterval(1)
                        .Append(buttonRateUs.transform.DOPunchRotation(Vector3.forward * -10, 0.1f, 10))
                        .Append(buttonRateUs.transform.DOPunchRotation(Vector3.forward * 10, 0.1f, 10))
                        .SetLoops(-1)
                        .Play();
                });

                yield return Wait.For(1);
            }
            
            buttonNextLevel.DOScale(1, 0.3f).SetEase(Ease.OutBack);

            yield return Wait.For(0.1f);
            UpdateRemoveAdsUI();

            // The cross-promo panel is set straight to full scale with no tween. Other entries
            // tween in only if they are active, each followed by a 0.1 s gap.
            for(int i = 0; i < animatedTransforms.Length; i++)
            {
                if(animatedTransforms[i].gameObject == panelCrossPromo.gameObject)
                {
                    animatedTransforms[i].transform.localScale = Vector3.one;
                    yield return Wait.For(0.1f);

                    continue;
                }

                if(animatedTransforms[i].gameObject.activeSelf)
                {
                    animatedTransforms[i].DOScale(1, 0.3f).SetEase(Ease.OutBack);
                    yield return Wait.For(0.1f);
                }
            }
        }

        /// <summary>
        /// The cross-promo panel shows only on the result screen when there is no remove-ads
        /// purchase, no fade is running and exactly two scenes are loaded. A fade or a third loaded
        /// scene, such as CompleteStars, hides it.
        /// </summary>
        public void UpdateRemoveAdsUI()
        {
            if(!panelResult.gameObject.activeSelf)
            {
                return;
            }

            if(AlbezaController.Instance.HasRemoveAds)
            {
                panelCrossPromo.gameObject.SetActive(false);
                return;
            }

            if(panelCrossPromo.gameObject.activeSelf && (PanelFade.Instance.isFading || SceneManager.sceneCount > 2))
            {
                panelCrossPromo.gameObject.SetActive(false);
            }

            if(!panelCrossPromo.gameObject.activeSelf && !PanelFade.Instance.isFading && SceneManager.sceneCount == 2)
            {
                panelCrossPromo.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Checks run in this order: a hint already on screen blocks another; then an owned hint is
        /// spent; then coins are spent at the remote price; otherwise the shop opens. Missing level
        /// metadata shows an error popup.
        /// </summary>
        public void ShowHint()
        {
            if(DrawController.Instance.IsHintShown)
            {
                MNPopup alert = new MNPopup("Hint", "No more hints available.");
                alert.AddAction("Ok", delegate {});
                alert.Show();
                return;
            }

            if(LevelController.Instance.Metadata != null)
            {
                if(AppController.Instance.Hints > 0)
                {
                    AppController.Instance.AddHints(-1, "main");
                    LogHintEvent(0);
                    DrawController.Instance.Hint();
                }
                else
                {
                    int price = RemoteVars.Get<int>("hint", "price");

                    if(AppController.Instance.Coins >= price)
                    {
                        AppController.Instance.AddCoins(-price, "main");
                        LogHintEvent(price);
                        DrawController.Instance.Hint();
                    }
                    else
                    {
                        AppController.Instance.OpenShop();
                    }
                }
            }
            else
            {
                MNPopup alert = new MNPopup("Error", "Unknown error occured.");
                alert.AddAction("Ok", delegate {});
                alert.Show();
            }
        }

        private void LogHintEvent(int price)
        {
            // A price of 0 marks a hint taken from the inventory.
            Tracker.Instance.Log("player.useHint", Tracker.PayloadBasic(), AppController.PayloadHint(price));
        }

        /// <summary>
        /// Records the completion and moves the selected level on. At or past LevelCount the
        /// selection stays on LevelCount; otherwise the next level is selected only if its chapter
        /// is unlocked. Progress is saved on every call, and ResultCoroutine may call this twice.
        /// </summary>
        public void ApplyStarsToLevel(int stars, float totalPlaytime)
        {
            long currentLevel = GameController.Instance.CurrentLevel;
            AppController.Instance.CompleteLevel(currentLevel, stars, totalPlaytime);

            if(currentLevel >= AppController.Instance.LevelCount)
            {
                AppController.Instance.ChooseLevel(AppController.Instance.LevelCount);
            }
            else
            {
                int nextLevelChapter = AppController.Instance.GetLevelChapter(currentLevel + 1);

                if(AppController.Instance.IsChapterUnlocked(nextLevelChapter))
                {
                    AppController.Instance.ChooseLevel(currentLevel + 1);
                }
            }

            AlbezaController.Instance.SaveProgress();
        }

        public void NextLevel()
        {
            // The first press after a due rate prompt only shows the prompt; the next press goes
            // ahead.
            if(showRateUs)
            {
                ShowRateUs();
                return;
            }

            long currentLevel = GameController.Instance.CurrentLevel;
            int nextLevelChapter = AppController.Instance.GetLevelChapter(currentLevel + 1);

            if(!AppController.Instance.IsChapterUnlocked(nextLevelChapter))
            {
                MNPopup alert = new MNPopup("Locked", "Collect " + AppController.Instance.GetStarsNeededInChapter(nextLevelChapter) + " stars to unlock more levels.");
                alert.AddAction("Ok", delegate {});
                alert.Show();
                return;
            }

            // Interstitial ads start from level 10.
            if(currentLevel >= 10)
            {
                AppController.Instance.ShowInterstitialAd();
            }

            // After the last level, the player goes to the level list instead of a new game.
            if(currentLevel >= AppController.Instance.LevelCount)
            {
                AppController.Instance.ChooseLevel(AppController.Instance.LevelCount);
                ChooseLevels();
                return;
            }

            AlbezaController.Instance.DisableInput();

            // Input is turned back on inside the fade callback. The Game scene is reloaded for
            // AppController.Instance.CurrentLevel, as set by ApplyStarsToLevel: the old scene
            // unloads asynchronously while the new one loads additively.
            PanelFade.Show(delegate {
                AlbezaController.Instance.EnableInput();
                Pipe.ClearWaters();
                GameController.showHintOnRetry = false;
                SceneManager.UnloadSceneAsync("Game");
                GameController.SetGameInfo("main", AppController.Instance.CurrentLevel);
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
            });
        }

        public void ChooseLevels()
        {
            if(showRateUs)
            {
                ShowRateUs();
                return;
            }

            AlbezaController.Instance.DisableInput();
            
            PanelFade.Show(delegate {
                AlbezaController.Instance.EnableInput();
                Pipe.ClearWaters();
                SceneManager.UnloadSceneAsync("Game");
                SceneManager.LoadScene("Levels", LoadSceneMode.Additive);
            });
        }

        public void ShowRateUs()
        {
            AppController.Instance.ShowRateUs(null);
            // Clearing the flag lets the next navigation press go through.
            showRateUs = false;
        }

        public override void Home()
        {
            if(showRateUs)
            {
                ShowRateUs();
                return;
            }

            base.Home();
        }

        public void Shop()
        {
            AppController.Instance.OpenShop();
        }

        public override void Retry()
        {
            if(showRateUs)
            {
                ShowRateUs();
                return;
            }
            
            // The event name includes the level number, and this run's playtime is added to the
            // stored total before the base retry.
            Tracker.Instance.Log("player.retryLevel" + GameController.Instance.CurrentLevel, Tracker.PayloadBasic(), AppController.PayloadLevel(0, AppController.Instance.IncrementLevelPlaytime(GameController.Instance.CurrentGameClass, GameController.Instance.CurrentLevel, playtime)), AppController.PayloadRetryLevel());
            
            base.Retry();
        }
    }
}
