using System.Collections.Generic;
using Five;
using UnityEngine;
using UnityEngine.Events;
using Water.Items;

namespace Water
{
	/// <summary>
	/// The player's drawing: a held press draws a stroke that spends the level's ink, and on
	/// release the stroke becomes a falling Line. Also shows the level's hints and tutorial guide.
	/// </summary>
	public class DrawController : SceneSingleton<DrawController>
	{
		public enum DrawMode
		{
			Disabled,
			InvalidOnly,
			Draw
		}

		/// <summary>
		/// Distance between two points of a stroke, in world units.
		/// </summary>
		const float PointStep = 0.15f;
		const float ColliderRadius = 0.1f;

		public Line linePrefab;
		public Hint hintPrefab;
		public UnityEvent onDrawEnded = new UnityEvent();

		DrawMode drawMode = DrawMode.Draw;
		float inkUsed;
		bool isHintShown;
		bool isTutorial;
		bool isDrawing;
		/// <summary>
		/// Set once the stroke meets a blocked point or the ink runs out; it grows no more until
		/// release.
		/// </summary>
		bool isStopped;
		Hint tutorial;
		List<Vector2> points = new List<Vector2>();
		List<Line> lines = new List<Line>();
		List<Hint> hints = new List<Hint>();

		public float InkUsed { get { return inkUsed; } }
		public bool IsHintShown { get { return isHintShown; } }
		public bool IsTutorial { get { return isTutorial; } }

		Metadata Metadata { get { return LevelController.Instance.Metadata; } }

		void Update()
		{
			if (LevelController.Instance.IsFinished)
			{
				isDrawing = false;
				return;
			}

			Vector2 point = Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2();

			if (Input.GetMouseButtonDown(0))
			{
				BeginStroke(point);
			}
			else if (isDrawing && Input.GetMouseButton(0))
			{
				Extend(point, false);
			}

			if (isDrawing && Input.GetMouseButtonUp(0))
			{
				Extend(point, true);
				EndStroke();
			}
		}

		public void SetDrawMode(DrawMode drawMode)
		{
			this.drawMode = drawMode;
		}

		public void ShowTutorial()
		{
			isTutorial = true;

			if (Metadata != null && Metadata.data.hints != null && Metadata.data.hints.Length > 0)
			{
				tutorial = SpawnHint(Metadata.data.hints[0]);
			}
		}

		/// <summary>
		/// Shows every hint of the level once; a second call while they are shown adds nothing.
		/// </summary>
		public void Hint()
		{
			isHintShown = true;

			if (hints.Count > 0 || Metadata == null || Metadata.data.hints == null)
			{
				return;
			}

			for (int i = 0; i < Metadata.data.hints.Length; i++)
			{
				hints.Add(SpawnHint(Metadata.data.hints[i]));
			}
		}

		public void ClearHints()
		{
			for (int i = 0; i < hints.Count; i++)
			{
				if (hints[i] != null)
				{
					Destroy(hints[i].gameObject);
				}
			}

			hints.Clear();
		}

		public void ClearLines()
		{
			for (int i = 0; i < lines.Count; i++)
			{
				if (lines[i] != null)
				{
					Destroy(lines[i].gameObject);
				}
			}

			lines.Clear();
		}

		/// <summary>
		/// With isFixed the lines stop where they are; without it they fall again.
		/// </summary>
		public void UpdateDrawings(bool isFixed)
		{
			for (int i = 0; i < lines.Count; i++)
			{
				if (lines[i] == null)
				{
					continue;
				}

				lines[i].rb.isKinematic = isFixed;

				if (isFixed)
				{
					lines[i].rb.velocity = Vector2.zero;
					lines[i].rb.angularVelocity = 0f;
				}
			}
		}

		Hint SpawnHint(Metadata.Hint data)
		{
			Hint hint = Instantiate(hintPrefab, transform);
			hint.transform.position = data.position;
			hint.transform.rotation = Quaternion.AngleAxis(data.rotation, Vector3.forward);
			hint.SetData(data.points);
			return hint;
		}

		/// <summary>
		/// Points inside a solid collider cannot be drawn; water drops and triggers do not block.
		/// </summary>
		bool IsBlocked(Vector2 point)
		{
			RaycastHit2D hit = Physics2D.Raycast(point, Vector2.zero);
			return hit.collider != null && !hit.collider.isTrigger && !hit.collider.CompareTag("Drop");
		}

		void BeginStroke(Vector2 point)
		{
			if (drawMode != DrawMode.Draw || IsBlocked(point))
			{
				return;
			}

			if (isTutorial)
			{
				isTutorial = false;

				if (tutorial != null)
				{
					Destroy(tutorial.gameObject);
				}
			}

			points.Clear();
			points.Add(point);
			isDrawing = true;
			isStopped = false;
		}

		/// <summary>
		/// Adds points a step apart towards target while ink lasts. The final call also adds the
		/// last partial step, so the stroke ends where it was released.
		/// </summary>
		void Extend(Vector2 target, bool isFinal)
		{
			float ink = Metadata != null ? Metadata.data.ink : float.MaxValue;

			while (!isStopped)
			{
				Vector2 last = points[points.Count - 1];
				float distance = (target - last).magnitude;

				if (distance < (isFinal ? 0.01f : PointStep))
				{
					return;
				}

				float step = Mathf.Min(Mathf.Min(distance, PointStep), ink - inkUsed);
				Vector2 next = last + (target - last) * (step / distance);

				if (step <= 0f || IsBlocked(next))
				{
					isStopped = true;
					return;
				}

				points.Add(next);
				inkUsed += step;
			}
		}

		/// <summary>
		/// Turns the stroke into a Line centred on its points, with a circle collider at each
		/// point and a body as heavy as it is long. The first line starts the simulation.
		/// </summary>
		void EndStroke()
		{
			isDrawing = false;

			if (points.Count < 2)
			{
				return;
			}

			Vector2 center = Vector2.zero;
			for (int i = 0; i < points.Count; i++)
			{
				center += points[i];
			}
			center /= points.Count;

			Line line = Instantiate(linePrefab, transform);
			line.transform.position = center;

			var positions = new Vector3[points.Count];
			float length = 0f;
			for (int i = 0; i < points.Count; i++)
			{
				positions[i] = points[i] - center;

				var circle = line.gameObject.AddComponent<CircleCollider2D>();
				circle.offset = points[i] - center;
				circle.radius = ColliderRadius;

				if (i > 0)
				{
					length += (points[i] - points[i - 1]).magnitude;
				}
			}

			line.lineRenderer.positionCount = positions.Length;
			line.lineRenderer.SetPositions(positions);
			line.rb.isKinematic = false;
			line.rb.mass = length;
			lines.Add(line);

			LevelController.Instance.StartSimulation();
			onDrawEnded.Invoke();
		}
	}
}
