// Stand-in for DOTween's shortcut extension methods on engine and UI components (DOMove*, DOLocalMoveX,
// DOScale, DORotate, DOLocalRotate, DOShakePosition, DOFade, DOColor, DOValue, DOKill): each makes a tween
// whose target is that component.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		// ---- Transform ----
		public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
			Tweener.Make(target, () => target.position.x, v => { Vector3 p = target.position; p.x = v; target.position = p; }, endValue, duration, Mathf.LerpUnclamped);

		public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
			Tweener.Make(target, () => target.position.y, v => { Vector3 p = target.position; p.y = v; target.position = p; }, endValue, duration, Mathf.LerpUnclamped);

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
			Tweener.Make(target, () => target.localPosition.x, v => { Vector3 p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration, Mathf.LerpUnclamped);

		public static Tweener DOScale(this Transform target, float endValue, float duration) =>
			target.DOScale(new Vector3(endValue, endValue, endValue), duration);

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
			Tweener.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
			Rotate(target, () => target.rotation, q => target.rotation = q, endValue, duration, mode);

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
			Rotate(target, () => target.localRotation, q => target.localRotation = q, endValue, duration, mode);

		// Fast: to the end angles by the shortest way round each axis; FastBeyond360: from the start angles to the
		// end angles as given (a -360 turns once); LocalAxisAdd: the end angles added about the start's own axes.
		static Tweener Rotate(Transform target, Func<Quaternion> get, Action<Quaternion> set, Vector3 end, float duration, RotateMode mode)
		{
			Quaternion start = Quaternion.identity;
			Vector3 from = Vector3.zero, to = end;
			var t = new Tweener { target = target, duration = Math.Max(0, duration) };
			t.read = () =>
			{
				start = get();
				from = start.eulerAngles;
				if (mode == RotateMode.Fast)
					to = new Vector3(from.x + Mathf.DeltaAngle(from.x, end.x), from.y + Mathf.DeltaAngle(from.y, end.y), from.z + Mathf.DeltaAngle(from.z, end.z));
			};
			t.apply = e =>
			{
				if (mode == RotateMode.LocalAxisAdd) set(start * Quaternion.Euler(end * e));
				else set(Quaternion.Euler(Vector3.LerpUnclamped(from, to, e)));
			};
			TweenManager.Add(t);
			return t;
		}

		/// <summary>Shakes the local position about where it started, weaker towards the end, and puts it back.</summary>
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool snapping)
		{
			Vector3 start = Vector3.zero;
			Vector3[] points = null;
			var t = new Tweener { target = target, duration = Math.Max(0, duration), ease = Ease.Linear };
			t.read = () =>
			{
				start = target.localPosition;
				int n = Math.Max(2, (int)(vibrato * duration));
				// Randomness in this stub only shrinks each axis's offset by up to randomness/180
				// of its strength, so the shake keeps flipping straight back and forth; DOTween's
				// own shake instead turns each step's direction by a random angle of up to
				// randomness degrees.
				float spread = Mathf.Clamp(randomness, 0, 180) / 180f;
				points = new Vector3[n];
				for (int i = 0; i < n - 1; i++)
				{
					float sign = i % 2 == 0 ? 1 : -1, fade = 1 - (float)i / (n - 1);
					points[i] = Vector3.Scale(strength, new Vector3(
						sign * UnityEngine.Random.Range(1 - spread, 1f),
						sign * UnityEngine.Random.Range(1 - spread, 1f),
						sign * UnityEngine.Random.Range(1 - spread, 1f))) * fade;
				}
				points[n - 1] = Vector3.zero;
			};
			t.apply = e =>
			{
				float s = Mathf.Clamp01(e) * points.Length;
				int i = Math.Min((int)s, points.Length - 1);
				Vector3 a = i == 0 ? Vector3.zero : points[i - 1];
				Vector3 p = start + Vector3.LerpUnclamped(a, points[i], s - (int)s);
				if (e >= 1) p = start;
				if (snapping) p = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
				target.localPosition = p;
			};
			TweenManager.Add(t);
			return t;
		}

		// ---- colours and alpha ----
		public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
			Tweener.Make(target, () => target.color.a, v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration, Mathf.LerpUnclamped);

		public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
			Tweener.Make(target, () => target.color, v => target.color = v, endValue, duration, Color.LerpUnclamped);

		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
			Tweener.Make(target, () => target.color.a, v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration, Mathf.LerpUnclamped);

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
			Tweener.Make(target, () => target.alpha, v => target.alpha = v, endValue, duration, Mathf.LerpUnclamped);

		// ---- UI values ----
		public static Tweener DOValue(this Slider target, float endValue, float duration) =>
			Tweener.Make(target, () => target.value, v => target.value = v, endValue, duration, Mathf.LerpUnclamped);

		/// <summary>Kills the tweens made on this component; returns how many.</summary>
		public static int DOKill(this Component target, bool complete = false) =>
			TweenManager.KillWhere(t => ReferenceEquals(t.target, target), complete);
	}
}
