/*
 * Draws the line on the "Line" sorting layer and destroys it once its body falls below y = -20.
 */
using UnityEngine;

namespace Water
{
	public class Line : MonoBehaviour
	{
		public Rigidbody2D rb;
		public LineRenderer lineRenderer;

		void Start()
		{
			lineRenderer.sortingLayerName = "Line";
		}

		void Update()
		{
			if (rb.position.y < -20f)
			{
				Destroy(gameObject);
			}
		}
	}
}
