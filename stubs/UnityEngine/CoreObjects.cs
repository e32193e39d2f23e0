// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour and MonoBehaviour,
// with Unity's null rules, activation and the per-component lifecycle driven by Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		readonly int id = nextId++;
		internal bool destroyed;
		public string name { get; set; } = "";
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => id;
		public override string ToString() => name + " (" + GetType().Name + ")";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
		public override int GetHashCode() => id;

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		/// <summary>Called on a clone made by Instantiate after its fields were copied.</summary>
		internal protected virtual void OnCloned() { }

		public static void Destroy(Object obj, float t = 0f) => Engine.ScheduleDestroy(obj, t);
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// A GameObject or component anywhere in a hierarchy carries its whole root hierarchy
			// along in this stub, unlike Unity, which accepts only root GameObjects or components
			// on them and otherwise just logs a warning.
			if (go) go.transform.root.gameObject.MoveToScene(Engine.DontDestroyScene);
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, default, default, true);

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.objects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
			}
			return found.ToArray();
		}
	}

	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Scene sceneRef;
		bool _activeSelf = true;
		/// <summary>
		/// Any string is taken as a tag in this stub, unlike Unity, which throws when the tag being
		/// set is not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Transform transform { get; internal set; }
		public Scene scene => transform.root.gameObject.sceneRef;
		public GameObject gameObject => this;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
			transform = rect ? new RectTransform() : new Transform();
			transform.gameObject = this;
			this.components.Add(transform);
			sceneRef = Engine.TargetScene;
			Engine.objects.Add(this);
			foreach (Type t in components)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public bool activeSelf => _activeSelf;
		public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy) Engine.HierarchyActivationChanged(this, !was);
		}

		internal void MoveToScene(Scene s)
		{
			foreach (Transform t in transform.Descendants()) t.gameObject.sceneRef = s;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (object req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (FieldInfo f in req.GetType().GetFields().Where(f => f.FieldType == typeof(Type)))
					if (f.GetValue(req) is Type r && !typeof(Transform).IsAssignableFrom(r) && GetComponent(r) == null) AddComponent(r);
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			foreach (Transform t in transform.Descendants())
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
				list.AddRange(t.gameObject.GetComponents<T>());
			}
			return list.ToArray();
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null && !(c is Object o && !o)) return c;
			}
			return default;
		}

		/// <summary>
		/// The options argument is ignored in this stub, so a missing receiver is silently skipped,
		/// unlike Unity, which logs an error under RequireReceiver when no component has the
		/// method.
		/// </summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (Component c in components.ToArray())
			{
				if (c.destroyed) continue;
				MethodInfo m = Engine.FindMethod(c.GetType(), methodName);
				if (m == null) continue;
				try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); }
				catch (TargetInvocationException e) { Engine.Exception(e.InnerException); }
			}
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.objects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (name.Contains('/'))
				{
					string path = name.TrimStart('/');
					if (go.transform.Path().EndsWith(path) && (go.transform.Path() == path || go.transform.Path().EndsWith("/" + path))) return go;
				}
				else if (go.name == name) return go;
			}
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject[] FindGameObjectsWithTag(string tag) =>
			Engine.objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public new string name { get => gameObject.name; set => gameObject.name = value; }
		internal bool awoken, started, enabledCalled, pendingAwake;

		public bool CompareTag(string t) => gameObject.tag == t;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		internal virtual bool IsEnabled => true;
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (awoken && gameObject.activeInHierarchy) Engine.SetEnabled(this, value);
			}
		}
		public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
		internal override bool IsEnabled => _enabled;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName);
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Engine.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(c => c == routine);
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(c => c.owner == this && c.methodName == methodName);

		public static void print(object message) => Debug.Log(message);
	}
}
