// Stand-in for the DOTween library (DG.Tweening): tweens on transforms and canvas groups, advanced each frame by FramePump.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// This stub has only six eases; DOTween itself offers many more.
	/// </summary>
	public enum Ease { Unset, Linear, InQuad, OutQuad, OutBack, InOutQuint }

	/// <summary>
	/// Only two rotate modes exist here; DOTween also has FastBeyond360 and WorldAxisAdd.
	/// </summary>
	public enum RotateMode { Fast, LocalAxisAdd }

	public delegate void TweenCallback();

	public abstract class Tween
	{
		internal float duration;
		internal float elapsed;
		internal int loops = 1;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete;
		internal TweenCallback onUpdate;
		internal bool started;
		internal bool completed;
		internal bool killed;

		internal float Length
		{
			get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
		}

		internal abstract bool Uses(object target);

		internal abstract bool TargetGone { get; }

		internal virtual void Begin()
		{
		}

		/// <summary>Position inside the current loop, from 0 to duration.</summary>
		internal abstract void Render(int loop, float position);

		/// <summary>Puts the tween at a time from its start; runs OnUpdate, and OnComplete when it reaches its end.</summary>
		internal void Goto(float time)
		{
			if (!started)
			{
				started = true;
				Begin();
			}
			bool end = time >= Length;
			int loop = end ? loops - 1 : duration > 0 ? (int)(time / duration) : 0;
			Render(loop, end ? duration : time - loop * duration);
			onUpdate?.Invoke();
			if (end && !completed)
			{
				completed = true;
				onComplete?.Invoke();
			}
		}
	}

	public sealed class Tweener : Tween
	{
		readonly UnityEngine.Object target;
		readonly Action begin;
		readonly Action<float> apply;

		internal Tweener(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
		{
			this.target = target;
			this.duration = duration;
			this.begin = begin;
			this.apply = apply;
		}

		internal override bool Uses(object target)
		{
			return ReferenceEquals(this.target, target);
		}

		internal override bool TargetGone
		{
			get { return target is not null && target == null; }
		}

		internal override void Begin()
		{
			begin();
		}

		internal override void Render(int loop, float position)
		{
			apply(Evaluate(duration > 0 ? position / duration : 1));
		}

		float Evaluate(float t)
		{
			switch (ease)
			{
				case Ease.Linear:
					return t;
				case Ease.InQuad:
					return t * t;
				case Ease.OutBack:
					t -= 1;
					return t * t * (2.70158f * t + 1.70158f) + 1;
				case Ease.InOutQuint:
					return t < 0.5f ? 16 * t * t * t * t * t : 1 - MathF.Pow(2 - 2 * t, 5) / 2;
				default:
					return t * (2 - t);
			}
		}
	}

	public sealed class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
		int currentLoop;

		internal void Add(Tween tween)
		{
			DOTween.running.Remove(tween);
			items.Add(new KeyValuePair<float, Tween>(duration, tween));
			duration += tween.Length;
		}

		internal override bool Uses(object target)
		{
			return items.Exists(item => item.Value.Uses(target));
		}

		internal override bool TargetGone
		{
			get { return items.Exists(item => item.Value.TargetGone); }
		}

		/// <summary>A new loop first finishes the tweens of the last one, then restarts them from where they are.</summary>
		internal override void Render(int loop, float position)
		{
			// Because each child re-captures its start from its current value here, a move that
			// reached its end repeats in place. DOTween's restart loops instead rewind a sequence
			// to its first values.
			if (loop != currentLoop)
			{
				foreach (var item in items)
				{
					if (!item.Value.completed)
					{
						item.Value.Goto(item.Value.Length);
					}
					item.Value.started = item.Value.completed = false;
				}
				currentLoop = loop;
			}
			foreach (var item in items)
			{
				if (!item.Value.completed && item.Key <= position)
				{
					item.Value.Goto(position - item.Key);
				}
			}
		}
	}

	public static class DOTween
	{
		internal static List<Tween> running = new List<Tween>();

		public static Sequence Sequence()
		{
			return Add(new Sequence());
		}

		public static bool IsTweening(object targetOrId)
		{
			return running.Exists(tween => tween.Uses(targetOrId));
		}

		internal static T Add<T>(T tween) where T : Tween
		{
			running.Add(tween);
			FramePump.Ensure();
			return tween;
		}

		internal static void Step(float deltaTime)
		{
			foreach (var tween in running.ToArray())
			{
				if (tween.killed)
				{
					continue;
				}
				if (tween.TargetGone)
				{
					tween.killed = true;
				}
				else
				{
					tween.elapsed += deltaTime;
					tween.Goto(tween.elapsed);
				}
				if (tween.killed || tween.completed)
				{
					tween.killed = true;
					running.Remove(tween);
				}
			}
		}

		/// <summary>Stops the tweens on the target, first sending them to their end when complete is set (endless ones are left running then).</summary>
		internal static int Stop(object target, bool complete)
		{
			int count = 0;
			foreach (var tween in running.ToArray())
			{
				if (tween.killed || !tween.Uses(target) || (complete && tween.loops < 0))
				{
					continue;
				}
				tween.killed = true;
				running.Remove(tween);
				if (complete)
				{
					tween.Goto(tween.Length);
				}
				count++;
			}
			return count;
		}
	}

	public static class ShortcutExtensions
	{
		static Tweener Make(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
		{
			return DOTween.Add(new Tweener(target, duration, begin, apply));
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(Vector3.one * endValue, duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 start = default;
			return Make(target, duration, () => start = target.localScale, p => target.localScale = start + (endValue - start) * p);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 start = default;
			return Make(target, duration, () => start = target.position, p => target.position = start + (endValue - start) * p);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			Quaternion start = default;
			Vector3 from = default;
			Vector3 by = default;
			return Make(target, duration, () =>
			{
				start = target.rotation;
				from = start.eulerAngles;
				by = mode == RotateMode.LocalAxisAdd ? endValue : new Vector3(Turn(from.x, endValue.x), Turn(from.y, endValue.y), Turn(from.z, endValue.z));
			}, p => target.rotation = mode == RotateMode.LocalAxisAdd ? start * Quaternion.Euler(by * p) : Quaternion.Euler(from + by * p));
		}

		/// <summary>Shortest signed turn from one angle to another, in degrees.</summary>
		static float Turn(float from, float to)
		{
			float turn = (to - from) % 360;
			return turn > 180 ? turn - 360 : turn < -180 ? turn + 360 : turn;
		}

		/// <summary>Swing of a punch at eased time p: vibrato half-waves that die out, back to 0 at the end.</summary>
		static float Punch(float p, int vibrato, float elasticity)
		{
			float wave = MathF.Sin(p * MathF.PI * Math.Max(vibrato, 1)) * (1 - p);
			return wave < 0 ? wave * elasticity : wave;
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
		{
			Vector3 start = default;
			return Make(target, duration, () => start = target.localScale, p => target.localScale = start + punch * Punch(p, vibrato, elasticity));
		}

		public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
		{
			Quaternion start = default;
			return Make(target, duration, () => start = target.localRotation, p => target.localRotation = start * Quaternion.Euler(punch * Punch(p, vibrato, elasticity)));
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			float start = 0;
			return Make(target, duration, () => start = target.alpha, p => target.alpha = start + (endValue - start) * p);
		}

		/// <summary>Sends the target's tweens to their end, running OnComplete, and stops them.</summary>
		public static int DOComplete(this Component target)
		{
			return DOTween.Stop(target, true);
		}

		public static int DOKill(this Component target)
		{
			return DOTween.Stop(target, false);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T tween, Ease ease) where T : Tween
		{
			tween.ease = ease;
			return tween;
		}

		/// <summary>-1 loops forever.</summary>
		public static T SetLoops<T>(this T tween, int loops) where T : Tween
		{
			tween.loops = loops == 0 ? 1 : loops;
			return tween;
		}

		public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
		{
			tween.onComplete = action;
			return tween;
		}

		public static T OnUpdate<T>(this T tween, TweenCallback action) where T : Tween
		{
			tween.onUpdate = action;
			return tween;
		}

		public static Sequence Append(this Sequence sequence, Tween tween)
		{
			sequence.Add(tween);
			return sequence;
		}

		public static Sequence AppendInterval(this Sequence sequence, float interval)
		{
			sequence.duration += interval;
			return sequence;
		}
	}

	public static class TweenExtensions
	{
		/// <summary>Tweens play from their creation; Play only hands the tween back.</summary>
		public static T Play<T>(this T tween) where T : Tween
		{
			return tween;
		}
	}
}
