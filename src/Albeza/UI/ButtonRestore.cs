/*
 * A restore-purchases button that turns itself off on enable unless forceEnabled is set; a click
 * asks IAPManager to restore, shows a popup for the result and fires the matching event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Albeza.UI
{
	public class ButtonRestore : MonoBehaviour
	{
		public bool forceEnabled;
		public UnityEvent onRestoreSuccess = new UnityEvent();
		public UnityEvent onRestoreFailed = new UnityEvent();

		private void OnEnable()
		{
			// Without forceEnabled the object turns itself off on every enable, so it can be
			// clicked only with forceEnabled set.
			if (!forceEnabled)
				gameObject.SetActive(false);
		}

		public void OnClick()
		{
			Five.IAPManager.Instance.Restore(success =>
			{
				if (success)
				{
					var successPopup = new MNPopup("Restore", "Transactions restored successfully!");
					successPopup.AddAction("Ok", () => {});
					successPopup.Show();
					onRestoreSuccess.Invoke();
				}
				else
				{
					var failPopup = new MNPopup("Restore", "Failed to restore transactions");
					failPopup.AddAction("Ok", () => {});
					failPopup.Show();
					onRestoreFailed.Invoke();
				}
			});
		}
	}
}
