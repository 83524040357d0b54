/*
 * Level-wide settings stored as JSON: an ink amount plus a list of hints, each with a position, a
 * rotation and a path of points.
 */
using UnityEngine;

namespace Water.Items {
	public class Metadata : Item {
		[System.Serializable]
		public struct Hint {
			public Vector3 position;
			public float rotation;
			public Vector2[] points;
		}

		[System.Serializable]
		public struct Data {
			public float ink;
			public Hint[] hints;
		}

		public Data data;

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
