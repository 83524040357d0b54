/*
 * A level item whose only saved state is a custom string, stored as JSON. A null or empty input
 * leaves the current data unchanged.
 */
using UnityEngine;

namespace Water.Items {
	public class Ball1 : Item, ICustomData {
		[System.Serializable]
		public struct Data
		{
			public string customData;
		}

		public Data data;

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

		public string GetCustomData()
		{
			return data.customData;
		}
	}
}
