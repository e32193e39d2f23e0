// Stand-in for DOTween's entry points and its settings, control and sequence extension methods:
// DOTween (Init, Sequence, To, KillAll), DOVirtual.DelayedCall, SetEase/SetLoops/SetUpdate/SetAutoKill,
// OnComplete/OnPause, Kill/IsPlaying/PlayBackwards, Append/Insert/Join.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		public static void Init() => TweenManager.Touch();

		public static Sequence Sequence()
		{
			var s = new Sequence();
			TweenManager.Add(s);
			return s;
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
			Tweener.Make(null, () => getter(), v => setter(v), endValue, duration, Mathf.LerpUnclamped);

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
			Tweener.Make(null, () => getter(), v => setter(v), endValue, duration, Vector2.LerpUnclamped);

		public static int KillAll(bool complete = false) => TweenManager.KillWhere(t => true, complete);
	}

	public static class DOVirtual
	{
		/// <summary>Calls back after the delay (unscaled time unless told otherwise); each loop calls again.</summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			Sequence s = DOTween.Sequence();
			s.AddInterval(delay);
			s.onStepComplete = callback;
			s.unscaled = ignoreTimeScale;
			return s;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null && t.active) t.ease = ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween => t.SetLoops(loops, t == null ? LoopType.Restart : t.loopType);

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t == null || !t.active || t.started || t.parent != null) return t;
			t.loops = loops < 0 ? -1 : Math.Max(1, loops);
			t.loopType = loopType;
			return t;
		}

		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			if (t != null && t.active) t.unscaled = isIndependentUpdate;
			return t;
		}

		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
		{
			if (t != null && t.active) t.autoKill = autoKillOnCompletion;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active) t.onComplete = action;
			return t;
		}

		public static T OnPause<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active) t.onPause = action;
			return t;
		}

		/// <summary>Adds the tween at the sequence's current end.</summary>
		public static Sequence Append(this Sequence s, Tween t)
		{
			if (s != null && s.active) s.Add(s.duration, t);
			return s;
		}

		/// <summary>Adds the tween at a time on the sequence's timeline.</summary>
		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			if (s != null && s.active) s.Add(atPosition, t);
			return s;
		}

		/// <summary>Adds the tween at the start time of the last one added.</summary>
		public static Sequence Join(this Sequence s, Tween t)
		{
			if (s != null && s.active) s.Add(s.LastStart, t);
			return s;
		}
	}

	public static class TweenExtensions
	{
		public static void Kill(this Tween t, bool complete = false) => TweenManager.Kill(t, complete);

		public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing;

		/// <summary>Plays towards the start; reaching it pauses the tween (OnPause).</summary>
		public static void PlayBackwards(this Tween t)
		{
			if (t == null || !t.active || t.parent != null) return;
			t.backwards = true;
			if (t.elapsed > 0) t.playing = true;
		}
	}
}
