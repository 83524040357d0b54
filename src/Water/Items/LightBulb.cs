/*
 * A bulb item with three face objects. Each Force method shows one face and hides the other two.
 * ForceHappy also turns on the particle object, which none of these methods turns off again.
 */
using Five;
using UnityEngine;

namespace Water.Items {
	public class LightBulb : Item {
		public GameObject faceSad;
		public GameObject faceExcited;
		public GameObject faceHappy;
		public GameObject particle;

		public void ForceSad () {
			faceSad.gameObject.SetActive(true);
			faceExcited.gameObject.SetActive(false);
			faceHappy.gameObject.SetActive(false);
		}

		public void ForceExcited () {
			faceSad.gameObject.SetActive(false);
			faceExcited.gameObject.SetActive(true);
			faceHappy.gameObject.SetActive(false);
		}

		public void ForceHappy () {
			faceSad.gameObject.SetActive(false);
			faceExcited.gameObject.SetActive(false);
			faceHappy.gameObject.SetActive(true);
			particle.gameObject.SetActive(true);
		}
	}
}
