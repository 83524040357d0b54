/*
 * Runs the main menu. Start is public and is called again when the player returns from Levels. It
 * hides the fade, opens the decorative pipe with 40 drops, refreshes the buttons, level text and
 * consent panel, and plays music. Menu buttons go through LoadScene, which fades, clears water,
 * hides the menu and loads the target scene additively, so this scene stays loaded underneath.
 * Update hides the cross-promo panel during fades or while another scene is loaded, shows it
 * otherwise, and keeps it hidden once ads are removed. The GDPR coroutines load the GDPR scene and
 * wait for its controller before calling it.
 */
using UnityEngine;
using UnityEngine.UI;
using Five;
using Albeza;
using Water.Items;
using Albeza.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using TMPro;

namespace Water
{
    public class MainController : SceneSingleton<MainController>
    {
        //fields
        [Header("UI")]
        public Canvas backgroundCanvas;
        public Canvas canvas;
		public Transform mainObjects;
        public Pipe pipe;
		public Glass glass;
        public TextMeshProUGUI levelText;
        public Transform buttonChallenge;
        public Transform buttonRateUs;
        public RectTransform panelGDPR;
        public RectTransform panelCrossPromo;

        [Header("Sounds")]
        public AudioClip bgm;

        [HideInInspector]
        public bool isEditMode;

        /// <summary>
        /// Makes sure the ready event is logged only on the first Start, not on later returns to
        /// the menu.
        /// </summary>
        bool firstLaunch = true;

        //events
        public void Start()
        {
            PanelFade.Hide();

            // The menu pipe gets a fixed 40 drops on every Start instead of its data value.
            pipe.waterCount = 40;
            pipe.Open();
			buttonChallenge.gameObject.SetActive(AppController.Instance.IsLevelUnlocked(RemoteVars.Get<int>("ui", "challenge_min_level")));
            buttonRateUs.gameObject.SetActive(!SecurePrefs.GetBool(AppController.RatePrefsKey));
            SetMainUIEnabled(true);

            // The capturer is added only if none exists, so repeated Start calls do not stack
            // components.
            if (ThumbnailCapturer.Instance == null)
            {
                CameraEx.Instance.gameObject.AddComponent<ThumbnailCapturer>();
            }
            
            levelText.text = "LEVEL " + AppController.Instance.CurrentLevel;

            glass.ResetState();
            UpdateGDPRUI();
            AudioManager.Instance.PlayMusic(bgm);

            if (firstLaunch)
            {
                Tracker.Instance.Log("ui.gameplayReady", Tracker.PayloadBasic());
                firstLaunch = false;
            }
        }

        void Update()
        {
            if (AlbezaController.Instance.HasRemoveAds)
            {
                panelCrossPromo.gameObject.SetActive(false);
                return;
            }

            // Together the next two checks form a toggle: hidden while fading or while sceneCount
            // is above 1, shown otherwise.
            if (panelCrossPromo.gameObject.activeSelf && (PanelFade.Instance.isFading || SceneManager.sceneCount > 1))
            {
                panelCrossPromo.gameObject.SetActive(false);
            }

            if (!panelCrossPromo.gameObject.activeSelf && !PanelFade.Instance.isFading && SceneManager.sceneCount == 1)
            {
                panelCrossPromo.gameObject.SetActive(true);
            }
        }

        void OnApplicationPause(bool pause)
        {
            if (!pause && AlbezaController.IsReady)
            {
                Albeza.UI.CrossPromo.Thumbnail.Refresh();
            }
        }

        public void SetMainUIEnabled(bool enabled)
        {
            canvas.gameObject.SetActive(enabled);
			mainObjects.gameObject.SetActive(enabled);
        }

        public void UpdateGDPRUI()
        {
            panelGDPR.gameObject.SetActive(false);

            // The panel appears only when a consent is missing, the GDPR scene is not already open
            // and GDPR applies.
            if (!AlbezaController.Instance.AnalyticsConsent || !AlbezaController.Instance.AdsConsent)
            {
                if (GDPRController.Instance == null && AlbezaController.Instance.IsGDPRApplicable == true)
                {
                    panelGDPR.gameObject.SetActive(true);
                }
            }
        }

        void LoadScene(string name)
        {
            AlbezaController.Instance.DisableInput();
            PanelFade.Show(() =>
            {
                AlbezaController.Instance.EnableInput();
                // Removes the menu pipe's drops before the menu is hidden.
                Pipe.ClearWaters();
                SetMainUIEnabled(false);
                SceneManager.LoadScene(name, LoadSceneMode.Additive);
            });
        }

        public void LoadGame()
        {
            GameController.SetGameInfo("main", AppController.Instance.CurrentLevel);
            LoadScene("Game");
        }

        public void ChooseLevels()
        {
            LoadScene("Levels");
        }

        public void ChooseChallenges()
        {
            LoadScene("Challenges");
        }

        public void GotoShop()
        {
            AppController.Instance.OpenShop();
        }

        public void ShowRateUs()
        {
            AppController.Instance.ShowRateUs((result) =>
            {
                // The button is hidden only when the rating callback reports true.
                if (result == true)
                {
                    buttonRateUs.gameObject.SetActive(false);
                }
            });
        }

        public void ShowSettings()
        {
            AppController.Instance.OpenSettings();
        }

        public void ShowGDPR()
        {
            StartCoroutine(ShowGDPRCoroutine());
        }

        IEnumerator ShowGDPRCoroutine()
        {
            SceneManager.LoadScene("GDPR", LoadSceneMode.Additive);

            // LoadScene finishes on a later frame, so this polls each frame until the GDPR
            // controller exists.
            while (GDPRController.Instance == null)
            {
                yield return null;
            }

            GDPRController.Instance.ShowIntro();
        }

        public void FixGDPRSettings()
        {
            StartCoroutine(FixGDPRSettingsCoroutine());
        }

        IEnumerator FixGDPRSettingsCoroutine()
        {
            SceneManager.LoadScene("GDPR", LoadSceneMode.Additive);

            while (GDPRController.Instance == null)
            {
                yield return null;
            }

            GDPRController.Instance.ShowSettings();
        }
    }
}
