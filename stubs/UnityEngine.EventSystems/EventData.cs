// Stand-in for UnityEngine.EventSystems' handler interfaces, event data and UIBehaviour: the shapes the UI
// components and the game's buttons implement and receive.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
	public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
	public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public enum MoveDirection { Left, Up, Right, Down, None }

	public class BaseEventData
	{
		readonly EventSystem eventSystem;
		public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
		/// <summary>Setting it moves the EventSystem's selection, as navigation does.</summary>
		public GameObject selectedObject
		{
			get => eventSystem?.currentSelectedGameObject;
			set => eventSystem?.SetSelectedGameObject(value, this);
		}
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 moveVector { get; set; }
		public MoveDirection moveDir { get; set; } = MoveDirection.None;
	}

	/// <summary>
	/// This type carries only the button and the entered and pressed objects; Unity's
	/// PointerEventData also has position, delta, click count and raycast results.
	/// </summary>
	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public InputButton button { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
	}

	/// <summary>Base of the UI components: lifecycle methods the subclasses extend.</summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Unity's UIBehaviour also has Start, OnDestroy and IsDestroyed, which this stub does not
		/// declare.
		/// </summary>
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		public virtual bool IsActive() => isActiveAndEnabled;
	}
}
