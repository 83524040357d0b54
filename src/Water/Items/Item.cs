/*
 * A base class for level items. Subclasses override Serialize and Deserialize for their own data.
 * Transform state is kept as one space-separated string of x, y, z rotation in degrees, x scale
 * and y scale. OnValidate forwards inspector changes to OnDataUpdatedInEditor.
 */
using UnityEngine;

namespace Water.Items {
	public class Item : MonoBehaviour {
		protected virtual void OnValidate () {
			OnDataUpdatedInEditor();
		}
		
		public virtual void OnDataUpdatedInEditor () { }
		public virtual void Deserialize (string data) { }
		
		public void DeserializeTransform (string data)
		{
			var array = data.Split(' ');
			transform.position = new Vector2(float.Parse(array[0]), float.Parse(array[1]));
			transform.rotation = Quaternion.AngleAxis(float.Parse(array[2]), Vector3.forward);
			transform.localScale = new Vector3(float.Parse(array[3]), float.Parse(array[4]), 1f);
		}
		public virtual string Serialize () { return string.Empty; }

		public string SerializeTransform () {
			return transform.position.x + " " + transform.position.y + " " + transform.rotation.eulerAngles.z + " " + transform.localScale.x + " " + transform.localScale.y;
		}
	}
}
