/*
 * Raises onCollided when this body first touches an object that has a HotItem component, and
 * raises onStick on each physics step while that contact lasts.
 */
using UnityEngine;

namespace Water {
	public class FlipGlass : MonoBehaviour {
		public UnityEngine.Events.UnityEvent onCollided = new UnityEngine.Events.UnityEvent();
		public UnityEngine.Events.UnityEvent onStick = new UnityEngine.Events.UnityEvent();

		void OnCollisionEnter2D (Collision2D collision) {
			if (collision.collider != null && collision.collider.GetComponent<Items.HotItem>() != null) {
				onCollided.Invoke();
			}
		}

		void OnCollisionStay2D (Collision2D collision) {
			if (collision.collider != null && collision.collider.GetComponent<Items.HotItem>() != null) {
				onStick.Invoke();
			}
		}
	}
}
