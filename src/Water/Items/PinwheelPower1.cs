/*
 * Feeds PowerGenerator with the pinwheel's turning, adding the absolute angle the rigidbody
 * rotated since the last frame.
 */
using Five;
using UnityEngine;

namespace Water.Items {
	public class PinwheelPower1 : PowerGenerator {
		public Rigidbody2D rb;

		float lastRotation;

		void Start () {
			lastRotation = rb.rotation;
		}

		void Update () {
			if (rb.rotation != lastRotation) {
				// DeltaAngle takes the shorter way around, so a move from 350 to 10 adds 20.
				var distance = Mathf.Abs(Mathf.DeltaAngle(lastRotation, rb.rotation));
				AddPower(distance);
				lastRotation = rb.rotation;
			}
		}
	}
}
