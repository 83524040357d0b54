/*
 * A remove-ads button that hides itself once AlbezaController reports the purchase, checking on
 * enable and whenever UpdateUI is raised; a successful purchase fires onPurchased, then UpdateUI.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Albeza.UI
{
	public class ButtonRemoveAds : MonoBehaviour
	{
		public static System.Action onUpdate;

		public UnityEvent onPurchased = new UnityEvent();

		public static void UpdateUI()
		{
			if (onUpdate != null)
				onUpdate();
		}

		private void OnEnable()
		{
			// If the controller is not ready yet, the button stays visible and subscribes, so a
			// later UpdateUI can still hide it.
			if (AlbezaController.IsReady && AlbezaController.Instance.HasRemoveAds)
			{
				gameObject.SetActive(false);
				return;
			}

			onUpdate += OnUpdate;
		}

		private void OnDisable()
		{
			onUpdate -= OnUpdate;
		}

		private void OnUpdate()
		{
			if (AlbezaController.Instance.HasRemoveAds)
				gameObject.SetActive(false);
		}

		public void OnClick()
		{
			AlbezaController.Instance.PurchaseRemoveAds(result =>
			{
				if (result == Five.IAPManager.PurchaseResult.Success)
				{
					onPurchased.Invoke();
					UpdateUI();
				}
			});
		}
	}
}
