/*
 * Drives the challenges menu: Start hides the fade and shows each challenge's progress from
 * AppController, and each play button prepares its level class, then swaps this additive scene for
 * the Game scene.
 */
using Five;
using Albeza;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Water
{
    public class ChallengesController : MonoBehaviour
    {
        public TextMeshProUGUI dontDropText;
        public Image dontDropCompleted;
        public TextMeshProUGUI flipText;
        public TextMeshProUGUI turnOnText;

        private void Start()
        {
            PanelFade.Hide();

            // Shows finished levels over total: a current level of 4 out of 20 reads "3/20".
            dontDropText.text = (AppController.Instance.GetLevelCurrent("dont_drop") - 1) + "/" + AppController.Instance.GetLevelCount("dont_drop");
            dontDropCompleted.gameObject.SetActive(AppController.Instance.IsChallengeCompleted("dont_drop"));

            flipText.text = AppController.Instance.GetLevelStars("flip", 1).ToString();
            turnOnText.text = (AppController.Instance.GetLevelCurrent("turn_on") - 1) + "/" + AppController.Instance.GetLevelCount("turn_on");
        }

        public void PlayDontDropMe()
        {
            InitLevel("dont_drop");
            LoadGame();
        }

        public void PlayFlippyGlass()
        {
            InitLevel("flip");
            LoadGame();
        }

        public void PlayTurnMeOn()
        {
            InitLevel("turn_on");
            LoadGame();
        }

        private void InitLevel(string levelClass)
        {
            // Wraps back to level 1 once the current level is past the class's level count, so a
            // finished challenge replays from its start.
            if (AppController.Instance.GetLevelCurrent(levelClass) > AppController.Instance.GetLevelCount(levelClass))
            {
                AppController.Instance.ChooseLevel(levelClass, 1);
            }

            GameController.SetGameInfo(levelClass, AppController.Instance.GetLevelCurrent(levelClass));
        }

        public void LoadGame()
        {
            PanelFade.Show(delegate() {
                SceneManager.UnloadSceneAsync("Challenges");
                SceneManager.LoadScene("Game", LoadSceneMode.Additive);
            });
        }

        /// <summary>
        /// Input is blocked during the fade, and MainController.Start is called directly once this
        /// scene starts unloading.
        /// </summary>
        public void Home()
        {
            AlbezaController.Instance.DisableInput();
            PanelFade.Show(delegate() {
                AlbezaController.Instance.EnableInput();
                SceneManager.UnloadSceneAsync("Challenges");
                MainController.Instance.Start();
            });
        }
    }
}
