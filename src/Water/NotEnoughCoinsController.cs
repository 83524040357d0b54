/*
 * A popup scene for when the player is short of coins. On start it fades its canvas group in, then
 * grows the title and the two buttons in one after another. Watching a rewarded ad runs the
 * callback set through SetCallback and unloads the "NotEnoughCoins" scene. The shop button opens
 * the shop but leaves this popup loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using DG.Tweening;
using Five;
using UnityEngine.SceneManagement;

namespace Water
{
    public class NotEnoughCoinsController : SceneSingleton<NotEnoughCoinsController>
    {
        private System.Action callback;

        public CanvasGroup canvasGroup;
        public TextMeshProUGUI titleText;
        public Button buttonWatchVideo;
        public Button buttonShop;

        public void SetCallback(System.Action callback)
        {
            this.callback = callback;
        }

        private IEnumerator Start()
        {
            // Everything starts at zero scale so the staggered OutBack tweens below can grow each
            // element in from nothing.
            titleText.transform.localScale = Vector3.zero;
            buttonWatchVideo.transform.localScale = Vector3.zero;
            buttonShop.transform.localScale = Vector3.zero;

            canvasGroup.alpha = 0f;
            canvasGroup.DOFade(1f, 0.2f);
            // Waits only until the 0.2 s fade is 90% done, so the title starts growing while the
            // fade is still finishing.
            while (canvasGroup.alpha < 0.9f)
            {
                yield return null;
            }

            titleText.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);
            yield return Wait.For(0.1f);
            buttonWatchVideo.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);
            yield return Wait.For(0.1f);
            buttonShop.transform.DOScale(1f, 0.33f).SetEase(Ease.OutBack);
        }

        public void Back()
        {
            SceneManager.UnloadSceneAsync("NotEnoughCoins");
        }

        public void WatchVideo()
        {
            // The callback field is read when this lambda runs, not when WatchVideo is called, so
            // a SetCallback made in between still takes effect.
            AppController.Instance.ShowRewardedAd(() =>
            {
                if (callback != null)
                {
                    callback();
                }

                Back();
            }, "not_enough_coins");
        }

        public void GotoShop()
        {
            AppController.Instance.OpenShop();
        }
    }
}
