/*
 * A resizable board item whose size and custom string are stored as JSON. Start copies the size to
 * both the sprite renderer and the box collider. Reset and editor data changes call Start too, so
 * edits resize the board at once.
 */
using UnityEngine;

namespace Water.Items {
	public class Board : Item, ICustomData {
		[System.Serializable]
		public struct Data
		{
			public Vector2 size;
			public string customData;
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
			// Nothing is resized unless both components are assigned.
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

		public string GetCustomData()
		{
			return data.customData;
		}
	}
}
