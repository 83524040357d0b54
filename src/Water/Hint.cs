using Five;
using UnityEngine;

namespace Water {
	public class Hint : MonoBehaviour {
		public LineRenderer lineRenderer;
		public BoxCollider2D boxCollider;

		/// <summary>
		/// Draws the hint path and fits a click box around it.
		/// </summary>
		public void SetData (Vector2[] points) {
			// The bounds start at the first point, so the box holds the points alone.
			var bounds = new Bounds();
			var vectors = new Vector3[points.Length];
			for (var i = 0; i < vectors.Length; i++) {
				vectors[i] = points[i].ToVector3();
				if (i == 0) bounds.center = vectors[i];
				bounds.Encapsulate(vectors[i]);
			}

			lineRenderer.positionCount = vectors.Length;
			lineRenderer.SetPositions(vectors);

			boxCollider.offset = bounds.center;
			// Adds 0.1 padding and keeps each side at least 0.1, so a straight line still gets a
			// box that can be clicked.
			boxCollider.size = new Vector2(Mathf.Max(0.1f, bounds.size.x + 0.1f), Mathf.Max(0.1f, bounds.size.y + 0.1f));
		}
	}
}
