// Stand-in for the Unity engine's player loop: frames of 1/50 s, the lifecycle callbacks, coroutines,
// Destroy at the end of the frame, and the scene loads that the host's builders carry out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> live = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
		static readonly List<Action> pendingSceneOps = new List<Action>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<Component> pendingAwake = new List<Component>();
		static int building;
		static float fixedAccumulator;

		internal static Scene DontDestroyScene = Scene.Create("DontDestroyOnLoad");
		internal static Scene TargetScene = Scene.Create("Untitled");

		/// <summary>Per-frame hooks for stand-ins: after Update and coroutines (tweens), and at the end of the frame.</summary>
		public static event Action AfterUpdate, EndOfFrame;
		/// <summary>Raised by Reset so stand-ins clear their static state.</summary>
		public static event Action OnReset;
		/// <summary>Where output lines go (Console by default).</summary>
		public static Action<string> Output = line => Console.WriteLine(line);
		public static bool QuitRequested { get; internal set; }

		public static void Print(string line) => Output(line);
		public static void Exception(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Print("exception: " + e.GetType().Name + ": " + e.Message);
			if (Environment.GetEnvironmentVariable("ENGINE_TRACE") != null) Print(e.StackTrace);
		}

		public static void RegisterScene(string name, Action build) => builders[name] = build;

		/// <summary>Runs a builder the way a scene load does: Awake and OnEnable come after all its objects exist.</summary>
		public static void Build(Action build)
		{
			building++;
			try { build(); }
			finally { building--; }
			if (building > 0) return;
			Component[] pending = pendingAwake.ToArray();
			pendingAwake.Clear();
			foreach (Component c in pending) c.pendingAwake = false;
			foreach (Component c in pending)
				if (!c.destroyed && !c.awoken && c.gameObject.activeInHierarchy) Awaken(c);
		}

		/// <summary>Clears every object, scene, coroutine and the clock (tests start each case from here).</summary>
		public static void Reset()
		{
			// The old objects go as when the application quits (OnDisable, OnDestroy): == null, so singletons holding
			// them find the new ones, and scripts drop their handlers from static events.
			foreach (GameObject go in objects.Where(g => g.transform._parent == null).ToArray()) DestroyNow(go);
			objects.Clear(); live.Clear(); coroutines.Clear(); destroys.Clear(); pendingSceneOps.Clear();
			pendingAwake.Clear(); building = 0; fixedAccumulator = 0; QuitRequested = false;
			Scene.ResetAll();
			DontDestroyScene = Scene.Create("DontDestroyOnLoad");
			TargetScene = Scene.Create("Untitled");
			SceneManager.Reset();
			Time.Reset();
			Input.Reset();
			OnReset?.Invoke();
		}

		public static void Run(float seconds)
		{
			// Every frame lasts exactly 0.02 s, so a duration becomes a whole count of frames and
			// never fewer than one: Run(0.1f) steps 5 frames. Unity's frames have varying length
			// instead.
			int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / 0.02f));
			for (int i = 0; i < frames && !QuitRequested; i++) Step();
		}

		/// <summary>One frame; the host's pointer input (click, select, type) goes in where the EventSystem takes it,
		/// after the pending Starts and before Update, so a scene loaded last frame has started first.</summary>
		public static void Step(Action input = null)
		{
			Time.BeginFrame();
			Component[] snapshot = live.ToArray();
			foreach (Component c in snapshot)
				if (!c.started && c.awoken && c.enabledCalled && !c.destroyed)
				{
					c.started = true;
					object r = Call(c, "Start");
					if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e, "Start");
				}
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f && Time.timeScale > 0)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.fixedTime += Time.fixedDeltaTime;
				CallAll("FixedUpdate");
				ResumeCoroutines(c => c.wait is WaitForFixedUpdate);
			}
			// Host input runs once per frame, ahead of every Update. In Unity, the EventSystem
			// handles input in its own Update.
			if (input != null) { try { input(); } catch (Exception e) { Exception(e); } }
			CallAll("Update");
			ResumeCoroutines(c => c.Ready());
			Safe(AfterUpdate);
			CallAll("LateUpdate");
			// End-of-frame waits resume right after LateUpdate and the tweens here; in Unity they
			// resume after the frame has been rendered.
			ResumeCoroutines(c => c.wait is WaitForEndOfFrame);
			Safe(EndOfFrame);
			ProcessDestroys();
			SceneManager.Tick();
			Action[] ops = pendingSceneOps.ToArray();
			pendingSceneOps.Clear();
			foreach (Action op in ops) op();
			ProcessDestroys();   // what a loaded scene's Awake destroys is gone before any Start
			Input.EndFrame();
		}

		static void Safe(Action hooks)
		{
			if (hooks == null) return;
			foreach (Action a in hooks.GetInvocationList().Cast<Action>())
			{
				try { a(); } catch (Exception e) { Exception(e); }
			}
		}

		static void CallAll(string method)
		{
			foreach (Component c in live.ToArray())
				if (c.started && c.enabledCalled && !c.destroyed) Call(c, method);
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			return methods[(type, name)] = found;
		}

		internal static object Call(Component c, string method)
		{
			MethodInfo m = FindMethod(c.GetType(), method);
			if (m == null || m.GetParameters().Length != 0) return null;
			try { return m.Invoke(c, null); }
			catch (TargetInvocationException e) { Exception(e.InnerException); }
			return null;
		}

		// ---- lifecycle ----
		internal static void ComponentAdded(Component c)
		{
			live.Add(c);
			if (building > 0) { c.pendingAwake = true; pendingAwake.Add(c); }
			else if (c.gameObject.activeInHierarchy) Awaken(c);
		}

		static void Awaken(Component c)
		{
			c.awoken = true;
			Call(c, "Awake");
			if (!c.destroyed && c.IsEnabled && c.gameObject.activeInHierarchy && !c.enabledCalled)
			{
				c.enabledCalled = true;
				Call(c, "OnEnable");
			}
		}

		internal static void HierarchyActivationChanged(GameObject go, bool active)
		{
			foreach (Transform t in go.transform.Descendants())
			{
				if (active && !t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components.ToArray())
				{
					if (c.destroyed) continue;
					if (active)
					{
						if (c.pendingAwake) continue;
						if (!c.awoken) Awaken(c);
						else if (c.IsEnabled && !c.enabledCalled) { c.enabledCalled = true; Call(c, "OnEnable"); }
					}
					else
					{
						if (c.enabledCalled) { c.enabledCalled = false; Call(c, "OnDisable"); }
						if (c is MonoBehaviour mb) StopCoroutines(co => co.owner == mb);
					}
				}
			}
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (value && !b.enabledCalled) { b.enabledCalled = true; Call(b, "OnEnable"); }
			else if (!value && b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
		}

		// ---- destroy ----
		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			destroys.Add((obj, t > 0 ? Time.time + t : float.NegativeInfinity));
		}

		static void ProcessDestroys()
		{
			var due = destroys.Where(d => d.at <= Time.time).ToList();
			destroys.RemoveAll(d => d.at <= Time.time);
			foreach (var d in due) DestroyNow(d.obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform t in go.transform.Descendants().Reverse())
					foreach (Component c in t.gameObject.components.ToArray()) DestroyComponent(c);
				foreach (Transform t in go.transform.Descendants()) { t.gameObject.destroyed = true; objects.Remove(t.gameObject); }
				go.transform._parent?.children.Remove(go.transform);
			}
			else if (obj is Transform tr) DestroyNow(tr.gameObject);
			else if (obj is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c.enabledCalled) { c.enabledCalled = false; Call(c, "OnDisable"); }
			if (c.awoken) Call(c, "OnDestroy");
			c.destroyed = true;
			live.Remove(c);
			if (c is MonoBehaviour mb) StopCoroutines(co => co.owner == mb);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Print("error: Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, methodName = name };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines.Where(c => match(c)).ToArray()) { co.done = true; coroutines.Remove(co); }
		}

		static void ResumeCoroutines(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.lastFrame == Time.frameCount) continue;
				if (co.owner.destroyed) { co.done = true; coroutines.Remove(co); continue; }
				if (ready(co)) Advance(co);
			}
		}

		static void Advance(Coroutine co)
		{
			co.lastFrame = Time.frameCount;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Exception(e); moved = false; co.stack.Clear(); }
				if (co.done) return;
				if (!moved)
				{
					if (co.stack.Count > 0) co.stack.Pop();
					if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); return; }
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator child) { co.stack.Push(child); continue; }
				co.wait = cur;
				co.waitStart = Time.time;
				co.waitStartUnscaled = Time.unscaledTime;
				return;
			}
		}

		// ---- scenes ----
		internal static void QueueSceneOp(Action op) => pendingSceneOps.Add(op);

		internal static bool LoadNow(string name, LoadSceneMode mode, out Scene scene)
		{
			scene = default;
			if (!builders.TryGetValue(name, out Action build))
			{
				Print("error: Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return false;
			}
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in objects.Where(g => g.transform._parent == null && g.sceneRef != DontDestroyScene).ToArray())
					DestroyNow(go);
				foreach (Scene s in SceneManager.loaded.ToArray()) SceneManager.MarkUnloaded(s);
			}
			scene = Scene.Create(name);
			SceneManager.loaded.Add(scene);
			if (mode == LoadSceneMode.Single) SceneManager.active = scene;
			TargetScene = scene;
			try { Build(build); }
			finally { TargetScene = SceneManager.active.IsValid() ? SceneManager.active : scene; }
			SceneManager.RaiseLoaded(scene, mode);
			return true;
		}

		internal static void UnloadNow(Scene scene)
		{
			foreach (GameObject go in objects.Where(g => g.transform._parent == null && g.sceneRef == scene).ToArray()) DestroyNow(go);
			SceneManager.MarkUnloaded(scene);
			if (SceneManager.active == scene && SceneManager.loaded.Count > 0) SceneManager.active = SceneManager.loaded[0];
			TargetScene = SceneManager.active;
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 pos, Quaternion rot, bool worldStays)
		{
			if (original is GameObject go) return CloneGameObject(go, parent, placed, pos, rot, worldStays);
			if (original is Component comp)
				return CloneGameObject(comp.gameObject, parent, placed, pos, rot, worldStays).components[comp.gameObject.components.IndexOf(comp)];
			var copy = (Object)Activator.CreateInstance(original.GetType(), true);
			CopyFields(original, copy, null);
			copy.name = original.name + "(Clone)";
			copy.OnCloned();
			return copy;
		}

		static GameObject CloneGameObject(GameObject source, Transform parent, bool placed, Vector3 pos, Quaternion rot, bool worldStays)
		{
			var map = new Dictionary<Object, Object>();
			GameObject result = null;
			Build(() =>
			{
				result = CloneTree(source, map);
				result.name = source.name + "(Clone)";
				if (parent != null) result.transform.SetParent(parent, worldStays && !placed);
				if (placed) { result.transform.position = pos; result.transform.rotation = rot; }
				foreach (var pair in map)
				{
					if (pair.Key is GameObject) continue;
					CopyFields(pair.Key, pair.Value, map);
				}
				foreach (Object o in map.Values) o.OnCloned();
			});
			return result;
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			go.tag = source.tag; go.layer = source.layer;
			go.SetActive(source.activeSelf);
			map[source] = go;
			map[source.transform] = go.transform;
			Transform t = go.transform, s = source.transform;
			t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				ComponentAdded(copy);
				map[c] = copy;
			}
			foreach (Transform child in s.children)
				CloneTree(child.gameObject, map).transform.SetParent(t, false);
			return go;
		}

		static readonly string[] internalFields = { "awoken", "started", "enabledCalled", "pendingAwake", "destroyed", "<gameObject>k__BackingField", "id" };

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(Transform); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && f.FieldType.IsValueType || internalFields.Contains(f.Name)) continue;
					bool serialized = f.IsPublic ? !f.IsNotSerialized : f.IsDefined(typeof(SerializeField), true);
					bool stubType = t.Assembly == typeof(Engine).Assembly;
					if (!serialized && !stubType) continue;
					object v = f.GetValue(from);
					// A UnityEvent field gets a new empty event, so the clone has none of the
					// original's listeners. Unity's Instantiate copies the persistent listeners
					// set in the inspector.
					if (v != null && IsUnityEvent(v.GetType())) { f.SetValue(to, Activator.CreateInstance(f.FieldType, true)); continue; }
					f.SetValue(to, Remap(v, map, f.FieldType));
				}
			}
		}

		static bool IsUnityEvent(Type t)
		{
			for (; t != null; t = t.BaseType) if (t.FullName == "UnityEngine.Events.UnityEventBase") return true;
			return false;
		}

		static object Remap(object v, Dictionary<Object, Object> map, Type type)
		{
			if (map == null || v == null) return v;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			if (v is Array arr && typeof(Object).IsAssignableFrom(type.GetElementType()))
			{
				Array copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map, null), i);
				return copy;
			}
			if (v is IList list && type.IsGenericType && typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0]))
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list) copy.Add(Remap(item, map, null));
				return copy;
			}
			return v;
		}
	}

	public class YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float waitStart, waitStartUnscaled;
		internal int lastFrame = -1;
		internal bool done;

		internal bool Ready()
		{
			switch (wait)
			{
				case WaitForSeconds w: return Time.time - waitStart >= w.seconds - 1e-5f;
				case WaitForSecondsRealtime r: return Time.unscaledTime - waitStartUnscaled >= r.waitTime - 1e-5f;
				case WaitForEndOfFrame _: return false;
				case WaitForFixedUpdate _: return false;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}
	}
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		public float waitTime { get; set; }
		float until = -1;
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting { get { if (until < 0) until = Time.unscaledTime + waitTime; return Time.unscaledTime < until - 1e-5f; } }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitUntil : CustomYieldInstruction
	{
		/// <summary>
		/// Unity's WaitUntil takes its predicate in its constructor. This stub has no constructor
		/// that sets it, so predicate stays null.
		/// </summary>
		readonly Func<bool> predicate;
		public override bool keepWaiting => !predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		/// <summary>
		/// As with WaitUntil here, no constructor sets predicate, unlike Unity's WaitWhile, which
		/// takes it in its constructor.
		/// </summary>
		readonly Func<bool> predicate;
		public override bool keepWaiting => predicate();
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void BeginFrame()
		{
			frameCount++;
			// Unscaled time always advances 0.02 s per frame, and deltaTime is that times
			// timeScale; in Unity both follow the real time each frame takes.
			unscaledDeltaTime = 0.02f;
			unscaledTime += 0.02f;
			deltaTime = 0.02f * timeScale;
			time += deltaTime;
		}
		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = 0; frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene : IEquatable<Scene>
	{
		static readonly Dictionary<int, (string name, bool loaded)> data = new Dictionary<int, (string, bool)>();
		static int next = 1;
		int handle;
		internal static Scene Create(string name) { var s = new Scene { handle = next++ }; data[s.handle] = (name, true); return s; }
		internal static void ResetAll() => data.Clear();
		internal void SetUnloaded() { if (data.ContainsKey(handle)) data[handle] = (data[handle].name, false); }

		public string name => data.TryGetValue(handle, out var d) ? d.name : null;
		public bool isLoaded => data.TryGetValue(handle, out var d) && d.loaded;
		public bool IsValid() => handle != 0 && data.ContainsKey(handle);
		public GameObject[] GetRootGameObjects()
		{
			int me = handle;
			return Engine.objects.Where(g => !g.destroyed && g.transform.parent == null && g.sceneRef.handle == me).ToArray();
		}
		public bool Equals(Scene other) => handle == other.handle;
		public override bool Equals(object o) => o is Scene s && s.handle == handle;
		public override int GetHashCode() => handle;
		public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
		public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
	}
}
