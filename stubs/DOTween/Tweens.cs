// Stand-in for DOTween's tween engine: tweens, sequences and delayed calls advanced every frame by the
// engine's frame time (scaled, or unscaled after SetUpdate(true)), with easing, loops, callbacks,
// backwards play, kills, and tweens whose target was destroyed dropped quietly (safe mode).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, OutQuad, OutSine }
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

	/// <summary>A tween's clock: time within its loops, play state and callbacks. Tweener and Sequence draw it.</summary>
	public abstract class Tween
	{
		internal const float Eps = 1e-5f;

		internal float duration;              // one loop
		internal int loops = 1;               // -1: forever
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool unscaled, autoKill = true;
		internal UnityEngine.Object target;
		internal TweenCallback onComplete, onPause, onStepComplete;

		internal bool active = true, playing = true, backwards, started;
		internal double elapsed;              // time since the start, loops included
		internal int completedLoops;
		internal float position;              // time within the current loop
		internal Sequence parent;
		internal float startAt;               // where it sits on the parent's timeline

		internal double Total => loops < 0 ? double.PositiveInfinity : (double)duration * loops;
		internal bool Done => loops >= 0 && completedLoops >= loops;
		internal int LoopIndex => Done ? loops - 1 : completedLoops;
		internal bool Reversed(int loop) => loopType == LoopType.Yoyo && (loop & 1) == 1;
		internal bool TargetGone => !ReferenceEquals(target, null) && target == null;

		/// <summary>Reads the start values (first time the tween is drawn); false when the target is gone.</summary>
		internal abstract bool Startup();
		/// <summary>Draws the current loop and position; false when the target is gone.</summary>
		internal abstract bool Render(bool callbacks);

		/// <summary>Moves to a time (loops included), draws it and fires the callbacks it crosses.
		/// Returns false when the tween has to be killed because its target is gone.</summary>
		internal bool Goto(double to, bool callbacks)
		{
			if (duration <= 0 && loops < 0) loops = 1;
			double total = Total;
			if (to < Eps) to = 0;
			if (to > total - Eps) to = total;
			int prevLoops = completedLoops;
			bool wasDone = Done, wasPlaying = playing;
			elapsed = to;
			if (duration <= 0) { completedLoops = loops; position = 0; }
			else if (to >= total) { completedLoops = loops; position = duration; }
			else
			{
				double r = to / duration, k = Math.Round(r);
				if (Math.Abs(r - k) * duration < Eps) r = k;
				completedLoops = (int)Math.Floor(r);
				position = Mathf.Clamp((float)((r - completedLoops) * duration), 0, duration);
			}
			if (!started)
			{
				started = true;
				if (!Startup()) return false;
			}
			if (!Render(callbacks)) return false;
			if (parent == null && playing)
				playing = backwards ? !(completedLoops == 0 && position <= 0) : !Done;
			if (!callbacks) return true;
			for (int i = prevLoops; i < completedLoops && active; i++) Fire(onStepComplete);
			if (Done && !wasDone && active) Fire(onComplete);
			if (wasPlaying && !playing && (!Done || !autoKill) && active) Fire(onPause);
			return true;
		}

		/// <summary>One frame of a tween that is not inside a sequence.</summary>
		internal void Advance(float dt)
		{
			if (!Goto(backwards ? elapsed - dt : elapsed + dt, true)) { TweenManager.Kill(this, false); return; }
			if (active && autoKill && Done && parent == null) TweenManager.Kill(this, false);
		}

		internal static void Fire(TweenCallback callback)
		{
			if (callback == null) return;
			try { callback(); }
			catch (Exception e) { Engine.Exception(e); }
		}

		internal static float Eval(Ease ease, float f)
		{
			switch (ease)
			{
				case Ease.OutQuad: return -f * (f - 2);
				case Ease.OutSine: return Mathf.Sin(f * Mathf.PI / 2);
				default: return f;
			}
		}
	}

	/// <summary>A tween of one value, from what its getter reads when it first plays to its end value.</summary>
	public class Tweener : Tween
	{
		internal Action read;          // stores the start value
		internal Action<float> apply;  // sets the value for an eased fraction (loops of Incremental add whole units)

		internal override bool Startup()
		{
			if (TargetGone) return false;
			try { read(); return true; }
			catch (Exception e) { Engine.Exception(e); return false; }
		}

		internal override bool Render(bool callbacks)
		{
			if (TargetGone) return false;
			int loop = LoopIndex;
			float f = duration > 0 ? position / duration : 1f;
			if (Reversed(loop)) f = 1 - f;
			float e = Eval(ease, f);
			if (loopType == LoopType.Incremental) e += loop;
			try { apply(e); return true; }
			catch (Exception ex) { Engine.Exception(ex); return false; }
		}

		internal static Tweener Make<T>(UnityEngine.Object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
		{
			T from = default;
			var t = new Tweener { target = target, duration = Math.Max(0, duration) };
			t.read = () => from = get();
			t.apply = e => set(lerp(from, end, e));
			TweenManager.Add(t);
			return t;
		}
	}

	/// <summary>A timeline of tweens that it drives itself; its ease maps its own time (Linear by default).</summary>
	public sealed class Sequence : Tween
	{
		internal readonly List<Tween> children = new List<Tween>();  // ordered by start time, then by insertion
		float lastStart, lastTimelineTime;
		int lastLoop;

		internal Sequence() { ease = Ease.Linear; }

		internal void Add(float at, Tween t)
		{
			if (t == null || !t.active || t.parent != null || t == this || started) return;
			at = Math.Max(0, at);
			if (t.loops < 0) t.loops = 1;
			t.parent = this;
			t.playing = false;
			t.startAt = at;
			int i = children.Count;
			while (i > 0 && children[i - 1].startAt > at) i--;
			children.Insert(i, t);
			lastStart = at;
			duration = Math.Max(duration, at + (float)t.Total);
		}

		internal float LastStart => lastStart;

		internal void AddInterval(float interval)
		{
			lastStart = duration;
			duration += Math.Max(0, interval);
		}

		internal override bool Startup() => true;

		// Timeline time for a loop and a position in it (yoyo turns odd loops round, then the ease applies).
		float TimelineTime(int loop, float pos)
		{
			if (duration <= 0) return 0;
			float raw = Reversed(loop) ? duration - pos : pos;
			return Mathf.Clamp(duration * Eval(ease, raw / duration), 0, duration);
		}

		internal override bool Render(bool callbacks)
		{
			int loop = LoopIndex;
			float timelineTime = TimelineTime(loop, position);
			if (loop != lastLoop)
			{
				// Leave the old loop at its edge, then come in at the new loop's edge (a restart rewinds the children).
				bool forward = loop > lastLoop;
				float exit = TimelineTime(lastLoop, forward ? duration : 0), enter = TimelineTime(loop, forward ? 0 : duration);
				if (!Pass(lastTimelineTime, exit, callbacks) || !Pass(exit, enter, false)) return false;
				lastTimelineTime = enter;
			}
			bool ok = Pass(lastTimelineTime, timelineTime, callbacks);
			lastTimelineTime = timelineTime;
			lastLoop = loop;
			return ok;
		}

		// Draws every child whose span meets [from, to]: in start order going forward, in reverse going back.
		bool Pass(float from, float to, bool callbacks)
		{
			if (to >= from)
			{
				for (int i = 0; i < children.Count; i++)
				{
					Tween c = children[i];
					if (to < c.startAt - Eps || from > c.startAt + c.Total + Eps) continue;
					if (!c.Goto(to - c.startAt, callbacks)) return false;
				}
			}
			else
			{
				for (int i = children.Count - 1; i >= 0; i--)
				{
					Tween c = children[i];
					if (from < c.startAt - Eps || to > c.startAt + c.Total + Eps) continue;
					if (!c.Goto(to - c.startAt, callbacks)) return false;
				}
			}
			return true;
		}
	}

	/// <summary>The live tweens, advanced once a frame from Engine.AfterUpdate; cleared by Engine.Reset.</summary>
	internal static class TweenManager
	{
		static readonly List<Tween> live = new List<Tween>();

		static TweenManager()
		{
			Engine.AfterUpdate += Tick;
			Engine.OnReset += Clear;
		}

		internal static void Touch() { }

		internal static void Add(Tween t) => live.Add(t);

		static void Tick()
		{
			if (live.Count == 0) return;
			foreach (Tween t in live.ToArray())
				if (t.active && t.parent == null && t.playing)
					t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
			live.RemoveAll(t => !t.active || t.parent != null);
		}

		internal static void Kill(Tween t, bool complete)
		{
			if (t == null || !t.active || t.parent != null) return;
			if (complete && t.loops >= 0 && !t.Done)
			{
				t.playing = true;
				t.backwards = false;
				t.Goto(t.Total, true);
			}
			Deactivate(t);
		}

		static void Deactivate(Tween t)
		{
			t.active = false;
			t.playing = false;
			if (t is Sequence s) foreach (Tween c in s.children) Deactivate(c);
		}

		internal static int KillWhere(Func<Tween, bool> match, bool complete)
		{
			int n = 0;
			foreach (Tween t in live.ToArray())
				if (t.active && t.parent == null && match(t)) { Kill(t, complete); n++; }
			return n;
		}

		static void Clear()
		{
			foreach (Tween t in live) Deactivate(t);
			live.Clear();
		}
	}
}
