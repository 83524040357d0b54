/*
 * The settings scene, loaded additively. On start it fades the overlay out, shows the current
 * sound state, and shows the privacy button only when IsGDPRApplicable is true. Back fades the
 * overlay in, then starts it fading out and unloads "Settings" behind it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using Five;
using Albeza;
using UnityEngine.SceneManagement;

namespace Water
{
    public class SettingsController : MonoBehaviour
    {
        public TextMeshProUGUI soundText;
        public Button buttonPrivacy;

        void Start()
        {
            PanelFade.Hide(null);
            UpdateSoundUI();
            buttonPrivacy.gameObject.SetActive(AlbezaController.Instance.IsGDPRApplicable == true);
        }

        public void Back()
        {
            PanelFade.Show(() =>
            {
                // Hide starts before the unload, so the overlay fades out to reveal the scene
                // underneath.
                PanelFade.Hide();
                SceneManager.UnloadSceneAsync("Settings");
            });
        }

        void UpdateSoundUI()
        {
            soundText.text = "SOUND : " + (AlbezaController.Instance.IsMuted ? "OFF" : "ON");
        }

        public void ToggleSound()
        {
            AlbezaController.Instance.ToggleMute();
            // The text is refreshed after the toggle, so it reads the new mute state.
            UpdateSoundUI();
        }

        public void ShowGDPR()
        {
            StartCoroutine(ShowGDPRCoroutine());
        }

        IEnumerator ShowGDPRCoroutine()
        {
            // An additive LoadScene finishes on a later frame, so the loop waits until the GDPR
            // controller exists before calling ShowSettings.
            SceneManager.LoadScene("GDPR", LoadSceneMode.Additive);

            while (GDPRController.Instance == null)
            {
                yield return null;
            }

            GDPRController.Instance.ShowSettings();
        }

        public void RateUs()
        {
            AppController.Instance.ShowRateUs(null);
        }
    }
}
