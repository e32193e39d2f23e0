// Stand-in for UnityEngine.UI's Selectable, Navigation and ColorBlock: interactable state, the static list of
// enabled selectables, explicit and automatic navigation (nearest interactable selectable that way by world
// position), and the virtual event methods the game's buttons override.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct Navigation
	{
		[System.Flags]
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
		public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
	}

	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public static ColorBlock defaultColorBlock =>
			new ColorBlock { normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255) };
	}

	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
		IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		static readonly List<Selectable> enabledSelectables = new List<Selectable>();
		static Selectable() { Engine.OnReset += () => enabledSelectables.Clear(); }

		[SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] Transition m_Transition = Transition.ColorTint;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
		public Transition transition { get => m_Transition; set => m_Transition = value; }
		public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
		/// <summary>Falls back to the Graphic on the same object, as the editor assigns it when the component is added.</summary>
		public Graphic targetGraphic { get => m_TargetGraphic != null ? m_TargetGraphic : m_TargetGraphic = GetComponent<Graphic>(); set => m_TargetGraphic = value; }
		public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

		/// <summary>Turning it off while selected drops the EventSystem's selection.</summary>
		public bool interactable
		{
			get => m_Interactable;
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
			}
		}

		/// <summary>Interactable, and no enabled CanvasGroup above (up to one that ignores its parents) forbids it.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) return true;
				}
			return true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			enabledSelectables.Add(this);
		}

		protected override void OnDisable()
		{
			enabledSelectables.Remove(this);
			base.OnDisable();
		}

		public virtual Selectable FindSelectableOnLeft() => Neighbour(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
		public virtual Selectable FindSelectableOnRight() => Neighbour(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
		public virtual Selectable FindSelectableOnUp() => Neighbour(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
		public virtual Selectable FindSelectableOnDown() => Neighbour(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

		Selectable Neighbour(Selectable explicitOne, Navigation.Mode axis, Vector3 dir)
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitOne;
			return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * dir) : null;
		}

		/// <summary>The enabled, interactable, navigable selectable that lies most nearly in dir from this one's world
		/// position: the score is the distance along dir over the squared distance.</summary>
		public Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			Vector3 from = transform.position;
			Selectable best = null;
			float bestScore = 0;
			foreach (Selectable s in enabledSelectables)
			{
				if (s == this || !s.IsInteractable() || s.m_Navigation.mode == Navigation.Mode.None) continue;
				Vector3 to = s.transform.position - from;
				float along = Vector3.Dot(dir, to);
				if (along <= 0) continue;
				float score = along / to.sqrMagnitude;
				if (score > bestScore) { bestScore = score; best = s; }
			}
			return best;
		}

		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable next = null;
			switch (eventData.moveDir)
			{
				case MoveDirection.Left: next = FindSelectableOnLeft(); break;
				case MoveDirection.Right: next = FindSelectableOnRight(); break;
				case MoveDirection.Up: next = FindSelectableOnUp(); break;
				case MoveDirection.Down: next = FindSelectableOnDown(); break;
			}
			if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		// Nothing is drawn here, so the colour transitions these would start have no stand-in work to do.
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}
}
