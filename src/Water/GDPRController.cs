/*
 * Runs the GDPR consent scene: four panels, shown one at a time through HideAll, and two toggles
 * for analytics and ads consent. The toggles start from the stored consent. AcceptAll and
 * Understand store consent and save progress, then Back refreshes the main GDPR UI and unloads the
 * scene.
 */
using DG.Tweening;
using Five;
using Albeza;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Water
{
    public class GDPRController : SceneSingleton<GDPRController>
    {
        public RectTransform panelIntro;
        public RectTransform panelSettingsIntro;
        public RectTransform panelSettings;
        public RectTransform panelSad;
        public ToggleSetting toggleAnalytics;
        public ToggleSetting toggleAds;

        private void Start()
        {
            toggleAnalytics.SetState(AlbezaController.Instance.AnalyticsConsent, false);
            toggleAds.SetState(AlbezaController.Instance.AdsConsent, false);
        }

        public void Back()
        {
            MainController.Instance.UpdateGDPRUI();
            SceneManager.UnloadSceneAsync("GDPR");
        }

        public void HideAll()
        {
            panelIntro.gameObject.SetActive(false);
            panelSettingsIntro.gameObject.SetActive(false);
            panelSettings.gameObject.SetActive(false);
            panelSad.gameObject.SetActive(false);
        }

        public void ShowIntro()
        {
            HideAll();
            panelIntro.gameObject.SetActive(true);
            panelIntro.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10).SetEase(Ease.OutBack);
            // Reopening the intro sets both toggles back to on, discarding earlier changes.
            toggleAnalytics.SetState(true, false);
            toggleAds.SetState(true, false);
        }

        public void ShowSettingsIntro()
        {
            HideAll();
            panelSettingsIntro.gameObject.SetActive(true);
            panelSettingsIntro.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10).SetEase(Ease.OutBack);
        }

        public void ShowSettings()
        {
            HideAll();
            panelSettings.gameObject.SetActive(true);
            panelSettings.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10).SetEase(Ease.OutBack);
        }

        public void ShowSad()
        {
            HideAll();
            panelSad.gameObject.SetActive(true);
            panelSad.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f, 10).SetEase(Ease.OutBack);
        }

        public void AcceptAll()
        {
            AlbezaController.Instance.SetConsentEnabled(true, true);
            AlbezaController.Instance.SaveProgress();
            Back();
        }

        public void AcceptNewSettings()
        {
            // Both toggles on counts as full consent. Any refusal shows the sad panel first, where
            // Understand stores the toggles as they were set.
            if(toggleAnalytics.IsOn && toggleAds.IsOn)
            {
                AcceptAll();
                return;
            }

            ShowSad();
        }

        public void Understand()
        {
            AlbezaController.Instance.SetConsentEnabled(toggleAnalytics.IsOn, toggleAds.IsOn);
            AlbezaController.Instance.SaveProgress();
            Back();
        }
    }
}
