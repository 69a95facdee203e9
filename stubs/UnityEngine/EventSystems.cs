// Stand-in for Unity's engine: UnityEngine.EventSystems (the UI event system, its event data and handler
// interfaces) (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem currentSystem;
		GameObject selected;

		// The event system of the running game; one is made (kept across scenes) when there is none.
		public static EventSystem current {
			get {
				if (currentSystem == null) {
					currentSystem = null;
					foreach (Component c in Engine.components) {
						EventSystem es = c as EventSystem;
						if (es != null && !es.destroyed && es.isActiveAndEnabled) {
							currentSystem = es;
							break;
						}
					}
					// Unity's EventSystem.current gives null when the scene has no event system;
					// this stub makes one at this point instead.
					if (currentSystem == null) {
						GameObject go = new GameObject("EventSystem");
						DontDestroyOnLoad(go);
						currentSystem = go.AddComponent<EventSystem>();
					}
				}
				return currentSystem;
			}
			set { currentSystem = value; }
		}

		internal static void Reset()
		{
			currentSystem = null;
		}

		// True while the pointer is on a UI object: a touched object carrying a UI component or event handler.
		public bool IsPointerOverGameObject()
		{
			// Unity asks its input module whether the pointer's last raycast hit an event-system
			// object. Here only the object that Input records for this frame counts: a tap records
			// it in both of its frames, and a drag only in its first.
			GameObject go = Input.PointerOver;
			for (Transform t = go == null ? null : go.transform; t != null; t = t.parentRef) {
				foreach (Component c in t.gameObject.components) {
					if (!c.destroyed && ((c is UIBehaviour && !(c is EventSystem)) || c is IEventSystemHandler)) {
						return true;
					}
				}
			}
			return false;
		}

		public GameObject currentSelectedGameObject {
			get { return selected == null ? null : selected; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// Unity refuses, with an error, a selection started while another is still being made
			// (from inside OnSelect or OnDeselect); this stub keeps no such guard.
			if (this.selected == selected) {
				return;
			}
			GameObject previous = this.selected;
			this.selected = selected;
			if (previous != null) {
				foreach (IDeselectHandler h in Handlers<IDeselectHandler>(previous)) {
					Call(() => h.OnDeselect(pointer));
				}
			}
			if (selected != null) {
				foreach (ISelectHandler h in Handlers<ISelectHandler>(selected)) {
					Call(() => h.OnSelect(pointer));
				}
			}
		}

		// The handlers of type T on a game object's enabled components.
		internal static List<T> Handlers<T>(GameObject go) where T : class
		{
			List<T> list = new List<T>();
			foreach (Component c in go.components.ToArray()) {
				T h = c as T;
				if (h == null || c.destroyed) {
					continue;
				}
				Behaviour b = c as Behaviour;
				if (b != null && !b.isActiveAndEnabled) {
					continue;
				}
				list.Add(h);
			}
			return list;
		}

		// Like Unity's input module: the event goes to the nearest object, from GO up through its parents, that handles it.
		internal static bool Execute<T>(GameObject go, Action<T> action) where T : class
		{
			for (Transform t = go.transform; t != null; t = t.parentRef) {
				List<T> handlers = Handlers<T>(t.gameObject);
				if (handlers.Count > 0) {
					foreach (T h in handlers) {
						Call(() => action(h));
					}
					return true;
				}
			}
			return false;
		}

		static void Call(Action a)
		{
			try {
				a();
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}
	}

	public class BaseEventData
	{
		readonly EventSystem eventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			this.eventSystem = eventSystem;
		}

		public GameObject selectedObject {
			get { return eventSystem.currentSelectedGameObject; }
			set { eventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2,
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 delta { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public GameObject pointerEnter { get; set; }
		public InputButton button { get; set; }
		public int clickCount { get; set; }
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IDropHandler : IEventSystemHandler
	{
		void OnDrop(PointerEventData eventData);
	}

	public interface ISelectHandler : IEventSystemHandler
	{
		void OnSelect(BaseEventData eventData);
	}

	public interface IDeselectHandler : IEventSystemHandler
	{
		void OnDeselect(BaseEventData eventData);
	}
}
