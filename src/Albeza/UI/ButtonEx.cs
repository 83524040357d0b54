/*
 * A Button that, after normal click handling, plays the shared click sound and passes its
 * transform to AlbezaController's click listeners.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Albeza.UI
{
	public sealed class ButtonEx : Button
	{
		public override void OnPointerClick(PointerEventData eventData)
		{
			base.OnPointerClick(eventData);

			AlbezaController.Instance.PlayClickSound();
			AlbezaController.Instance.onButtonExClicked.Invoke(transform);
		}
	}
}
