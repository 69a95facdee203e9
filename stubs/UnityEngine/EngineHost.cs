// Stand-in for Unity's engine: the player loop and the player's input (engine not rebuilt). The host program and
// the tests drive the game through these calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		static string resourcesRoot;

		public static string ResourcesRoot {
			get { return resourcesRoot ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { resourcesRoot = value; }
		}

		// Raised once per frame after Update with Time.deltaTime; tween and path-finding stand-ins hook here.
		public static event Action<float> FrameUpdate;

		// Destroys every object (also those kept across scenes) and clears scenes, coroutines, time and input.
		public static void Reset()
		{
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (!go.destroyed && go.transform.parentRef == null) {
					Engine.DestroyNow(go);
				}
			}
			Engine.objects.Clear();
			Engine.components.Clear();
			Engine.ClearDestroyQueues();
			Coroutine.running.Clear();
			SceneManager.activeSceneName = null;
			SceneManager.pendingScene = null;
			Engine.inFrame = false;
			Time.Reset();
			Input.Reset();
			EventSystem.Reset();
			Resources.Clear();
			Triggers.Reset();
			PlayerPrefs.DropCache();
		}

		public static bool LoadScene(string name)
		{
			return SceneManager.Load(name);
		}

		public static void Step(float dt = 1f / 60f)
		{
			RunFrame(dt, null);
		}

		public static void Wait(float seconds, float dt = 1f / 60f)
		{
			float end = Time.time + seconds;
			float endUnscaled = Time.unscaledTime + seconds;
			do {
				Step(dt);
			} while (Time.timeScale > 0f ? Time.time < end - 1e-5f : Time.unscaledTime < endUnscaled - 1e-5f);
		}

		// The player touches the active object NAME: the UI pointer handlers, or OnMouseUpAsButton of an object with a collider (or a placeholder).
		public static bool Tap(string name)
		{
			GameObject go = FindActive(name);
			if (go == null) {
				return false;
			}
			Camera cam = Camera.main;
			Vector3 screen = cam == null ? Vector3.zero : cam.WorldToScreenPoint(go.transform.position);
			Input.QueueTap(screen, go);
			RunFrame(1f / 60f, () => {
				EventSystem es = EventSystem.current;
				es.SetSelectedGameObject(go);
				PointerEventData data = new PointerEventData(es);
				data.position = screen;
				data.pressPosition = screen;
				data.pointerPress = go;
				data.pointerEnter = go;
				data.button = PointerEventData.InputButton.Left;
				data.clickCount = 1;
				EventSystem.Execute<IPointerDownHandler>(go, h => h.OnPointerDown(data));
				EventSystem.Execute<IPointerUpHandler>(go, h => h.OnPointerUp(data));
				EventSystem.Execute<IPointerClickHandler>(go, h => h.OnPointerClick(data));
				// A placeholder stands for a scene or prefab object whose collider is not written: the tap reaches it.
				Collider2D col = (Collider2D)go.FindComponent(typeof(Collider2D));
				if (((col != null && col.enabled) || (col == null && go.isPlaceholder)) && !go.destroyed) {
					Engine.SendToObject(go, "OnMouseUpAsButton");
				}
			});
			return true;
		}

		// The player presses on the active object FROM, moves the pointer to TO (an active object, or a world position
		// "x,y") and lets go, as Unity's input reports it: the pointer and button each frame (what Draggable and the
		// game's polling read), OnMouseDown/OnMouseDrag/OnMouseUp of FROM when it has a collider, FROM's UI drag
		// handlers, and the drop handler of TO.
		public static bool Drag(string from, string to)
		{
			GameObject go = FindActive(from);
			GameObject toGo = null;
			string[] xy = to.Split(',');
			float x = 0f, y = 0f;
			if (go == null || (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) && (toGo = FindActive(to)) == null) {
				return false;
			}
			Vector3 target = toGo != null ? toGo.transform.position : new Vector3(x, y, 0f);
			Camera cam = Camera.main;
			Vector3 start = cam == null ? go.transform.position : cam.WorldToScreenPoint(go.transform.position);
			Vector3 end = cam == null ? target : cam.WorldToScreenPoint(target);
			const int steps = 10;
			Input.QueueDrag(start, end, steps, go);
			Collider2D col = (Collider2D)go.FindComponent(typeof(Collider2D));
			bool mouse = col != null && col.enabled;
			EventSystem es = EventSystem.current;
			PointerEventData data = new PointerEventData(es);
			data.button = PointerEventData.InputButton.Left;
			data.pressPosition = start;
			data.pointerPress = go;
			data.pointerDrag = go;
			for (int i = 0; i <= steps + 1; i++) {
				int frame = i;
				RunFrame(1f / 60f, () => {
					data.position = Input.mousePosition;
					if (frame == 0) {
						es.SetSelectedGameObject(go);
						EventSystem.Execute<IPointerDownHandler>(go, h => h.OnPointerDown(data));
						EventSystem.Execute<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
						if (mouse) {
							Engine.SendToObject(go, "OnMouseDown");
						}
					}
					else if (frame <= steps) {
						EventSystem.Execute<IDragHandler>(go, h => h.OnDrag(data));
						if (mouse && !go.destroyed) {
							Engine.SendToObject(go, "OnMouseDrag");
						}
					}
					else {
						if (toGo != null && !toGo.destroyed) {
							EventSystem.Execute<IDropHandler>(toGo, h => h.OnDrop(data));
						}
						EventSystem.Execute<IEndDragHandler>(go, h => h.OnEndDrag(data));
						EventSystem.Execute<IPointerUpHandler>(go, h => h.OnPointerUp(data));
						if (mouse && !go.destroyed) {
							Engine.SendToObject(go, "OnMouseUp");
						}
					}
				});
			}
			return true;
		}

		// The player types TEXT into the active InputField NAME and ends the edit.
		public static bool Type(string name, string text)
		{
			GameObject go = FindActive(name);
			UI.InputField field = go == null ? null : (UI.InputField)go.FindComponent(typeof(UI.InputField));
			if (field == null) {
				return false;
			}
			RunFrame(1f / 60f, () => {
				EventSystem.current.SetSelectedGameObject(go);
				field.ActivateInputField();
				field.text = text;
				field.DeactivateInputField();
			});
			return true;
		}

		// A persistent listener of the (unwritten) scene: METHOD of the active TYPE component, called by name.
		public static bool Call(string type, string method, params string[] args)
		{
			args = args ?? new string[0];
			for (int i = Engine.components.Count - 1; i >= 0; i--) {
				Component c = Engine.components[i];
				if (c.destroyed || c.GetType().Name != type || c.gameObject == null || !c.gameObject.activeInHierarchy) {
					continue;
				}
				Behaviour b = c as Behaviour;
				if (b != null && !b.enabled) {
					continue;
				}
				foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)) {
					if (m.Name != method || m.IsGenericMethodDefinition || m.GetParameters().Length != args.Length) {
						continue;
					}
					object[] values;
					if (!Convert(m.GetParameters(), args, out values)) {
						continue;
					}
					Component target = c;
					RunFrame(1f / 60f, () => {
						// The clicked object: kept when the player has just touched an object inside the
						// component's object (the button wired to METHOD), else the component's object.
						EventSystem es = EventSystem.current;
						GameObject sel = es.currentSelectedGameObject;
						if (sel == null || !sel.activeInHierarchy || !IsInside(sel.transform, target.transform)) {
							es.SetSelectedGameObject(target.gameObject);
						}
						try {
							m.Invoke(target, values);
						}
						catch (TargetInvocationException e) {
							Debug.LogException(e.InnerException ?? e);
						}
					});
					return true;
				}
			}
			return false;
		}

		static bool IsInside(Transform t, Transform ancestor)
		{
			for (; t != null; t = t.parentRef) {
				if (t == ancestor) {
					return true;
				}
			}
			return false;
		}

		static bool Convert(ParameterInfo[] ps, string[] args, out object[] values)
		{
			values = new object[args.Length];
			for (int i = 0; i < args.Length; i++) {
				Type t = ps[i].ParameterType;
				string a = args[i];
				if (t == typeof(string)) {
					values[i] = a;
				}
				else if (t == typeof(int)) {
					int v;
					if (!int.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) {
						return false;
					}
					values[i] = v;
				}
				else if (t == typeof(float)) {
					float v;
					if (!float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) {
						return false;
					}
					values[i] = v;
				}
				else if (t == typeof(bool)) {
					bool v;
					if (!bool.TryParse(a, out v)) {
						return false;
					}
					values[i] = v;
				}
				else if (t.IsEnum) {
					object v;
					if (!Enum.TryParse(t, a, true, out v)) {
						return false;
					}
					values[i] = v;
				}
				else {
					return false;
				}
			}
			return true;
		}

		// The active objects, indented by depth, with the text that any of their components shows.
		public static string Show()
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (go.transform.parentRef == null && go.activeInHierarchy) {
					ShowObject(go, 0, sb);
				}
			}
			return sb.ToString();
		}

		static void ShowObject(GameObject go, int depth, StringBuilder sb)
		{
			sb.Append(' ', depth * 2).Append(go.name);
			foreach (Component c in go.components) {
				if (c is Transform) {
					continue;
				}
				PropertyInfo p = c.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
				if (p != null && p.PropertyType == typeof(string) && p.CanRead && p.GetIndexParameters().Length == 0) {
					string text = null;
					try {
						text = (string)p.GetValue(c);
					}
					catch (Exception) {
					}
					if (text != null) {
						sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
					}
				}
			}
			sb.Append('\n');
			foreach (Transform child in go.transform.children.ToArray()) {
				if (child.gameObject.activeSelf) {
					ShowObject(child.gameObject, depth + 1, sb);
				}
			}
		}

		// NAME, or a path "Parent/Child" from an active object down to an active child (names need not be unique).
		public static GameObject FindActive(string name)
		{
			GameObject go = Engine.FindActive(name);
			string[] parts = name.Split('/');
			if (go != null || parts.Length < 2) {
				return go;
			}
			go = Engine.FindActive(parts[0]);
			for (int i = 1; i < parts.Length && go != null; i++) {
				// "Child[N]" picks the N-th (from 0) active child of that name, as among a dialog's list blocks.
				string part = parts[i];
				int nth = 0;
				int open = part.LastIndexOf('[');
				if (open > 0 && part.EndsWith("]") && int.TryParse(part.Substring(open + 1, part.Length - open - 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out nth)) {
					part = part.Substring(0, open);
				}
				List<Transform> found = go.transform.children.FindAll(t => t.gameObject.activeSelf && t.gameObject.name == part);
				go = nth < found.Count ? found[nth].gameObject : null;
			}
			return go;
		}

		// One frame of the player loop. INPUT runs where Unity handles input events: before Start and Update.
		static void RunFrame(float dt, Action input)
		{
			Engine.inFrame = true;
			try {
				Time.unscaledDeltaTime = dt;
				Time.deltaTime = dt * Time.timeScale;
				Time.time += Time.deltaTime;
				Time.unscaledTime += dt;
				Time.frameCount++;
				Input.BeginFrame();
				if (input != null) {
					input();
				}
				List<MonoBehaviour> behaviours = LiveBehaviours();
				foreach (MonoBehaviour mb in behaviours) {
					if (!mb.started && Engine.IsLive(mb)) {
						mb.started = true;
						Engine.Send(mb, "Start");
					}
				}
				foreach (MonoBehaviour mb in behaviours) {
					if (mb.started && Engine.IsLive(mb)) {
						Engine.Send(mb, "FixedUpdate");
					}
				}
				foreach (MonoBehaviour mb in behaviours) {
					if (mb.started && Engine.IsLive(mb)) {
						Engine.Send(mb, "Update");
					}
				}
				Coroutine.StepAll();
				Action<float> frameUpdate = FrameUpdate;
				if (frameUpdate != null) {
					try {
						frameUpdate(Time.deltaTime);
					}
					catch (Exception e) {
						Debug.LogException(e);
					}
				}
				Triggers.Step();
				foreach (MonoBehaviour mb in behaviours) {
					if (mb.started && Engine.IsLive(mb)) {
						Engine.Send(mb, "LateUpdate");
					}
				}
				Engine.ProcessDestroyQueue();
			}
			finally {
				Engine.inFrame = false;
			}
			SceneManager.LoadPending();
			Input.EndFrame();
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Component c in Engine.components) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && Engine.IsLive(mb)) {
					list.Add(mb);
				}
			}
			return list;
		}
	}
}
