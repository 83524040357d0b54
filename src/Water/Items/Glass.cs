/*
 * A goal glass that watches for water. Each frame, unless it is already smiling or set to smile
 * manually, it checks every child trigger circle for overlap with the water layer. It turns
 * excited on any hit and smiles once every trigger is covered. Smiling swaps the face, restarts
 * the particle, plays a sound and triggers a taptic pulse, and it stays on until ResetState.
 * Volume reports the fraction of triggers that were filled.
 */
using System.Collections.Generic;
using Five;
using UnityEngine;

namespace Water.Items {
	public class Glass : Item {
		[System.Serializable]
		public struct Data
		{
			public bool manualSmile;
		}

		/// <summary>
		/// Rebuilt on each Update from the triggers that currently touch water. Only its count is
		/// read.
		/// </summary>
		Dictionary<CircleCollider2D, bool> statusDict;
		Collider2D[] colliders;
		bool isSmiling;

		public Rigidbody2D rb;
		public CircleCollider2D[] triggers;
		public LayerMask waterLayerMask;
		public GameObject particle;
		
		[Header("Faces")]
		public SpriteRenderer face;
		public Sprite faceSad;
		public Sprite faceExcited;
		public Sprite faceHappy;

		[Header("Sounds")]
		public AudioClip soundSmile;

		public Data data;
		public bool IsSmiling { get { return isSmiling; } }
		public bool IsExcited { get { return face.sprite == faceExcited; } }
		/// <summary>
		/// Example: 3 of 4 triggers filled gives 0.75, and the value is capped at 1.
		/// </summary>
		public float Volume { get { return Mathf.Min(1f, (float)statusDict.Count / triggers.Length); } }

		void Reset () {
			triggers = GetComponentsInChildren<CircleCollider2D>();
		}

		void Start () {
			statusDict = new Dictionary<CircleCollider2D, bool>(triggers.Length);
			// A reused result buffer for OverlapCollider. Only whether the hit count is above zero
			// matters, so overlaps beyond 10 do not change the outcome.
			colliders = new Collider2D[10];

			ResetState();
		}

		void Update () {
			if (isSmiling) {
				return;
			}

			if (data.manualSmile) {
				return;
			}

			statusDict.Clear();
			var filter = new ContactFilter2D() {layerMask = waterLayerMask, useLayerMask = true};
			for (var i = 0; i < triggers.Length; i++) {
				var hitCount = triggers[i].OverlapCollider(filter, colliders);
				if (hitCount > 0) {
					statusDict[triggers[i]] = true;
					face.sprite = faceExcited;
				}
			}

			if (statusDict.Count >= triggers.Length) {
				ForceSmile();
			}
		}

		public void ResetState () {
			face.sprite = faceSad;
			particle.gameObject.SetActive(false);
			isSmiling = false;
		}

		public void ForceExcited () {
			face.sprite = faceExcited;
			particle.gameObject.SetActive(false);
		}

		public void ForceSmile () {
			face.sprite = faceHappy;
			SpawnParticles();
			isSmiling = true;
			AudioManager.Instance.Play(soundSmile);
			Albeza.AlbezaController.Instance.TriggerTaptic(2f);
		}

		public void FillWithWater () {
			for (var i = 0; i < triggers.Length; i++) {
				var go = Spawner.Instance.Spawn("drop");
				go.transform.parent = Pipe.WaterContainer;
				go.transform.position = triggers[i].transform.position;
			}
		}

		public void SpawnParticles () {
			// Turning the object off first restarts it even when it is already active.
			particle.gameObject.SetActive(false);
			particle.gameObject.SetActive(true);
		}

		public override void Deserialize(string data)
		{
			if (!string.IsNullOrEmpty(data))
			{
				this.data = JsonUtility.FromJson<Data>(data);
			}
		}

		public override string Serialize()
		{
			return JsonUtility.ToJson(data);
		}
	}
}
