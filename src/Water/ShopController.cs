/*
 * The shop scene. On start it fades the overlay out and shows the video reward read from the
 * remote variable ("hint", "price"). A rewarded ad grants that many coins and holds them back from
 * the coin counter display. It then shows a popup whose Ok button spawns the coin effect and saves
 * progress. The bundle button is hidden each frame once HasBoughtBundle1 is true.
 */
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Five;
using UnityEngine.SceneManagement;
using TMPro;

namespace Water
{
    public class ShopController : MonoBehaviour
    {
        public TextMeshProUGUI watchVideoRewardText;
        public Button buttonBundle1;

        void Start()
        {
            PanelFade.Hide(null);
            // The same remote value is used here for the label and later for the coins granted, so
            // the two always match.
            watchVideoRewardText.text = "+" + RemoteVars.Get<int>("hint", "price");
            Update();
        }

        public void Back()
        {
            PanelFade.Show(() =>
            {
                PanelFade.Hide();
                SceneManager.UnloadSceneAsync("Shop");
            });
        }

        public void WatchVideo()
        {
            AppController.Instance.ShowRewardedAd(() =>
            {
                int reward = RemoteVars.Get<int>("hint", "price");
                AppController.Instance.AddCoins(reward, "watch_video");
                // The coins are already added, but the counter subtracts valueToBeAdded, so the
                // number shown stays at the old total for now.
                PanelCoins.Instance.valueToBeAdded = reward;
                MNPopup popup = new MNPopup("Reward", "You received " + reward + " coins!");
                popup.AddAction("Ok", () =>
                {
                    // The coin effect starts from the pointer position at the moment Ok is pressed
                    // and targets the current coin panel.
                    CurrencyEffectController.Instance.SpawnCoins(reward, Input.mousePosition, PanelCoins.Instance);
                });
                popup.Show();

                AlbezaController.Instance.SaveProgress();
            }, "Shop");
        }

        void Update()
        {
            if (buttonBundle1.gameObject.activeSelf && AppController.Instance.HasBoughtBundle1)
            {
                buttonBundle1.gameObject.SetActive(false);
            }
        }
    }
}
