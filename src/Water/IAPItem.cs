/*
 * Shows an in-app product's price and remote value at start, and buys it on click.
 */
using UnityEngine;

namespace Water {
	public class IAPItem : MonoBehaviour {
		public string id;
		public TMPro.TextMeshProUGUI priceText;
		public TMPro.TextMeshProUGUI valueText;

		void Start () {
			priceText.text = Five.IAPManager.Instance.GetProductCompletePrice(id);

			if (valueText != null) {
				// The remote key is the product id with the app identifier and its dot removed.
				valueText.text = Five.RemoteVars.Get<int>("iap", id.Replace(Application.identifier + ".", string.Empty)).ToString();
			}
		}

		public void OnClick () {
			Five.IAPManager.Instance.Purchase(id);
		}
	}
}
