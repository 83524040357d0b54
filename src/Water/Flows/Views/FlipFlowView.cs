/*
 * Score screen for the flip game. The best score is read from the stars stored for ("flip", 1),
 * and both Revive and SkipRevive write the final score into that same slot through CompleteLevel.
 * Revive spends coins and hands the score to FlipFlow.reviveScore before reloading, so the next
 * run continues from it. SkipRevive records the score and reloads without carrying it over.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using Five;
using Albeza;
using Water.Items;

namespace Water.Flows.Views
{
    public class FlipFlowView : BaseFlowView
    {
        public SecureInt currentScore;
        public int bestScore;
        public TextMeshProUGUI scoreText;
        public TextMeshProUGUI bestScoreText;
        public RectTransform tutorial;
        public RectTransform panelRevive;
        public TextMeshProUGUI panelReviveText;

        private void Start()
        {
            bestScore = AppController.Instance.GetLevelStars("flip", 1);
            bestScoreText.text = bestScore.ToString();

            SetScore(currentScore);

            panelReviveText.text = RemoteVars.Get<int>("game", "flip_revive").ToString();

            tutorial.gameObject.SetActive(true);
            panelRevive.gameObject.SetActive(false);
        }

        /// <summary>
        /// Raises the displayed best as soon as the current score passes it; saving happens only
        /// through CompleteLevel.
        /// </summary>
        public void SetScore(SecureInt score)
        {
            scoreText.text = score.ToString();
            
            if (bestScore < score.Value)
            {
                bestScore = score.Value;
                bestScoreText.text = bestScore.ToString();
            }

            currentScore = score;
        }

        public void HideTutorial()
        {
            tutorial.gameObject.SetActive(false);
        }

        public void ShowRevive()
        {
            panelRevive.gameObject.SetActive(true);
        }

        /// <summary>
        /// The cost comes from a remote variable; with too few coins, the shop opens instead.
        /// </summary>
        public void Revive()
        {
            int reviveCost = RemoteVars.Get<int>("game", "flip_revive");
            if (AppController.Instance.Coins >= reviveCost)
            {
                AppController.Instance.AddCoins(-reviveCost, "revive_dont_drop");

                AppController.Instance.CompleteLevel("flip", 1, currentScore.Value, 0f);

                AlbezaController.Instance.SaveProgress();

                AlbezaController.Instance.DisableInput();
                PanelFade.Show(delegate
                {
                    PanelFade.Hide();
                    AlbezaController.Instance.EnableInput();

                    Pipe.ClearWaters();
                    // Set inside the fade callback, just before the reload, for FlipFlow.OnReady
                    // to pick up.
                    Water.Flows.FlipFlow.reviveScore = currentScore;
                    SceneManager.UnloadSceneAsync("Game");
                    GameController.SetGameInfo("flip", 1);
                    SceneManager.LoadScene("Game", LoadSceneMode.Additive);
                });
            }
            else
            {
                AppController.Instance.OpenShop();
            }
        }

        /// <summary>
        /// Leaves reviveScore alone, and OnReady zeroes it after each read, so the reloaded run
        /// starts from 0.
        /// </summary>
        public void SkipRevive()
        {
            AppController.Instance.CompleteLevel("flip", 1, currentScore.Value, 0f);

            AlbezaController.Instance.SaveProgress();

            AlbezaController.Instance.DisableInput();
            PanelFade.Show(delegate
            {
                AlbezaController.Instance.EnableInput();
                Pipe.ClearWaters();

                SceneManager.UnloadSceneAsync("Game");
                GameController.SetGameInfo("flip", 1);
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
            });
        }
    }
}
