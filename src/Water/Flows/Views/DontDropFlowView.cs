/*
 * Builds the level-series screen with its counter, countdown, paid hint, tutorial and result
 * panel. Remote variables set the hint price, the coin reward and the video bonus. OnCompleted
 * fades to the result panel and pops its parts in; the video bonus is offered only when a hint was
 * taken in this run. NextLevel grants the coins, saves, and loads either the next level or the
 * Challenges scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using DG.Tweening;
using Five;
using Albeza;
using Water.Items;

namespace Water.Flows.Views
{
    public class DontDropFlowView : BaseFlowView
    {
        /// <summary>
        /// Read from remote variables in Initialize; BonusReward adds bonusReward to it after the
        /// ad.
        /// </summary>
        private int reward;
        private int bonusReward;

        [Header("Panel Game")]
        public RectTransform panelGame;
        public TextMeshProUGUI levelText;
        public RectTransform panelTimer;
        public TextMeshProUGUI panelTimerText;
        public TextMeshProUGUI buttonHintPriceText;

        [Header("Panel Result")]
        public RectTransform panelResult;
        public TextMeshProUGUI rewardText;
        public RectTransform panelReward;
        public TextMeshProUGUI bonusRewardText;
        public RectTransform buttonWatchVideo;
        public RectTransform buttonSkip;
        public RectTransform buttonNextLevel;
        public RectTransform[] resultAnimatedTransforms;

        [Header("Tutorial")]
        public RectTransform tutorial;
        public AudioClip soundPop;

        /// <summary>
        /// Set once a hint has been bought; it blocks further hints and chooses which result
        /// buttons appear.
        /// </summary>
        private bool isHintShown = false;

        public override void Initialize()
        {
            levelText.text = GameController.Instance.CurrentLevel + "/" + AppController.Instance.GetLevelCount("dont_drop");

            // The tutorial shows only on level 1 while the challenge is not yet completed.
            tutorial.gameObject.SetActive(GameController.Instance.CurrentLevel == 1 && !AppController.Instance.IsChallengeCompleted("dont_drop"));

            buttonHintPriceText.text = RemoteVars.Get<int>("game", "dont_drop_hint").ToString();

            panelResult.gameObject.SetActive(false);
            
            reward = RemoteVars.Get<int>("game", "dont_drop_reward");
            bonusReward = RemoteVars.Get<int>("game", "dont_drop_reward_video");

            rewardText.text = reward.ToString();
            bonusRewardText.text = "+" + bonusReward + " COINS?";

            // Zero scale so ResultCoroutine can pop each part in later.
            for (int i = 0; i < resultAnimatedTransforms.Length; i++)
            {
                resultAnimatedTransforms[i].transform.localScale = Vector3.zero;
            }

            buttonSkip.gameObject.SetActive(false);
        }

        public void UpdateTimer(float time)
        {
            if (!panelTimer.gameObject.activeSelf) panelTimer.gameObject.SetActive(true);

            // Rounds up, so 2.1 seconds shows "3".
            panelTimerText.text = Mathf.CeilToInt(time).ToString();
        }

        public void HideTimer()
        {
            panelTimer.gameObject.SetActive(false);
        }

        public void HideTutorial()
        {
            tutorial.gameObject.SetActive(false);
        }
        
        public void PlayPopSound()
        {
            AudioManager.Instance.Play(soundPop);
        }

        public void MarkHintShown()
        {
            isHintShown = true;
        }

        public override void OnCompleted()
        {
            // A completed level no longer reopens the hint on retry.
            DontDropFlow.showHintOnRetry = false;

            StartCoroutine(ResultCoroutine());
        }

        private IEnumerator ResultCoroutine()
        {
            // Input stays off through the one-second pause and the fade, and the fade callback
            // turns it back on.
            AlbezaController.Instance.DisableInput();

            yield return Wait.For(1f);

            buttonNextLevel.gameObject.SetActive(false);

            if (!isHintShown)
            {
                bonusRewardText.gameObject.SetActive(false);
                buttonWatchVideo.gameObject.SetActive(false);
                buttonSkip.gameObject.SetActive(false);
                buttonNextLevel.gameObject.SetActive(true);
            }

            // PanelFade.Show reports back through a callback, so the coroutine polls this flag
            // before animating.
            bool done = false;
            PanelFade.Show(delegate
            {
                AlbezaController.Instance.EnableInput();
                PanelFade.Hide();

                Pipe.ClearWaters();
                LevelController.Instance.gameObject.SetActive(false);
                panelGame.gameObject.SetActive(false);
                panelResult.gameObject.SetActive(true);

                done = true;
            });

            while (!done)
            {
                yield return null;
            }

            for (int i = 0; i < resultAnimatedTransforms.Length; i++)
            {
                // Each part grows over 0.3 s, starting 0.1 s after the one before.
                resultAnimatedTransforms[i].transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

                yield return Wait.For(0.1f);
            }

            // The skip button appears only when the video offer is visible, 1.5 s later, so the
            // offer is seen first.
            if (buttonWatchVideo.gameObject.activeSelf)
            {
                yield return Wait.For(1.5f);

                buttonSkip.gameObject.SetActive(true);
                buttonSkip.transform.localScale = Vector3.zero;
                buttonSkip.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
            }
        }

        public void ShowHint()
        {
            // One hint per level run.
            if (isHintShown)
            {
                MNPopup popup = new MNPopup("Hint", "No more hints available.");
                popup.AddAction("Ok", delegate { });
                popup.Show();
                return;
            }

            int hintCost = RemoteVars.Get<int>("game", "dont_drop_hint");
            if (AppController.Instance.Coins >= hintCost)
            {
                // Coins are taken only when Hint succeeds, but a failed hint still marks the hint
                // as used.
                if ((LevelController.Instance.Flow as DontDropFlow).Hint())
                {
                    AppController.Instance.AddCoins(-hintCost, "dont_drop_hint");
                }
                else
                {
                    MNPopup popup = new MNPopup("Hint", "No more hints available.");
                    popup.AddAction("Ok", delegate { });
                    popup.Show();
                }

                isHintShown = true;
                DontDropFlow.showHintOnRetry = true;
            }
            else
            {
                // Without enough coins, the shop opens instead.
                AppController.Instance.OpenShop();
            }
        }

        public void BonusReward()
        {
            AppController.Instance.ShowRewardedAd(delegate
            {
                reward += bonusReward;
                rewardText.text = reward.ToString();

                NextLevel();
            }, "dont_drop_bonus_reward");
        }

        public void NextLevel()
        {
            StartCoroutine(NextLevelCoroutine());
        }

        /// <summary>
        /// Coins are granted and progress is saved before the 1.5 s wait. If the current level is
        /// past the level count, the Challenges scene loads; otherwise the Game scene reloads on
        /// the next level.
        /// </summary>
        public IEnumerator NextLevelCoroutine()
        {
            AlbezaController.Instance.DisableInput();

            AppController.Instance.AddCoins(reward, "challenge_flippy_glass");
            CurrencyEffectController.Instance.SpawnCoins(reward, panelReward.transform.position, PanelCoins.Instance);

            AlbezaController.Instance.SaveProgress();

            yield return Wait.For(1.5f);

            if (AppController.Instance.GetLevelCurrent("dont_drop") > AppController.Instance.GetLevelCount("dont_drop"))
            {
                PanelFade.Show(delegate
                {
                    AlbezaController.Instance.EnableInput();

                    Pipe.ClearWaters();
                    SceneManager.UnloadSceneAsync("Game");

                    SceneManager.LoadScene("Challenges", LoadSceneMode.Additive);
                });
            }
            else
            {
                GameController.SetGameInfo("dont_drop", AppController.Instance.GetLevelCurrent("dont_drop"));

                AlbezaController.Instance.DisableInput();
                PanelFade.Show(delegate
                {
                    AlbezaController.Instance.EnableInput();

                    Pipe.ClearWaters();
                    SceneManager.UnloadSceneAsync("Game");

                    SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                });
            }
        }

        public override void Home()
        {
            // Leaving clears the flag, so a later run does not start with the hint.
            DontDropFlow.showHintOnRetry = false;

            base.Home();
        }
    }
}
