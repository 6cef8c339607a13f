// Engine stand-in: the EventSystem with selection and its Select/Deselect messages, event data and handler interfaces.
using System;

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public abstract class UIBehaviour : MonoBehaviour {
		public virtual bool IsActive() {
			return isActiveAndEnabled;
		}
	}

	public class BaseEventData {
		readonly EventSystem m_EventSystem;
		bool m_Used;

		public BaseEventData(EventSystem eventSystem) {
			m_EventSystem = eventSystem;
		}

		public bool used {
			get { return m_Used; }
		}

		public void Use() { m_Used = true; }
		public void Reset() { m_Used = false; }

		public GameObject selectedObject {
			get { return m_EventSystem.currentSelectedGameObject; }
			set { m_EventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public class PointerEventData : BaseEventData {
		public enum InputButton { Left, Right, Middle }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public int pointerId { get; set; } = -1;
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public InputButton button { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerEnter { get; set; }
		public int clickCount { get; set; }
		public float clickTime { get; set; }
	}

	public class EventSystem : UIBehaviour {
		GameObject m_CurrentSelected;

		static EventSystem() {
			Host.Resetting += () => current = null;
		}

		public static EventSystem current { get; set; }

		public GameObject firstSelectedGameObject;
		public bool sendNavigationEvents = true;

		public bool alreadySelecting { get; private set; }

		public GameObject currentSelectedGameObject {
			get { return m_CurrentSelected; }
		}

		void OnEnable() {
			current = this;
		}

		void OnDisable() {
			if (current == this) current = null;
		}

		public void SetSelectedGameObject(GameObject selected) {
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
			if (alreadySelecting) {
				Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
				return;
			}
			alreadySelecting = true;
			if (selected != m_CurrentSelected) {
				Send<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(pointer));
				m_CurrentSelected = selected;
				Send<ISelectHandler>(selected, h => h.OnSelect(pointer));
			}
			alreadySelecting = false;
		}

		/// <summary>
		/// Always false in this stub, as no pointer raycasting is done; Unity reports whether the
		/// pointer is over an object the event system hits.
		/// </summary>
		public bool IsPointerOverGameObject() {
			return false;
		}

		/// <summary>
		/// False for any pointerId in this stub, unlike Unity, which checks that pointer's hit.
		/// </summary>
		public bool IsPointerOverGameObject(int pointerId) {
			return false;
		}

		static void Send<T>(GameObject go, Action<T> handle) where T : class, IEventSystemHandler {
			if (go == null || !go.activeInHierarchy) return;
			foreach (Component c in go.GetComponents<Component>()) {
				T handler = c as T;
				Behaviour b = c as Behaviour;
				if (handler != null && (b == null || b.isActiveAndEnabled)) handle(handler);
			}
		}
	}
}
