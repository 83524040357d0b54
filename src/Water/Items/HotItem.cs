/*
 * A base for items that react to contact. Every collision raises onContact with the other object.
 * A Drop-tagged object is replaced by a steam effect at the first contact point, and the source's
 * clip plays with random volume and pitch at most once per half second.
 */
using Five;
using UnityEngine;
using UnityEngine.Events;

namespace Water.Items {
	public class HotItem : Item {
		[System.Serializable]
		public class OnContactEvent : UnityEvent<GameObject> { }

		float lastAudioPlayTime;

		public AudioSource audioSource;
		public OnContactEvent onContact = new OnContactEvent();

		protected virtual void OnCollisionEnter2D (Collision2D coll) {
			onContact.Invoke(coll.gameObject);
			
			if (coll.gameObject.CompareTag("Drop")) {
				var go = Spawner.Instance.Spawn("steam");
				go.transform.position = coll.contacts[0].point;
				Spawner.Instance.UnSpawn(coll.gameObject);

				if (Time.time - lastAudioPlayTime >= 0.5f) {
					audioSource.volume = Random.Range(0.6f, 1f);
					audioSource.pitch = Random.Range(0.8f, 1.2f);
					audioSource.PlayOneShot(audioSource.clip);
					lastAudioPlayTime = Time.time;
				}
			}
		}
	}
}
