using DG.Tweening;
using Five;
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
	/// <summary>
	/// Flies coin and hint icons from a screen position to a currency panel. As each icon lands the
	/// panel's pending amount falls by the icon's share, so the shown number catches up.
	/// </summary>
	public class CurrencyEffectController : Singleton<CurrencyEffectController>
	{
		const int MaxIcons = 10;

		public Sprite coinSprite;
		public Sprite hintSprite;
		public AudioClip soundCoin;
		public AudioClip soundHint;

		public void SpawnCoins(int amount, Vector3 screenPosition, PanelCoins target)
		{
			Spawn(amount, screenPosition, target, coinSprite, soundCoin);
		}

		public void SpawnHints(int amount, Vector3 screenPosition, PanelHints target)
		{
			Spawn(amount, screenPosition, target, hintSprite, soundHint);
		}

		void Spawn(int amount, Vector3 screenPosition, PanelCurrency target, Sprite sprite, AudioClip sound)
		{
			if (target == null || amount <= 0)
			{
				return;
			}

			int count = Mathf.Min(amount, MaxIcons);
			Vector3 destination = (target.image != null ? target.image.transform : target.transform).position;

			for (int i = 0; i < count; i++)
			{
				// The first icons carry the remainder, so the shares add up to the amount.
				long share = amount / count + (i < amount % count ? 1 : 0);

				var icon = new GameObject("CurrencyIcon", typeof(RectTransform), typeof(Image));
				icon.GetComponent<Image>().sprite = sprite;
				icon.transform.SetParent(target.transform.parent, false);
				icon.transform.position = screenPosition + new Vector3(Random.Range(-60f, 60f), Random.Range(-60f, 60f));
				icon.transform.DOMove(destination, 0.5f + 0.05f * i).SetEase(Ease.InQuad).OnComplete(() =>
				{
					if (target != null)
					{
						target.valueToBeAdded = System.Math.Max(0, target.valueToBeAdded - share);
					}

					AudioManager.Instance.Play(sound);
					Destroy(icon);
				});
			}
		}
	}
}
