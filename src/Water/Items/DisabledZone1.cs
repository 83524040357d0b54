/*
 * A rectangular zone item whose size is stored as JSON. Start copies the size to the sprite
 * renderer and the box collider, and only when both are assigned. Reset and editor data changes
 * call Start again, so the zone follows edits at once.
 */
using UnityEngine;

namespace Water.Items {
	public class DisabledZone1 : Item {
		[System.Serializable]
		public struct Data
		{
			public Vector2 size;
		}

		public Data data;

		public SpriteRenderer spriteRenderer;
		public BoxCollider2D boxCollider;

		void Reset () {
			spriteRenderer = GetComponent<SpriteRenderer>();
			boxCollider = GetComponent<BoxCollider2D>();
			Start();
		}

		void Start () {
			if (spriteRenderer == null) {
				return;
			}

			if (boxCollider == null) {
				return;
			}

			spriteRenderer.size = data.size;
			boxCollider.size = data.size;
		}

		public override void OnDataUpdatedInEditor()
		{
			Start();
		}

		public override void Deserialize(string data)
		{
			this.data = JsonUtility.FromJson<Data>(data);
		}

		public override string Serialize()
		{
			return JsonUtility.ToJson(data);
		}
	}
}
