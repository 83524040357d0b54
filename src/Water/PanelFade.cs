/*
 * A singleton full-screen fade overlay. Show activates the object, blocks raycasts, raises alpha
 * by 3 per second, and runs its action once the overlay is fully opaque. Hide snaps alpha to 1,
 * lets raycasts through, lowers alpha, then deactivates the object and runs its action. Each call
 * stops the opposite coroutine. A repeat call of the same kind while one is running is dropped
 * along with its action. isFading is true while either coroutine runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Five;

namespace Water
{
    public class PanelFade : Singleton<PanelFade>
    {
        private Coroutine showCoroutine;
        private Coroutine hideCoroutine;

        [SerializeField]
        private CanvasGroup canvasGroup;

        public CanvasGroup CanvasGroup
        {
            get
            {
                return canvasGroup;
            }
        }

        public bool isFading
        {
            get
            {
                return showCoroutine != null || hideCoroutine != null;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The overlay begins fully transparent.
            canvasGroup.alpha = 0;
        }

        void ShowFade(System.Action action)
        {
            if (hideCoroutine != null)
            {
                StopCoroutine(hideCoroutine);
                hideCoroutine = null;
            }

            canvasGroup.blocksRaycasts = true;

            // Coroutines can't start on an inactive object, so the object is activated first, with
            // alpha reset so the fade begins from 0.
            if (!gameObject.activeSelf)
            {
                canvasGroup.alpha = 0;
                gameObject.SetActive(true);
            }

            // A Show made while a show is already running is ignored, and so is its action.
            if (showCoroutine == null)
            {
                showCoroutine = StartCoroutine(ShowCoroutine(action));
            }
        }

        void HideFade(System.Action action = null)
        {
            // A Hide on an inactive overlay returns without running its action.
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (showCoroutine != null)
            {
                StopCoroutine(showCoroutine);
                showCoroutine = null;
            }

            // A hide always starts from full opacity, even when it interrupts a show that is half
            // done.
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = false;

            if (hideCoroutine == null)
            {
                hideCoroutine = StartCoroutine(HideCoroutine(action));
            }
        }

        IEnumerator ShowCoroutine(System.Action action = null)
        {
            while (canvasGroup.alpha < 1f)
            {
                yield return null;
                // At 60 fps, deltaTime is about 0.0167, so alpha gains about 0.05 per frame and
                // reaches 1 in about 20 frames.
                canvasGroup.alpha += 3f * Time.deltaTime;
            }

            canvasGroup.alpha = 1f;
            // showCoroutine is cleared before the action runs, so the action can call Hide and
            // start a new hide without stopping this show.
            showCoroutine = null;

            if (action != null)
            {
                action();
            }
        }

        IEnumerator HideCoroutine(System.Action action = null)
        {
            while (canvasGroup.alpha > 0f)
            {
                yield return null;
                canvasGroup.alpha -= 3f * Time.deltaTime;
            }

            canvasGroup.alpha = 0;
            // Deactivating the overlay means any later Hide returns early until Show runs again.
            gameObject.SetActive(false);
            hideCoroutine = null;

            if (action != null)
            {
                action();
            }
        }

        public static void Show(System.Action action = null)
        {
            PanelFade.Instance.ShowFade(action);
        }

        public static void Hide(System.Action action = null)
        {
            PanelFade.Instance.HideFade(action);
        }
    }
}
