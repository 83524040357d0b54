/*
 * Runs a prize wheel. Start gives the wheel a random starting angle and hides the follow-up
 * buttons. Spin blocks input and starts a coroutine that spins the wheel and picks the prize from
 * the final angle. The coroutine grants the hints or coins once the spin stops, then reveals Spin
 * Again and Skip. startRotation is shared between Start and the coroutine, so Start must run
 * before any spin. Spin Again goes through a rewarded ad, and Skip unloads the scene.
 */
using DG.Tweening;
using Five;
using UnityEngine;

namespace Water {
	public class GachaController : MonoBehaviour {
		public RectTransform wheel;
		public UnityEngine.UI.Button buttonSpin;
		public UnityEngine.UI.Button buttonSpinAgain;
		public UnityEngine.UI.Button buttonSkip;

		[Header("Sounds")]
		public AudioClip soundSpin;

		/// <summary>
		/// A whole number of degrees in 0 to 359. The wheel is turned by its negative, and the
		/// prize math adds it back.
		/// </summary>
		float startRotation;

		void Start() {
			startRotation = Random.Range(0, 360);
			wheel.rotation = Quaternion.Euler(0, 0, -startRotation);

			buttonSpinAgain.gameObject.SetActive(false);
			buttonSkip.gameObject.SetActive(false);
			buttonSpinAgain.transform.localScale = Vector3.zero;
			buttonSkip.transform.localScale = Vector3.zero;
		}

		public void Spin () {
			Albeza.AlbezaController.Instance.DisableInput();
			StartCoroutine(SpinCoroutine());
		}

		public void SpinAgain () {
			AppController.Instance.ShowRewardedAd(() => {
				AppController.Instance.NewGacha();
			}, "spin_again");
		}

		System.Collections.IEnumerator SpinCoroutine () {
			yield return Wait.For(0.3f);

			// Finishes any tween still running on the button, so the shrink starts from a settled
			// scale.
			buttonSpin.transform.DOComplete();
			buttonSpin.transform.DOScale(0, 0.2f);

			var tickTime = 0f;
			var lastRotation = wheel.transform.eulerAngles.z;

			var rotation = Random.Range(0, 360);
			wheel.DORotate(new Vector3(0, 0, -(Random.Range(8, 10) * 360 + rotation)), Random.Range(5f, 7f), RotateMode.LocalAxisAdd).SetEase(Ease.InOutQuint).OnUpdate(() => {
				var distance = Mathf.Abs(wheel.transform.rotation.eulerAngles.z - lastRotation);
				lastRotation = wheel.transform.rotation.eulerAngles.z;
				tickTime += distance;
				
				if (tickTime >= 50) {
					AudioManager.Instance.Play(soundSpin, Random.Range(0.5f, 1f));
					tickTime = 0;
				}
			});

			var totalPrizes = 7;
			var degreePerPrize = 360f / totalPrizes;

			// Example: startRotation 100 and rotation 200 give 300 % 360 = 300, and 300 / 51.43
			// floors to 5, so prizeIndex = 7 - 5 - 1 = 1, which is 150 coins. The result always
			// falls in 0 to 6.
			var prizeIndex = totalPrizes - Mathf.FloorToInt(((startRotation + rotation) % 360f) / degreePerPrize) - 1;

			var hints = 0;
			var coins = 0;
			switch (prizeIndex) {
				case 0: {
					hints = 1;
					break;
				}
				case 1: {
					coins = 150;
					break;
				}
				case 2: {
					coins = 50;
					break;
				}
				case 3: {
					hints = 3;
					break;
				}
				case 4: {
					coins = 250;
					break;
				}
				case 5: {
					coins = 100;
					break;
				}
				case 6: {
					coins = 25;
					break;
				}
			}

			// The prize is chosen as soon as the spin starts, but it is only granted after the
			// wheel's tween has stopped.
			while (DG.Tweening.DOTween.IsTweening(wheel)) {
				yield return null;
			}
			
			if (hints > 0) {
				AppController.Instance.AddHints(hints, "spin");
				CurrencyEffectController.Instance.SpawnHints(hints, wheel.transform.position, PanelHints.Instance);
			}

			if (coins > 0) {
				AppController.Instance.AddCoins(coins, "spin");
				CurrencyEffectController.Instance.SpawnCoins(coins, wheel.transform.position, PanelCoins.Instance);
			}

			Albeza.AlbezaController.Instance.SaveProgress();
			Albeza.AlbezaController.Instance.EnableInput();

			yield return Wait.For(1.5f);
			buttonSpinAgain.gameObject.SetActive(true);
			buttonSpinAgain.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);

			yield return Wait.For(1f);
			buttonSkip.gameObject.SetActive(true);
			buttonSkip.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
		}

		public void Skip () {
			UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("Gacha");
		}
	}
}
