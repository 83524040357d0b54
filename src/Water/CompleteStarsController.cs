/*
 * Runs the star result popup. Start fades the canvas in, then pops the stars, title and buttons in
 * one after another. The popup closes through Back, which passes whether a rewarded video was
 * watched to the callback given by SetCallback and then unloads its scene.
 */
using System;
using DG.Tweening;
using Five;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Water
{
    public class CompleteStarsController : SceneSingleton<CompleteStarsController>
    {
        private Action<bool> callback;
        /// <summary>
        /// Stays false unless a rewarded ad completes through WatchVideo.
        /// </summary>
        private bool watched;

        public CanvasGroup canvasGroup;

        public RectTransform star1;
        public RectTransform star2;
        public RectTransform star3;
        public TextMeshProUGUI titleText;
        public Button buttonWatchVideo;
        public Button buttonSkip;

        public void SetCallback(Action<bool> callback)
        {
            this.callback = callback;
        }

        System.Collections.IEnumerator Start()
        {
            star1.transform.localScale = Vector3.zero;
            star2.transform.localScale = Vector3.zero;
            star3.transform.localScale = Vector3.zero;
            titleText.transform.localScale = Vector3.zero;
            buttonWatchVideo.transform.localScale = Vector3.zero;
            buttonSkip.transform.localScale = Vector3.zero;
            canvasGroup.alpha = 0;

            canvasGroup.DOFade(1, 0.2f);

            // Waits until the fade is 90% done before the pop-ins begin; each element scales over
            // 0.33 s with an overshooting OutBack ease, started 0.05-0.1 s apart so they overlap.
            while (canvasGroup.alpha < 0.9f)
            {
                yield return null;
            }

            star1.transform.DOScale(1, 0.33f).SetEase(Ease.OutBack);
            yield return Wait.For(0.05f);

            star2.transform.DOScale(1, 0.33f).SetEase(Ease.OutBack);
            yield return Wait.For(0.05f);
            
            star3.transform.DOScale(1, 0.33f).SetEase(Ease.OutBack);
            yield return Wait.For(0.1f);
            
            titleText.transform.DOScale(1, 0.33f).SetEase(Ease.OutBack);
            yield return Wait.For(0.1f);

            buttonWatchVideo.transform.DOScale(1, 0.33f).SetEase(Ease.OutBack);
            yield return Wait.For(0.1f);
            
            buttonSkip.transform.DOScale(1, 0.33f).SetEase(Ease.OutBack);
        }

        public void Back()
        {
            // With no callback set the popup still closes, but the result is dropped.
            if (callback != null) {
                callback(watched);
            }

            SceneManager.UnloadSceneAsync("CompleteStars");
        }

        public void WatchVideo()
        {
            // The ad completion runs Back, so the callback receives true; if the ad never
            // completes, the popup stays open.
            AppController.Instance.ShowRewardedAd(delegate() {
                watched = true;
                Back();
            }, "not_enough_coins");
        }
    }
}
