// Stand-in for UnityEngine.EventSystems' EventSystem (with the keyboard part of its standalone input module)
// and ExecuteEvents: keeps the selection, sends OnSelect/OnDeselect, turns the arrow keys into OnMove, Return
// into OnSubmit and Escape into OnCancel, and carries the host's pointer clicks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		static EventSystem() { Engine.OnReset += () => systems.Clear(); }

		/// <summary>The first enabled EventSystem.</summary>
		public static EventSystem current
		{
			get => systems.Count > 0 ? systems[0] : null;
			set { if (value == null) return; systems.Remove(value); systems.Insert(0, value); }
		}

		[SerializeField] GameObject m_FirstSelected;
		GameObject selected, hovered;
		bool selecting, activated;

		public bool sendNavigationEvents { get; set; } = true;
		public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
		public GameObject currentSelectedGameObject => selected;

		protected override void OnEnable() { base.OnEnable(); systems.Add(this); }
		protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selecting)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			selecting = true;
			try
			{
				if (selected == this.selected) return;
				ExecuteEvents.Execute<IDeselectHandler>(this.selected, pointer, (h, d) => h.OnDeselect(d));
				this.selected = selected;
				ExecuteEvents.Execute<ISelectHandler>(selected, pointer, (h, d) => h.OnSelect(d));
			}
			finally { selecting = false; }
		}

		// The input module's work each frame: first activation selects firstSelectedGameObject, then Return,
		// Escape and the arrow keys go to the selected object (a Selectable's OnMove does the navigating).
		protected virtual void Update()
		{
			if (current != this || !sendNavigationEvents) return;
			if (!activated)
			{
				activated = true;
				if (selected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
			}
			var data = new BaseEventData(this);
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
				ExecuteEvents.Execute<ISubmitHandler>(selected, data, (h, d) => h.OnSubmit(d));
			if (Input.GetKeyDown(KeyCode.Escape))
				ExecuteEvents.Execute<ICancelHandler>(selected, data, (h, d) => h.OnCancel(d));
			float x = (Input.GetKeyDown(KeyCode.RightArrow) ? 1 : 0) - (Input.GetKeyDown(KeyCode.LeftArrow) ? 1 : 0);
			float y = (Input.GetKeyDown(KeyCode.UpArrow) ? 1 : 0) - (Input.GetKeyDown(KeyCode.DownArrow) ? 1 : 0);
			if (x == 0 && y == 0) return;
			var move = new AxisEventData(this) { moveVector = new Vector2(x, y) };
			move.moveDir = Mathf.Abs(x) > Mathf.Abs(y) ? (x > 0 ? MoveDirection.Right : MoveDirection.Left) : (y > 0 ? MoveDirection.Up : MoveDirection.Down);
			ExecuteEvents.Execute<IMoveHandler>(selected, move, (h, d) => h.OnMove((AxisEventData)d));
		}

		/// <summary>Host helper: the pointer moves onto go (null: onto nothing), sending OnPointerExit to the objects it
		/// leaves and OnPointerEnter to go and its parents up to the first one shared with the old spot.</summary>
		public void Hover(GameObject go)
		{
			if (hovered == null) hovered = null;
			if (go == hovered) return;
			Transform common = CommonParent(hovered, go);
			var data = new PointerEventData(this) { pointerEnter = go };
			for (Transform t = hovered != null ? hovered.transform : null; t != null && t != common; t = t.parent)
				ExecuteEvents.Execute<IPointerExitHandler>(t.gameObject, data, (h, d) => h.OnPointerExit((PointerEventData)d));
			hovered = go;
			for (Transform t = go != null ? go.transform : null; t != null && t != common; t = t.parent)
				ExecuteEvents.Execute<IPointerEnterHandler>(t.gameObject, data, (h, d) => h.OnPointerEnter((PointerEventData)d));
		}

		/// <summary>Host helper: a left mouse click on go: hover, press (OnPointerDown on the nearest handler up the
		/// parents; a press off the selection drops it), release and OnPointerClick on the object that took the press.
		/// False when go is inactive or a CanvasGroup above it lets raycasts through.</summary>
		public bool Click(GameObject go)
		{
			if (go == null || !go.activeInHierarchy || !BlocksRaycasts(go)) return false;
			Hover(go);
			var data = new PointerEventData(this) { button = PointerEventData.InputButton.Left, pointerEnter = go };
			if (ExecuteEvents.GetEventHandler<ISelectHandler>(go) != selected) SetSelectedGameObject(null, data);
			GameObject pressed = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, data, (h, d) => h.OnPointerDown((PointerEventData)d))
				?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			data.pointerPress = pressed;
			ExecuteEvents.Execute<IPointerUpHandler>(pressed, data, (h, d) => h.OnPointerUp((PointerEventData)d));
			if (pressed != null && pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(go))
				ExecuteEvents.Execute<IPointerClickHandler>(pressed, data, (h, d) => h.OnPointerClick((PointerEventData)d));
			return true;
		}

		static bool BlocksRaycasts(GameObject go)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.blocksRaycasts) return false;
					if (g.ignoreParentGroups) return true;
				}
			return true;
		}

		static Transform CommonParent(GameObject a, GameObject b)
		{
			if (a == null || b == null) return null;
			for (Transform t = a.transform; t != null; t = t.parent)
				if (b.transform.IsChildOf(t)) return t;
			return null;
		}
	}

	/// <summary>Sends an event to the handlers on an object: only to enabled components of active objects; a handler
	/// that throws is reported and the others still run.</summary>
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		static List<T> Handlers<T>(GameObject go)
		{
			if (go == null || !go.activeInHierarchy) return new List<T>();
			return go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = Handlers<T>(target);
			foreach (T h in handlers)
			{
				try { functor(h, eventData); }
				catch (Exception e) { Engine.Exception(e); }
			}
			return handlers.Count > 0;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			GameObject target = GetEventHandler<T>(root);
			if (target != null) Execute(target, eventData, callbackFunction);
			return target;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			if (root == null) return null;
			for (Transform t = root.transform; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
			return null;
		}
	}
}
